/*
 * Shows the ornament only while the pin is inactive, checked after a short delay (0.02 seconds by
 * default) on start and again whenever a drag ends.
 */
using System.Collections;
using UnityEngine;

public class ClueOrnament : MonoBehaviour
{
    [SerializeField] private float _activationDelay = 0.02f;
    [SerializeField] private GameObject _pin;
    [SerializeField] private GameObject _ornament;

    private void Start()
    {
        SetOrnamentActiveAfterDrag();
    }

    public void SetOrnamentActiveAfterDrag()
    {
        CoroutineAssistant.AssistCoroutine(SetOrnamentActive());
    }

    private IEnumerator SetOrnamentActive()
    {
        yield return new WaitForSeconds(_activationDelay);
        _ornament.SetActive(!_pin.activeSelf);
    }
}
