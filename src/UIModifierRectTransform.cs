/*
 * On a matching platform, replaces or offsets the sizeDelta and anchoredPosition of a
 * RectTransform, defaulting to this object's own.
 */
using UnityEngine;

public class UIModifierRectTransform : PlatformSpecificBehaviour
{
    [Header("Target")]
    [SerializeField]
    private RectTransform   _rectTransform;

    [Header("Settings")]
    [SerializeField]
    private EModificationMode   _modifierMode = EModificationMode.Replace;

    [SerializeField]
    private Vector2             _dimensions = Vector2.zero;

    [SerializeField]
    private Vector2             _position   = Vector2.zero;

    public override void Execute()
    {
        if(_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        Vector2     newDimensions    = _rectTransform.sizeDelta;
        Vector2     newPosition      = _rectTransform.anchoredPosition;

        // The base class triggers Execute only until the first success, so Add applies its offset
        // once: sizeDelta (200, 100) plus (20, 0) becomes (220, 100). Other mode values write the
        // current values back unchanged.
        switch (_modifierMode)
        {
            case EModificationMode.Replace:
            {
                newDimensions    = new Vector2(_dimensions.x, _dimensions.y);
                newPosition      = new Vector2(_position.x, _position.y);
                break;
            }
            case EModificationMode.Add:
            {
                newDimensions   += new Vector2(_dimensions.x, _dimensions.y);
                newPosition     += new Vector2(_position.x, _position.y);
                break;
            }
        }

        _rectTransform.sizeDelta        = newDimensions;
        _rectTransform.anchoredPosition = newPosition;
    }
}
