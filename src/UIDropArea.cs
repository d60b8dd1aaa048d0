/*
 * Adopts a dropped RectTransform as a child when its position lies inside this rect; otherwise it
 * only reports the miss.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIDropArea : MonoBehaviour
{
    [SerializeField] private UnityEvent<RectTransform> _onAttached = null;
    [SerializeField] private UnityEvent<RectTransform> _onNotAttached = null;

    public UnityEvent<RectTransform> OnAttached
    {
        get
        {
            return _onAttached;
        }
    }

    public void AttachIfInArea(RectTransform rectTransform)
    {
        // The item's position is used as the screen point, with no camera given.
        if (RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, rectTransform.position))
        {
            rectTransform.SetParent(transform);
            _onAttached?.Invoke(rectTransform);
        }
        else
        {
            _onNotAttached?.Invoke(rectTransform);
        }
    }
}
