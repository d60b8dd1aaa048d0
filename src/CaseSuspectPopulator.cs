/*
 * Builds the case file's suspect list from the suspects the player has met. On Start it finds its
 * collaborators in the scene. It keeps the active questionnaire's suspect entries whose killer
 * customer ID belongs to a met customer. It then starts one coroutine per kept entry, which
 * instantiates the suspect prefab through Addressables under the list parent and fills it with
 * that suspect's unlocked clues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class CaseSuspectPopulator : MonoBehaviour
{
    [SerializeField] private Transform _suspectListParent = null;
    [SerializeField] private AssetReferenceT<GameObject> _suspectPrefab = null;
    [SerializeField] private ClueDataCreator _clueDataCreator = null;
    private Questionnaire _questionnaire;
    private CustomerLoader _customerLoader;
    private UnlockedClues _unlockedClues;

    private List<KillerBasedQuestionnaireResponses> _metSuspects = new List<KillerBasedQuestionnaireResponses>();

    private void Start()
    {
        _questionnaire = FindObjectOfType<Questionnaire>();
        // The serialized ClueDataCreator is overwritten with the one found in the scene.
        _clueDataCreator = FindObjectOfType<ClueDataCreator>();
        _customerLoader = FindObjectOfType<CustomerLoader>();
        _unlockedClues = FindObjectOfType<UnlockedClues>();
        FillMetSuspectList();

        foreach (KillerBasedQuestionnaireResponses suspect in _metSuspects)
        {
            StartCoroutine(CreateSuspectEntry(suspect));
        }
    }

    private void FillMetSuspectList()
    {
        List<KillerBasedQuestionnaireResponses> allSuspects = _questionnaire.Active.Questions;

        // Met IDs are gathered first, so each suspect entry is then checked against every met
        // customer ID; entries with no match are left out.
        List<int> metSuspectIDs = new List<int>();

        foreach (Customer metCustomer in _customerLoader.AllMetCustomers)
        {
            metSuspectIDs.Add(metCustomer.CustomerID);
        }

        foreach (KillerBasedQuestionnaireResponses suspectQuestion in allSuspects)
        {
            if (metSuspectIDs.Contains(suspectQuestion.KillerCustomerId))
            {
                _metSuspects.Add(suspectQuestion);
            }
        }
    }

    private IEnumerator CreateSuspectEntry(KillerBasedQuestionnaireResponses suspectClues)
    {
        var prefabLoadOp = Addressables.InstantiateAsync(_suspectPrefab.RuntimeKey, _suspectListParent);
        yield return prefabLoadOp;

        // CaseSuspect.Setup indexes the clue array by the motive, evidence and defense constants,
        // matching the order in which GetClues builds it. The customer itself is looked up in
        // Customers by the killer customer ID.
        CaseSuspect instance = prefabLoadOp.Result.GetComponent<CaseSuspect>();
        ClueData[] clues = _clueDataCreator.GetClue(suspectClues.GetClues(_unlockedClues));

        instance.Setup(_customerLoader.Customers[suspectClues.KillerCustomerId], clues);
    }
}
