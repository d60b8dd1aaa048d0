/*
 * Runs coroutines on a shared host object that is created on first use and kept alive across scene
 * loads, so static code can start and stop coroutines without owning a MonoBehaviour.
 */
using System.Collections;
using UnityEngine;

using Peldedex.Logs;

public class CoroutineAssistant : MonoBehaviour
{
    static CoroutineAssistant _instance;

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    public static Coroutine AssistCoroutine(IEnumerator routine)
    {
        // The lookup uses Unity's null check, so a host that has been destroyed is replaced on the
        // next call.
        if (_instance == null)
        {
            _instance = new GameObject("CoroutineAssistant").AddComponent<CoroutineAssistant>();
        }

        return _instance.StartCoroutine(routine);
    }
    public static void StopAssistedCoroutine(Coroutine routine)
    {
        // Stopping never creates the host; if none exists, the call only logs a warning.
        if (_instance == null)
        {
            Log.PostWarning("Tried to stop a coroutine on the Coroutine Assistant, but the instance did not exist");
            return;
        }

        _instance.StopCoroutine(routine);
    }
}
