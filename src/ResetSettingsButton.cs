/*
 * On press, calls ResetToDefault on each listed object in list order, treating each object as
 * IAmResetable.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ResetSettingsButton : MonoBehaviour
{
    [SerializeField, RequireInterface(typeof(IAmResetable))] private List<UnityEngine.Object> _resetableOptions = new List<UnityEngine.Object>();

    private void Awake()
    {
        GetComponent<UIButton>().OnPressed += ResetSettings;
    }

    private void ResetSettings(UIButton button)
    {
        foreach (UnityEngine.Object option in _resetableOptions)
        {
            (option as IAmResetable).ResetToDefault();
        }
    }
}
