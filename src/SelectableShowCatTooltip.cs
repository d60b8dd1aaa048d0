/*
 * Shows a titled tooltip for a selectable object, with a message that depends on dialogue
 * variables. Start subscribes ShowTooltip to both selection events of the required
 * GameObjectSelectable. On each real change of selection, the method picks the message. It then
 * opens the tooltip anchored to this transform only when the object is selected, interactable and
 * occupied, and otherwise asks the tooltip to close.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(GameObjectSelectable))]
public class SelectableShowCatTooltip : MonoBehaviour
{
    [SerializeField]
    private BasicTooltip _tooltip;
    [SerializeField]
    private LocalizedString _title;
    [SerializeField]
    private LocalizedString _defaultName;
    [SerializeField]
    private CatFlagToCatStringDictionary _catDictionary;
    [SerializeField]
    private TooltipBase.ETooltipAnchor _tooltipAnchor;
    [SerializeField]
    private Vector2 _tooltipPositionOffset = Vector2.zero;

    /// <summary>
    /// Last selection state handled; both events call ShowTooltip, so a repeated value is ignored.
    /// </summary>
    private bool _wasSelected;
    private GameObjectSelectable _selectable;

    void Start()
    {
        _selectable = GetComponent<GameObjectSelectable>();
        _selectable.OnSelectionChanged.AddListener(ShowTooltip);
        _selectable.OnSelectionWhileUnoccupiedChanged.AddListener(ShowTooltip);
    }

    public virtual void ShowTooltip(bool selected)
    {
        if(selected == _wasSelected)
        {
            return;
        }
        _wasSelected = selected;

        LocalizedString message = _defaultName;
        // The first entry whose dialogue variable, read as a bool with false as fallback, equals
        // its expected value wins; with no match _defaultName is used.
        foreach (KeyValuePair<DialogueFlags, LocalizedString> flagToText in _catDictionary)
        {
            if (DialogueLua.GetVariable(flagToText.Key.DialogueFlag, false) == flagToText.Key.ShouldBeTrue)
            {
                message = flagToText.Value;
                break;
            }
        }

        if (selected && _selectable.IsInteractable && _selectable.IsOccupied)
        {
            _tooltip.OpenChaseMode(_title, message, _tooltipAnchor, transform, _tooltipPositionOffset);
        }
        else
        {
            _tooltip.WantToClose();
        }
    }
}
