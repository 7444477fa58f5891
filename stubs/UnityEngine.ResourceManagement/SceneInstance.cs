// Stand-in for Unity Addressables' SceneInstance: a scene loaded through Addressables and its activation.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }

        public AsyncOperation ActivateAsync()
        {
            return new AsyncOperation();
        }
    }
}
