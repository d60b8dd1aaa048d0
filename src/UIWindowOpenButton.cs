/*
 * Opens an Addressables window through UIWindow on button press, optionally hiding other windows.
 * When preparation is enabled, Awake starts loading the prefab in the background and keeps the
 * result. That result is released in OnDestroy.
 */
using Peldedex.Logs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[RequireComponent(typeof(UIButton))]
public class UIWindowOpenButton : MonoBehaviour
{
    [SerializeField]
    private AssetReferenceT<GameObject> _windowReference;

    [SerializeField]
    private bool _hideOtherWindows;

    [SerializeField]
    private bool _prepare = true;

    protected UIButton _uiButton;
    private GameObject _preparedPrefabReference;

    protected virtual void Awake()
    {

        _uiButton = GetComponent<UIButton>();
        _uiButton.OnPressed += OpenWindow;

        if (_prepare)
        {
            StartCoroutine(PrepareWindow());
        }
    }
    void AssignPreparedPrefab(GameObject windowPrefab)
    {
        _preparedPrefabReference = windowPrefab;
    }

    protected virtual void OpenWindow(UIButton button)
    {
        UIWindow.Open(_windowReference, _hideOtherWindows);
    }

    IEnumerator PrepareWindow()
    {
        // Loading by the reference's key adds a reference to the asset. The matching release is in
        // OnDestroy.
        AsyncOperationHandle<GameObject> windowPrepareOp = Addressables.LoadAssetAsync<GameObject>(_windowReference.RuntimeKey);
        yield return windowPrepareOp;
        AssignPreparedPrefab(windowPrepareOp.Result);
    }

    protected virtual void OnDestroy()
    {
        // Release runs only for a loaded result, pairing with the single load made in
        // PrepareWindow.
        if(_prepare && _preparedPrefabReference != null)
        {
            Addressables.Release(_preparedPrefabReference);
        }
    }
}
