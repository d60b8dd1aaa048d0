/*
 * Gives an optional background image a white colour and optional text a black colour while light
 * mode is on. When light mode is off, both return to the colours they had at Awake. The current
 * setting is applied in Start and again on every light mode change event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LightModeAccessability : MonoBehaviour
{
    [SerializeField]
    private Image _background;

    [SerializeField]
    private TMP_Text _text;

    /// <summary>
    /// These defaults are never applied when the component is missing, because every use checks it
    /// for null first.
    /// </summary>
    private Color _backgroundStartingColour = Color.white;
    private Color _textStartingColour = Color.white;

    private void Awake()
    {
        SettingsManager.OnLightModeChanged += ChangedLightMode;

        // Colours are captured in Awake, before Start applies light mode, so the restored colours
        // are the ones set on the components, not the light-mode ones.
        if (_background != null)
        {
            _backgroundStartingColour = _background.color;
        }

        if (_text != null)
        {
            _textStartingColour = _text.color;
        }
    }

    private void Start()
    {
        ChangedLightMode(SettingsManager.LightMode);
    }

    private void OnDestroy()
    {
        SettingsManager.OnLightModeChanged -= ChangedLightMode;
    }

    private void ChangedLightMode(bool value)
    {
        if (value)
        {
            if (_background != null)
            {
                _background.color = Color.white;
            }

            if (_text != null)
            {
                _text.color = Color.black;
            }
        }
        else
        {
            if (_background != null)
            {
                _background.color = _backgroundStartingColour;
            }

            if (_text != null)
            {
                _text.color = _textStartingColour;
            }
        }
    }

}
