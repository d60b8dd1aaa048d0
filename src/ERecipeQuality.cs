/*
 * Creative is set to 4, so Ruined becomes 5, and no member has the value 2 or 3.
 */
using UnityEngine;

public enum ERecipeQuality
{
    Invalid,
    Perfect,
    Creative = 4,
    Ruined,
}
