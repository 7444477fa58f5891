// Stand-in for Unity Addressables' AssetReferenceT<TObject>: an AssetReference to an asset of one type.
namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}
