/// <summary>
/// Lists indicator anchor positions, with None as the zero default.
/// </summary>
public enum EIndicatorAnchorPosition
{
	None,
	Center, 
	Left,
	Right
}
