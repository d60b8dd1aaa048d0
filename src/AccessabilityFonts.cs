/*
 * Asset that holds a dyslexia font for English, Japanese and Korean and returns the one matching
 * the localisation manager's current language code.
 */
using TMPro;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Accessability/Fonts")]

public class AccessabilityFonts : ScriptableObject
{
    public const string ENGLISH_LANGUAGE_CODE = "en";
    public const string JAPANESE_LANGUAGE_CODE = "ja";
    public const string KOREAN_LANGUAGE_CODE = "ko";
    public const string CHINESE_LANGUAGE_CODE = "zh";

    [SerializeField] TMP_FontAsset _dyslexiaFontEN;
    [SerializeField] TMP_FontAsset _dyslexiaFontJA;
    [SerializeField] TMP_FontAsset _dyslexiaFontKO;

    /// <summary>
    /// Compares the current I2 language code against the three codes in turn, so "ja" returns the
    /// Japanese asset. Any other code, "zh" included, falls through to null.
    /// </summary>
    public TMP_FontAsset GetDyslexiaFont()
    {
        if (I2.Loc.LocalizationManager.CurrentLanguageCode == ENGLISH_LANGUAGE_CODE)
        {
            return _dyslexiaFontEN;
        }

        if (I2.Loc.LocalizationManager.CurrentLanguageCode == JAPANESE_LANGUAGE_CODE)
        {
            return _dyslexiaFontJA;
        }

        if (I2.Loc.LocalizationManager.CurrentLanguageCode == KOREAN_LANGUAGE_CODE)
        {
            return _dyslexiaFontKO;
        }

        return null;
    }
}
