/// <summary>
/// Lists glass types, with None as the zero default value.
/// </summary>
public enum EGlassType
{
	None,
	Highball,
	Martini,
	OldFashioned,
	Margarita,
	Tulip
}
