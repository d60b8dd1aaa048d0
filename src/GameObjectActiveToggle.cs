/*
 * Shows one of two objects and hides the other, depending on the boolean it is given.
 */
using UnityEngine;

public class GameObjectActiveToggle : MonoBehaviour
{
    [SerializeField] GameObject _activeWhenTrue;
    [SerializeField] GameObject _activeWhenFalse;

    public void Activate(bool state)
    {
        _activeWhenTrue.SetActive(state);
        _activeWhenFalse.SetActive(!state);
    }
}
