// Stand-in for Unity's SceneManagement.Scene: a loaded scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
    }
}
