/*
 * Swaps a SpriteRenderer's material between two inspector choices based on a boolean.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class ToggleMaterial : MonoBehaviour
{
    [SerializeField] Material _trueMaterial;
    [SerializeField] Material _falseMaterial;

    private SpriteRenderer _target;

    void Start()
    {
        _target = GetComponent<SpriteRenderer>();

        // An empty false slot falls back to the renderer's starting material. Toggle must not run
        // before Start has cached the renderer.
        if (_falseMaterial == null)
            _falseMaterial = _target.material;
    }

    public void Toggle(bool value)
    {
        _target.material = value ? _trueMaterial  : _falseMaterial;
    }
}
