/*
 * Holds a list of slot positions and moves UI elements onto them, either with a DOTween local-move
 * tween or by setting the position directly. Both methods check the slot index and log a warning
 * for one outside the list.
 */
using System.Collections.Generic;
using DG.Tweening;
using Peldedex.Logs;
using UnityEngine;

public class PopUpSlots : MonoBehaviour
{
    [SerializeField] private List<RectTransform> _slots;
    [SerializeField] private float _placementSpeed = 500;
    [SerializeField] private float _placementDuration = 1;
    [SerializeField] private bool _useSpeed;

    /// <summary>
    /// Returns null for a bad index, so callers must check before using the tween.
    /// </summary>
    public Tweener PlaceOnSlot(RectTransform transformToPlace, int index)
    {
        if (index < 0 || index >= _slots.Count)
        {
            this.PostWarning("Could not place {0} on slot {1}, index was out of range!", transformToPlace.name, index);
            return null;
        }
        
        Vector3 originalPosition = transformToPlace.localPosition;
        Vector3 targetPosition = _slots[index].localPosition;

        // With _useSpeed the duration scales with distance, so moving 250 units at speed 500 takes
        // 0.5 seconds. Otherwise the fixed duration is used.
        float duration = _useSpeed ? (targetPosition - originalPosition).magnitude / _placementSpeed : _placementDuration;
        
        return transformToPlace.DOLocalMove(targetPosition, duration);
    }

    public void TeleportToSlot(RectTransform transformToPlace, int index)
    {
        if (index < 0 || index >= _slots.Count)
        {
            this.PostWarning("Could not teleport {0} to slot {1}, index was out of range!", transformToPlace.name, index);
            return;
        }

        // Moves instantly with no tween, copying the slot's local position.
        transformToPlace.localPosition = _slots[index].localPosition;
    }
}
