/*
 * Popup window that shows the current tutorial section's title, body and page number, and forwards
 * its next, previous and close buttons to the linked TutorialSequence. LinkTutorialSequence must
 * be called before any button is pressed or SetArrowInteractability is used, since those
 * dereference _sequence. Each text change rebuilds the layout at once and again one frame later.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopUp : UIWindow
{
    [Header("Text")]
    [SerializeField] private Localize _title = null;
    [SerializeField] private Localize _body = null;
    [SerializeField] private string _pageNumberFormat = "{0} / {1}";
    [SerializeField] private TMP_Text _pageNumber = null;

    [Header("Buttons")]
    [SerializeField] private UIButton _nextButton = null;
    [SerializeField] private UIButton _previousButton = null;

    [Header("Hiding")]
    [SerializeField] private UIButton _closeButton = null;

    /// <summary>
    /// Invoked one frame after each enable, not during OnEnable itself.
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent _onPopUpEnabled = null;
    [SerializeField] private RectTransform _layoutObject = null;

    private TutorialSequence _sequence = null;

    private void Awake()
    {
        _nextButton.OnPressed += NextStep;
        _previousButton.OnPressed += PreviousStep;
        _closeButton.OnPressed += Close;
    }

    private void OnEnable()
    {
        StartCoroutine(DelayedSendEnable());
    }

    private IEnumerator DelayedSendEnable()
    {
        yield return null;
        _onPopUpEnabled?.Invoke();
    } 

    private void Close(UIButton _)
    {
        _sequence.Close();
    }

    private void NextStep(UIButton _)
    {
        _sequence.NextOrClose();
    }

    private void PreviousStep(UIButton _)
    {
        _sequence.PreviousSection();
    }

    public void LinkTutorialSequence(TutorialSequence sequence)
    {
        _sequence = sequence;
    }

    public void SetArrowInteractability()
    {
        // On the last section, next stays usable when the sequence allows passing, so NextStep can
        // still call NextOrClose.
        _nextButton.Interactable = _sequence.CanGoNext() || _sequence.AtEndAndAllowedToPass();
        _previousButton.Interactable = _sequence.CanGoPrevious();
    }

    public void SetTitleText(LocalizedString titleText)
    {
        _title.SetTerm(titleText.mTerm);

        if (_layoutObject != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutObject);
            // Rebuilt again next frame so the layout also reflects any text updated after this
            // call.
            StartCoroutine(DelayedRebuild());
        }
    }

    public void SetBodyText(LocalizedString bodyText)
    {
        _body.SetTerm(bodyText.mTerm);

        if (_layoutObject != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutObject);
            StartCoroutine(DelayedRebuild());
        }
    }

    public void SetPageNumber(int currentPage, int maxPage)
    {
        // With the default format, page 2 of 5 reads "2 / 5".
        _pageNumber.text = string.Format(_pageNumberFormat, currentPage, maxPage);
    }

    public IEnumerator DelayedRebuild()
    {
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutObject);
    }
}
