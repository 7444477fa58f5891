// Stand-in for Unity's UnityEngine.ScriptableObject: a data object that lives outside any GameObject.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
