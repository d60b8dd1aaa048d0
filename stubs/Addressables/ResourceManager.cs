// Stand-in for the Addressables resource manager: operations that complete on a later frame, load caching and reference counts.
using System;
using System.Collections.Generic;
using Stubs.Engine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Stubs.Addressables
{
    /// <summary>One asynchronous operation (a load, an instantiation or a scene load) shared by its handles.</summary>
    internal sealed class ResourceOperation
    {
        internal int Version = 1;
        internal int ReferenceCount = 1;
        internal bool IsDone;
        internal AsyncOperationStatus Status = AsyncOperationStatus.None;
        internal object Result;
        internal float PercentComplete;
        internal Exception OperationException;
        internal int CreatedFrame = Time.frameCount;
        internal object CacheKey;

        /// <summary>Called at the start of each frame after the one it was created in, until it returns true.</summary>
        internal Func<bool> TryComplete;

        /// <summary>Runs when the last reference is released (destroys an instance, releases a dependency).</summary>
        internal Action OnReleased;

        /// <summary>Runs once when the operation completes (the handles' Completed callbacks).</summary>
        internal Action OnCompleted;

        internal bool Released { get { return ReferenceCount <= 0; } }

        internal void Complete(object result, Exception exception)
        {
            if (IsDone) return;
            Result = exception == null ? result : null;
            OperationException = exception;
            Status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            PercentComplete = 1f;
            IsDone = true;
            Action completed = OnCompleted;
            OnCompleted = null;
            completed?.Invoke();
        }
    }

    /// <summary>Creates, completes and releases the operations behind Addressables' handles.</summary>
    internal static class ResourceManager
    {
        private static readonly List<ResourceOperation> Pending = new List<ResourceOperation>();
        private static readonly Dictionary<object, ResourceOperation> LoadCache = new Dictionary<object, ResourceOperation>();
        private static readonly Dictionary<object, List<ResourceOperation>> ByResult = new Dictionary<object, List<ResourceOperation>>(ReferenceEqualityComparer.Instance);

        static ResourceManager()
        {
            EngineLoop.OnReset += Reset;
            EngineLoop.BeforeUpdate += Tick;
        }

        /// <summary>Touching the class installs its frame and reset hooks.</summary>
        internal static void Ensure() { }

        private static void Tick()
        {
            SceneRuntime.Tick();
            foreach (ResourceOperation op in Pending.ToArray())
            {
                if (!Pending.Contains(op) || op.CreatedFrame >= Time.frameCount) continue;
                bool done;
                try
                {
                    done = op.TryComplete == null || op.TryComplete();
                }
                catch (Exception e)
                {
                    op.Complete(null, e);
                    Debug.LogException(e);
                    done = true;
                }
                if (done) Pending.Remove(op);
            }
        }

        private static void Reset()
        {
            foreach (ResourceOperation op in Pending) op.Version++;
            foreach (ResourceOperation op in LoadCache.Values) op.Version++;
            foreach (List<ResourceOperation> ops in ByResult.Values)
            {
                foreach (ResourceOperation op in ops) op.Version++;
            }
            Pending.Clear();
            LoadCache.Clear();
            ByResult.Clear();
            AssetRegistry.ClearAll();
            SceneRuntime.Reset();
        }

        private static void Start(ResourceOperation op)
        {
            op.CreatedFrame = Time.frameCount;
            Pending.Add(op);
        }

        internal static ResourceOperation Failed(Exception exception, bool log)
        {
            var op = new ResourceOperation();
            op.Complete(null, exception);
            if (log) Debug.LogError("OperationException : " + exception.GetType().FullName + ": " + exception.Message);
            return op;
        }

        /// <summary>Loads the asset registered under the key (cached: a second load of the same key shares the operation).</summary>
        internal static ResourceOperation Load(object key, Type type)
        {
            object normalized = AssetRegistry.NormalizeKey(key);
            var cacheKey = normalized == null ? null : Tuple.Create(normalized, type);
            if (cacheKey != null && LoadCache.TryGetValue(cacheKey, out ResourceOperation cached) && !cached.Released)
            {
                cached.ReferenceCount++;
                return cached;
            }
            Object asset = normalized == null ? null : AssetRegistry.Find(normalized, type);
            if (Object.ReferenceEquals(asset, null))
            {
                return Failed(new InvalidKeyException(normalized, type), true);
            }
            var op = new ResourceOperation { CacheKey = cacheKey };
            op.TryComplete = () =>
            {
                op.Complete(asset, null);
                Track(op);
                return true;
            };
            LoadCache[cacheKey] = op;
            Start(op);
            return op;
        }

        /// <summary>Loads the prefab under the key and clones it on completion.</summary>
        internal static ResourceOperation Instantiate(object key, Transform parent, bool instantiateInWorldSpace, bool trackHandle)
        {
            ResourceOperation load = Load(key, typeof(GameObject));
            if (load.IsDone && load.Status == AsyncOperationStatus.Failed)
            {
                Release(load);
                return Failed(load.OperationException, false);
            }
            var op = new ResourceOperation();
            op.TryComplete = () =>
            {
                if (!load.IsDone) return false;
                if (load.Status != AsyncOperationStatus.Succeeded)
                {
                    op.Complete(null, load.OperationException);
                    return true;
                }
                var prefab = (GameObject)load.Result;
                GameObject instance = Object.Instantiate(prefab, parent, instantiateInWorldSpace);
                op.Complete(instance, null);
                if (trackHandle) Track(op);
                return true;
            };
            op.OnReleased = () =>
            {
                if (op.Result is GameObject instance && instance) Object.Destroy(instance);
                Release(load);
            };
            Start(op);
            return op;
        }

        /// <summary>Loads a scene through the scene runtime; done when the scene is loaded (activated, or ready to be).</summary>
        internal static ResourceOperation LoadScene(object key, UnityEngine.SceneManagement.LoadSceneMode mode, bool activateOnLoad)
        {
            object normalized = AssetRegistry.NormalizeKey(key);
            SceneRequest request = SceneRuntime.RequestLoad(normalized == null ? "" : normalized.ToString(), mode, activateOnLoad);
            var op = new ResourceOperation();
            op.TryComplete = () =>
            {
                op.PercentComplete = request.Operation.progress;
                if (!request.Operation.isDone && !request.ReadyToActivate) return false;
                op.Complete(new UnityEngine.ResourceManagement.ResourceProviders.SceneInstance(request), null);
                return true;
            };
            Start(op);
            return op;
        }

        private static void Track(ResourceOperation op)
        {
            if (op.Result == null) return;
            if (!ByResult.TryGetValue(op.Result, out List<ResourceOperation> ops))
            {
                ops = new List<ResourceOperation>();
                ByResult[op.Result] = ops;
            }
            ops.Add(op);
        }

        private static void Untrack(ResourceOperation op)
        {
            if (op.Result == null || !ByResult.TryGetValue(op.Result, out List<ResourceOperation> ops)) return;
            ops.Remove(op);
            if (ops.Count == 0) ByResult.Remove(op.Result);
        }

        /// <summary>Drops one reference; the last one invalidates every handle and unloads (or destroys the instance).</summary>
        internal static void Release(ResourceOperation op)
        {
            if (op.Released) return;
            op.ReferenceCount--;
            if (op.ReferenceCount > 0) return;
            op.Version++;
            Pending.Remove(op);
            if (op.CacheKey != null && LoadCache.TryGetValue(op.CacheKey, out ResourceOperation cached) && ReferenceEquals(cached, op))
            {
                LoadCache.Remove(op.CacheKey);
            }
            Untrack(op);
            op.OnReleased?.Invoke();
        }

        /// <summary>Releases the most recent operation whose result is the object; false if none is known.</summary>
        internal static bool ReleaseResult(object result)
        {
            if (result == null || !ByResult.TryGetValue(result, out List<ResourceOperation> ops) || ops.Count == 0) return false;
            Release(ops[ops.Count - 1]);
            return true;
        }

        internal static int ReferenceCount(object result)
        {
            if (result == null || !ByResult.TryGetValue(result, out List<ResourceOperation> ops)) return 0;
            int count = 0;
            foreach (ResourceOperation op in ops) count += Math.Max(0, op.ReferenceCount);
            return count;
        }
    }
}
