// Stand-in for Unity's SceneManagement.UnloadSceneOptions: what goes with an unloaded scene.
namespace UnityEngine.SceneManagement
{
    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }
}
