/// <summary>
/// Lists gamepad types, with Invalid as the zero default value.
/// </summary>
public enum EGamepadType
{
	Invalid,
	Xbox,
	Playstation,
	SteamDeck,
}
