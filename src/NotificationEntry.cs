/*
 * Bundles an Addressables handle for an instantiated prefab with an icon sprite and an I2
 * localized text, all set by the constructor.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

public struct NotificationEntry
{
    public AsyncOperationHandle<GameObject> Handle;
    public Sprite Icon;
    public LocalizedString LocText;

    public NotificationEntry(AsyncOperationHandle<GameObject> opHandle, Sprite sprite, LocalizedString locStr)
    {
        Handle = opHandle;
        Icon = sprite;
        LocText = locStr;
    }
}
