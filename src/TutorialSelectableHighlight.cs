/*
 * Swaps a selectable's default material for a highlight material while its section is active, and
 * can also lift its sprite above the tutorial blackout. A coroutine captures the original material
 * by waiting until the selectable reports a default that is not the highlight material. The
 * sprite's sorting layer and order are saved on each entry and written back on leave.
 */
using Peldedex.Logs;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialSelectableHighlight : MonoBehaviour
{
    [SerializeField] private SwapMaterialOnSelected _selectableToHighlight = null;
    [SerializeField] private Material _highlightMaterial = null;
    [SerializeField] private bool _shouldBringToFront = true;

    [HideInInspector][SerializeField] private TutorialSection _linkedSection = null;
    private Material _baseMaterial;
    /// <summary>
    /// Both stay -1 until ActivateHighlight has run on a selectable that has a SpriteRenderer.
    /// </summary>
    private int _originalLayerOrder = -1;
    private int _originalSortingLayer = -1;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += ActivateHighlight;
        _linkedSection.OnSectionLeft += DisableHighlight;

        // The subscriptions made above are removed by OnDestroy when this component destroys
        // itself.
        if (_selectableToHighlight == null)
        {
            this.PostWarning("No linked selectable to highlight on {0}!", gameObject.name);
            Destroy(this);
            return;
        }

        StartCoroutine(WaitForBaseMaterial());
    }

    private IEnumerator WaitForBaseMaterial()
    {
        // Skipping the highlight material keeps the coroutine from capturing it as the base when
        // the section is already active.
        yield return new WaitUntil(() => _selectableToHighlight.DefaultMaterial != null
            && _selectableToHighlight.DefaultMaterial != _highlightMaterial);
        _baseMaterial = _selectableToHighlight.DefaultMaterial;
    }

    private void ActivateHighlight()
    {
        // The base is taken here too, in case the section opens before the coroutine captured it.
        if (_baseMaterial == null && _selectableToHighlight.DefaultMaterial != _highlightMaterial)
        {
            _baseMaterial = _selectableToHighlight.DefaultMaterial;
        }

        _selectableToHighlight.DefaultMaterial = _highlightMaterial;

        if (_selectableToHighlight.TryGetComponent(out SpriteRenderer sprite))
        {
            // Saved before the sprite may be moved to the front, so DisableHighlight can restore
            // them.
            _originalSortingLayer = sprite.sortingLayerID;
            _originalLayerOrder = sprite.sortingOrder;
            if (_shouldBringToFront)
            {
                _linkedSection.SendSpriteToFront(sprite);
            }
        }
    }

    private void DisableHighlight()
    {
        // Before any base is captured there is nothing to restore.
        if (_baseMaterial != null)
        {
            _selectableToHighlight.DefaultMaterial = _baseMaterial;
        }

        if (_selectableToHighlight.TryGetComponent(out SpriteRenderer sprite))
        {
            sprite.sortingLayerID = _originalSortingLayer;
            sprite.sortingOrder = _originalLayerOrder;
        }
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= ActivateHighlight;
        _linkedSection.OnSectionLeft -= DisableHighlight;
    }
}
