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
        // SetCursorFreed(false) unregisters the camera lock, which is what unlocks the cursor
        // here.
        _linkedSection.SetCursorFreed(false);
    }

    void LockCursor()
    {
        _linkedSection.SetCursorFreed(true);
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= UnlockCursor;
        _linkedSection.OnSectionLeft -= LockCursor;
    }
}
