/*
 * Input groups numbered 0 to 7, each equal to the hundreds digit of its EInputAction members.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public enum EInputActionMap
{
    Invalid,
    Global,
    Camera,
    MiniGame,
    Dialogue,
    HomePhase,
    Menu,
    Tutorial
}
