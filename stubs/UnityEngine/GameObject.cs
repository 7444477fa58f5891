// Stand-in for Unity's UnityEngine.GameObject: a named node that holds components and a Transform in a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool isActive = true;

        /// <summary>
        /// This stub has no parameterless constructor, unlike Unity, where new GameObject() makes
        /// an object named "New Game Object"; callers here must pass a name.
        /// </summary>
        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AttachComponent(new Transform());
            foreach (Type type in components) AddComponent(type);
        }

        GameObject(bool bare)
        {
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        // The editor's static flag: held, with no effect in the player.
        public bool isStatic { get; set; }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => isActive;

        public bool activeInHierarchy => !destroyed && isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool active => activeInHierarchy;

        public void SetActive(bool value)
        {
            if (isActive == value) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive) Deactivate();
            isActive = value;
            if (value && activeInHierarchy) Activate();
        }

        // Awake (once) and OnEnable for every enabled behaviour that is now active, children after parents.
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                (c as Behaviour)?.OnBecameActive();
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Activate();
        }

        // OnDisable for every enabled behaviour that was active; their coroutines stop.
        internal void Deactivate()
        {
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
            foreach (Component c in components.ToArray())
            {
                (c as Behaviour)?.OnBecameInactive();
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException("AddComponent: " + componentType + " is not a component type.");
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(transform)) ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
                return transform;
            }
            foreach (RequireComponentAttribute required in componentType.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                foreach (Type type in required.types)
                    if (type != null && !type.IsAbstract && GetComponent(type) == null) AddComponent(type);
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            if (activeInHierarchy) (component as Behaviour)?.OnBecameActive();
            return component;
        }

        void AttachComponent(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        // A RectTransform (or other Transform) put in place of the plain one, as Unity does when a UI component is added.
        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = transform;
            replacement.gameObject = this;
            replacement.CopyFrom(old);
            components[0] = replacement;
            old.Unregister();
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, found);
            return found.Cast<T>().ToArray();
        }

        // This object's components, then its children's, depth first; inactive ones only when asked for.
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform.children)
                child.gameObject.CollectInChildren(type, includeInactive, found);
        }

        // Calls the named method on every script of this object that has it; an error is logged when none has.
        public void SendMessage(string methodName, object value = null)
        {
            // This stub has no overload that takes SendMessageOptions, unlike Unity, so a missing
            // receiver always logs an error, as Unity's default RequireReceiver does;
            // DontRequireReceiver cannot be chosen.
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed || PlayerLoopDriver.FindMethod(b.GetType(), methodName) == null) continue;
                received = true;
                PlayerLoopDriver.SendMessage(b, methodName, value);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // An active object by name, or by a path of names from a root ("a/b/c").
        public static GameObject Find(string name)
        {
            Object[] all;
            lock (live) all = live.ToArray();
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject g in all.OfType<GameObject>())
            {
                if (!g.activeInHierarchy || g.name != path[path.Length - 1]) continue;
                Transform t = g.transform;
                int i = path.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == path[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (!name.StartsWith("/") || t.parent == null)) return g;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            transform.SetParent(null, false);
            for (int i = components.Count - 1; i > 0; i--)
                components[i].DestroyNow();
            transform.Unregister();
            Unregister();
        }

        // A copy of the object, its components and its children; map holds each original and its copy.
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(true);
            copy.name = source.name;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.isActive = source.isActive;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component componentCopy = c.CloneFor(copy);
                copy.components.Add(componentCopy);
                map[c] = componentCopy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.parent_ = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        // Fields of the copied components that point into the original hierarchy are pointed at the copies.
        internal static void RemapReferences(Dictionary<Object, Object> map)
        {
            foreach (Object copy in map.Values.ToArray())
            {
                if (!(copy is Component) || copy is Transform) continue;
                for (Type t = copy.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(copy);
                        if (value is Object o && map.TryGetValue(o, out Object mapped))
                            f.SetValue(copy, mapped);
                        else if (value is Array array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                        {
                            var copied = (Array)array.Clone();
                            for (int i = 0; i < copied.Length; i++)
                                if (copied.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copied.SetValue(m, i);
                            f.SetValue(copy, copied);
                        }
                        else if (value is IList list && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)
                            && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                        {
                            var copied = (IList)Activator.CreateInstance(f.FieldType);
                            foreach (object e in list)
                                copied.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
                            f.SetValue(copy, copied);
                        }
                    }
                }
            }
        }
    }
}
