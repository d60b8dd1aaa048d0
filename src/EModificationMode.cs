/*
 * Three modes, with None at 0 as the default for unset fields.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public enum EModificationMode
{
    None,
    Replace,
    Add,
}
