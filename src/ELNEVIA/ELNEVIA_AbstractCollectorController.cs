/*
 * Base for collector components. On every scene-load event from the game controller it builds a
 * StatePrefsController for the prefsSaveName key, subscribes the subclass's OnStateChanged and
 * pushes the current state at once. Progress, counts, saving and collecting return zero or do
 * nothing here, for subclasses to override. Subclasses raise EvtCollectProgressUpdated through
 * InvokeProgressUpdatedEvent.
 */
using System;
using UnityEngine;

namespace ELNEVIA
{
    public abstract class ELNEVIA_AbstractCollectorController<T> : MonoBehaviour where T : class, new()
    {
        public event Action EvtCollectProgressUpdated;

        [SerializeField]
        protected string prefsSaveName;
        
        protected StatePrefsController<T> CollectorsState;

        protected virtual void Start()
        {
            // Because the subscription happens in Start, a scene-load event raised before Start
            // runs is not seen.
            Singleton<AbstractGameController>.Instance.OnSceneLoadedEvent += OnSceneLoaded;
        }

        protected virtual void OnDestroy()
        {
            if (CollectorsState != null)
            {
                CollectorsState.OnStateChanged -= OnStateChanged;
            }

            // Skips unsubscribing when no game controller instance exists at teardown.
            Singleton<AbstractGameController>.IfInstanceNotNull(
                gameController => { gameController.OnSceneLoadedEvent -= OnSceneLoaded; });
        }

        protected abstract void OnStateChanged(T state);

        protected virtual void OnSceneLoaded()
        {
            CollectorsState = new StatePrefsController<T>(Singleton<AbstractGameController>.Instance, prefsSaveName);
            CollectorsState.OnStateChanged += OnStateChanged;
            // Called directly so the subclass sees the loaded state without waiting for a change.
            OnStateChanged(CollectorsState.CurrentState);
        }

        public virtual int CurrentCollectCount
        {
            get { return 0; }
        }

        public virtual void SaveCollectorsState()
        {
        }

        public virtual int GetProgress(Vector2Int position)
        {
            return 0;
        }

        public virtual void SetProgress(Vector2Int position, int value)
        {
        }

        public virtual void ProcessCollect(Action onFinishedCollection)
        {
        }

        protected void InvokeProgressUpdatedEvent()
        {
            EvtCollectProgressUpdated?.Invoke();
        }
    }
}
