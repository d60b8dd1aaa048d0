/*
 * On a matching platform, replaces or offsets the aspectRatio of an AspectRatioFitter, using this
 * object's own when none is assigned; without one nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIModifierAspectRatioFitter : PlatformSpecificBehaviour
{
    [Header("Target")]
    [SerializeField]
    private AspectRatioFitter   _aspectRatioFitter;

    [Header("Settings")]
    [SerializeField]
    private EModificationMode   _modifierMode;

    [SerializeField]
    private float               _aspectRatio;

    public override void Execute()
    {
        if(_aspectRatioFitter == null)
        {
            _aspectRatioFitter = GetComponent<AspectRatioFitter>();
        }

        if(_aspectRatioFitter != null)
        {
            float   newAspectRatio = _aspectRatioFitter.aspectRatio;

            // Add offsets the current ratio, so 1.5 plus 0.25 gives 1.75; any other mode writes
            // back the unchanged value.
            switch(_modifierMode)
            {
                case EModificationMode.Replace:
                {
                    newAspectRatio = _aspectRatio;
                    break;
                }
                case EModificationMode.Add:
                {
                    newAspectRatio += _aspectRatio;
                    break;
                }
            }

            _aspectRatioFitter.aspectRatio = newAspectRatio;
        }
    }
}
