/*
 * Declares three option enums: slider and toggle settings with Invalid at 0, and text speeds with
 * Normal at 0 as the default.
 */
using UnityEngine;
using UnityEngine.Audio;

public enum ESliderOptions
{
    Invalid,
    MasterVolume,
    FXVolume,
    MusicVolume,
    UIVolume,
    SpeechVolume,
    CameraSpeed,
    FontSize,
    ChaserSpeed,
}

public enum EToggleOptions
{
    Invalid,
    Vsync,
    AutoSave,
    Tutorial,
    DyslexiaFont,
    LightMode
}

public enum ETextSpeed
{
    Normal,
    Slow,
    Instant
}
