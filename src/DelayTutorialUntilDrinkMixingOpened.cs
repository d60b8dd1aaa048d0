/*
 * Postpones a tutorial section until the recipe menu appears. On early entry it calls AbortStart
 * and listens to OnWindowOpened on the main canvas's window stack. Once a window carrying a
 * RecipeMenu component opens, it opens the linked sequence and destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class DelayTutorialUntilDrinkMixingOpened : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    private void Awake()
    {
        _linkedSection.OnSectionEarlyEntered += StartDelay;
    }

    private void StartDelay()
    {
        _linkedSection.AbortStart();
        UICanvas.GetCanvasWindowStack(ECanvasType.Main).OnWindowOpened += VerifyCorrectWindowOpened;
    }

    private void VerifyCorrectWindowOpened(UIWindow window)
    {
        // Other windows are ignored, and the listener stays in place until a recipe menu opens.
        if (window.TryGetComponent<RecipeMenu>(out _))
        {
            OpenAfterDelay();
        }
    }

    private void OpenAfterDelay()
    {
        _linkedSection.LinkedSequence.Open();
        Destroy(this);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEarlyEntered -= StartDelay;

        UIWindowStack rootStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        // The Unity object check skips the unsubscribe when the main stack is missing or already
        // destroyed.
        if (rootStack)
        {
            rootStack.OnWindowOpened -= VerifyCorrectWindowOpened;
        }
    }
}
