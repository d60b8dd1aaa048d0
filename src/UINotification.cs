/*
 * Shows addressable notification prefabs one at a time through a static queue. QueueNotification
 * starts loading a prefab and enqueues it, then makes sure a single processing coroutine runs on
 * the CoroutineAssistant. That coroutine waits until no notification is open, waits for the next
 * load, and instantiates the prefab under the notifications canvas with its text and icon. A
 * static open flag, set in Awake and cleared in OnDestroy, does the gating. Each instance owns its
 * load handle and releases it when destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using I2.Loc;
using Peldedex.Logs;

public class UINotification : MonoBehaviour
{
    [Header(
        "IMPORTANT: Make sure that this game object is destroyed \n after the tween functionality is done!\n (Call DestroyNotification on this script)")]
    [Space(20)]
    [SerializeField] private UnityEvent _onNotificationAwake;

    [SerializeField] private Localize _localizedText;
    [SerializeField] private Image _image;

    /// <summary>
    /// This handle is assigned by InstantiateNotification, so releasing the loaded prefab is tied
    /// to this notification's destruction.
    /// </summary>
    private AsyncOperationHandle<GameObject> _assetHandle;

    //Static
    private static Queue<NotificationEntry> _notificationQueue = new Queue<NotificationEntry>();
    /// <summary>
    /// True from a notification's Awake until its OnDestroy. The queue waits on this flag, which
    /// keeps at most one queued notification on screen.
    /// </summary>
    private static bool _notificationOpen = false;
    private static Coroutine _openCoroutine = null;
    private static WaitUntil _waitUntilNotificationClosed = null;

    private void Awake()
    {
        _onNotificationAwake.Invoke();
        _notificationOpen = true;
    }

    private void OnDestroy()
    {
        _notificationOpen = false;

        if (_assetHandle.IsValid())
        {
            Addressables.Release(_assetHandle);
        }
    }



    public static void QueueNotification(AssetReferenceT<GameObject> notificationRef, Sprite spr, LocalizedString text)
    {
        // Loading starts at enqueue time, so later entries load while earlier notifications are
        // still showing.
        var newOp = Addressables.LoadAssetAsync<GameObject>(notificationRef);
        var newNote = new NotificationEntry(newOp, spr, text);
        _notificationQueue.Enqueue(newNote);


        // Enqueueing happens first because the coroutine runs up to its first yield immediately.
        // Only one processor exists at a time, and it clears _openCoroutine when the queue
        // empties.
        if (_openCoroutine == null)
        {
            _openCoroutine = CoroutineAssistant.AssistCoroutine(ProcessNotificationQueueAsync());
        }
    }



    static IEnumerator ProcessNotificationQueueAsync()
    {
        if (_waitUntilNotificationClosed == null)
        {
            _waitUntilNotificationClosed = new WaitUntil(IsNotificationClosed);
        }
        
        while (_notificationQueue.Count > 0)
        {
            yield return _waitUntilNotificationClosed;

            var entry = _notificationQueue.Dequeue();

            yield return entry.Handle;

            if (entry.Handle.Status == AsyncOperationStatus.Succeeded && entry.Handle.Result != null)
            {
                InstantiateNotification(entry);
            }
            else
            {
                Log.PostError("UINotification > the notification prefab could not be loaded");
                Addressables.Release(entry.Handle);
            }
        }

        _openCoroutine = null;

        static bool IsNotificationClosed() => !_notificationOpen;
    }



    private static void InstantiateNotification(NotificationEntry entry)
    {
        var canvas = UICanvas.GetCanvas(ECanvasType.Notifications);

        if (canvas != null)
        {
            // Instantiate runs the new notification's Awake immediately. That sets the open flag
            // before the loop returns to its wait.
            var new_note = Object.Instantiate(entry.Handle.Result, canvas.transform);

            var note = new_note.GetComponent<UINotification>();
            if (note != null)
            {
                note._assetHandle = entry.Handle;
                note._localizedText.SetTerm(entry.LocText.mTerm);
                
                if (entry.Icon != null)
                {
                    note._image.sprite = entry.Icon;
                }
            }
            else
            {
                Log.PostWarning("UINotification > Attempted to instantiate a prefab without UINotification " +
                    "script! destroying it.");
                // In this branch and the canvas-missing branch, the open flag stays false, so the
                // next queued entry is shown without waiting.
                GameObject.Destroy(new_note);
                Addressables.Release(entry.Handle);
            }
        }
        else
        {
            Log.PostError("no notification canvas could be found, the notification was not instantiated");
            Addressables.Release(entry.Handle);
        }
    }



    /// <summary>
    /// Destroying this object triggers OnDestroy, which releases the handle and clears the flag so
    /// the queue can move on.
    /// </summary>
    public void DestroyNotification()
    {
        Destroy(gameObject);
    }
}
