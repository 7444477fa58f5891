/*
 * Binds one typed event asset to a serialized UnityEvent: the component registers on the asset
 * while enabled and relays every invoked value to the response. Timeline CallbackMarkers addressed
 * to this component fire the same response. The per-type subclasses only fix T and E.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Scriptable.Events
{
    public abstract class GameEventListener<T, E> : GameEventListenerBase<T>
        where E : BaseGameEvent<T>
    {
        #region Fields
        
        [SerializeField] private E gameEvent;

        [SerializeField] private UnityEvent<T> unityEventResponse;
        
        public E GameEvent
        {
            get => gameEvent;
            set => gameEvent = value;
        }
        
        #endregion
        
        #region Unity Event Functions
        
        private void OnEnable()
        {
            // With no asset assigned there is nothing to register; setting GameEvent while enabled
            // does not register until the next OnEnable.
            if (gameEvent is not BaseGameEvent<T> eventBase) return;
            eventBase.RegisterListener(this);
        }

        private void OnDisable()
        {
            if (gameEvent is not BaseGameEvent<T> eventBase) return;
            eventBase.UnregisterListener(this);
        }
        
        #endregion
        
        #region Methods
        
        /// <inheritdoc />
        public override void Invoke(T item) => unityEventResponse?.Invoke(item);
        
        /// <inheritdoc />
        public override void OnNotification(Playable origin, CallbackMarker notificationMarker, object context)
        {
            // Stop execution if callback is for another receiver.
            if (notificationMarker.target != this) return;
            
            // Marker data that isn't a T, null included, still fires the response with default(T),
            // e.g. 0 for an int listener.
            if (notificationMarker.data is T data) unityEventResponse?.Invoke(data);
            else unityEventResponse?.Invoke(default);
        }
        
        #endregion
    }

    /// <summary>
    /// Joins the timeline receiver with IGameEventListener&lt;T&gt;, the type BaseGameEvent keeps
    /// in its list.
    /// </summary>
    public abstract class GameEventListenerBase<T> : CallbackMarkerNotificationReceiver, IGameEventListener<T>
    {
        /// <inheritdoc />
        public abstract void Invoke(T item);
    }
}
