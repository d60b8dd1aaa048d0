/*
 * Pairs a getter and a setter for one alpha value, so callers can read it and then change it.
 */
using UnityEngine;

public interface IHaveMultipleFadeableSpriteRenderers
{
    public float GetAlpha();
    public void SetAlpha(float alpha);
}
