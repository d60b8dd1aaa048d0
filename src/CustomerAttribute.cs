using UnityEngine;

/// <summary>
/// Marker attribute with no members, used on customer id fields.
/// </summary>
public class CustomerAttribute : PropertyAttribute
{}
