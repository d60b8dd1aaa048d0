/// <summary>
/// Lists audio mixer groups, with Invalid as the zero default value.
/// </summary>
public enum EAudioMixerGroup
{
    Invalid,
    Master,
    FXSlider,
    Ambience,
    FX,
    Cutscenes,
    ClueFX,
    MusicSlider,
    Music,
	MusicEffects,
    UISlider,
    UI,
	Voice
}
