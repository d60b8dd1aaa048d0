/*
 * Tints the required SpriteRenderer with one of two inspector colours, chosen by a boolean.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class ToggleColour : MonoBehaviour
{
    // Cached
    private SpriteRenderer _sprite;

    [SerializeField] Color _falseColor = Color.grey;
    [SerializeField] Color _trueColor = Color.grey;



    void Awake()
    {
        // The renderer is cached here, so UpdateColour must not run before this object has awoken.
        _sprite = GetComponent<SpriteRenderer>();
    }

    public void UpdateColour(bool toggle)
    {
        _sprite.color = toggle ? _trueColor : _falseColor;
    }
}
