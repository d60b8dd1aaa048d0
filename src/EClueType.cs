/// <summary>
/// Names the two clue types; Case is the zero default value.
/// </summary>
public enum EClueType
{
	Case,
	Notebook
}
