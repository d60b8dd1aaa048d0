/*
 * Bit flags with one power of two per platform, so sets combine with |, for example PC | Xbox = 9.
 */
using System;

[Serializable][Flags]
public enum EPlatform
{
    None = 0,
    PC = 1,
    SteamDeck = 2,
    Playstation = 4,
    Xbox = 8,
    Switch = 16,
    Mobile = 32,
}
