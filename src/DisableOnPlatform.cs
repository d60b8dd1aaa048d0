/*
 * Deactivates its GameObject once the running platform matches the configured platform mask.
 */
using UnityEngine;

public class DisableOnPlatform : PlatformSpecificBehaviour
{
    public override void Execute()
    {
        gameObject.SetActive(false);
    }
}
