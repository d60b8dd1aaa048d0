/// <summary>
/// Lists canvas types, with Invalid as the zero default value.
/// </summary>
public enum ECanvasType
{
	Invalid,
	Main,
	Notifications,
	Tutorial,
	Cutscene,
	Blackout
}
