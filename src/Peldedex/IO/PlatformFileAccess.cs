/*
 * Declares the file operations each platform implementation provides and owns a helper GameObject
 * for coroutines, created in the constructor and destroyed from the finalizer. Finalizers run off
 * the main thread, and Unity objects may only be created and destroyed on it, so the constructor
 * must run on the main thread; it captures that thread's SynchronizationContext so the destruction
 * can be posted back there.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace Peldedex.IO
{
    public abstract class PlatformFileAccess
    {
        protected CoroutineHelper _coroutineManager;
        private readonly SynchronizationContext _mainThreadContext;

        public abstract void CreateDirectory(string path);
        public abstract void Write(string directory, string fileName, string data);
        public abstract void Write(string directory, string fileName, byte[] data);
        public abstract void Read(string directory, string fileName, UnityAction<bool, string> onReadFinished);
        public abstract void Read(string directory, string fileName, UnityAction<bool, byte[]> onReadFinished);
        public abstract string ReadText(string directory, string fileName);
        public abstract byte[] ReadBytes(string directory, string fileName);
        public abstract void Copy(string directory, string newDirectory, string fileName, string newFileName);
        public abstract void Delete(string directory, string fileName);
        public abstract void DeleteAllFilesInDirectory(string directory);
        public abstract void GetAllFileNamesInDirectory(string directory, bool searchSubDirectories, UnityAction<bool, List<string>> onDirectorySearchComplete);
        public abstract void GetAllDirectoryNamesInDirectory(string directory, UnityAction<bool, List<string>> onDirectorySearchComplete);

        public PlatformFileAccess()
        {
            _coroutineManager = new GameObject("File Access Coroutines").AddComponent<CoroutineHelper>();
            // Null when constructed without a synchronization context, in which case the finalizer
            // cannot destroy the helper.
            _mainThreadContext = SynchronizationContext.Current;
        }

        ~PlatformFileAccess()
        {
            CoroutineHelper helper = _coroutineManager;
            // Unity's overloaded null check also skips a helper whose object was already
            // destroyed.
            _mainThreadContext?.Post(_ => { if (helper != null) Object.Destroy(helper.gameObject); }, null);
        }
    }
}
