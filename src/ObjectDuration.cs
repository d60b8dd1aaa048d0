using System;
using UnityEngine;

// a class for serializing a UnityEngine.Object with a paired duration value
[Serializable]
public class ObjectDuration<T> where T : UnityEngine.Object
{
    public T Object;
    public float Duration = 0.5f;
}
