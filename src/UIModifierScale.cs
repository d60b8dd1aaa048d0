/*
 * On a matching platform, multiplies local scale once by _scaleFactor; 0.8 shrinks it to 80%.
 */
using UnityEngine;

public class UIModifierScale : PlatformSpecificBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private float   _scaleFactor = 1f;

    public override void Execute()
    {
        transform.localScale *= _scaleFactor;
    }
}
