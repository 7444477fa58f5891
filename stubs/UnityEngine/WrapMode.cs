// Stand-in for Unity's UnityEngine.WrapMode: what an AnimationCurve gives before its first key and after its last.
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }
}
