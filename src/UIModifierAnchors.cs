/*
 * On a matching platform, sets or offsets the anchorMin and anchorMax of a RectTransform,
 * defaulting to this object's own.
 */
using UnityEngine;

public class UIModifierAnchors : PlatformSpecificBehaviour
{
    [Header("Anchors")]
    [SerializeField]
    private EModificationMode   _modifierMode = EModificationMode.Replace;

    [SerializeField]
    private Vector2             _minAnchor = Vector2.zero;

    [SerializeField]
    private Vector2             _maxAnchor = Vector2.zero;

    [Header("Target")]
    [SerializeField]
    private RectTransform       _rectTransform;

    public override void Execute()
    {
        // Looked up only when none is assigned, and the result is kept in the field.
        if(_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        Vector2     newMinAnchor    = _rectTransform.anchorMin;
        Vector2     newMaxAnchor    = _rectTransform.anchorMax;

        // Values start from the current anchors, so a mode other than Replace or Add leaves them
        // as they are. Add sums component-wise: anchorMin (0, 0) plus (0.1, 0) becomes (0.1, 0).
        switch(_modifierMode)
        {
            case EModificationMode.Replace:
            {
                newMinAnchor = _minAnchor;
                newMaxAnchor = _maxAnchor;
                break;
            }
            case EModificationMode.Add:
            {
                newMinAnchor += _minAnchor;
                newMaxAnchor += _maxAnchor;
                break;
            }
        }

        _rectTransform.anchorMin    = newMinAnchor;
        _rectTransform.anchorMax    = newMaxAnchor;
    }
}
