// Stand-in for Unity's UnityEngine.Events.UnityEvent: a list of callbacks with no argument, called by Invoke.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            Call(listener => ((UnityAction)listener)());
        }
    }
}
