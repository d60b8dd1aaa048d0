/*
 * Drives one save slot's button. Setup fills the texts, backgrounds and indicators from a
 * SaveGameInfo and puts the button in create-save or load-save mode. A press either saves into the
 * slot, asking for confirmation first if the slot is occupied, or loads from it. Once a save ends,
 * the parent SaveSlotUI is set up again with the refreshed info. Bar-phase saves load their
 * customer icon by GUID through Addressables, and OnDestroy releases it.
 */
using PixelCrushers;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class SaveSlotButton : MonoBehaviour
{
	[SerializeField]
	private TMP_Text _caseNummer;
	[SerializeField]
	private TMP_Text _dayNummer;
	[SerializeField]
	private TMP_Text _dateNummer;
	[SerializeField]
	private TMP_Text _fileName;
	[SerializeField]
	private TMP_InputField _overrideFileName;
	[SerializeField]
	private GameObject _autoSaveIndicator;
	[SerializeField]
	private GameObject _manualSaveIndicator;
	[SerializeField]
	private GameObject _saveInfo;
	[SerializeField]
	private EnableOnDeviceType _editButton;
	[SerializeField]
	private GameObject _saveText;
	[SerializeField]
	private GameObject _textInputParent;
	[SerializeField]
	private GameObject _barBackground;
	[SerializeField]
	private GameObject _firstHomeBackground;
	[SerializeField]
	private GameObject _secondHomeBackground;
	[SerializeField]
	private Image _customerSpriteSlot;
	[SerializeField]
	private PopUpData _overrideSaveGame;

	private SaveSlotUI _saveSlotUI;
	private SaveSlotPopulator _saveSlotPopulator;
	/// <summary>
	/// Holds int.MinValue until Setup assigns the real slot.
	/// </summary>
	private int _slotIndex = int.MinValue;
	private EButtonFunctionality _functionality;
	private AssetReferenceSprite _loadedSprite;
	private SaveGameInfo _linkedSaveInfo;
	private Coroutine _spriteLoadRoutine;
	private bool _shouldLoad;
	private const string ENGLISH_LANGUAGE_CODE = "en";
	public TMP_InputField OverrideNameField => _overrideFileName;

	private enum EButtonFunctionality
	{
		CreateSave,
		LoadSave = 2
	}

	private void Awake()
	{
		GetComponent<UIButton>().OnPressed += SaveGame;
	}

	private void OnDestroy()
	{
		// SaveSystem.saveEnded is a static event, so the handler is removed in case the slot is
		// destroyed while a save is still pending.
		SaveSystem.saveEnded -= FinishedSaving;
		if (_loadedSprite != null)
		{
			_loadedSprite.ReleaseAsset();
		}
		if (_spriteLoadRoutine != null)
		{
			StopCoroutine(_spriteLoadRoutine);
			_spriteLoadRoutine = null;
		}
	}

	public bool IsAutoSaveSlot()
	{
		return CustomSaveSystem.IsAutoSave(_slotIndex);
	}

	public void Setup(SaveSlotUI saveSlotUI, SaveSlotPopulator saveSlotPopulator, int slotID, SaveGameInfo saveInfo, bool shouldLoad)
	{
		_saveSlotUI = saveSlotUI;
		_saveSlotPopulator = saveSlotPopulator;
		_slotIndex = slotID;
		_shouldLoad = shouldLoad;
		// This must follow the slot index assignment, because the placeholder text is built from
		// _slotIndex.
		SetPlaceholderFileName();
		_overrideFileName.text = saveInfo.NameOverride;
		_functionality = EButtonFunctionality.CreateSave;
		bool isAutoSave = CustomSaveSystem.IsAutoSave(slotID);
		_autoSaveIndicator.SetActive(isAutoSave);
		_manualSaveIndicator.SetActive(!isAutoSave);
		// All backgrounds and the icon are hidden first so that a re-setup slot keeps nothing from
		// its earlier state; at most one background is turned on below.
		_barBackground.SetActive(value: false);
		_firstHomeBackground.SetActive(value: false);
		_secondHomeBackground.SetActive(value: false);
		_customerSpriteSlot.gameObject.SetActive(value: false);
		_linkedSaveInfo = saveInfo;
		// An empty scene name marks an empty slot, which shows only the save text, with no info
		// and no edit button.
		if (string.IsNullOrEmpty(saveInfo.Scenename))
		{
			_textInputParent.SetActive(value: false);
			_saveInfo.SetActive(value: false);
			_editButton.ShouldShow(show: false);
			_saveText.SetActive(value: true);
		}
		else
		{
			_textInputParent.SetActive(value: true);
			// A "BarPhase" save gets the bar background and customer icon; any other scene uses
			// the first home background for case 0 and the second otherwise.
			if (saveInfo.Scenename.Equals("BarPhase"))
			{
				_barBackground.SetActive(value: true);
				SetActiveCustomerIcon(saveInfo.ConversantIconGUID);
			}
			else if (saveInfo.CurrentCase == 0)
			{
				_firstHomeBackground.SetActive(value: true);
			}
			else
			{
				_secondHomeBackground.SetActive(value: true);
			}
			_saveInfo.SetActive(value: true);
			_saveText.SetActive(value: false);
			_editButton.ShouldShow(show: true);
			_caseNummer.text = saveInfo.CurrentCase.ToString();
			// The stored day is zero-based, so day 0 is shown as "1".
			_dayNummer.text = (saveInfo.CurrentDayOfMonth + 1).ToString();
			// Any language other than English shows the date year first; English shows
			// day/month/year.
			if (I2.Loc.LocalizationManager.CurrentLanguageCode != "en")
			{
				_dateNummer.text = saveInfo.SaveTime.ToString("yyyy/MM/dd HH:mm:ss");
			}
			else
			{
				_dateNummer.text = saveInfo.SaveTime.ToString("dd/MM/yyyy HH:mm:ss");
			}
		}
		if (shouldLoad)
		{
			_functionality = EButtonFunctionality.LoadSave;
		}
	}

	public void TemporarilyCleanPlaceholder()
	{
		_fileName.text = "";
	}

	public void SetPlaceholderFileName()
	{
		_fileName.text = $"Save {_slotIndex}";
	}

	/// <summary>
	/// The placeholder is restored on every call. The name is written only when linked info exists
	/// and the name actually differs, and only a CustomDiskSavedGameDataStorer is forced to write
	/// it to disk at once.
	/// </summary>
	public void OverrideSaveName(string newName)
	{
		SetPlaceholderFileName();
		if (!(_linkedSaveInfo == null) && !(_linkedSaveInfo.NameOverride == newName))
		{
			_linkedSaveInfo.NameOverride = newName;
			if (SaveSystem.storer is CustomDiskSavedGameDataStorer customDiskSavedGameDataStorer)
			{
				customDiskSavedGameDataStorer.ForceWriteSavedGameInfoToDisk();
			}
		}
	}

	private void SetActiveCustomerIcon(string iconGUID)
	{
		if (!string.IsNullOrEmpty(iconGUID))
		{
			// The routine runs on CoroutineAssistant rather than on this component; its handle is
			// kept in _spriteLoadRoutine.
			_spriteLoadRoutine = CoroutineAssistant.AssistCoroutine(LoadAndSetIcon(iconGUID));
		}
	}

	private IEnumerator LoadAndSetIcon(string iconGUID)
	{
		// The reference is stored in a field so that OnDestroy can release the loaded sprite.
		_loadedSprite = new AssetReferenceSprite(iconGUID);
		AsyncOperationHandle<Sprite> loadOperation = _loadedSprite.LoadAssetAsync();
		yield return loadOperation;
		_customerSpriteSlot.sprite = loadOperation.Result;
		_customerSpriteSlot.gameObject.SetActive(value: true);
		_spriteLoadRoutine = null;
	}

	private void SaveGame(UIButton button)
	{
		if (_functionality == EButtonFunctionality.CreateSave)
		{
			// For an occupied slot the popup gets two actions: the first saves, and the second is
			// null.
			if (SaveSystem.HasSavedGameInSlot(_slotIndex))
			{
				_overrideSaveGame.Create(new List<UnityEngine.Events.UnityAction> { () => SaveToSlot(), null });
			}
			else
			{
				SaveToSlot();
			}
		}
		else if (_functionality == EButtonFunctionality.LoadSave && !SaveSystem.FromLoadSlot)
		{
			// A load is started only while SaveSystem.FromLoadSlot is false.
			SaveSystem.LoadFromSlot(_slotIndex);
		}
	}

	private void SaveToSlot()
	{
		// The handler is subscribed before Save is called, so an end event raised during the call
		// is not missed.
		SaveSystem.saveEnded += FinishedSaving;
		CustomSaveSystem.Save(_slotIndex);
	}

	private void FinishedSaving()
	{
		// Unsubscribing first makes the handler run once per save. The whole slot is then set up
		// again, selected, with the newly stored info.
		SaveSystem.saveEnded -= FinishedSaving;
		_saveSlotUI.Setup(_saveSlotPopulator, _slotIndex, CustomSaveSystem.Instance.SaveGameInfo[_slotIndex], _shouldLoad, setSelected: true);
	}
}
