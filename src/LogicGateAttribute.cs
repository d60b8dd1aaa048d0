using UnityEngine;

/// <summary>
/// Attribute to add to a string variable to trigger the custom drawer for GameLogic variables
/// </summary>
public class LogicGateAttribute : PropertyAttribute
{
}
