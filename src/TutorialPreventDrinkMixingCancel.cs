/*
 * On entering its section, finds the object named _bridgedObjectName through the
 * StringAccessibleObjectBridge under _minigameGenerator and makes its button non-interactable. A
 * missing object, or one without a UIButton, only posts a warning.
 */
using Peldedex.Logs;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialPreventDrinkMixingCancel : MonoBehaviour
{
    [SerializeField] private MiniGameGenerator _minigameGenerator = null;
    [SerializeField] private string _bridgedObjectName = string.Empty;

    [HideInInspector][SerializeField] private TutorialSection _linkedSection = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += DisableButton;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= DisableButton;
    }

    private void DisableButton()
    {
        // GetComponentInChildren searches the generator and its active children and must find a
        // bridge, or this line throws.
        GameObject bridgedObject = _minigameGenerator.GetComponentInChildren<StringAccessibleObjectBridge>().GetObjectByIdentifier(_bridgedObjectName);
        if (bridgedObject == null || !bridgedObject.TryGetComponent(out UIButton button))
        {
            this.PostWarning("No appropriate object with name {0} found in StringAccessibleObjectBridge!", _bridgedObjectName);
            return;
        }

        button.Button.interactable = false;
    }
}
