using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialUnlockCursor : MonoBehaviour
{
    [HideInInspector, SerializeField] private TutorialSection _linkedSection = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += UnlockCursor;
        _linkedSection.OnSectionLeft += LockCursor;
    }

    void UnlockCursor()
    {
        // Freeing the cursor registers the camera lock, so the camera stops following the pointer
        // while the section runs; leaving the section releases it.
        _linkedSection.SetCursorFreed(true);
    }

    void LockCursor()
    {
        _linkedSection.SetCursorFreed(false);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= UnlockCursor;
        _linkedSection.OnSectionLeft -= LockCursor;
    }
}
