// Stand-in for Unity's SceneManagement.SceneManager: the loaded scenes (the player has one scene and no scene assets).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
