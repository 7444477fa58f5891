// Stand-in for Unity's SceneManagement.UnloadSceneOptions.
namespace UnityEngine.SceneManagement
{
    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }
}
