using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// For enabling gameobjects that should only appear after or before a dialogue flag has been triggered
/// </summary>
public class EnableBasedOnDialogueFlag : MonoBehaviour
{
	[DialogueFlag]
	[SerializeField]
	private string _dialogueFlag;
	[SerializeField]
	private bool _enableWhenFlagFound = true;
	[SerializeField]
	private bool _bypassWaitingForLoad;
	[SerializeField]
	private bool _disableOnDemoBuild;

	[SerializeField]
	private UnityEvent _onEnabled;

	private void Awake()
	{
		if(_disableOnDemoBuild)
		{
#if DEMO_BUILD
			Destroy(gameObject);
			return;
#endif
		}
		
		//If it doesn't matter if we wait, or it's guaranteed that the save has been applied, immediately check, otherwise
		//yield until save is loaded.
		if (_bypassWaitingForLoad)
		{
			OnFinishedLoading();
		}
		else
		{
			PixelCrushers.SaveSystem.saveDataApplied += OnFinishedLoading;
		}
	}

	private void OnFinishedLoading()
	{
		bool flagFound =
			PixelCrushers.DialogueSystem.DialogueLua.GetVariable(_dialogueFlag, false);

		
		gameObject.SetActive(flagFound == _enableWhenFlagFound);

		if (flagFound == _enableWhenFlagFound)
		{
			StartCoroutine(ThrowEnabledEventAfterLoading());
		}

		Cleanup();
	}

	private void Cleanup()
	{
		PixelCrushers.SaveSystem.saveDataApplied -= OnFinishedLoading;
	}

	private void OnDestroy()
	{
		Cleanup();
	}
	
	private IEnumerator ThrowEnabledEventAfterLoading()
	{
		yield return new WaitUntil(() => LoadingScreen.IsOpen is false);
		_onEnabled?.Invoke();
	}
}
