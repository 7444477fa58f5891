// Stand-in for Addressables' ResourceProviders.SceneInstance: a scene loaded through Addressables.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; set; }
    }
}
