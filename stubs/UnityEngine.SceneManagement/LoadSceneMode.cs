// Stand-in for Unity's SceneManagement.LoadSceneMode: a scene loaded alone or added to those loaded.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
