/*
 * Shows or hides one object whenever the toggle changes; the object's initial state is left as is
 * until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleableCategory : MonoBehaviour
{
    [SerializeField]
    private GameObject _objectToToggle;
    [SerializeField]
    private Toggle _toggle;

    private void Awake()
    {
        _toggle.onValueChanged.AddListener(OnToggled);
    }

    private void OnToggled(bool isOn)
    {
        _objectToToggle.SetActive(isOn);
    }
}
