/*
 * On Awake, assigns _layerName as the sorting layer of every SpriteRenderer on this object and its
 * children, and exposes the distance Parallax divides by.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParallaxLayerEditorHelper))]
public class ParallaxLayer : MonoBehaviour
{
    [SerializeField] private float _distance = 1f;
    public float Distance { get { return _distance; } }
    [SerializeField] private string _layerName;

    //--------------------------------------
    // Methods
    //--------------------------------------
    #region Methods

    private void Awake()
    {
        SetAllSpriteSortingLayers();
    }

    /// <summary>
    /// Public, so it can be run again outside Awake.
    /// </summary>
    public void SetAllSpriteSortingLayers()
    {
        var layers = new List<SortingLayer>(SortingLayer.layers);
        var layer = layers.Find(ly => ly.name == _layerName);

        var sprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());

        foreach (var sprite in sprites)
        {
            sprite.sortingLayerName = _layerName;
        }
    }

    #endregion
}
