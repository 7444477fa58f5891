// Stand-in for Unity's JsonUtility: objects' serializable fields to and from JSON.
namespace UnityEngine
{
    public static class JsonUtility
    {
    }
}
