// Stand-in for Unity's UnityEngine.Object: the base of every engine object (name, id, null semantics, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId;
        internal static readonly List<Object> live = new List<Object>();

        int instanceId;
        string objectName = "";
        internal bool destroyed;

        public Object()
        {
            Register();
        }

        internal void Register()
        {
            lock (live)
            {
                // Ids count up from 1 in order of creation, so every object here has a positive
                // id, whereas Unity gives objects made at run time negative ids.
                instanceId = ++nextInstanceId;
                destroyed = false;
                live.Add(this);
            }
        }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // Destroyed at the end of the current frame.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            PlayerLoopDriver.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        // Marks the object dead; GameObject and Component extend this to tear down what they hold.
        internal virtual void DestroyNow()
        {
            Unregister();
        }

        internal void Unregister()
        {
            lock (live)
            {
                destroyed = true;
                live.Remove(this);
            }
        }

        // There are no scenes to unload, so there is nothing to keep an object from.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false);
        }

        // The copy is placed at the world position and rotation given.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            Object copy = Clone(original, parent, true);
            Transform t = copy is GameObject g ? g.transform : ((Component)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return (T)copy;
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // A field-by-field copy: objects the fields refer to are shared, so a Material
                // copied this way shares its dictionary of property values with the original and a
                // value set on one shows on the other, whereas Unity's Instantiate gives an
                // independent copy.
                Object copy = (Object)original.MemberwiseClone();
                copy.Register();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = GameObject.CloneHierarchy(sourceObject, map);
            clone.name = sourceObject.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            GameObject.RemapReferences(map);
            clone.Activate();
            return original is GameObject ? clone : map[original];
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)Find(typeof(T), false).FirstOrDefault();
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)Find(typeof(T), includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Find(typeof(T), false).Cast<T>().ToArray();
        }

        // Live objects of the type; GameObjects and components only while active in the hierarchy, unless inactive ones are asked for.
        static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            Object[] all;
            lock (live) all = live.ToArray();
            return all.Where(o => type.IsInstanceOfType(o) && !o.destroyed
                && (includeInactive || ((!(o is Component c) || c.gameObject.activeInHierarchy)
                    && (!(o is GameObject g) || g.activeInHierarchy))));
        }
    }
}
