// Stand-in for Unity's asset bundles and the Addressables package (UnityEngine.AddressableAssets,
// UnityEngine.ResourceManagement): no bundle or addressable content ships here, so every load finds nothing.
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { Succeeded = 1, Failed = 2 }

    /// <summary>A finished load: a handler added to Completed is called at once.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(AsyncOperationStatus status, TObject result) { Status = status; Result = result; }
        public AsyncOperationStatus Status { get; }
        public TObject Result { get; }
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>
        /// Every load reports Failed with a default result in this stub, unlike Addressables, which
        /// loads the asset found under the key.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(AsyncOperationStatus.Failed, default);
        public static void Release<TObject>(TObject obj) { }
    }
}
