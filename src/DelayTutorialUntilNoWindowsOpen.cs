/*
 * Postpones a tutorial section until the main canvas has no windows left open. On early entry it
 * calls AbortStart and waits for the window stack's OnLastWindowClosed event, then opens the
 * linked sequence and destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayTutorialUntilNoWindowsOpen : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;

    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;   
    }

    private void StartDelay()
    {
        _linkedSection.AbortStart();           
        UICanvas.GetCanvasWindowStack(ECanvasType.Main).OnLastWindowClosed += AppearAgain;
    }

    /// <summary>
    /// The closed window passed by the event is not used.
    /// </summary>
    private void AppearAgain(UIWindow window)
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }
    
    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;

        // Unsubscribes only while the main stack still exists.
        UIWindowStack rootStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        if (rootStack)
        {
            rootStack.OnLastWindowClosed -= AppearAgain;
        }
    }
}
