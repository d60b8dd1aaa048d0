/*
 * Turns each action map in a serialized list on or off through InputManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableInputMap : MonoBehaviour
{
    /// <summary>
    /// Duplicate entries simply apply the same switch twice.
    /// </summary>
    [SerializeField] List<EInputActionMap> _actionMaps = new List<EInputActionMap>();

    public void EnableActionMaps(bool enable)
    {
        foreach (EInputActionMap actionMap in _actionMaps)
        {
            InputManager.EnableActionMap(enable, actionMap);
        }
    }
}
