/*
 * Swaps the current case info panel for the next one by deactivating the first and activating the
 * second.
 */
using PixelCrushers;
using UnityEngine;
using UnityEngine.UI;

public class NextCaseInfoButton : MonoBehaviour
{
    [SerializeField] private GameObject _currentCaseInfo;
    [SerializeField] private GameObject _nextCaseInfo;

    public void EnableNextCaseInfo()
    {
        _currentCaseInfo.SetActive(false);
        _nextCaseInfo.SetActive(true);
    }
}
