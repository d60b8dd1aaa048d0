/*
 * Turns clue unlocks into reward pop-ups loaded through Addressables into a spawn slot. Each new
 * pop-up waits for the newest active one to finish moving, then plays its own move while older
 * pop-ups are pushed by a fixed offset, so they stack. Clicking a case clue opens the notebook on
 * its clue tab. Clicking a notebook clue stores its customer id in _customerClueID and opens that
 * profile. Tracked pop-ups leave the list and are released when their fade-out completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using I2.Loc;
using Peldedex.Logs;
using UnityEngine.Events;

public class UIRewardSpawner : MonoBehaviour
{
    [SerializeField]
    private AssetReferenceT<GameObject> _notebookWindow = default;

    [SerializeField]
    private UnlockedClues               _unlockedClues; 

    [Header("Generic")]
    [SerializeField]
    private AssetReferenceGameObject    _titleDescriptionIconClickableReward; 
    
    [SerializeField]
    private Transform                   _defaultRewardSpawnSlot;

    [Header("Clue Specific")]
    [SerializeField]
    private LocalizedString             _clueObtainedTitle      = string.Empty;

    [SerializeField]
    private LocalizedString             _softClueObtainedTitle  = string.Empty;

    [SerializeField]
    private Vector2                     _offsetPerOverlappingSpawn = Vector2.zero;

    [SerializeField]
    private int                         _stackLimit = 6;

    /// <summary>
    /// Ordered oldest first, so the last entry is the most recent pop-up; it only holds pop-ups
    /// that carry UIPushable.
    /// </summary>
    private List<UIPushable>            _currentlyActiveRewards = new List<UIPushable>();

    /// <summary>
    /// This is set when a notebook pop-up is clicked, so the profile link belongs to the pop-up
    /// that was clicked.
    /// </summary>
    private int _customerClueID = -1;
    private void Start()
    {
        _unlockedClues.OnClueUnlocked += OnClueUnlocked;
    }

    private void OnDestroy()
    {
        if(_unlockedClues != null)
            _unlockedClues.OnClueUnlocked -= OnClueUnlocked;
    }

    private void OnClueUnlocked(Clue clue)
    {

        // Clue types other than Case and Notebook spawn nothing.
        switch (clue.Type)
        {
            case EClueType.Case:
            {
                SpawnClueReward(clue, OnClueClicked);
                break;
            }
            case EClueType.Notebook:
            {
                // Copied to a local so each pop-up's callback keeps its own id. The shared field
                // is written only on click, just before the window opens and OpenProfileTab reads
                // it.
                int customerId = clue.LinkedCustomerId;
                SpawnClueReward(clue, () => { _customerClueID = customerId; OnSoftClueClicked(); });
                break;
            }
        }
    }

    private void OnClueClicked()
    {
        UIWindow.Open(_notebookWindow, OpenClueTab);
    }

    private void    OpenClueTab(UIWindow openedWindow)
    {
        openedWindow.GetComponent<Notebook>().OpenTab(ENotebookTab.Clues);
    }

    private void    OnSoftClueClicked()
    {
        UIWindow.Open(_notebookWindow, OpenProfileTab);
    }

    private void    OpenProfileTab(UIWindow openedWindow)
    {
        // Inactive children are searched as well; without a ProfileLoader nothing further happens.
        ProfileLoader profileLoader = openedWindow.GetComponentInChildren<ProfileLoader>(true);
            
        if(profileLoader != null)
            profileLoader.OpenCustomerIDProfile(_customerClueID);
    }

    public void SpawnClueReward(Clue clue, UnityAction callback)
    {
        // The clue type only picks the title, while the clue's big image and name fill the icon
        // and description.
        switch(clue.Type)
        {
            case EClueType.Case:
                StartCoroutine(SpawnTitleIconDescriptionClickableReward(clue.BigImage, _clueObtainedTitle, clue.Name, _defaultRewardSpawnSlot, callback));
                break;
            case EClueType.Notebook:
                StartCoroutine(SpawnTitleIconDescriptionClickableReward(clue.BigImage, _softClueObtainedTitle, clue.Name, _defaultRewardSpawnSlot, callback));
                break;
        }
    }

    public void SpawnBasicReward(Sprite icon, LocalizedString title, LocalizedString descrption, UnityAction callback = null)
    {
        StartCoroutine(SpawnTitleIconDescriptionClickableReward(icon, title, descrption, _defaultRewardSpawnSlot, callback));
    }

    public IEnumerator SpawnTitleIconDescriptionClickableReward(Sprite icon, LocalizedString title, LocalizedString description, Transform targetTransform, UnityAction callback)
    {
        // Instantiated under targetTransform with its local position values kept rather than its
        // world position.
        AsyncOperationHandle<GameObject> instantiateOperation = _titleDescriptionIconClickableReward.InstantiateAsync(targetTransform, false);
        yield return instantiateOperation;

        if(instantiateOperation.Result.TryGetComponent(out UIRewardPopUp rewardPopUp))
        {
            UIRewardPopUp   lastRewarder;

            // Waiting for the newest pop-up to stop moving makes pop-ups enter one after another.
            if(_currentlyActiveRewards.Count > 0)
            {
                if(_currentlyActiveRewards[_currentlyActiveRewards.Count - 1].TryGetComponent(out lastRewarder))
                {
                    if(lastRewarder.IsStillMoving())
                    {
                        yield return new WaitWhile(() => lastRewarder.IsStillMoving());
                    }
                }
            }

            rewardPopUp.SetupContents(icon, title, description, callback);
            rewardPopUp.PerformMovement();
            
            if(instantiateOperation.Result.TryGetComponent(out UIPushable uiPushable))
            {
                // Older pop-ups are pushed before the new one joins the list, so the new one stays
                // at the slot. With an offset of (0, 80), the third spawn leaves the first pop-up
                // 160 away and the second 80 away.
                PushActiveRewards();

                _currentlyActiveRewards.Add(uiPushable);
                KillEntryAfterFade(instantiateOperation.Result);
            }
            else
            {
                this.PostWarning("Spawned UI reward, but UIPushable component was not found!");
                yield break;
            }
        }
        else
        {
            this.PostWarning("Spawned UI reward, but UIRewardPopUp component was not found!");
            yield break;
        }
    }

    private void PushActiveRewards()
    {
        foreach (var reward in _currentlyActiveRewards)
        {
            reward.PushInDirection(_offsetPerOverlappingSpawn);
        }
    }

    /// <summary>
    /// Only objects with UIFadeOutAfterDelay get this hook, so only they are ever removed from the
    /// list and released.
    /// </summary>
    private void KillEntryAfterFade(GameObject gameObject)
    {
        if (gameObject.TryGetComponent(out UIFadeOutAfterDelay fadeOutAfterDelay))
        {
            fadeOutAfterDelay.OnFadeComplete += KillActiveReward;
        }
    }

    private void KillActiveReward(UIFadeOutAfterDelay rewardToKill)
    {
        // Matched by GameObject, and the instance is released even when it is not in the list.
        int indexOfRewardToKill = _currentlyActiveRewards.FindIndex((UIPushable reward) => reward.gameObject == rewardToKill.gameObject);

        if (indexOfRewardToKill < 0)
        {
            this.PostWarning("Somehow killed an active reward without it being in the list of currently active rewards.");
        }
        else
        {
            _currentlyActiveRewards.RemoveAt(indexOfRewardToKill);
        }

        Addressables.ReleaseInstance(rewardToKill.gameObject);
    }
}
