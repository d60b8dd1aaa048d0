/*
 * Implementers expose Load as an IEnumerator, so it can run step by step, for example as a Unity
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IHasLoadSequence
{
    public IEnumerator Load();
}
