/*
 * Wraps one group id, and the implicit conversion lets it be passed wherever a string is expected.
 */
using System;

[Serializable]
public class SelectableGroup
{
    [SelectorGroup]
    public string GroupId;

    public static implicit operator string(SelectableGroup g)
    {
        return g.GroupId;
    }
}
