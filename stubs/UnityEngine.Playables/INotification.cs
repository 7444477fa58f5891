// Stand-in for Unity's UnityEngine.Playables.INotification: a message a playable sends to the receivers of its output.
namespace UnityEngine.Playables
{
    public interface INotification
    {
    }
}
