/*
 * Holds what all tutorial sequences share: blackout objects, the pop-up asset, the front sorting
 * layer and order, and the camera controller. It opens and closes the tutorial pop-up window for
 * sequences and starts a child sequence by its segment. It also saves and restores the progress of
 * every listed child sequence by its list position.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class TutorialSequenceSharedParameters : MonoBehaviour
{
    [SerializeField] private GameObject _blackoutCanvas = null;
    [SerializeField] private GameObject _blackoutSprite = null;

    [SerializeField] private AssetReferenceGameObject _tutorialPopUpAsset = null;

    [SerializeField] private CameraController _cameraController = null;

    [SerializeField] private int _frontSentSortingOrder = 10;
    [SerializeField] private string _frontSentSortingLayer = "MiniGameOverlay";

    [SerializeField] private List<TutorialSequence> _childSequences = new();

    public delegate void TutorialOpenedEvent();
    public event TutorialOpenedEvent OnTutorialOpened;

    public void SetBlackoutCanvasActive(bool active)
    {
        _blackoutCanvas.SetActive(active);
    }

    public void SetBlackoutSpriteActive(bool active)
    {
        _blackoutSprite.SetActive(active);
    }

    public void SendCanvasToFront(Canvas canvas)
    {
        // Override sorting lets this canvas use its own layer and order instead of inheriting its
        // parent canvas's sorting.
        canvas.overrideSorting = true;
        canvas.sortingOrder = _frontSentSortingOrder;
        canvas.sortingLayerName = _frontSentSortingLayer;
        canvas.additionalShaderChannels |= AdditionalCanvasShaderChannels.TexCoord1;
    }

    public void SendSpriteToFront(SpriteRenderer renderer)
    {
        renderer.sortingLayerName = _frontSentSortingLayer;
        renderer.sortingOrder = _frontSentSortingOrder;
    }

    public void OpenPopUpWindow(UIWindowStack.WindowStackEvent callback)
    {
        UIWindowStack tutorialCanvasWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);

        // If the tutorial window stack is busy, opening waits in a coroutine; otherwise the window
        // opens now and the callback receives it.
        if (tutorialCanvasWindowStack.HasOperation())
        {
            StartCoroutine(OpenPopUpWindowOnceStackReady(tutorialCanvasWindowStack, callback));
        }
        else
        {
            UIWindow.Open(_tutorialPopUpAsset, callback, ECanvasType.Tutorial, false);
        }
    }

    private IEnumerator OpenPopUpWindowOnceStackReady(UIWindowStack windowStack, UIWindowStack.WindowStackEvent callback)
    {
        yield return new WaitWhile(() => { return windowStack.HasOperation(); });
        // After the stack goes idle, the coroutine waits one more frame before opening.
        yield return null;
        UIWindow.Open(_tutorialPopUpAsset, callback, ECanvasType.Tutorial, false);
    }

    public void ClosePopUpWindow()
    {
        UIWindow.Back(ECanvasType.Tutorial);
    }

    public void SetCursorFreed(bool freed)
    {
        // The lock is registered under this component, so freeing and locking must be paired
        // through this same instance.
        if (freed)
            _cameraController.RegisterCameraControlLock(this);
        else
            _cameraController.UnregisterCameraControlLock(this);
    }

    public void StartTutorialSequenceAtIndex(PixelCrushers.CustomEnum.ETutorialSegment tutorialSegment, int index)
    {
        // Only the first child whose segment matches is opened; the event fires even when that
        // sequence was already completed and OpenAtIndex did nothing.
        foreach (TutorialSequence sequence in _childSequences)
        {
            if (sequence.GetRepresentedSegment() == tutorialSegment)
            {
                sequence.OpenAtIndex(index);
                OnTutorialOpened?.Invoke();
                return;
            }
        }

        this.PostWarning("Attempted to start tutorial sequence {0} at index {1}, but the represented segment was not found!", tutorialSegment, index);
    }

    #region Save/Load
    public void ApplyData(TutorialSaver.TutorialSequencesSave saveData)
    {
        foreach (TutorialSaver.TutorialSequenceData data in saveData.SequenceData)
        {
            // Saved entries address children by list position, so _childSequences must keep the
            // same order between RecordData and ApplyData.
            TutorialSequence sequence = _childSequences[data.SequenceIndex];

            if (data.Completed)
            {
                sequence.Completed = true;
            }
            else if (data.InProgress)
            {
                // Sequences saved as neither completed nor in progress are left untouched;
                // in-progress ones reopen at their saved section.
                StartCoroutine(OpenSequenceAtIndexOnceLoaded(sequence, data.SectionIndex));
            }
        }
    }

    private IEnumerator OpenSequenceAtIndexOnceLoaded(TutorialSequence sequence, int index)
    {
        CalendarActivatedSequence calendarSequence;
        // Any CalendarActivatedSequence component is destroyed before the sequence reopens from
        // the save.
        if (sequence.TryGetComponent(out calendarSequence))
            Destroy(calendarSequence);

        // Reopening waits until the loading screen has closed.
        yield return new WaitWhile(() => { return LoadingScreen.IsOpen; });

        sequence.OpenAtIndex(index);
    }

    public TutorialSaver.TutorialSequencesSave RecordData()
    {
        TutorialSaver.TutorialSequencesSave save = new();

        for (int i = 0; i < _childSequences.Count; ++i)
        {
            TutorialSequence sequence = _childSequences[i];

            TutorialSaver.TutorialSequenceData data = new();
            data.SequenceIndex = i;
            // A not-started sequence saves section -1 and a completed one saves its section count,
            // matching what CurrentSection holds.
            data.SectionIndex = sequence.CurrentSection;
            data.Completed = sequence.Completed;
            data.InProgress = sequence.InProgress;

            save.SequenceData.Add(data);
        }

        return save;
    }
    #endregion
}
