using UnityEngine;

/// <summary>
/// These static classes can't have inspector events so we use this class as a middleman
/// between the UI and loading screen methods.
/// </summary>
public class LoadingScreenMethods : MonoBehaviour
{
    /// <summary>
    /// This component passes itself as the owner, so CloseLoadingScreen releases only the hold that
    /// its own OpenLoadingScreen added.
    /// </summary>
    public void OpenLoadingScreen()
    {
        LoadingScreen.Open(this);
    }

    public void CloseLoadingScreen()
    {
        LoadingScreen.Close(this);
    }

    public void UpdateLoadingScreenProgress(float progress)
    {
        LoadingScreen.SetLoadingBarProgress(progress);
    }
    
    public void UseNightVersionLoadingscreen(bool nightVersion)
    {
        LoadingScreen.UseNightVersion(nightVersion);
    }
}
