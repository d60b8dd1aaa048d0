/*
 * Shows a text label that follows the mouse cursor. Start hides it and caches its RectTransform,
 * Open activates it and sets the text, and while it is active Update moves it each frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseHoverTooltip : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _text;

    [SerializeField]
    private Vector2 _mouseOffset = new Vector2(0, 50f);

    private RectTransform _rectTransform;

    // Start is called before the first frame update
    void Start()
    {
        Close();
        _rectTransform = (transform) as RectTransform;
    }

    public void Open(string text)
    {
        gameObject.SetActive(true);
        _text.text = text;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        _rectTransform.position = Mouse.current.position.ReadValue();
        // Example: a cursor at (400, 300) with the default offset places the label at (400, 350).
        _rectTransform.position += (Vector3) _mouseOffset;
    }
}
