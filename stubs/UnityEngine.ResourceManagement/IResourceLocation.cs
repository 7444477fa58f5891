// Stand-in for Unity Addressables' IResourceLocation: where an asset or bundle is and what it needs.
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        object Data { get; }
        IList<IResourceLocation> Dependencies { get; }
    }
}
