/*
 * While its section is active, turns off Dialogue System UIPanel selection monitoring and clears
 * the EventSystem selection so nothing stays selected. Leaving the section turns monitoring back
 * on.
 */
using PixelCrushers;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TutorialSection))]
public class TutorialPreventDialogueContinue : MonoBehaviour
{
    [HideInInspector][SerializeField] TutorialSection _linkedSection = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += DisableDialogueContinue;
        _linkedSection.OnSectionLeft += EnableDialogueContinue;
    }

    private void DisableDialogueContinue()
    {
        UIPanel.monitorSelection = false;
        // The selection is cleared now and once more a frame later, in case something reselects it
        // during the current frame.
        EventSystem.current.SetSelectedGameObject(null);

        StartCoroutine(DelayedDisableContinueAgain());
    }

    private IEnumerator DelayedDisableContinueAgain()
    {
        yield return null;
        EventSystem.current.SetSelectedGameObject(null);
    }

    private void EnableDialogueContinue()
    {
        UIPanel.monitorSelection = true;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= DisableDialogueContinue;
        _linkedSection.OnSectionLeft -= EnableDialogueContinue;
    }
}
