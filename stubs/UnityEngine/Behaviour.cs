// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken;
        internal bool onEnableCalled;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
                if (value) CallOnEnable();
                else CallOnDisable();
            }
        }

        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        // The object became active in the hierarchy: Awake once, then OnEnable if enabled.
        internal void OnBecameActive()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                OnAwake();
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (isEnabled && !onEnableCalled) CallOnEnable();
        }

        internal void OnBecameInactive()
        {
            if (awoken && onEnableCalled) CallOnDisable();
        }

        void CallOnEnable()
        {
            onEnableCalled = true;
            OnEnabling();
        }

        void CallOnDisable()
        {
            onEnableCalled = false;
            OnDisabling();
        }

        internal override void OnDestroying()
        {
            OnBecameInactive();
        }

        // Hooks for MonoBehaviour's messages.
        internal virtual void OnAwake()
        {
        }

        internal virtual void OnEnabling()
        {
        }

        internal virtual void OnDisabling()
        {
        }

        internal override Component CloneFor(GameObject newOwner)
        {
            var copy = (Behaviour)base.CloneFor(newOwner);
            copy.awoken = false;
            copy.onEnableCalled = false;
            return copy;
        }
    }
}
