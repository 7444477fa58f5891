// Stand-in for Unity's UnityEngine.LogType: the kind of a logged message.
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
