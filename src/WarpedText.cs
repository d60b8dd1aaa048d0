using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Bends each visible character of the text along a curve: the character's position across the text
/// bounds picks a height on the curve and a tilt that follows the curve's slope.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class WarpedText: MonoBehaviour
{
	#region Fields
	
	private const float FULL_CIRCLE_DEGREES = 360;
	private const float SMALL_OFFSET_VALUE = 0.0001f;
	
	[SerializeField] private TMP_Text _text;
	[SerializeField] private AnimationCurve _curveToFollow;
	[SerializeField] private float _verticalCurveScale = 30;
	[SerializeField] private bool _dynamicallyUpdate = true;
	private bool _currentlyWarping;
	
	#endregion
	
	#region Const values
	
    private const string ENGLISH_LANGUAGE_CODE = "en";
	
	#endregion

	#region Unity Lifetime
	
	private void Awake()
	{
		VerifyTextLinked();
		VerifyCurveSet();
	}
	
	private void OnEnable()
	{
		WarpText();
		if (_dynamicallyUpdate)
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(TryRebuildWarpedText);
	}

	private void OnDisable()
	{
		if (_dynamicallyUpdate)
			TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(TryRebuildWarpedText);
	}

	#endregion
	
	#region Methods
	
	private void TryRebuildWarpedText(Object changedText)
	{
		if (changedText != _text)
			return;
		
		WarpText();
	}
	
	private void VerifyTextLinked()
	{
		if (_text != null)
			return;
		
		_text = GetComponent<TMP_Text>();
	}

	private void VerifyCurveSet()
	{
		if(_curveToFollow != null)
			return;
		
		_curveToFollow = new AnimationCurve();
	}

	/// <summary>
	/// Runs only for English. It exits early, clearing the recursion guard, when there is no text
	/// info or no characters.
	/// </summary>
	private void WarpText()
	{
		//Meshes aren't altered when using non-english so warping it isn't possible properly even with farsi support
		if (LocalizationManager.CurrentLanguageCode != ENGLISH_LANGUAGE_CODE)
			return;
		
		//Prevent potential recursion as the _text.ForceMeshUpdate() causes OnEnable rerun
		if (_currentlyWarping)
			return;

		_currentlyWarping = true;
		
		// Clamping keeps characters at the very edges on the curve's end values rather than
		// wrapping the curve around.
		_curveToFollow.preWrapMode = WrapMode.Clamp;
		_curveToFollow.postWrapMode = WrapMode.Clamp;
		_text.havePropertiesChanged = true;
		
		//This makes the letters a pre-warped state. Which allows us to get the most accurate values for the letters
		_text.ForceMeshUpdate();
		
		Vector3[] vertices;
		Matrix4x4 matrix;
		TMP_TextInfo textInfo = _text.textInfo;
		if(textInfo == null)
		{
			_currentlyWarping = false;
			return;
		}
		int characterCount = textInfo.characterCount;
		if(characterCount == 0)
		{
			_currentlyWarping = false;
			return;
		}
		float boundsMinX = _text.bounds.min.x;
		float boundsMaxX = _text.bounds.max.x;
		for (int i = 0; i < characterCount; i++)
		{
			if(!textInfo.characterInfo[i].isVisible)
				continue;

			//Get back letter index
			int vertexIndex = textInfo.characterInfo[i].vertexIndex;

			//Get mesh index
			int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
			// Each character owns four consecutive vertices starting at vertexIndex in the mesh of
			// its material.
			vertices = textInfo.meshInfo[materialIndex].vertices;
			
			// The pivot is the horizontal middle of the character on its baseline, so it is
			// rotated about its own bottom centre.
			Vector3 letterPosistion = new Vector2((vertices[vertexIndex].x + vertices[vertexIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);

			//Verify the left side of the letter
			for (int j = vertexIndex; j <= vertexIndex + 3; j++)
				vertices[j] -= letterPosistion;
			
			//Calculate progress of letter value between 0 and 1
			float x = (letterPosistion.x - boundsMinX) / (boundsMaxX - boundsMinX);
			
			//Distance needed for rotational accuracy
			float x2 = x + SMALL_OFFSET_VALUE;
			
			//Get the Y offset by using the progress with the curveToFollow
			float y = _curveToFollow.Evaluate(x) * _verticalCurveScale;
			// A second sample just to the right gives the local slope. For example, heights of 10
			// and 10.003 over a tiny step produce a steep tilt rather than a flat one.
			float y2 = _curveToFollow.Evaluate(x2) * _verticalCurveScale;
			
			//Rotation needed to face the front of the letter
			Vector3 rotationVector = new Vector3(x2 * (boundsMaxX - boundsMinX) + boundsMinX, y2) - new Vector3(letterPosistion.x, y);
			
			// Acos only returns 0 to 180 degrees, so the cross product below chooses the side,
			// turning downhill slopes into 360 minus the angle.
			float rotation = Mathf.Acos(Vector3.Dot(Vector3.right, rotationVector.normalized)) * Mathf.Rad2Deg;
			
			//Verify that it is going in the correct direction
			rotation = Vector3.Cross(Vector3.right, rotationVector).z > 0 ? rotation : FULL_CIRCLE_DEGREES - rotation;
			
			matrix = Matrix4x4.TRS(new Vector3(0, y, 0), Quaternion.Euler(0, 0, rotation), Vector3.one);
			
			//Move all the vertexes (and because degrees are relative to 0, this does the needed rotation to warp the text)
			for (int j = vertexIndex; j <= vertexIndex + 3; j++)
			{
				// The vertices are rotated while still centred on the pivot, then raised by y,
				// then moved back to the character's place.
				vertices[j] = matrix.MultiplyPoint3x4(vertices[j]);

				vertices[j] += letterPosistion;
			}
		}
		
		// This pushes the edited vertices to the mesh without rebuilding it, which would undo the
		// warp.
		_text.UpdateVertexData();
		_currentlyWarping = false;
	}
	
	#endregion
}
