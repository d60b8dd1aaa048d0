/// <summary>
/// Lists dropdown options, with Invalid as the zero default value.
/// </summary>
public enum EDropdownOptions
{
	Invalid,
	LanguagePeldedex,
	Resolution,
	WindowMode,
	TestSpeed,
}
