// Stand-in for Unity's UnityEngine.Animation: the legacy animation component; with no clips it plays nothing.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
    }
}
