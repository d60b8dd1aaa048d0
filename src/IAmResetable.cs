/*
 * Interface with a single method that puts an implementer back into its default state.
 */
using UnityEngine;

public interface IAmResetable
{
    public void ResetToDefault();
}
