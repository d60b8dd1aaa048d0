/*
 * On a matching platform, changes a horizontal or vertical layout group's spacing and padding,
 * either replacing them or adding to them. It can also override the group's child control and
 * force-expand flags. The target defaults to a layout group on this object, and nothing happens
 * without one.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIModifierSpacing : PlatformSpecificBehaviour
{
    [Header("Target")]
    [SerializeField]
    private HorizontalOrVerticalLayoutGroup     _layoutGroup;

    [Header("Settings")]
    [SerializeField]
    private EModificationMode   _modifierMode = EModificationMode.Replace;

    [SerializeField]
    private float               _spacingModifier = 20f;

    [SerializeField]
    private RectOffset          _offsetModifier = new RectOffset();

    [Header("Overrides")]
    [SerializeField]
    private bool                _applyOverride;

    [SerializeField]
    private bool                _childControlWidth;
    
    [SerializeField]
    private bool                _childControlHeight;

    [SerializeField]
    private bool                _childForceExpandWidth;

    [SerializeField]
    private bool                _childForceExpandHeight;

    public override void Execute()
    {
        if(_layoutGroup == null)
        {
            _layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
        }

        if(_layoutGroup != null)
        {
            float       newSpacing      = _layoutGroup.spacing;
            RectOffset  newPadding      = _layoutGroup.padding;

            // Replace uses the serialized RectOffset as the new padding. Add works on the padding
            // object read from the group and adds to each side: spacing 10 plus 20 gives 30, and
            // left padding 5 plus 8 gives 13.
            switch (_modifierMode)
            {
                case EModificationMode.Replace:
                {
                    newSpacing  = _spacingModifier;
                    newPadding  = _offsetModifier;
                    break;
                }
                case EModificationMode.Add:
                {
                    newSpacing  += _spacingModifier;
                    newPadding.right += _offsetModifier.right;
                    newPadding.left += _offsetModifier.left;
                    newPadding.top += _offsetModifier.top;
                    newPadding.bottom += _offsetModifier.bottom;
                    break;
                }
            }

            _layoutGroup.spacing    = newSpacing;
            _layoutGroup.padding    = newPadding;

            // The four flags are written together, regardless of the mode, and only when
            // _applyOverride is set.
            if(_applyOverride)
            {
                _layoutGroup.childForceExpandWidth  = _childForceExpandWidth;
                _layoutGroup.childForceExpandHeight = _childForceExpandHeight;
                _layoutGroup.childControlWidth      = _childControlWidth;
                _layoutGroup.childControlHeight     = _childControlHeight;
            }
        }
    }
}
