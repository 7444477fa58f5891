/*
 * Event asset that keeps a list of listeners and passes each value given to Invoke to every
 * registered listener, last registered first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Scriptable.Events
{
    public class BaseGameEvent<T> : ScriptableObject
    {
        #region Fields

        private readonly List<IGameEventListener<T>> eventListeners = new List<IGameEventListener<T>>();

        #endregion
    
        #region Methods

        public void Invoke(T item)
        {
            // Walking backwards lets a listener unregister itself inside its own callback without
            // shifting the entries still to be called.
            for (int i = eventListeners.Count - 1; i >= 0; i--)
            {
                eventListeners[i].Invoke(item);
            }
        }

        public void RegisterListener(IGameEventListener<T> listener)
        {
            // Duplicate registrations are ignored, so each listener runs once per Invoke.
            if (!eventListeners.Contains(listener))
            {
                eventListeners.Add(listener);
            }
        }

        public void UnregisterListener(IGameEventListener<T> listener)
        {
            if (eventListeners.Contains(listener))
            {
                eventListeners.Remove(listener);
            }
        }

        #endregion
    }
}
