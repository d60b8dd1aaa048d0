/*
 * Fills a dropdown with an "all" option, then one option per suspect in the active questionnaire
 * whose customer is loaded, then an "others" option. This is done only after the questionnaire,
 * customer loader and customer saver have all finished initializing. When the selection changes,
 * it raises OnSuspectSelected with the matching customer IDs. HasSelected answers whether a given
 * customer passes the current selection.
 */
using I2.Loc;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIDropdown), typeof(LocalizeDropdown))]
public class SuspectDropdown : MonoBehaviour
{
    public delegate void SelectedSuspectEvent(List<int> selectedSuspects, bool partOfSuspects);

    [SerializeField] private Questionnaire _questionnaire = null;
    [SerializeField] private CustomerLoader _customerLoader = null;
    [SerializeField] private CustomerSaver _customerSaver = null;

    private UIDropdown _dropdown = null;
    private LocalizeDropdown _localization = null;

    [Header("Localization")]
    [SerializeField] private LocalizedString _allText = null;
    [SerializeField] private LocalizedString _othersText = null;

    /// <summary>
    /// Counts the "all" option at index 0, so option i maps to shown suspect i - 1.
    /// </summary>
    private const int FILLER_FILTER_COUNT = 1;

    public event SelectedSuspectEvent OnSuspectSelected;

    private void Start()
	{
        _dropdown = GetComponent<UIDropdown>();
        _dropdown.OnValueChange += ThrowCustomerSelectedEvent;

        _localization = GetComponent<LocalizeDropdown>();

        // Start cannot wait itself, so the waiting is handed to CoroutineAssistant.
        CoroutineAssistant.AssistCoroutine(DelayedStart());
    }

    private IEnumerator DelayedStart()
    {
        // These objects are waited on one after another. The options are filled only after all
        // three are ready.
        yield return _questionnaire.InitializationWait;
        yield return _customerLoader.InitializationWait;
        yield return _customerSaver.InitializationWait;

        FillDropdownWithSuspects();
    }

    private void OnDestroy()
    {
        _dropdown.OnValueChange -= ThrowCustomerSelectedEvent;
    }

    private void ThrowCustomerSelectedEvent(int selectedDropdownId)
    {
        // This list still holds suspects whose customer is not loaded. Those have no option of
        // their own.
        List<KillerBasedQuestionnaireResponses> customerDropdownValues = _questionnaire.Active.Questions;

        List<int> selectedCustomers = new List<int>();

        List<KillerBasedQuestionnaireResponses> onlyExistingCustomers = new List<KillerBasedQuestionnaireResponses>();
        foreach (KillerBasedQuestionnaireResponses suspect in customerDropdownValues)
        {
            if (_customerLoader.Customers.ContainsKey(suspect.KillerCustomerId))
            {
                onlyExistingCustomers.Add(suspect);
            }
        }

        // True for "all" and the suspect options (0 to n, where n is the number of shown
        // suspects), and false for "others" at n + 1.
        bool isPartOfDropdown = selectedDropdownId <= onlyExistingCustomers.Count;

        // "Others" selects every suspect in the questionnaire, shown or not. With 3 shown
        // suspects, option 4 takes this branch, while option 2 selects onlyExistingCustomers[1].
        if (selectedDropdownId > onlyExistingCustomers.Count)
		{
            foreach (KillerBasedQuestionnaireResponses suspect in customerDropdownValues)
			{
                selectedCustomers.Add(suspect.KillerCustomerId);
			}
		}
        else if (selectedDropdownId != 0)
        {
            // Option 0 ("all") skips both branches, so an empty list is sent with the flag true.
            selectedCustomers.Add(onlyExistingCustomers[selectedDropdownId - FILLER_FILTER_COUNT].KillerCustomerId);
        }

        OnSuspectSelected?.Invoke(selectedCustomers, isPartOfDropdown);
    }

    private void FillDropdownWithSuspects()
    {
        // Terms are added in the same order as the indices the handlers use: "all", then the shown
        // suspects, then "others".
        _localization._Terms.Add(_allText.mTerm);

        foreach (KillerBasedQuestionnaireResponses suspect in _questionnaire.Active.Questions)
        {
            if (!_customerLoader.Customers.ContainsKey(suspect.KillerCustomerId))
            {
                continue;
            }

            _localization._Terms.Add(suspect.KillerNameTerm);
        }

        _localization._Terms.Add(_othersText.mTerm);

        _localization.UpdateLocalizationTMPro();
    }

    public bool HasSelected(int customerId)
    {
        // Option 0 ("all") matches any customer.
        if (_dropdown.Value == 0)
        {
            return true;
        }

        List<KillerBasedQuestionnaireResponses> customerDropdownValues = _questionnaire.Active.Questions;

        // This bound and the index below count only suspects whose customer is loaded, as the
        // options and the event handler above do.
        List<KillerBasedQuestionnaireResponses> shownSuspects = customerDropdownValues.FindAll(suspect => _customerLoader.Customers.ContainsKey(suspect.KillerCustomerId));
        bool isPartOfDropdown = _dropdown.Value <= shownSuspects.Count;

        if (isPartOfDropdown && (shownSuspects[_dropdown.Value - FILLER_FILTER_COUNT].KillerCustomerId == customerId))
        {
            return true;
        }

        KillerBasedQuestionnaireResponses outOfBoundsValue = customerDropdownValues.Find(suspect => suspect.KillerCustomerId == customerId);

        // Under "others", only customers absent from the questionnaire match. Under a suspect
        // option that names someone else, the result is false.
        return !isPartOfDropdown && outOfBoundsValue == null;
    }
}
