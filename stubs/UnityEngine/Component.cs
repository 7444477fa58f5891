// Stand-in for Unity's UnityEngine.Component: a part attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform => owner?.transform;

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public bool CompareTag(string tag)
        {
            // A tag that is not defined just gives false here, unlike Unity, which also reports it
            // as an error.
            return owner.tag == tag;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public Component[] GetComponents(Type type) => owner.GetComponents(type);

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => owner.GetComponentsInChildren(includeInactive, result);

        public void SendMessage(string methodName, object value = null) => owner.SendMessage(methodName, value);

        // Destroying a component removes it from its object; a Transform goes only with its object.
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform && owner != null && !owner.destroyed)
            {
                Debug.LogError("Can't destroy Transform component of '" + owner.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            OnDestroying();
            owner?.components.Remove(this);
            Unregister();
        }

        // What a component does as it goes (a MonoBehaviour's OnDisable and OnDestroy).
        internal virtual void OnDestroying()
        {
        }

        // A field-by-field copy attached to another object, as Instantiate makes it.
        internal virtual Component CloneFor(GameObject newOwner)
        {
            var copy = (Component)MemberwiseClone();
            copy.Register();
            copy.owner = newOwner;
            return copy;
        }
    }
}
