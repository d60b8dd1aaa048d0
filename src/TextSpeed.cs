/*
 * Sets the Dialogue System typewriter's speed from the text speed setting, mapping each of the
 * three options to a serialized speed. The setting is applied one frame after Start and again on
 * each change event.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(TextMeshProTypewriterEffect))]
public class TextSpeed : MonoBehaviour
{
    private TextMeshProTypewriterEffect _textMeshProTypewriterEffect;

    [SerializeField] private float _normalTextSpeed = 60f;
    [SerializeField] private float _slowTextSpeed = 30f;
    /// <summary>
    /// A very large speed lets Instant show the line all at once.
    /// </summary>
    [SerializeField] private float _instantTextSpeed = 9999f;

    private void Awake()
    {
        _textMeshProTypewriterEffect = GetComponent<TextMeshProTypewriterEffect>();
        SettingsManager.OnTextSpeedChanged += TextSpeedChanged;
    }

    System.Collections.IEnumerator Start()
    {
        // Waiting one frame applies the first speed after the Start calls of objects created in
        // the same frame have run.
        yield return null;
        TextSpeedChanged(SettingsManager.TextSpeed);
    }

    void OnDestroy()
    {
        SettingsManager.OnTextSpeedChanged -= TextSpeedChanged;
    }

    private void TextSpeedChanged(ETextSpeed textSpeed)
    {
        // Any enum value not listed keeps 60, which is the same as the default normal speed.
        float textSpeedToChangeTo = 60f;

        switch (textSpeed)
        {
            case ETextSpeed.Normal:
                textSpeedToChangeTo = _normalTextSpeed;
                break;
            case ETextSpeed.Slow:
                textSpeedToChangeTo = _slowTextSpeed;
                break;
            case ETextSpeed.Instant:
                textSpeedToChangeTo = _instantTextSpeed;
                break;
        }
        
        _textMeshProTypewriterEffect.SetSpeed(textSpeedToChangeTo);
    }
}
