/*
 * Keeps a stack of listeners where only the most recently pushed one receives Invoke. Older
 * listeners are shadowed until Pop removes everything above them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventStack
{
    Stack<UnityAction<GameObject>> _listeners = new Stack<UnityAction<GameObject>>();

    public void Invoke(GameObject owner)
    {
        // An empty stack makes Invoke do nothing. Pop has no such guard and throws when the stack
        // is empty.
        if (_listeners.Count > 0)
            _listeners.Peek().Invoke(owner);
    }

    public void Push(UnityAction<GameObject> listener)
    {
        _listeners.Push(listener);
    }

    public void Pop()
    {
        _listeners.Pop();
    }
}
