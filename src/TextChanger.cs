/*
 * Scales a TextMeshPro text's size and swaps its font for the dyslexia font according to the
 * settings. The size is scaled from the value the text had at Awake, and the font swap restores
 * the text's previous font when turned off. Current settings are applied in Start and again on
 * each settings event. They are also reapplied after every relocalisation by a Localize component
 * on the same object, because localisation can replace the font.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class TextChanger : MonoBehaviour
{
    [SerializeField]
    private AccessabilityFonts _accessabilityFonts;

    [SerializeField]
    private bool _shouldChangeFontSize = true;

    [SerializeField]
    private bool _shouldChangeFont = true;

    [SerializeField]
    private bool _updateLayout;

    private TMP_Text _currentText;
    private TMP_FontAsset _startingFont;
    private TMP_FontAsset _appliedDyslexiaFont;
    private bool _isDyslexiaFontApplied;
    /// <summary>
    /// Awake overwrites this with the text's own size. All scaling starts from this value, not the
    /// current size, so repeated changes don't compound.
    /// </summary>
    private float _startingFontSize = 24f;

    private Localize _linkedLocalize;

    private void Awake()
    {
        _currentText = GetComponent<TMP_Text>();
        _startingFont = _currentText.font;
        _startingFontSize = _currentText.fontSize;

        SettingsManager.OnFontSizeChanged += ChangedFontSize;
        SettingsManager.OnDyslexiaFontChanged += ChangedDyslexiaFont;

        if (TryGetComponent(out _linkedLocalize))
        {
            _linkedLocalize.OnLocalizeDone += ChangeText;
        }
    }

    private void Start()
    {
        ChangedFontSize(SettingsManager.FontSize);
        ChangedDyslexiaFont(SettingsManager.DyslexiaFont);
    }

    private void OnDestroy()
    {
        SettingsManager.OnFontSizeChanged -= ChangedFontSize;
        SettingsManager.OnDyslexiaFontChanged -= ChangedDyslexiaFont;

        if(_linkedLocalize != null)
        {
            _linkedLocalize.OnLocalizeDone -= ChangeText;
        }
    }

    private void ChangedDyslexiaFont(bool value)
    {
        // With the setting on, the font to restore is captured before swapping. With the setting
        // off, the starting font comes back only if this component applied the dyslexia font.
        if (_shouldChangeFont && value)
        {
            // A font set by localisation since the last swap becomes the font to restore.
            if (!_isDyslexiaFontApplied || _currentText.font != _appliedDyslexiaFont)
            {
                _startingFont = _currentText.font;
            }

            // The font is looked up on every call, so it follows the current language. For a
            // language without a font, GetDyslexiaFont returns null and null is assigned.
            _appliedDyslexiaFont = _accessabilityFonts.GetDyslexiaFont();
            _currentText.font = _appliedDyslexiaFont;
            _isDyslexiaFontApplied = true;
        }
        else if (_shouldChangeFont && _isDyslexiaFontApplied)
        {
            _currentText.font = _startingFont;
            _isDyslexiaFontApplied = false;
        }
    }

    private void ChangedFontSize(float value)
    {
        if (_shouldChangeFontSize)
        {
            // The setting is a percentage of the starting size, so 24 at 150 becomes 36.
            _currentText.fontSize = (_startingFontSize * (value / 100f));

            if (_updateLayout)
            {
                // Rebuilds the parent's layout immediately so that containers match the new text
                // size in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            }
        }
    }

    void ChangeText(Localize textLoc)
    {
        // Size is reapplied after every localisation. The font is reapplied only when the dyslexia
        // setting is on, so a normal font set by localisation is left alone.
        ChangedFontSize(SettingsManager.FontSize);
        if (SettingsManager.DyslexiaFont)
        {
            ChangedDyslexiaFont(SettingsManager.DyslexiaFont);
        }

    }
}
