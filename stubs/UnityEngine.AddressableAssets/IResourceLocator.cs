// Stand-in for Unity Addressables' IResourceLocator: a catalog that maps keys to locations.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        bool Locate(object key, System.Type type, out IList<IResourceLocation> locations);
    }
}
