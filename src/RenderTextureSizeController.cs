/*
 * Resizes a render texture to the screen size each time ScreenSizeChangeTracker reports one.
 * Subscribing in Awake catches the tracker's first report from Start.
 */
using UnityEngine;

[RequireComponent(typeof(ScreenSizeChangeTracker))]
public class RenderTextureSizeController : MonoBehaviour
{
    //--------------------------------------
    // Initialization
    //--------------------------------------

    [SerializeField] private RenderTexture _textureToControl;

    //--------------------------------------
    // Methods
    //--------------------------------------
    #region Methods

    private void Awake()
    {
        GetComponent<ScreenSizeChangeTracker>().OnScreenSizeChanged += RebuildTexture;
    }

    private void RebuildTexture(int width, int height)
    {
        // The texture is released first because a RenderTexture that is already created cannot
        // have its size changed.
        _textureToControl.Release();
        _textureToControl.width = width;
        _textureToControl.height = height;
    }

    #endregion
}
