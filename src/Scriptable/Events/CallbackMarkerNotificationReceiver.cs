/*
 * Base timeline notification receiver that passes only CallbackMarker notifications on to the
 * subclass's OnNotification and ignores every other kind.
 */
using UnityEngine;
using UnityEngine.Playables;
using com.telbeno.common.log;

namespace Scriptable.Events
{
    public abstract class CallbackMarkerNotificationReceiver : MonoBehaviour, INotificationReceiver
    {
        protected static readonly ILog logger = LoggerFactory.getLogger(typeof(CallbackMarkerNotificationReceiver));

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            // A null notification fails this type test and is dropped as well.
            if (notification is CallbackMarker marker)
            {
                OnNotification(origin, marker, context);
            }
        }
        
        public abstract void OnNotification(Playable origin, CallbackMarker notificationMarker, object context);
    }
}
