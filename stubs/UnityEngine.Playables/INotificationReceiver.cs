// Stand-in for Unity's UnityEngine.Playables.INotificationReceiver: a component that takes notifications sent by a graph.
namespace UnityEngine.Playables
{
    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }
}
