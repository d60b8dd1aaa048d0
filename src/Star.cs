using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Component on the star object for visual control
/// </summary>
public class Star : MonoBehaviour, IHaveMultipleFadeableSpriteRenderers
{
	[SerializeField] 
	private SpriteRenderer _gradient;
	[SerializeField] 
	private SpriteRenderer _circle;
	[SerializeField] 
	private SpriteRenderer _ingredient;
	[SerializeField] 
	private ParticleSystem _playerParticleEffect;
	[SerializeField] 
	private ParticleSystem _enemyParticleEffect;

	private RecipeIngredient _recipeIngredient;

	private void OnDestroy()
	{
		// The icon came from Addressables through SetIngredient, so it is released here exactly
		// once.
		if (_ingredient.sprite != null)
		{
			Addressables.Release(_ingredient.sprite);
			_ingredient.sprite = null;
		}
	}

	/// <summary>
	/// Set the colour of the circle and the icon.
	/// </summary>
	/// <param name="newCircleColour"></param>
	public void SetCircle(Color newCircleColour)
	{
		// Tints the icon as well; SetOnlyCircle leaves the icon's colour alone.
		_circle.color = newCircleColour;
		_ingredient.color = newCircleColour;
	}

	/// <summary>
	/// Set the colour of the circle and just the circle
	/// </summary>
	/// <param name="newCircleColour"></param>
	public void SetOnlyCircle(Color newCircleColour)
	{
		_circle.color = newCircleColour;
	}

	/// <summary>
	/// <c>SetAlpha</c> sets the alpha level of the circle, gradient and ingredient on the star
	/// </summary>
	/// <param name="value">Value between 0 and 1</param>
	public void SetAlpha(float value)
	{
		// All three renderers get the same alpha, which lets GetAlpha read only the gradient.
		SetAlpha(_circle, value);
		SetAlpha(_gradient, value);
		SetAlpha(_ingredient, value);
	}

	public void PlayPlayerEffect()
	{
		_playerParticleEffect.Play();
	}

	public void PlayEnemyEffect()
	{
		_enemyParticleEffect.Play();
	}

	private void SetAlpha(SpriteRenderer renderer, float value)
	{
		var newColour = renderer.color;
		newColour.a = value;
		renderer.color = newColour;
	}

	/// <summary>
	/// <c>GetAlpha</c> returns the alpha of the gradient
	/// </summary>
	/// <returns>returns float</returns>
	public float GetAlpha()
	{
		return _gradient.color.a;
	}
	
	/// <summary>
	/// Sets the ingredient visual (no colour changes)
	/// </summary>
	/// <param name="ingredientIcon">the sprite replacing the central icon</param>
	public void SetIngredient(RecipeIngredient recipeIngredient, Sprite ingredientIcon)
	{
		_recipeIngredient =  recipeIngredient;
		
		_ingredient.sprite = ingredientIcon;
	}

	public void PlayAudioClip()
	{
		// Needs SetIngredient to have been called first, because _recipeIngredient is read here.
		SoundManager.Instance.PlaySoundEffect(_recipeIngredient.IngredientAudioClip.GetRandomizedClipSettings());
	}
}
