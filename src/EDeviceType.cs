/// <summary>
/// Lists input device types, with Invalid as the zero default value.
/// </summary>
public enum EDeviceType
{
	Invalid,
	Keyboard,
	Gamepad,
	Touch,
	Mouse
}
