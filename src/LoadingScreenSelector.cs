using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This is added last because sometimes the object are initialized after the prev one is deactivated.
public class LoadingScreenSelector : MonoBehaviour
{
    public void EnableSelectors(bool enable)
    {
        StartCoroutine(InternalEnableSelectors(enable));
    }

    IEnumerator InternalEnableSelectors(bool enable)
    {
        // Waits one frame so that selectors enabled during this frame are found too.
        yield return null;

        List<MouseGameObjectSelector> selectors =
            new List<MouseGameObjectSelector>(FindObjectsByType<MouseGameObjectSelector>(FindObjectsSortMode.None));

        foreach (MouseGameObjectSelector selector in selectors)
        {
            selector.HandleUIObstruction(enable);
        }
    }
}
