using System;
using UnityEngine;

/// <summary>
/// A custom attribute used to enforce that a field or property in code has its value reflect a specified interface.
/// </summary>
public class RequireInterfaceAttribute : PropertyAttribute
{
    public Type RequiredType { get; private set; }

    /// <summary>
    /// Only stores the type. Enforcement happens wherever this attribute is read.
    /// </summary>
    public RequireInterfaceAttribute(Type interfaceType)
    {
        RequiredType = interfaceType;
    }
}
