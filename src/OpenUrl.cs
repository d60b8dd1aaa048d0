/*
 * Opens a URL either in the Steam overlay browser or through Application.OpenURL, chosen by a
 * serialized flag.
 */
using UnityEngine;
using Steamworks;

public class OpenUrl : MonoBehaviour
{
    [SerializeField] bool _isSteamUrl;

    public void CallUrl(string url)
    {
        if(_isSteamUrl)
        {
            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        else
        {
            Application.OpenURL(url);
        }

    }
}
