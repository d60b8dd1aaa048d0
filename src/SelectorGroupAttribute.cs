using UnityEngine;

/// <summary>
/// Does nothing but let a string be selectable through a dropdown per gameobjectselctors
/// </summary>
public class SelectorGroupAttribute : PropertyAttribute
{
    /// <summary>
    /// It has no fields; the attribute only marks a string field.
    /// </summary>
    public SelectorGroupAttribute()
    {

    }
}
