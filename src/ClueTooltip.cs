/*
 * Shows a second ClueUI as a hover tooltip over a parent clue. It is refilled whenever the parent
 * is set up and is toggled by pointer enter and exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClueTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private ClueUI _tooltipUi;
    [SerializeField] private ClueUI _parentClueUi;

    private void Awake()
    {
        _parentClueUi.OnSetupComplete += SetupTooltip;
    }

    private void SetupTooltip(ClueData data)
    {
        // ClueUI.Setup activates its object, so the earlier state is restored to keep a hidden
        // tooltip hidden.
        bool wasActive = _tooltipUi.gameObject.activeSelf;
        _tooltipUi.Setup(data);
        _tooltipUi.gameObject.SetActive(wasActive);
    }

    private void OnDestroy()
    {
        _parentClueUi.OnSetupComplete -= SetupTooltip;
    }

    public void OnDisable()
    {
        _tooltipUi.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _tooltipUi.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _tooltipUi.gameObject.SetActive(false);
    }
}
