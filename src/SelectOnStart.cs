/*
 * Makes this object the EventSystem's selection at Start, and on destroy gives the selection back
 * to whatever was selected before.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectOnStart : MonoBehaviour
{
    private GameObject _previouslySelectedObject = null;

    private void Start()
    {
        EventSystem system = EventSystem.current;

        _previouslySelectedObject = system.currentSelectedGameObject;
        system.SetSelectedGameObject(gameObject);
    }

    private void OnDestroy()
    {
        EventSystem.current.SetSelectedGameObject(_previouslySelectedObject);
    }
}
