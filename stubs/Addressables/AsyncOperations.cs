// Stand-in for UnityEngine.ResourceManagement.AsyncOperations: AsyncOperationHandle(<T>), a yieldable view of an operation that completes on the frame loop.
using System;
using System.Collections;
using Stubs.Addressables;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>A handle to an operation without a result type.</summary>
    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        /// <summary>
        /// This untyped handle in the stub has no Status, Result or Completed members, which the
        /// untyped handle in Addressables provides.
        /// </summary>
        internal readonly ResourceOperation m_InternalOp;
        private readonly int m_Version;

        internal AsyncOperationHandle(ResourceOperation op, int version)
        {
            m_InternalOp = op;
            m_Version = version;
        }

        internal ResourceOperation InternalOp
        {
            get
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                return m_InternalOp;
            }
        }

        public bool IsDone { get { return !IsValid() || m_InternalOp.IsDone; } }

        public bool IsValid() { return m_InternalOp != null && m_InternalOp.Version == m_Version; }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle other) { return ReferenceEquals(m_InternalOp, other.m_InternalOp) && m_Version == other.m_Version; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle other && Equals(other); }
        public override int GetHashCode() { return m_InternalOp == null ? 0 : m_InternalOp.GetHashCode() * 17 + m_Version; }
    }

    /// <summary>A handle to an operation with a typed result (an asset, an instance, a scene).</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly ResourceOperation m_InternalOp;
        private readonly int m_Version;

        internal AsyncOperationHandle(ResourceOperation op)
        {
            m_InternalOp = op;
            m_Version = op == null ? 0 : op.Version;
        }

        internal ResourceOperation InternalOp
        {
            get
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                return m_InternalOp;
            }
        }

        public bool IsDone { get { return !IsValid() || m_InternalOp.IsDone; } }
        public float PercentComplete { get { return InternalOp.PercentComplete; } }
        public AsyncOperationStatus Status { get { return InternalOp.Status; } }

        /// <summary>Runs once the operation completes; at once when it already has.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationHandle<TObject> handle = this;
                if (IsDone) value(handle);
                else InternalOp.OnCompleted += () => value(handle);
            }
            // In this stub, removing a callback does nothing, so a callback that was added still
            // runs when the operation completes; Addressables unsubscribes it.
            remove { }
        }

        public TObject Result
        {
            get
            {
                object result = InternalOp.Result;
                return result is TObject typed ? typed : default;
            }
        }

        public bool IsValid() { return m_InternalOp != null && m_InternalOp.Version == m_Version; }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.m_InternalOp, handle.m_Version);
        }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) { return ReferenceEquals(m_InternalOp, other.m_InternalOp) && m_Version == other.m_Version; }
        public override bool Equals(object obj) { return obj is AsyncOperationHandle<TObject> other && Equals(other); }
        public override int GetHashCode() { return m_InternalOp == null ? 0 : m_InternalOp.GetHashCode() * 17 + m_Version; }
    }
}
