using UnityEngine;

/// <summary>
/// Attribute to add to a string variable to trigger the custom drawer for dialogue flags
/// </summary>
public class DialogueFlagAttribute : PropertyAttribute
{
}
