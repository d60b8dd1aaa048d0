using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DayInfo
{
    public bool OverrideMood = false; // Should the customer be in a custom mood?
    public bool BadMood = false;      // Is the custom mood bad or good?
    [HideInInspector]
    public bool HasServedDrink = false; // Has the customer been served their drink?
    public ESeat Seat = ESeat.DefaultSeat;
    [HideInInspector]
    public bool Ruined;            //Was this drink ruined on purpose? This means we shouldnt edit custom mood!
    public bool CanBeSpokenTo = true;
    [HideInInspector]
    public int ActionCount = int.MinValue;
    [HideInInspector]
    public int AlcoholLevel = int.MinValue;
    [HideInInspector]
    public int DrinkID = int.MinValue;
    public List<DialogueFlags> EnabledDialogueFlags = new List<DialogueFlags>();
}
