/// <summary>
/// Lists four directions plus None; Left, not None, is the default.
/// </summary>
public enum EDirection
{
	Left,
	Right,
	Up,
	Down,
	None
}
