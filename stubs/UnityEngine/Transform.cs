// Stand-in for Unity's UnityEngine.Transform: position, rotation and scale of an object, and its place among parent and children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        protected internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return parent_ == null ? localPos : parent_.TransformPoint(localPos); }
            set { localPos = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent_ == null ? localRot : parent_.rotation * localRot; }
            set { localRot = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Private in this stub; Unity's Transform exposes lossyScale as a public read-only
        /// property.
        /// </summary>
        Vector3 lossyScale => parent_ == null ? localScl : Vector3.Scale(parent_.lossyScale, localScl);

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent
        {
            get { return parent_; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        // Moves this object under another (or to the top); with worldPositionStays it keeps its place in the world.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parent_) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            parent_?.children.Remove(this);
            parent_ = parent;
            parent_?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                localScl = parent_ == null ? worldScale : Vector3.Scale(worldScale, Inverse(parent_.lossyScale));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive && !isActive)
            {
                gameObject.Deactivate();
            }
            else if (!wasActive && isActive)
            {
                gameObject.Activate();
            }
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub. In Unity, SetSiblingIndex on a root
            // object changes its order among the scene's root objects.
            if (parent_ == null) return;
            parent_.children.Remove(this);
            parent_.children.Insert(Mathf.Clamp(index, 0, parent_.children.Count), this);
        }

        // A child by name, or a path of names below this one ("a/b").
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPos + localRot * Vector3.Scale(localScl, point);
            return parent_ == null ? p : parent_.TransformPoint(p);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, vector);
            return parent_ == null ? v : parent_.TransformVector(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parent_ == null ? point : parent_.InverseTransformPoint(point);
            return Vector3.Scale(Quaternion.Inverse(localRot) * (p - localPos), Inverse(localScl));
        }

        // Moves the object by the translation along its own axes.
        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        // Turns the object by the Euler angles about its own axes.
        public void Rotate(Vector3 eulers)
        {
            localRot = localRot * Quaternion.Euler(eulers);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion r = Quaternion.AngleAxis(angle, axis);
            position = point + r * (position - point);
            rotation = r * rotation;
        }

        Matrix4x4 LocalToWorld()
        {
            Matrix4x4 local = Matrix4x4.TRS(localPos, localRot, localScl);
            return parent_ == null ? local : parent_.LocalToWorld() * local;
        }

        public Matrix4x4 worldToLocalMatrix => LocalToWorld().inverse;

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        static Vector3 Inverse(Vector3 v)
        {
            return new Vector3(v.x == 0f ? 0f : 1f / v.x, v.y == 0f ? 0f : 1f / v.y, v.z == 0f ? 0f : 1f / v.z);
        }

        // A replacement Transform (RectTransform) takes over the place of the one it replaces.
        internal virtual void CopyFrom(Transform old)
        {
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
            parent_ = old.parent_;
            if (parent_ != null) parent_.children[parent_.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform child in children) child.parent_ = this;
        }

        internal override Component CloneFor(GameObject newOwner)
        {
            var copy = (Transform)base.CloneFor(newOwner);
            copy.parent_ = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }
}
