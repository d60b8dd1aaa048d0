/*
 * Three positions; FreeLeft is 0, so an unset field reads as FreeLeft.
 */
using DG.Tweening;
using UnityEngine;

#pragma warning disable 0649 // not assigned

public enum EMouseControlPosition
{
    FreeLeft,
    CenterLocked,
    FreeRight
}
