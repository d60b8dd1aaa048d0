/*
 * Base for components that run a one-time Execute action when the detected platform is in the
 * serialized _executeOnPlatform mask. Detection is tried from OnEnable and again from Start once
 * SteamManager reports initialization. A successful run sets _executed so later enables do
 * nothing, while a non-matching check leaves it false and is tried again.
 */
using UnityEngine;
using Steamworks;
using System.Collections;

public class PlatformSpecificBehaviour : MonoBehaviour
{
    [Header("Platform")]
    [SerializeField]
    private EPlatform       _executeOnPlatform;

    private bool            _executed;

    private EPlatform       _activePlatform
    {
        get
        {
            if(!SteamAPI.Init())
            {
                return EPlatform.PC;
            }

            if(SteamUtils.IsSteamRunningOnSteamDeck())
            {
                return EPlatform.SteamDeck;
            }

            return EPlatform.PC;
        }
    }

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => SteamManager.Initialized);

        if (!_executed)
        {
            TryExecute();
        }
    }

    private void OnEnable()
    {
        if (!_executed)
        {
            TryExecute();
        }
    }

    private void TryExecute()
    {
        // HasFlag tests bits, so one serialized value can name several platforms at once.
        if (_executeOnPlatform.HasFlag(_activePlatform))
        {
            Execute();
            _executed = true;
        }
    }

    public virtual void Execute()
    {
    }
}
