// Stand-in for UnityEngine.AddressableAssets: Addressables (load, instantiate, release, scenes) and the AssetReference types.
using System;
using Stubs.Addressables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    /// <summary>Something that evaluates to a key Addressables can load.</summary>
    public interface IKeyEvaluator
    {
        object RuntimeKey { get; }
    }

    /// <summary>Thrown into a handle (OperationException) when no asset is known under a key.</summary>
    public class InvalidKeyException : Exception
    {
        public object Key { get; private set; }
        public Type Type { get; private set; }

        public InvalidKeyException(object key, Type type)
        {
            Key = key;
            Type = type;
        }

        public override string Message
        {
            get { return "Exception of type '" + typeof(InvalidKeyException).FullName + "' was thrown. No Location found for Key=" + Key + ", Type=" + Type; }
        }
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return new AsyncOperationHandle<TObject>(ResourceManager.Load(key, typeof(TObject)));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return new AsyncOperationHandle<GameObject>(ResourceManager.Instantiate(key, parent, instantiateInWorldSpace, trackHandle));
        }

        /// <summary>
        /// This stub ignores priority and never passes it on, unlike Addressables, where it sets
        /// the priority of the scene load.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            return new AsyncOperationHandle<SceneInstance>(ResourceManager.LoadScene(key, loadMode, activateOnLoad));
        }

        /// <summary>Releases the load (or tracked instantiation) that produced the object.</summary>
        public static void Release<TObject>(TObject obj)
        {
            if (obj == null)
            {
                Debug.LogWarning("Addressables.Release() - trying to release null object.");
                return;
            }
            if (!ResourceManager.ReleaseResult(obj))
            {
                Debug.LogError("Addressables.Release was called on an object that Addressables was not previously aware of.  Thus nothing is being released");
            }
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            ResourceManager.Release(handle.InternalOp);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            ResourceManager.Release(handle.InternalOp);
        }

        /// <summary>Destroys an instance made by InstantiateAsync (with trackHandle) and releases its prefab; false if unknown.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null))
            {
                Debug.LogWarning("Addressables.ReleaseInstance() - trying to release null object.");
                return false;
            }
            return ResourceManager.ReleaseResult(instance);
        }
    }

    /// <summary>A serialized reference to an addressable asset by GUID, as the inspector sets it.</summary>
    [Serializable]
    public class AssetReference : IKeyEvaluator
    {
        [SerializeField] private string m_AssetGUID = "";
        [SerializeField] private string m_SubObjectName;

        /// <summary>
        /// The stub keeps this handle private and has no OperationHandle, Asset, IsValid or IsDone
        /// members, which Addressables' AssetReference exposes for the load it started.
        /// </summary>
        private AsyncOperationHandle m_Operation;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public virtual string AssetGUID { get { return m_AssetGUID ?? ""; } }

        public virtual object RuntimeKey
        {
            get
            {
                if (m_AssetGUID == null) m_AssetGUID = "";
                return string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : m_AssetGUID + "[" + m_SubObjectName + "]";
            }
        }

        /// <summary>True for a GUID (as the inspector writes them) or a key the registry holds.</summary>
        public virtual bool RuntimeKeyIsValid()
        {
            string guid = RuntimeKey.ToString();
            int subObjectIndex = guid.IndexOf('[');
            if (subObjectIndex != -1) guid = guid.Substring(0, subObjectIndex);
            // Unlike Addressables, which accepts only a key that parses as a GUID, this stub also
            // accepts any non-empty key registered in AssetRegistry, such as an address string.
            return Guid.TryParse(guid, out _) || (guid.Length > 0 && AssetRegistry.IsRegistered(guid));
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> result = default;
            if (m_Operation.IsValid())
            {
                Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            }
            else
            {
                result = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
                m_Operation = result;
            }
            return result;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace, true);
        }

        /// <summary>Releases the asset this reference loaded.</summary>
        public virtual void ReleaseAsset()
        {
            if (!m_Operation.IsValid())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            Addressables.Release(m_Operation);
            m_Operation = default;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(m_SubObjectName) ? "[" + m_AssetGUID + "]" : "[" + m_AssetGUID + "]" + "[" + m_SubObjectName + "]";
        }
    }

    /// <summary>An AssetReference whose asset is of type TObject.</summary>
    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT() { }

        public AssetReferenceT(string guid) : base(guid) { }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            return LoadAssetAsync<TObject>();
        }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject() { }

        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite() { }

        public AssetReferenceSprite(string guid) : base(guid) { }
    }
}
