/*
 * On a matching platform, overwrites both fit modes of a ContentSizeFitter, either the assigned
 * one or this object's own, and does nothing when neither is present. There is no additive mode:
 * the serialized modes always replace the current ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIModifierContentSizeFitter : PlatformSpecificBehaviour
{
    [Header("Target")]
    [SerializeField]
    private ContentSizeFitter   _contentSizeFitter;

    [Header("Settings")]
    [SerializeField]
    private ContentSizeFitter.FitMode   _horizontalFitMode;

    [SerializeField]
    private ContentSizeFitter.FitMode   _verticalFitMode;

    public override void Execute()
    {
        if(_contentSizeFitter == null)
        {
            _contentSizeFitter = GetComponent<ContentSizeFitter>();
        }

        if(_contentSizeFitter != null)
        {
            _contentSizeFitter.horizontalFit    = _horizontalFitMode;
            _contentSizeFitter.verticalFit      = _verticalFitMode;
        }
    }
}
