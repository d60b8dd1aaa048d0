/*
 * Sends the dialogue to the Serve node on press, and is enabled when the dialogue helper reports a
 * serve option.
 */
using PixelCrushers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class ServeButton : MonoBehaviour
{
    [SerializeField]
    private Selectable _disabledTooltip;

    private UIButton _button;

    private void Awake()
    {
        DialogueEntryHelper.OnHasServeOption += EnableServeOption;
        _button = GetComponent<UIButton>();
        _button.OnPressed += GoToServe;
        // Starts disabled; if a drink was already given, this also enables the tooltip.
        EnableServeOption(false);
    }

    private void OnDestroy()
    {
        DialogueEntryHelper.OnHasServeOption -= EnableServeOption;
        _button.OnPressed -= GoToServe;
    }

    private void EnableServeOption(bool hasOption)
    {
        // Once a drink has been given, the reported option is overridden. Serving stays disabled
        // and the tooltip Selectable becomes interactable instead.
        if (DialogueStarter.HasGivenDrink())
        {
            _disabledTooltip.interactable = true;
            hasOption = false;
        }
        else
        {
            _disabledTooltip.interactable = false;
        }

        _button.Interactable = hasOption;
    }

    private void GoToServe(UIButton button)
    {
        DialogueStarter.GoToNode(CustomEnum.ENodeType.Serve);
    }
}
