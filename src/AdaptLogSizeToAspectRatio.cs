/*
 * Resizes this UI element's height to track another RectTransform's height, checking once per
 * cooldown interval rather than every frame. When the watched height has changed, the new height
 * is the starting height plus the absolute gap between the watched height and the reference size,
 * times the ratio. For example, with reference 331.2, watched height 431.2 and ratio -2, the gap
 * is 100, so the height becomes the starting height minus 200.
 */
using UnityEngine;

public class AdaptLogSizeToAspectRatio : MonoBehaviour
{
    [SerializeField] 
    private RectTransform _matchTransform;
    [SerializeField] 
    private RectTransform _selfTransform;
    [SerializeField] 
    private float _referenceSize = 331.2f;
    
    [SerializeField] 
    private float _sizeChangeRatio = -2f; 

    [SerializeField]
    private float _checkCooldown = 1f;
    private float _cooldown = 0f;
    
    private float _referenceYSize = 0f;
    private float _lastSeenRectSize = 0f;
    
    private void Awake()
    {
        _referenceYSize = _selfTransform.sizeDelta.y;
        // NaN never compares as approximately equal, so the first check always applies a resize.
        _lastSeenRectSize = float.NaN;
    }
    
    void Update()
    {
        _cooldown -= Time.deltaTime;
        
        if (_cooldown < 0f)
        {
            // Adding the interval instead of resetting to it carries any frame overshoot into the
            // next wait; since the cooldown starts at 0, the first check runs on the first Update.
            _cooldown += _checkCooldown;
            
            float sizeTest = _matchTransform.rect.size.y;
            if (Mathf.Approximately(_lastSeenRectSize, sizeTest))
                return;
                
            _lastSeenRectSize = sizeTest;
            
            _selfTransform.sizeDelta = new Vector2(_selfTransform.sizeDelta.x, _referenceYSize + (Mathf.Abs(_matchTransform.rect.size.y - _referenceSize) * _sizeChangeRatio));
        }
    }
}
