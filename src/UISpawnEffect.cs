/*
 * Instantiates an addressable effect at the scene root on Start. While _keepOnLocation is set, it
 * moves the effect each frame to this UI element's position, mapped through the main camera. At
 * most one spawn runs at a time, tracked by _ongoingSpawnRoutine, and the spawned instance is
 * released on respawn or destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UISpawnEffect : MonoBehaviour
{
    [SerializeField]
    private AssetReferenceT<GameObject>     _effectToSpawn;

    [SerializeField]
    private bool                            _keepOnLocation = true;

    [SerializeField]
    private UnityEvent<GameObject>          _onObjectSpawned;

    private Coroutine       _ongoingSpawnRoutine;
    private AsyncOperationHandle<GameObject> _pendingInstantiate;
    RectTransform           _rectTransform;
    GameObject              _spawnedEffect;
    Camera                  _mainCamera;

    private void OnDestroy()
    {
        Cleanup();
    }

    private void    Cleanup()
    {
        if (_ongoingSpawnRoutine != null)
        {
            StopCoroutine(_ongoingSpawnRoutine);
            _ongoingSpawnRoutine = null;

            // The instantiation keeps running after the coroutine stops; release its instance once done.
            if (_pendingInstantiate.IsValid())
            {
                _pendingInstantiate.Completed += op =>
                {
                    if (op.Status == AsyncOperationStatus.Succeeded && op.Result != null)
                        Addressables.Release(op.Result);
                };
            }
        }

        if (_spawnedEffect != null)
        {
            Addressables.Release(_spawnedEffect);
            _spawnedEffect = null;
        }
    }

    private void Start()
    {
        _mainCamera = Camera.main;
        _rectTransform = transform as RectTransform;
        
        SpawnEffect();
    }

    public void SpawnEffect()
    {
        // Calling this while a spawn is in progress releases any old effect but starts nothing,
        // and the pending spawn then fills _spawnedEffect.
        if (_spawnedEffect != null)
        {
            Addressables.Release(_spawnedEffect);
            _spawnedEffect = null;
        }

        if (_ongoingSpawnRoutine != null)
            return;

        _ongoingSpawnRoutine = StartCoroutine(AwaitSpawn());
    }

    private void Update()
    {
        if (_keepOnLocation && _spawnedEffect != null)
        {
            SnapEffectToLocation();
        }
    }

    private void SnapEffectToLocation()
    {
        if (_mainCamera != null)
        {
            // The element's world position is passed as a screen point, and its z is used as the
            // distance from the camera. Without a main camera, the effect is left where it is.
            Vector3     screenSpawnPosition = _mainCamera.ScreenToWorldPoint(_rectTransform.position);
            _spawnedEffect.transform.position = screenSpawnPosition;
        }
    }

    private IEnumerator AwaitSpawn()
    {
        AsyncOperationHandle<GameObject> instantiateOperation = _effectToSpawn.InstantiateAsync(null, false);
        _pendingInstantiate = instantiateOperation;
        yield return instantiateOperation;

        // The effect is snapped before SetActive so it first appears at the element's position,
        // and the event is raised only after that.
        _spawnedEffect = instantiateOperation.Result;
        SnapEffectToLocation();
        _spawnedEffect.SetActive(true);
        _onObjectSpawned?.Invoke(_spawnedEffect);
        _ongoingSpawnRoutine = null;
    }
}
