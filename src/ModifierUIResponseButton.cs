/*
 * A dialogue response button that shows branch-modifier icons and marks whether its destination
 * node was already visited. Assigning response triggers OnSetResponse, which first removes icons
 * left from an earlier response. Visited destinations get icons and the visited colour. Others get
 * the default colour and possibly a new indicator. Clicking records the destination as visited
 * unless it carries Sold. Icons for conditions the current customer does not meet have their
 * tooltip enabled.
 */
using System.Collections;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.UI;

public class ModifierUIResponseButton : StandardUIResponseButton
{
    /// <summary>
    /// Children at indices below this count are kept; every child after them is a spawned icon.
    /// </summary>
    private const int PROTECTED_CHILDREN_COUNT = 4; // Background image, Label, Sequence and Vertical anchor, our template gets destroyed but it counts

    [SerializeField]
    private UnityEngine.UI.Image _imageTemplate;

    [SerializeField] 
    private GameObject _newIndicator;

    [SerializeField]
    private Color _previouslyVisitedColour = Color.grey;

    [SerializeField]
    private BranchModifierToSpriteDictionaryWrapper _modifiersToSprites;

    [SerializeField]
    private DialogueActionSaver _dialogueActionSaver;

    [SerializeField]
    private DialogueCustomerDetails _customerDetails;
    
    /// <summary>
    /// Tier N counts as met when CurrentAffectionTier is N or higher.
    /// </summary>
    private const int AFFECTION_FIRST_TIER = 1;
    private const int AFFECTION_SECOND_TIER = 2;
    private const int AFFECTION_THIRD_TIER = 3;
    
    public override Response response
    {
        get { return base.response; }
        set
        {
            // The base assignment comes first so that response, read later in MarkAsNew, already
            // returns the new value.
            base.response = value;
            OnSetResponse(value);
        }
    }

    public override void Awake()
    {
        base.Awake();
        // OnSetResponse repeats this lookup, so either path ends up with a saver.
        VerifyActionSaver();
    }

    public override void OnClick() 
    {
        base.OnClick();
        // Sold destinations are never recorded, so they keep showing as not visited.
        if (response.destinationEntry.branchModifierConditions.Contains(CustomEnum.EBranchModifierCondition.Sold))
        {
            return;
        }
        // Without an active conversation model there is no title to key the visit by.
        if (DialogueManager.ConversationModel == null) return;
        string conversationTitle = DialogueManager.conversationModel.conversationTitle;
        int entryID = response.destinationEntry.id;
        // Checking first keeps the same node from being added twice.
        if (!_dialogueActionSaver.HasVisitedNode(conversationTitle, entryID))
        {
            _dialogueActionSaver.AddVisitedNode(conversationTitle, entryID);
        }
    }

    private void VerifyActionSaver()
    {
        if (_dialogueActionSaver == null)
        {
            _dialogueActionSaver = FindObjectOfType<DialogueActionSaver>();
        }
    }

    private void OnSetResponse(Response response)
    {
        VerifyActionSaver();
        // Icons from an earlier response sit under the template's parent and are removed before
        // new ones spawn.
        DestroyLingeringChildren(_imageTemplate.transform.parent);
        string conversationTitle = DialogueManager.conversationModel.conversationTitle;
        if (_dialogueActionSaver.HasVisitedNode(conversationTitle, response.destinationEntry.id))
        {
            SpawnModifierIcons(_imageTemplate.transform.parent, response);
            // Runs as a coroutine, so the visited colour lands one frame later rather than
            // immediately.
            CoroutineAssistant.AssistCoroutine(MarkAsVisited());
        }
        else
        {
            MarkAsNew();
        }
    }

    /// <summary>
    /// Destroys children from the last index down to PROTECTED_CHILDREN_COUNT. For example, with 6
    /// children, indices 5 and 4 are destroyed and 0 to 3 remain.
    /// </summary>
    private void DestroyLingeringChildren(Transform targetParent)
    {
        // Remove unnecessary components
        for (int i = targetParent.childCount - 1; i >= PROTECTED_CHILDREN_COUNT; --i)
        {
            Object.Destroy(targetParent.GetChild(i).gameObject);
        }
    }

    private void SpawnModifierIcons(Transform targetParent, Response response)
    {
        if (_customerDetails == null)
        {
            // Searches parents only when nothing was assigned in the inspector.
            _customerDetails = GetComponentInParent<DialogueCustomerDetails>();
        }
        
        Customer customer = _customerDetails.CurrentCustomer;

        // Each condition yields at most one icon, and conditions without a mapped sprite spawn
        // none.
        foreach (CustomEnum.EBranchModifierCondition condition in response.destinationEntry.branchModifierConditions)
        {
            if (_modifiersToSprites.BranchModifiersToSprites.ContainsKey(condition))
            {
                Image icon = Instantiate(_imageTemplate, targetParent);

                icon.sprite = _modifiersToSprites.BranchModifiersToSprites[condition].LinkedSprite;

                // With no current customer, icons are shown without any lock check.
                if (customer != null)
                {
                    bool shouldLock = false;

                    switch (condition)
                    {
                        case CustomEnum.EBranchModifierCondition.Angry:
                            shouldLock = !customer.BadMood;
                            break;
                        case CustomEnum.EBranchModifierCondition.NotAngry:
                            shouldLock = customer.BadMood;
                            break;
                        case CustomEnum.EBranchModifierCondition.TierOne:
                            // For example, with CurrentAffectionTier 1, TierOne stays unlocked
                            // while TierTwo and TierThree lock.
                            shouldLock = customer.CurrentAffectionTier < AFFECTION_FIRST_TIER;
                            break;
                        case CustomEnum.EBranchModifierCondition.TierTwo:
                            shouldLock = customer.CurrentAffectionTier < AFFECTION_SECOND_TIER;
                            break;
                        case CustomEnum.EBranchModifierCondition.TierThree:
                            shouldLock = customer.CurrentAffectionTier < AFFECTION_THIRD_TIER;
                            break;
                        case CustomEnum.EBranchModifierCondition.NotTierThree:
                            // Unlike the other tiers this is exact: it locks only at tier three.
                            shouldLock = customer.CurrentAffectionTier == AFFECTION_THIRD_TIER;
                            break;
                        case CustomEnum.EBranchModifierCondition.Sober:
                            // Sober locks whenever the intoxication tier for the current alcohol
                            // level is anything other than zero.
                            shouldLock = customer.GetIntoxicationTierFor(customer.CurrentAlcoholLevel) != 0;
                            break;
                        case CustomEnum.EBranchModifierCondition.Tipsy:
                            shouldLock = !customer.IsTipsy;
                            break;
                        case CustomEnum.EBranchModifierCondition.Drunk:
                            shouldLock = !customer.IsDrunk;
                            break;
                    }

                    // A lock shows as an interactable tooltip with the mapped message. An icon
                    // lacking either component gets no tooltip even when locked.
                    if (shouldLock && icon.TryGetComponent<UIElementShowTooltip>(out UIElementShowTooltip tooltip) && icon.TryGetComponent<Selectable>(out Selectable selectableTooltip))
                    {
                        tooltip.SetMessage(_modifiersToSprites.BranchModifiersToSprites[condition].LinkedString);
                        selectableTooltip.interactable = true;
                    }
                }
                    
                // The clone takes the template's active state, so it is switched on explicitly
                // once set up.
                icon.gameObject.SetActive(true);
            }
            else if (condition < CustomEnum.EBranchModifierCondition.Unvisited)
            {
                // Only conditions ordered before Unvisited warn; Unvisited and later ones are
                // expected to have no icon.
                this.PostWarning("Modifier condition {0} found for response with id {1}, but there was no icon for it in the modifier to sprite dictionary!", condition, response.destinationEntry.id);
            }
        }
    }

    private IEnumerator MarkAsVisited()
    {
        // Waits one frame before recolouring.
        yield return null;
        label.color = _previouslyVisitedColour;
        _newIndicator.gameObject.SetActive(false);
    }

    private void MarkAsNew()
    {
        // Light mode uses black instead of the button's default colour.
        if (SettingsManager.LightMode)
        {
            label.color = Color.black;
        }
        else
        {
            label.color = defaultColor;
        }

        // The new indicator shows only when the destination lists the Unvisited condition.
        _newIndicator.gameObject.SetActive(response.destinationEntry.branchModifierConditions.Contains(CustomEnum.EBranchModifierCondition.Unvisited));
    }
}
