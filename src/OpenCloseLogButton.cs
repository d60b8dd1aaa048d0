/*
 * Toggles a log panel. Each press flips the open flag and swaps which of the two images shows. It
 * then plays the TweenAnchor forward when opening and backward when closing.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton), typeof(TweenAnchor))]
public class OpenCloseLogButton : MonoBehaviour
{
    [SerializeField]
    private GameObject _openImage;

    [SerializeField]
    private GameObject _closeImage;

    private bool _open;
    private TweenAnchor _pivot;

    private void Awake()
    {
        GetComponent<UIButton>().OnPressed += LogButtonPressed;
        _pivot = GetComponent<TweenAnchor>();
    }


    private void LogButtonPressed(UIButton button)
    {
        _open = !_open;
        // The open image shows while closed, and the close image while open.
        _openImage.SetActive(!_open);
        _closeImage.SetActive(_open);

        if (_open)
        {
            _pivot.Play();
        }
        else
        {
            _pivot.Reverse();
        }
    }
}
