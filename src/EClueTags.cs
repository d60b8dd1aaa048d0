using System;

/// <summary>
/// Bit flags, so tags combine, for example Suspect | Victim = 6.
/// </summary>
[Flags]
public enum EClueTags
{
	Invalid = 1, // Behaviour as we don't want an enum's default value 0 to be valid.
	Suspect = 2,
	Victim = 4,
	Motivation = 8,
	CauseOfDeath = 16,
}
