using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Displays the current conversation customer's name, remaining actions,
/// mood, intoxication and affection
/// </summary>
public class DialogueCustomerDetails : MonoBehaviour
{
	///<summary>
	/// Text field for the currently active customer's name
	///</summary>
	[SerializeField]
	private Localize _customerName;
	///<summary>
	/// Text field for the "tens" digit of actions remaining
	///</summary>
	[SerializeField]
	private TMP_Text _actionsTextTens;
	///<summary>
	/// Text field for the "ones" digit of actions remaining
	///</summary>
	[SerializeField]
	private TMP_Text _actionsTextOnes;

	///<summary>
	/// Duration from the customer's mood changing, to their
	/// mood visual updating
	///</summary>
	[SerializeField]
	private float _moodChangeEffectDelay = 3f;

	[Header("Mood")]

	///<summary>
	/// Visual showing a bad mood character
	///</summary>
	[SerializeField]
	private GameObject _badMoodText;
	///<summary>
	/// Visual showing a good mood character
	///</summary>
	[SerializeField]
	private GameObject _goodMoodText;
	///<summary>
	/// Icon showing a bad mood character
	///</summary>
	[SerializeField]
	private GameObject _badMoodObject;
	///<summary>
	/// Icon showing a good mood character
	///</summary>
	[SerializeField]
	private GameObject _goodMoodObject;
	///<summary>
	/// The particle system played when the customer transitions to bad mood
	///</summary>
	private ParticleSystem _badMoodEffect;
	///<summary>
	/// The particle system played when the customer transitions to good mood
	///</summary>
	private ParticleSystem _goodMoodEffect;

	[Header("Intoxication")]

	///<summary>
	/// The slider that displays the customer's current alcohol level
	///</summary>
	[SerializeField]
	private UISlider _intoxicationSlider;
	///<summary>
	/// The line signifying highest number of alcohol units the customer is sober at
	///</summary>
	[SerializeField]
	private RectTransform _tipsyLine;
	///<summary>
	/// The line signifying highest number of alcohol units the customer is tipsy at
	///</summary>
	[SerializeField]
	private RectTransform _drunkLine;
	///<summary>
	/// The line signifying highest number of alcohol units the customer is drunk at
	///</summary>
	[SerializeField]
	private RectTransform _wastedLine;
	///<summary>
	/// Scale of total alcohol displayed by the intoxication slider
	///</summary>
	private static int INTOXICATION_SCALE = 10;

	[Header("Affection")]

	///<summary>
	/// Slider that displays the customer's affection level
	///</summary>
	[SerializeField]
	private UISlider _affectionSlider;

	///<summary>
	/// Event activated when the customer transitions to bad mood
	///</summary>
	[SerializeField]
	private UnityEvent _onBecameBadMood;
	///<summary>
	/// Event activated when the customer transitions to good mood
	///</summary>
	[SerializeField]
	private UnityEvent _onLostBadMood;

	///<summary>
	/// Reference to the currently selected customer
	///</summary>
	private Customer _currentCustomer;
	public Customer CurrentCustomer => _currentCustomer;

	///<summary>
	/// String displayed in the tens digit for a finite number of actions
	///</summary>
	private static string LEADING_ZERO = "0";
	///<summary>
	/// String to be displayed instead of numbers for infinite actions
	///</summary>
	private static string INFINITE_ACTIONS = "-";
	/// <summary>
	/// These events are reached through the type, so they outlive this component; OnDestroy must
	/// remove the same three handlers.
	/// </summary>
	private void Awake()
	{
		DialogueStarter.OnConversationStarted += LinkCustomer;
		DialogueStarter.OnConversationEnded += UnlinkCustomer;
		DialogueAction.OnActionUpdated += UpdateActions;
		// Both property blocks must exist before LinkAffectionBar or LinkIntoxicationBar run,
		// since those fill them from the renderer.
		_intoxicationPropertyBlock = new MaterialPropertyBlock();
		_affectionPropertyBlock = new MaterialPropertyBlock();
	}
	private void OnDestroy()
	{
		// Drops the handlers on the linked customer first. With no customer linked, UnlinkCustomer
		// returns at once.
		UnlinkCustomer(_currentCustomer, null, false);
		DialogueStarter.OnConversationStarted -= LinkCustomer;
		DialogueStarter.OnConversationEnded -= UnlinkCustomer;
		DialogueAction.OnActionUpdated -= UpdateActions;
	}
	
	///<summary>
	/// Connects the fresh conversation to this UI element
	///</summary>
	private void LinkCustomer(Customer customer, PixelCrushers.DialogueSystem.Conversation conversation, bool fromDrinkMixing)
	{
		// Any earlier customer is not unlinked here. Its handlers stay attached until its
		// conversation ends, and every handler ignores events from a customer other than
		// _currentCustomer.
		_currentCustomer = customer;
		_customerName.SetTerm(_currentCustomer.DisplayedName.mTerm);
		_currentCustomer.OnDisplayNameChanged += ChangedDisplayName;
		_badMoodText.SetActive(_currentCustomer.BadMood);
		_goodMoodText.SetActive(!_currentCustomer.BadMood);
		SetCorrectMoodIcon(_currentCustomer.BadMood);
		_currentCustomer.OnMoodChanged += ChangedMood;

		// Threshold lines sit at threshold divided by the scale along the bar. For example, a
		// sober threshold of 3 puts the tipsy line at 0.3 of the width. A threshold above the
		// scale places its line past the bar's end.
		int intoxicationScale = INTOXICATION_SCALE;
		_intoxicationSlider.Slider.maxValue = intoxicationScale;
		_intoxicationSlider.Slider.value = _currentCustomer.CurrentAlcoholLevel;
		_currentCustomer.OnCurrentAlcoholChanged += ChangedAlcohol;
		_tipsyLine.anchorMin = new Vector2((float)_currentCustomer.AlcoholSoberThreshold / intoxicationScale, _tipsyLine.anchorMin.y);
		_tipsyLine.anchorMax = new Vector2((float)_currentCustomer.AlcoholSoberThreshold / intoxicationScale, _tipsyLine.anchorMax.y);
		_drunkLine.anchorMin = new Vector2((float)_currentCustomer.AlcoholTipsyThreshold / intoxicationScale, _drunkLine.anchorMin.y);
		_drunkLine.anchorMax = new Vector2((float)_currentCustomer.AlcoholTipsyThreshold / intoxicationScale, _drunkLine.anchorMax.y);
		_wastedLine.anchorMin = new Vector2((float)_currentCustomer.AlcoholDrunkThreshold / intoxicationScale, _wastedLine.anchorMin.y);
		_wastedLine.anchorMax = new Vector2((float)_currentCustomer.AlcoholDrunkThreshold / intoxicationScale, _wastedLine.anchorMax.y);

		_affectionSlider.Slider.value = (float)_currentCustomer.CurrentAffection;
		_affectionSlider.Slider.maxValue = (float)_currentCustomer.MaximumAffection;
		_currentCustomer.OnCurrentAffectionChanged += ChangedAffection;

		// The two instant updates do nothing until the matching bar effect has been linked; the
		// Link methods repeat them later.
		UpdateActions(_currentCustomer.ActionCount);
		InstantUpdateAffectionBar();
		InstantUpdateIntoxicationBar();
	}

	///<summary>
	/// Cleans up from when the bar was connect to a different customer
	///</summary>
	private void UnlinkCustomer(Customer customer, PixelCrushers.DialogueSystem.Conversation conversation, bool fromDrinkMixing)
	{
		// Only the conversation of the linked customer unlinks it. _currentCustomer stays set
		// afterwards, so UpdateActions and GetIntoxicationThresholds still read it.
		if (_currentCustomer == null || _currentCustomer != customer)
			return;

		_currentCustomer.OnDisplayNameChanged -= ChangedDisplayName;
		_currentCustomer.OnCurrentAlcoholChanged -= ChangedAlcohol;
		_currentCustomer.OnCurrentAffectionChanged -= ChangedAffection;
		_currentCustomer.OnMoodChanged -= ChangedMood;
	}

	///<summary>
	/// Holder for the routine we'll use to change the alcohol display
	///</summary>
	private Coroutine _intoxicationChangeRoutine;
	///<summary>
	/// Duration over which the intoxication bar fills
	///</summary>
	[SerializeField]
	private float _intoxicationUpdateDuration = 1.5f;
	///<summary>
	/// Delay from the intoxication bar fills before spawning the post-fill effect
	///</summary>
	[SerializeField]
	private float _delayToSpawnIntoxicationPostEffect = 0.5f;
	///<summary>
	/// Delay from the intoxication bar state changing before spawning the post-fill effect
	///</summary>
	[SerializeField]
	private float _intoxicationChangeEffectDelay = 1f;
	
	private void ChangedAlcohol(Customer customer, int newVal)
	{
		if (_currentCustomer == customer)
		{
			// A fresh animation starts from the customer's stored level. If one is already
			// running, it is stopped and a new one starts from the value the slider shows, so the
			// bar moves on from where it is instead of jumping. The start delay is served again on
			// every restart.
			if (_intoxicationChangeRoutine == null) // New update
				_intoxicationChangeRoutine = StartCoroutine(GraduallyChangeAlcohol(customer.CurrentAlcoholLevel, newVal));
			else // Interrupt a current update and reverse it
			{
				// StopCoroutine skips the routine's final null assignment, so the field is
				// overwritten straight after.
				StopCoroutine(_intoxicationChangeRoutine);
				_intoxicationChangeRoutine = StartCoroutine(GraduallyChangeAlcohol(_intoxicationSlider.Slider.value, newVal));
			}
		}
	}

	///<summary>
	/// Holder for the routine we'll use to change the affection display
	///</summary>
	private Coroutine _affectionChangeRoutine;
	///<summary>
	/// Duration over which the affection bar fills
	///</summary>
	[SerializeField]
	private float _affectionUpdateDuration = 1.5f;
	///<summary>
	/// Delay from the affection bar fills before spawning the post-change effect
	///</summary>
	[SerializeField]
	private float _delayToSpawnAffectionPostEffect = 0.5f;
	///<summary>
	/// Minimum value the affection bar will have
	///</summary>
	[SerializeField]
	private float _scaleSliderFillMinimum = 0.2f;
	///<summary>
	/// Maximum value the affection bar will have
	///</summary>
	[SerializeField]
	private float _scaleSliderFillMaximum = 1f;
	///<summary>
	/// Delay from the affection bar state changing before spawning the post-change effect
	///</summary>
	[SerializeField]
	private float _affectionChangeEffectDelay = 1f;

	private void ChangedAffection(Customer customer, int newVal, int valueChanged)
	{
		if (_currentCustomer == customer)
		{
			// Same restart rule as ChangedAlcohol: a running animation is replaced by one starting
			// from the displayed slider value.
			if (_affectionChangeRoutine == null) // New update
				_affectionChangeRoutine = StartCoroutine(GraduallyChangeAffection(customer.CurrentAffection, newVal));
			else // Interrupt a current update and reverse it
			{
				StopCoroutine(_affectionChangeRoutine);
				_affectionChangeRoutine = StartCoroutine(GraduallyChangeAffection(_affectionSlider.Slider.value, newVal));
			}
		}
	}

	/// <summary>
	/// Each change schedules its own delayed update and none is cancelled. With several changes
	/// inside the delay, the last one scheduled decides the final icon.
	/// </summary>
	private void ChangedMood(Customer customer, bool badMood)
	{
		if (_currentCustomer == customer)
			CoroutineAssistant.AssistCoroutine(PlayMoodChangeEffectAfterDelay(badMood));
	}
	private IEnumerator PlayMoodChangeEffectAfterDelay(bool badMood)
	{
		yield return new WaitForSeconds(_moodChangeEffectDelay);

		_badMoodText.SetActive(badMood);
		_goodMoodText.SetActive(!badMood);
		SetCorrectMoodIcon(badMood);

		if (badMood)
		{
			PlayBadMoodEffect();
			_onBecameBadMood?.Invoke();
		}
		else
		{
			PlayGoodMoodEffect();
			_onLostBadMood?.Invoke();
		}
	}
	private void SetCorrectMoodIcon(bool badMood)
	{
		_goodMoodObject.SetActive(!badMood);
		_badMoodObject.SetActive(badMood);
	}

	private void ChangedDisplayName(Customer customer, LocalizedString newName)
	{
		if (_currentCustomer == customer)
			_customerName.SetTerm(newName.mTerm);
	}

	/// <summary>
	/// newActions is ignored for a customer with infinite actions; both digits then show the dash.
	/// </summary>
	private void UpdateActions(int newActions)
	{
		if (_currentCustomer == null)
			return;
		if (_currentCustomer.HasInfiniteActions)
		{
			_actionsTextOnes.text = INFINITE_ACTIONS;
			_actionsTextTens.text = INFINITE_ACTIONS;
		}
		else
		{
			// For finite counts the tens field is always the zero string and the ones field holds
			// the whole number. For example, 7 shows as 0 and 7.
			_actionsTextOnes.text = newActions.ToString();
			_actionsTextTens.text = LEADING_ZERO;
		}
	}

	///<summary>
	/// Get the current customer's intoxication mechanics as strings
	///</summary>
	public List<string> GetIntoxicationThresholds()
	{
		// Returns an empty list, not null, when no customer has been linked.
		if (_currentCustomer == null) 
			return new List<string>();
		return _currentCustomer.GetIntoxicationThresholds();
	}

	/// <summary>
	/// Each Link method stores whatever ParticleSystem sits on the spawned object.
	/// GraduallyChangeAffection and GraduallyChangeAlcohol call Play on their effects without null
	/// checks, so all of them must be linked before a value changes.
	/// </summary>
	public void LinkAffectionDecreaseBaseEffect(GameObject spawnedObject)
	{
		_affectionDecreaseBaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionFirstTierDecreaseEffect(GameObject spawnedObject)
	{
		_affectionFirstTierDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionSecondTierDecreaseEffect(GameObject spawnedObject)
	{
		_affectionSecondTierDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionThirdTierDecreaseEffect(GameObject spawnedObject)
	{
		_affectionThirdTierDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionFirstTierPostDecreaseEffect(GameObject spawnedObject)
	{
		_affectionFirstTierPostDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionSecondTierPostDecreaseEffect(GameObject spawnedObject)
	{
		_affectionSecondTierPostDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionThirdTierPostDecreaseEffect(GameObject spawnedObject)
	{
		_affectionThirdTierPostDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionFourthTierPostDecreaseEffect(GameObject spawnedObject)
	{
		_affectionFourthTierPostDecreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}

	public void LinkAffectionIncreaseBaseEffect(GameObject spawnedObject)
	{
		_affectionIncreaseBaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionFirstTierIncreaseEffect(GameObject spawnedObject)
	{
		_affectionFirstTierIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionSecondTierIncreaseEffect(GameObject spawnedObject)
	{
		_affectionSecondTierIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionThirdTierIncreaseEffect(GameObject spawnedObject)
	{
		_affectionThirdTierIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionFirstTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_affectionFirstTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionSecondTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_affectionSecondTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionThirdTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_affectionThirdTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkAffectionFourthTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_affectionFourthTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	/// <summary>
	/// Shader property names, which must match the properties on the bar materials.
	/// </summary>
	const string SLIDER_FILL_PROPERTY_NAME = "_Gauge_Status";
	const string SLIDER_DIRECTION_PROPERTY_NAME = "_Change_Gauge";
	public void LinkAffectionBar(GameObject spawnedObject)
	{
		_affectionSliderEffect = spawnedObject.GetComponentInChildren<MeshRenderer>();
		// Copies the renderer's current overrides into the block, so the later SetPropertyBlock
		// calls keep them.
		_affectionSliderEffect.GetPropertyBlock(_affectionPropertyBlock);
		// If the bar arrives after a customer was linked, LinkCustomer skipped its own refresh, so
		// the refresh is done here.
		if (_currentCustomer != null)
			InstantUpdateAffectionBar();
	}
	/// <summary>
	/// Animates the affection bar from startValue to targetValue after _affectionChangeEffectDelay.
	/// It plays an effect on each tier crossing and a post effect for the tier it ends in.
	/// </summary>
	private IEnumerator GraduallyChangeAffection(float startValue, int targetValue)
	{
		yield return new WaitForSeconds(_affectionChangeEffectDelay);

		// Equal values count as an increase. The direction flag is 1 for an increase and 0 for a
		// decrease.
		bool increase = startValue <= targetValue;
		_affectionPropertyBlock.SetFloat(SLIDER_DIRECTION_PROPERTY_NAME, increase ? 1f : 0f);
		if (increase)
			_affectionIncreaseBaseEffect.Play();
		else
			_affectionDecreaseBaseEffect.Play();
		
		float elapsed = 0f;
		// Tiers come from the truncated value. For example, 2.9 is looked up as 2.
		int previousAffectionTier = _currentCustomer.GetAffectionTierFor((int)startValue);
		while (elapsed < _affectionUpdateDuration)
		{
			elapsed += Time.deltaTime;

			// Mathf.Lerp clamps its fraction, so the last frame, where elapsed overshoots the
			// duration, lands exactly on targetValue.
			float newFillValue = Mathf.Lerp(startValue, targetValue, elapsed / _affectionUpdateDuration);
			// The raw value becomes a 0 to 1 fraction of MaximumAffection before scaling.
			_affectionPropertyBlock.SetFloat(SLIDER_FILL_PROPERTY_NAME, ScaleSliderEffectFill(newFillValue / _currentCustomer.MaximumAffection));
			_affectionSliderEffect.SetPropertyBlock(_affectionPropertyBlock);

			_affectionSlider.Slider.value = newFillValue;
			
			// Affection Tier Change Effect
			int newTier = _currentCustomer.GetAffectionTierFor((int)newFillValue);
			// If one frame crosses several tiers, only the effect of the tier landed on plays.
			// Increase effects exist for tiers 1 to 3; reaching tier 4 plays none here.
			if (newTier > previousAffectionTier) // gaining
			{
				previousAffectionTier = newTier;
				switch (newTier)
				{
					case (1):
						_affectionFirstTierIncreaseEffect.Play();
						break;
					case (2):
						 _affectionSecondTierIncreaseEffect.Play();
						break;
					case (3):
						_affectionThirdTierIncreaseEffect.Play();
						break;
				}
			}
			else if (newTier < previousAffectionTier) // losing
			{
				// Decrease effects are keyed by the tier dropped into, so falling into tier 0
				// plays the first tier effect.
				previousAffectionTier = newTier;
				switch (newTier)
				{
					case (0):
						_affectionFirstTierDecreaseEffect.Play();
						break;
					case (1):
						_affectionSecondTierDecreaseEffect.Play();
						break;
					case (2):
						_affectionThirdTierDecreaseEffect.Play();
						break;
				}
			}

			yield return null;
		}
		// Subtracts the last frame's time from the post-effect delay. For example, 0.5 minus 0.016
		// waits about 0.484 seconds.
		yield return new WaitForSeconds(_delayToSpawnAffectionPostEffect - Time.deltaTime);

		// Affection Tier Post-Change Effect
		switch (previousAffectionTier)
		{
			// Ending in tier 0 plays no post effect.
			case (1):
				if (increase)
					_affectionFirstTierPostIncreaseEffect.Play();
				else
					_affectionFirstTierPostDecreaseEffect.Play();
				break;
			case (2):
				if (increase)
					_affectionSecondTierPostIncreaseEffect.Play();
				else
					_affectionSecondTierPostDecreaseEffect.Play();
				break;
			case (3):
				if (increase)
					_affectionThirdTierPostIncreaseEffect.Play();
				else
					_affectionThirdTierPostDecreaseEffect.Play();
				break;
			case (4):
				if (increase)
					_affectionFourthTierPostIncreaseEffect.Play();
				else
					_affectionFourthTierPostDecreaseEffect.Play();
				break;
		}

		// Reached only when the animation finishes; a stopped routine never clears the field.
		_affectionChangeRoutine = null;
	}
	MeshRenderer _affectionSliderEffect;
	MaterialPropertyBlock _affectionPropertyBlock;
	ParticleSystem _affectionIncreaseBaseEffect;
	ParticleSystem _affectionFirstTierIncreaseEffect;
	ParticleSystem _affectionSecondTierIncreaseEffect;
	ParticleSystem _affectionThirdTierIncreaseEffect;
	ParticleSystem _affectionFirstTierPostIncreaseEffect;
	ParticleSystem _affectionSecondTierPostIncreaseEffect;
	ParticleSystem _affectionThirdTierPostIncreaseEffect;
	ParticleSystem _affectionFourthTierPostIncreaseEffect;
	ParticleSystem _affectionDecreaseBaseEffect;
	ParticleSystem _affectionFirstTierDecreaseEffect;
	ParticleSystem _affectionSecondTierDecreaseEffect;
	ParticleSystem _affectionThirdTierDecreaseEffect;
	ParticleSystem _affectionFirstTierPostDecreaseEffect;
	ParticleSystem _affectionSecondTierPostDecreaseEffect;
	ParticleSystem _affectionThirdTierPostDecreaseEffect;
	ParticleSystem _affectionFourthTierPostDecreaseEffect;

	private void InstantUpdateAffectionBar()
	{
		if (_affectionSliderEffect == null) // Haven't linked the effects yet
			return;
		// An instant update always uses the increase direction.
		_affectionPropertyBlock.SetFloat(SLIDER_DIRECTION_PROPERTY_NAME, 1f);
		_affectionPropertyBlock.SetFloat(SLIDER_FILL_PROPERTY_NAME, ScaleSliderEffectFill((float)_currentCustomer.CurrentAffection / _currentCustomer.MaximumAffection));
		_affectionSliderEffect.SetPropertyBlock(_affectionPropertyBlock);
	}

	///<summary>
	/// Utility to scale a session fill (0-1) to the UI fill's scaled range
	///</summary>
	private float ScaleSliderEffectFill(float unscaledValue)
	{
		// A zero fraction stays zero, so an empty bar shows empty instead of the minimum fill.
		if (Mathf.Approximately(unscaledValue, 0f))
			return 0f;
		// Maps 0 to 1 onto the minimum to maximum range. With 0.2 and 1, a fraction of 0.5 becomes
		// 0.6. Fractions above 1 clamp to the maximum.
		return Mathf.Lerp(_scaleSliderFillMinimum, _scaleSliderFillMaximum, unscaledValue);
	}

	public void LinkIntoxicationBar(GameObject spawnedObject)
	{
		_intoxicationSliderEffect = spawnedObject.GetComponentInChildren<MeshRenderer>();
		_intoxicationSliderEffect.GetPropertyBlock(_intoxicationPropertyBlock);
		if (_currentCustomer != null)
			InstantUpdateIntoxicationBar();
	}
	private void InstantUpdateIntoxicationBar()
	{
		if (_intoxicationSliderEffect == null) // Haven't linked the effects yet
			return;
		// Alcohol is measured against the fixed scale, not a per-customer maximum. For example, 4
		// units gives 0.4, drawn as 0.68.
		_intoxicationPropertyBlock.SetFloat(SLIDER_FILL_PROPERTY_NAME, ScaleSliderEffectFill((float)_currentCustomer.CurrentAlcoholLevel / INTOXICATION_SCALE));
		_intoxicationSliderEffect.SetPropertyBlock(_intoxicationPropertyBlock);
	}
	/// <summary>
	/// Follows the same flow as GraduallyChangeAffection, but only increase effects exist. The base
	/// increase effect plays for any change, a falling level shows no tier effect, and the post
	/// effect is the increase one for the final tier.
	/// </summary>
	private IEnumerator GraduallyChangeAlcohol(float startValue, int targetValue)
	{
		yield return new WaitForSeconds(_intoxicationChangeEffectDelay);
		_intoxicationIncreaseBaseEffect.Play();
		
		float elapsed = 0f;
		int previousIntoxicationTier = _currentCustomer.GetIntoxicationTierFor((int)startValue);
		while (elapsed < _intoxicationUpdateDuration)
		{
			elapsed += Time.deltaTime;

			float newFillValue = Mathf.Lerp(startValue, targetValue, elapsed / _intoxicationUpdateDuration);
			_intoxicationPropertyBlock.SetFloat(SLIDER_FILL_PROPERTY_NAME, ScaleSliderEffectFill(newFillValue / INTOXICATION_SCALE));
			_intoxicationSliderEffect.SetPropertyBlock(_intoxicationPropertyBlock);

			_intoxicationSlider.Slider.value = newFillValue;
			
			// Intoxication Tier Change Effect
			int newTier = _currentCustomer.GetIntoxicationTierFor((int)newFillValue);
			if (newTier > previousIntoxicationTier)
			{
				previousIntoxicationTier = newTier;
				switch (newTier)
				{
					case (1):
						_intoxicationFirstTierIncreaseEffect.Play();
						break;
					case (2):
						 _intoxicationSecondTierIncreaseEffect.Play();
						break;
					case (3):
						_intoxicationThirdTierIncreaseEffect.Play();
						break;
				}
			}

			yield return null;
		}
		yield return new WaitForSeconds(_delayToSpawnIntoxicationPostEffect - Time.deltaTime);
		
		// Intoxication Tier Post-Change Effect
		switch (previousIntoxicationTier)
		{
			case (1):
				_intoxicationFirstTierPostIncreaseEffect.Play();
				break;
			case (2):
				 _intoxicationSecondTierPostIncreaseEffect.Play();
				break;
			case (3):
				_intoxicationThirdTierPostIncreaseEffect.Play();
				break;
			case (4):
				_intoxicationFourthTierPostIncreaseEffect.Play();
				break;
		}

		_intoxicationChangeRoutine = null;
	}
	MeshRenderer _intoxicationSliderEffect;
	MaterialPropertyBlock _intoxicationPropertyBlock;
	ParticleSystem _intoxicationIncreaseBaseEffect;
	ParticleSystem _intoxicationFirstTierIncreaseEffect;
	ParticleSystem _intoxicationSecondTierIncreaseEffect;
	ParticleSystem _intoxicationThirdTierIncreaseEffect;
	ParticleSystem _intoxicationFirstTierPostIncreaseEffect;
	ParticleSystem _intoxicationSecondTierPostIncreaseEffect;
	ParticleSystem _intoxicationThirdTierPostIncreaseEffect;
	ParticleSystem _intoxicationFourthTierPostIncreaseEffect;
	public void LinkIntoxicationIncreaseBaseEffect(GameObject spawnedObject)
	{
		_intoxicationIncreaseBaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationFirstTierIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationFirstTierIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationSecondTierIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationSecondTierIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationThirdTierIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationThirdTierIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationFirstTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationFirstTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationSecondTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationSecondTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationThirdTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationThirdTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkIntoxicationFourthTierPostIncreaseEffect(GameObject spawnedObject)
	{
		_intoxicationFourthTierPostIncreaseEffect = spawnedObject.GetComponent<ParticleSystem>();
	}

	public void LinkBecomeGoodMoodEffect(GameObject spawnedObject)
	{
		_goodMoodEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	public void LinkBecomeBadMoodEffect(GameObject spawnedObject)
	{
		_badMoodEffect = spawnedObject.GetComponent<ParticleSystem>();
	}
	private void PlayGoodMoodEffect()
	{
		if (_goodMoodEffect != null)
		{
			_goodMoodEffect.Play();
		}
	}
	private void PlayBadMoodEffect()
	{
		if (_badMoodEffect != null)
		{
			_badMoodEffect.Play();
		}
	}
}
