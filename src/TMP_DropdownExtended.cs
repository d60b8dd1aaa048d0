/*
 * Adds opened and closed events to TextMeshPro's dropdown by overriding the methods that build and
 * tear down its option list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class TMP_DropdownExtended : TMP_Dropdown
{
    public UnityEvent OnDropdownClosed;
    public UnityEvent OnDropdownOpened;

    protected override GameObject CreateDropdownList(GameObject template)
    {
        // Opened fires before the base builds the list. Closed fires only after the base has
        // handled the list's destruction.
        OnDropdownOpened?.Invoke();

        return base.CreateDropdownList(template);
    }

    protected override void DestroyDropdownList(GameObject dropdownList)
    {
        base.DestroyDropdownList(dropdownList);

        OnDropdownClosed?.Invoke();
    }
}
