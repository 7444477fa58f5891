// Stand-in for Unity Addressables' ResourceLocationMap: a catalog held as a key-to-locations table.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public class ResourceLocationMap : IResourceLocator
    {
        public string LocatorId { get; private set; }
        public Dictionary<object, IList<IResourceLocation>> Locations { get; } = new Dictionary<object, IList<IResourceLocation>>();

        public ResourceLocationMap(string id)
        {
            LocatorId = id;
        }

        /// <summary>
        /// Ignores the type argument and returns every location under the key, unlike Addressables,
        /// which keeps only the locations whose resource type fits that type.
        /// </summary>
        public bool Locate(object key, System.Type type, out IList<IResourceLocation> locations)
        {
            return Locations.TryGetValue(key, out locations);
        }
    }
}
