/*
 * Keeps a PolygonCollider2D matched to the physics shape of whatever sprite the SpriteRenderer
 * shows, rebuilding it at Start and on any frame where the sprite reference has changed.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer), typeof(PolygonCollider2D))]
public class GenerateColliderForSpriteRenderer : MonoBehaviour
{
    private PolygonCollider2D _collider;
    private SpriteRenderer _renderer;

    private Sprite _cachedSpriteReference;

    private void Awake()
    {
        _collider = GetComponent<PolygonCollider2D>();
        _renderer = GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        UpdateNewSprite();
    }

    private void UpdateNewSprite()
    {
        GenerateCollider();
        
        // The sprite is cached after the rebuild, so the Update check sees no change until the
        // renderer gets a different sprite.
        _cachedSpriteReference = _renderer.sprite;
    }
    
    private void Update()
    {
        if (_cachedSpriteReference != _renderer.sprite)
        {
            UpdateNewSprite();
        }
    }
    
    public void GenerateCollider()
    {
        // The collider stays disabled while its paths are rewritten, and stays disabled with no
        // paths when there is no sprite.
        _collider.enabled = false;

        if (_renderer.sprite == null)
        {
            _collider.pathCount = 0;
            return;
        }

        List<Vector2> inputPoints = new List<Vector2>();
        List<Vector2> simplifiedPoints = new List<Vector2>();
        int pathCount = _renderer.sprite.GetPhysicsShapeCount();

        _collider.pathCount = pathCount;
        for (int pathIndex = 0; pathIndex < pathCount; ++pathIndex)
        {
            inputPoints.Clear();
            _renderer.sprite.GetPhysicsShape(pathIndex, inputPoints);

            // Each physics shape path is thinned with a tolerance of 0.05 units before it becomes
            // a collider path.
            LineUtility.Simplify(inputPoints, 0.05f, simplifiedPoints);
            _collider.SetPath(pathIndex, simplifiedPoints);
        }
        _collider.enabled = true;
    }

}
