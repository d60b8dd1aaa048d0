/*
 * Displays one clue: its image, title, description, the new and given indicators, an optional
 * present-to-suspect button and the combination details, all filled by Setup from a ClueData.
 * Setup activates the object, stores the clue, applies each part in turn, and then raises
 * OnSetupComplete so that dependents such as a tooltip can mirror it. Titles set through
 * SetLocalization also trigger layout rebuilds, because localized text changes size once its term
 * resolves. Optional references are checked for null, so one component can back grid entries, list
 * entries and detail panels. Button presses and selection changes are passed on to callbacks that
 * owners register.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClueUI : MonoBehaviour
{
    public delegate void SetupEvent(ClueData clueData);

    /// <summary>
    /// Raised at the end of Setup with the same data, after all visuals have been applied.
    /// </summary>
    public SetupEvent OnSetupComplete;

    [SerializeField] private UIButton  _button;
    [SerializeField] private Image     _bigImage;
    [SerializeField] private GameObject _newIndicator;
    [SerializeField] private Pin        _pin;
    [SerializeField] private Localize  _titleLoc;
    [SerializeField] private Localize  _descriptionLoc;

    [Header("Combination Info")] 
    [SerializeField] private UnlockedClues       _unlockedClues;
    [SerializeField] private UnlockedClueSaver   _unlockedClueSaver;
    [SerializeField] private Localize[]          _combinationClueTitleLoc;
    [SerializeField] private GameObject          _foundCombinationObject;
    [SerializeField] private Localize[]          _foundCombinationClueTitleLoc;
    [SerializeField] private Sprite              _combinedClueBackgroundSprite;
    [SerializeField] private Image               _background;
    [SerializeField] private GiveClueButton      _giveClueButton;
    [SerializeField] private GameObject          _givenIndicator;
    /// <summary>
    /// Tint for the big image once the clue has been presented. Otherwise _baseColour is restored.
    /// </summary>
    [SerializeField] private Color               _alreadyGivenColour    = Color.grey;
    /// <summary>
    /// When true, the entry deactivates itself in Start and stays hidden until Setup activates it.
    /// </summary>
    [SerializeField] private bool                _disableOnStart        = true;

    public Pin Pin
    {
        get { return _pin; }
    }

    /// <summary>
    /// Captured from the big image in Awake. The white default only applies until then.
    /// </summary>
    private Color _baseColour = Color.white;
    /// <summary>
    /// Background sprite captured in Awake. It is restored whenever a clue is not combined.
    /// </summary>
    private Sprite _baseBackgroundSprite;
    public GiveClueButton GiveClueButton
    {
        get
        {
            return _giveClueButton;
        }
    }

    public Clue Clue
    {
        get
        {
            return _clue;
        }
    }

    public UIElement ButtonElement
    {
        get
        {
            // Looked up once on first access and then cached.
            if (_buttonUiElement == null)
            {
                _buttonUiElement = _button.GetComponent<UIElement>();
            }

            return _buttonUiElement;
        }
    }

    private System.Action<ClueUI> _callback;
    
    private Clue _clue;
    
    private UIElement _buttonUiElement;

    private void Awake()
    {
        if (_button != null)
        {
            // The button stays non-interactable until SetCallback supplies a callback.
            _button.Interactable = false;
            _button.OnPressed    += ThrowCallback;
        }

        _baseColour = _bigImage.color;

        if (_background != null)
        {
            _baseBackgroundSprite = _background.sprite;
        }
    }

    private void Start()
    {
        if (_disableOnStart)
        {
            gameObject.SetActive(false);
        }
    }

    public bool IsShowingClue(Clue clue)
    {
        // True only when this entry is active and holds a clue with the same Id. A null clue gives
        // false.
        return gameObject.activeSelf && clue != null && clue.Id == _clue.Id;
    }
    public void Setup(ClueData clueData)
    {
         gameObject.SetActive(true);
        _clue = clueData.Clue;
        SetPreviouslyPresented(clueData.CluePresentationState, clueData.Clue);
        SetNewIndicator(clueData.IsNew);
        SetSprite(_bigImage, _clue.BigImage);
        SetLocalization(_titleLoc, _clue.Name.mTerm);
        SetLocalization(_descriptionLoc, _clue.Description.mTerm);
        // The found-combination section is looked up from the saver by clue Id, while the
        // combination info below comes from the passed data.
        SetFoundCombinationClue(_clue.Id);
        SetCombinationBackground(clueData.IsCombined);
        SetCombinationClueInfo(clueData.CombinationClues);
        OnSetupComplete?.Invoke(clueData);
    }

    public void SelectButton()
    {
        if (_button != null)
        {
            EventSystem.current.SetSelectedGameObject(_button.gameObject);
            ButtonElement.OnSelect(null);
        }
    }

    private void SetPreviouslyPresented(UnlockedClueSaver.ECluePresentationState cluePresentationState, Clue clue)
    {
        // The enum is compared by order. States below WasPresented keep the base colour and later
        // states use the given tint, but the given indicator shows only for exactly WasPresented.
        if (cluePresentationState < UnlockedClueSaver.ECluePresentationState.WasPresented)
        {
            _bigImage.color = _baseColour;
        }
        else
        {
            _bigImage.color = _alreadyGivenColour;
        }

        if (_givenIndicator != null)
        {
            _givenIndicator.SetActive(cluePresentationState == UnlockedClueSaver.ECluePresentationState.WasPresented);
        }
        
        if (_giveClueButton == null)
        {
            return;
        }

        // States below ShowPresentSuspectButton hide the give button. Otherwise the button is
        // linked to this clue but is not activated here.
        if (cluePresentationState < UnlockedClueSaver.ECluePresentationState.ShowPresentSuspectButton)
        {
            _giveClueButton.gameObject.SetActive(false);
        }
        else
        {
            _giveClueButton.LinkClue(clue);
        }
    }

    public void SetNewIndicator(bool isNew)
    {
        // Returns early when there is no indicator or it is already in the requested state.
        if (_newIndicator == null || _newIndicator.activeSelf == isNew)
        {
            return;
        }

        _newIndicator.SetActive(isNew);
    }

    private void SetSprite(Image spriteRenderer, Sprite sprite)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }
    }

    private void SetLocalization(Localize localize, string term)
    {
        if (localize != null)
        {
            // The handler removes itself after the first localization completes, so each call adds
            // one rebuild of the text's parent layout that runs once.
            localize.OnLocalizeDone += ForceRebuild;
            localize.SetTerm(term);
            
            // Also polls each frame until the parent rect has a positive height, which covers
            // layout that is not ready when the term resolves.
            CoroutineAssistant.AssistCoroutine(DelayForceRebuild(localize));
        }
    }

    private void ForceRebuild(Localize textLoc)
    {
        textLoc.OnLocalizeDone -= ForceRebuild;
        LayoutRebuilder.ForceRebuildLayoutImmediate(textLoc.transform.parent as RectTransform);
    }

    private IEnumerator DelayForceRebuild(Localize localize)
    {
        // The text's parent is cast to RectTransform. The loop ends on the first frame the rebuilt
        // parent reports a height above zero.
        RectTransform parentTransform = (localize.transform.parent as RectTransform);
        while (parentTransform.rect.height <= 0)
        {
            yield return null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentTransform);
        }
    }

    public void SetCallback(System.Action<ClueUI> eventCallback)
    {
        if (_button != null)
        {
            // Callbacks accumulate through +=. A null argument adds nothing but makes the button
            // non-interactable.
            _callback    += eventCallback;
            _button.Interactable =  eventCallback != null;
        }
    }

    public void SetHighlightCallback(System.Action<ClueUI> eventCallback)
    {
        if (_button != null)
        {
            UIElement element = _button.GetComponent<UIElement>();
            // Selection reports this entry and deselection reports null, so the callback always
            // sees the current highlight.
            element.OnSelected += (clueUI) => eventCallback?.Invoke(this);
            element.OnDeselected += (clueUI) => eventCallback?.Invoke(null);

            // Reports at once when this entry's own GameObject is already the selected object.
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                eventCallback?.Invoke(this);
            }
        }
    }

    private void ThrowCallback(UIButton button)
    {
        // A press clears the new marker before the owners are notified.
        SetNewIndicator(false);
        _callback?.Invoke(this);
    }

    private void SetCombinationBackground(bool isCombined)
    {
        // Falls back to the base sprite when the clue is not combined or no combined sprite is
        // set.
        if (isCombined && _background != null && _combinedClueBackgroundSprite != null)
        {
            _background.sprite = _combinedClueBackgroundSprite;
        }
        else if (_background != null)
        {
            _background.sprite = _baseBackgroundSprite;
        }
    }

    private void SetCombinationClueInfo(List<Clue> combinationClues)
    {
        // Slot i shows the title of the i-th combination clue. Slots past the list, or every slot
        // for a null list, are hidden. For example, with 3 slots and 2 clues, slots 0 and 1 show
        // titles and slot 2 hides. A null entry skips its slot and leaves it as it was.
        for (int i = 0; i < _combinationClueTitleLoc.Length; i++)
        {
            if (combinationClues != null && combinationClues.Count > i)
            {
                if (combinationClues[i] == null)
                {
                    this.PostWarning("Failed to find one of the used clues {0} in the combination, this should never happen in release mode but might be the case when using generated saves", combinationClues[i]);
                    continue;
                }
                SetLocalization(_combinationClueTitleLoc[i], combinationClues[i].Name.mTerm);
                _combinationClueTitleLoc[i].gameObject.SetActive(true);
            }
            else
            {
                _combinationClueTitleLoc[i].gameObject.SetActive(false);
            }
        }
    }

    public void SetBackgroundColour(Color newColor)
    {
        _background.color = newColor;
    }

    private void SetFoundCombinationClue(int clueId)
    {
        // With no saver or no title slots there is nothing to look up, so the section is hidden.
        if (_unlockedClueSaver == null || _foundCombinationClueTitleLoc.Length == 0)
        {
            if (_foundCombinationObject != null)
            {
                _foundCombinationObject.SetActive(false);
            }
            return;
        }
        
        SavedClueEntry savedClueEntry = _unlockedClueSaver.GetSavedClueEntryFromId(clueId);
        // The section is hidden when the clue has no saved entry or has created no other clues.
        if (savedClueEntry == null || savedClueEntry.CreatedClueIds.Count == 0)
        {
            if (_foundCombinationObject != null)
            {
                _foundCombinationObject.SetActive(false);
            }

            return;
        }
        
        _foundCombinationObject.SetActive(true);
        for (int i = 0, count = _foundCombinationClueTitleLoc.Length; i < count; i++)
        {
            // Slot i shows the i-th clue created from this one, and extra slots hide. If a created
            // clue cannot be resolved, the method returns, which leaves later slots unchanged and
            // skips the layout rebuild.
            if (savedClueEntry.CreatedClueIds.Count > i)
            {
                Clue combinationClue = _unlockedClues.GetClue(savedClueEntry.CreatedClueIds[i]);
                if (combinationClue == null)
                {
                    return;
                }
                SetLocalization(_foundCombinationClueTitleLoc[i], combinationClue.Name.mTerm);
                _foundCombinationClueTitleLoc[i].gameObject.SetActive(true);
            }
            else
            {
                _foundCombinationClueTitleLoc[i].gameObject.SetActive(false);
            }
        }
        // Rebuilds the layout so the section resizes to the titles just shown.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_foundCombinationObject.transform as RectTransform);
    }
}
