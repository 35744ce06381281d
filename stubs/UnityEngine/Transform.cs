// Stand-in for Unity's Transform (and the RectTransform base): parent/children, local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }

        /// <summary>Local point to world point, through this transform's scale, rotation and position and its parents'.</summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            var q = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? q : m_parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            var r = Quaternion.Inverse(m_localRotation) * (q - m_localPosition);
            return new Vector3(Div(r.x, m_localScale.x), Div(r.y, m_localScale.y), Div(r.z, m_localScale.z));
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }

        // ---- Hierarchy ----
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index) { return m_children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            bool wasActive = m_gameObject.activeInHierarchy;
            var pos = position; var rot = rotation; var scale = lossyScale;
            if (m_parent != null) m_parent.m_children.Remove(this);
            // This method sends no OnTransformParentChanged or OnTransformChildrenChanged message;
            // Unity sends both when a parent changes.
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = m_gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                if (nowActive) World.Activate(m_gameObject); else World.Deactivate(m_gameObject);
            }
        }

        public void DetachChildren()
        {
            foreach (var child in m_children.ToArray()) child.SetParent(null, true);
        }

        /// <summary>A child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>
        /// A copy of the children is enumerated, so reparenting or destroying them during a foreach
        /// still visits each one; Unity's enumerator reads the live list by index, so such changes
        /// skip children there.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }

    public partial class RectTransform : Transform { }
}
