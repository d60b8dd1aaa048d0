/*
 * Shows a fixed title and message tooltip for a selectable object. Start hooks ShowTooltip to both
 * selection events, and closes the tooltip whenever the object stops being occupied. ShowTooltip
 * acts only on a real change of selection. It opens the tooltip anchored to this transform when
 * the object is selected, interactable and occupied, and asks it to close otherwise.
 */
using UnityEngine;
using I2.Loc;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(GameObjectSelectable))]
public class SelectableShowTooltip : MonoBehaviour
{
    [SerializeField]
    private BasicTooltip _tooltip;
    [SerializeField]
    private LocalizedString _title;
    [SerializeField]
    private LocalizedString _message;
    [SerializeField]
    private TooltipBase.ETooltipAnchor _tooltipAnchor;
    [SerializeField]
    private Vector2 _tooltipPositionOffset = Vector2.zero;

    private bool _wasSelected;
    private GameObjectSelectable _selectable;

    void Start()
    {
        _selectable = GetComponent<GameObjectSelectable>();
        _selectable.OnSelectionChanged.AddListener(ShowTooltip);
        _selectable.OnSelectionWhileUnoccupiedChanged.AddListener(ShowTooltip);
        _selectable.OnOccupyChanged.AddListener(HideTooltipIfNotOccupied);
    }

    public void HideTooltipIfNotOccupied(bool occupied)
    {
        if (!occupied)
        {
            _tooltip.WantToClose();
        }
    }

    public virtual void ShowTooltip(bool selected)
    {
        // Both selection events feed this method, so a duplicate notification of the same state is
        // dropped here.
        if(selected == _wasSelected)
        {
            return;
        }
        _wasSelected = selected;

        if (selected && _selectable.IsInteractable && _selectable.IsOccupied)
        {
            _tooltip.OpenChaseMode(_title, _message, _tooltipAnchor, transform, _tooltipPositionOffset);
        }
        else
        {
            _tooltip.WantToClose();
        }
    }
}
