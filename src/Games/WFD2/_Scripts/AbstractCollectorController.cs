/*
 * Keeps collection progress in a persisted state object of type T and hands that state to
 * subclasses. Start subscribes to the game controller's scene-loaded event. Each scene load builds
 * a StatePrefsController under prefsSaveName, subscribes to its changes and pushes the current
 * state to OnStateChanged at once, so a subclass applies saved state without waiting for a change.
 * OnDestroy removes both subscriptions. The virtual members return zero or do nothing until a
 * subclass overrides them.
 */
using System;
using UnityEngine;
using _Core._Scripts;


namespace Games.WFD2._Scripts
{
    public abstract class AbstractCollectorController<T> : MonoBehaviour where T : class, new()
    {
        [SerializeField]
        protected int maxCollectCount;
        [SerializeField]
        protected string prefsSaveName;

        protected StatePrefsController<T> CollectorsState;


        public virtual int MaxCollectCount { get { return maxCollectCount; } }
        public virtual int CurrentCollectCount { get { return 0; } }

        public event Action EvtCollectProgressUpdated;

        protected virtual void Start()
        {
            Singleton<AbstractGameController>.Instance.OnSceneLoadedEvent += OnSceneLoaded;
        }

        protected virtual void OnDestroy()
        {
            // CollectorsState stays null until the first scene load, so an object destroyed before
            // then has no state subscription to remove.
            if (CollectorsState != null)
            {
                CollectorsState.OnStateChanged -= OnStateChanged;
            }

            Singleton<AbstractGameController>.IfInstanceNotNull(
                gameController => gameController.OnSceneLoadedEvent -= OnSceneLoaded,
                null
            );
        }

        protected virtual void OnSceneLoaded()
        {
            CollectorsState = new StatePrefsController<T>(Singleton<AbstractGameController>.Instance, prefsSaveName);
            CollectorsState.OnStateChanged += OnStateChanged;
            // Called by hand because subscribing alone would not deliver the state that already
            // exists.
            OnStateChanged(CollectorsState.CurrentState);
        }

        protected abstract void OnStateChanged(T state);

        public virtual void SaveCollectorsState() {}

        public virtual int GetProgress(Vector2Int position) { return 0; }
        public virtual void SetProgress(Vector2Int position, int value) {}

        public virtual void ProcessCollect(Action onFinishedCollection) {}

        protected void InvokeProgressUpdatedEvent()
        {
            EvtCollectProgressUpdated?.Invoke();
        }
    }
}
