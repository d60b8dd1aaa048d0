/*
 * Empty PropertyAttribute marker; the shown code applies it as [Clue] to int clue-id fields.
 */
using UnityEngine;

public class ClueAttribute : PropertyAttribute
{}
