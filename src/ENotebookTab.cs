/*
 * Names eight notebook states, with None at 0 as the default for an unset field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using DG.Tweening;

#pragma warning disable 0649 // not assigned

public enum ENotebookTab
{
    None,
    Profiles,
    SpecificProfile,
    Case,
    CaseClues,
    Clues,
    Tips,
    Locked
}
