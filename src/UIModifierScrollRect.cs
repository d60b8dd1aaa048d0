/*
 * On a matching platform, switches a ScrollRect on or off, using the assigned one or this object's
 * own; if neither exists nothing happens.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIModifierScrollRect : PlatformSpecificBehaviour
{
    [Header("Target")]
    [SerializeField]
    private ScrollRect  _scrollRect;

    [Header("Settings")]
    [SerializeField]
    private bool        _enabled;

    public override void Execute()
    {
        if(_scrollRect == null)
        {
            _scrollRect = GetComponent<ScrollRect>();
        }

        if(_scrollRect != null)
        {
            _scrollRect.enabled = _enabled;
        }
    }
}
