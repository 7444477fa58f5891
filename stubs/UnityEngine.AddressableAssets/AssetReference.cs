// Stand-in for Unity Addressables' AssetReference: a reference to an addressable asset by its key, loaded and released through Addressables.
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        readonly string m_AssetGUID;
        AsyncOperationHandle operation;

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual object RuntimeKey => m_AssetGUID;

        // The asset loaded, while its load is held.
        public Object Asset => operation.IsValid() ? operation.Result as Object : null;

        public bool IsValid()
        {
            return operation.IsValid();
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            operation = handle;
            return handle;
        }

        public void ReleaseAsset()
        {
            if (!operation.IsValid())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            Addressables.Release(operation);
            operation = default;
        }
    }
}
