// Stand-in for Unity's UnityEngine.Events.UnityEventBase: what every UnityEvent shares.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added at run time, called in the order they were added.
        internal readonly List<Delegate> listeners = new List<Delegate>();

        // Persistent listeners are those set up in the editor and serialized with the scene; the player loads no scenes, so there are none.
        public int GetPersistentEventCount()
        {
            return 0;
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        internal void Add(Delegate call)
        {
            listeners.Add(call);
        }

        internal void Remove(Delegate call)
        {
            listeners.Remove(call);
        }

        // A listener that throws is logged and the others are still called, as Unity does.
        internal void Call(Action<Delegate> call)
        {
            foreach (Delegate listener in listeners.ToArray())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
