/*
 * Forwards each press of the UIButton on this object to the assigned book's NextPage, subscribing
 * once in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIButton))]
public class NextPageButton : MonoBehaviour
{
    [SerializeField] private UIBook _book = null;

    private void Start()
    {
        GetComponent<UIButton>().OnPressed += GoToNextPage;
    }

    private void GoToNextPage(UIButton discard)
    {
        _book.NextPage();
    }
}
