/*
 * Raises a static flag once Unity begins quitting, readable anywhere through IsInShutdown.
 */
using UnityEngine;

public class ApplicationState : MonoBehaviour
{
    static bool _isInShutdown = false;
    public static bool IsInShutdown => _isInShutdown;

    private void OnApplicationQuit()
    {
        _isInShutdown = true;
    }
}
