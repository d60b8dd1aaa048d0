/*
 * While this object exists, the tutorial canvas is hidden, and the blackout canvas is hidden with
 * its raycaster turned off. Awake does this hiding and subscribes to the tutorial-opened event, so
 * the blackout removal runs again each time a tutorial opens. OnDestroy undoes both steps in the
 * same order. It restores the blackout only if this component hid it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HideTutorialWhileOpen : MonoBehaviour
{
    /// <summary>
    /// Set only when an active blackout stack with a canvas group was hidden here, so OnDestroy
    /// shows the blackout again only in that case.
    /// </summary>
    private bool _wasOpen = false;
    private TutorialSequenceSharedParameters _tutorialSharedParamaters = null;

    private void Awake()
    {
        // If the scene has no shared parameters object, nothing is subscribed, and only the Awake
        // pass removes the blackout.
        _tutorialSharedParamaters = FindObjectOfType<TutorialSequenceSharedParameters>();

        if (_tutorialSharedParamaters != null)
        {
            _tutorialSharedParamaters.OnTutorialOpened += HasOpenedTutorial;
        }

        UIWindowStack tutorialStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);

        if (tutorialStack && tutorialStack.TryGetComponent(out UICanvasGroup tutorialCanvasGroup))
        {
            tutorialCanvasGroup.HideCanvas();
        }

        RemoveBlackout();
    }

    private void RemoveBlackout()
    {
        UIWindowStack blackoutStack = UICanvas.GetCanvasWindowStack(ECanvasType.Blackout);

        // A missing or inactive blackout stack is left alone and leaves _wasOpen unchanged.
        if (blackoutStack && blackoutStack.isActiveAndEnabled)
        {
            if (blackoutStack.TryGetComponent(out UICanvasGroup blackoutCanvasGroup))
            {
                _wasOpen = true;
                StartCoroutine(SetRaycasterDisabledAfterHide(blackoutCanvasGroup, blackoutStack));
            }
        }
    }

    private void HasOpenedTutorial()
    {
        RemoveBlackout();
    }

    private IEnumerator SetRaycasterDisabledAfterHide(UICanvasGroup blackoutCanvasGroup, UIWindowStack blackoutStack)
    {
        // The raycaster is turned off only after the hide coroutine ends, so the blackout keeps
        // blocking input while it is being hidden.
        yield return blackoutCanvasGroup.HideCanvasEnumerator();

        if (blackoutStack.TryGetComponent(out GraphicRaycaster blackoutRaycaster))
        {
            blackoutRaycaster.enabled = false;
        }
    }

    private void OnDestroy()
    {
        if (_tutorialSharedParamaters != null)
        {
            _tutorialSharedParamaters.OnTutorialOpened -= HasOpenedTutorial;
        }

        UIWindowStack tutorialStack = UICanvas.GetCanvasWindowStack(ECanvasType.Tutorial);

        if (tutorialStack && tutorialStack.TryGetComponent(out UICanvasGroup tutorialCanvasGroup))
        {
            tutorialCanvasGroup.ShowCanvas();
        }

        UIWindowStack blackoutStack = UICanvas.GetCanvasWindowStack(ECanvasType.Blackout);

        if (blackoutStack && _wasOpen && blackoutStack.TryGetComponent(out UICanvasGroup blackoutCanvasGroup))
        {
            blackoutCanvasGroup.ShowCanvas();

            if (blackoutStack.TryGetComponent(out GraphicRaycaster blackoutRaycaster))
            {
                blackoutRaycaster.enabled = true;
            }
        }
    }
}
