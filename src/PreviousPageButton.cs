/*
 * Forwards each press of the UIButton on this object to the assigned book's PreviousPage,
 * subscribing once in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIButton))]
public class PreviousPageButton : MonoBehaviour
{
    [SerializeField] private UIBook _book = null;

    private void Start()
    {
        GetComponent<UIButton>().OnPressed += GoToPreviousPage;
    }

    private void GoToPreviousPage(UIButton discard)
    {
        _book.PreviousPage();
    }
}
