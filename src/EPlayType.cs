/*
 * Six play modes, with Invalid at 0 so an unset field stands out.
 */
using UnityEngine;

public enum EPlayType { Invalid, Simple, Looping, SimpleRandomized, ShuffleSimple, ShuffleRandomized }
