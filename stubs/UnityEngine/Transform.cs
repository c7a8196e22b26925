// Stand-in of the engine's Transform: the object hierarchy and local/world positions, rotations and scales.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

        // Subclasses (RectTransform) call this; components are made by AddComponent.
        internal Transform()
        {
        }

        internal override void ResetCopy()
        {
            m_parent = null;
            m_children = new List<Transform>();
        }

        // Puts 'next' in this transform's place (adding a RectTransform replaces the Transform).
        internal Transform ReplaceWith(Transform next)
        {
            GameObject go = m_gameObject;
            next.m_gameObject = go;
            next.m_parent = m_parent;
            next.m_children = m_children;
            next.m_localPosition = m_localPosition;
            next.m_localRotation = m_localRotation;
            next.m_localScale = m_localScale;
            if (m_parent is not null)
            {
                m_parent.m_children[m_parent.m_children.IndexOf(this)] = next;
            }
            foreach (Transform c in m_children)
            {
                c.m_parent = next;
            }
            go.m_components[0] = next;
            m_children = new List<Transform>();
            m_parent = null;
            m_destroyed = true;
            return next;
        }

        // ---- hierarchy ----
        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent is not null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount => m_children.Count;
        // On a placeholder the missing children up to the index are made (placeholders named after their index).
        public Transform GetChild(int index)
        {
            while (index >= m_children.Count && m_gameObject.IsPlaceholder)
            {
                GameObject.Placeholder("Child" + m_children.Count).transform.SetParentQuiet(this, false);
            }
            return m_children[index];
        }
        public IEnumerator GetEnumerator() => new List<Transform>(m_children).GetEnumerator();

        internal bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t is not null; t = t.m_parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool wasActive = m_gameObject.activeInHierarchy;
            if (!SetParentQuiet(p, worldPositionStays))
            {
                return;
            }
            if (wasActive != m_gameObject.activeInHierarchy)
            {
                Life.Refresh(m_gameObject);
            }
        }

        internal bool SetParentQuiet(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_parent))
            {
                return false;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError($"SetParent: {name} cannot be a child of its own descendant {p.name}");
                return false;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            int scene = root.gameObject.m_sceneHandle;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            if (p == null)
            {
                m_gameObject.m_sceneHandle = scene;
            }
            else
            {
                p.m_children.Add(this);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            return true;
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public int GetSiblingIndex() => m_parent is null ? 0 : m_parent.m_children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_parent is null)
            {
                return;
            }
            List<Transform> list = m_parent.m_children;
            list.Remove(this);
            list.Insert(index < 0 ? 0 : index > list.Count ? list.Count : index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        // Finds a descendant by path "a/b"; on a placeholder the missing children are made (placeholders too).
        public Transform Find(string path)
        {
            Transform t = FindStrict(path);
            if (t != null || path == null || !m_gameObject.IsPlaceholder)
            {
                return t;
            }
            t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.Child(part);
                if (next == null)
                {
                    var go = GameObject.Placeholder(part);
                    go.transform.SetParentQuiet(t, false);
                    next = go.transform;
                }
                t = next;
            }
            return t;
        }

        internal Transform FindStrict(string path)
        {
            if (path == null)
            {
                return null;
            }
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.Child(part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        Transform Child(string n)
        {
            foreach (Transform c in m_children)
            {
                if (c.m_gameObject.m_name == n)
                {
                    return c;
                }
            }
            return null;
        }

        // This object and all below it, parents first.
        internal List<GameObject> Subtree()
        {
            var list = new List<GameObject>();
            AddSubtree(list);
            return list;
        }

        void AddSubtree(List<GameObject> list)
        {
            list.Add(m_gameObject);
            foreach (Transform c in m_children)
            {
                c.AddSubtree(list);
            }
        }

        // ---- space ----
        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_localRotation.eulerAngles;
            set => m_localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_localScale;
                for (Transform t = m_parent; t is not null; t = t.m_parent)
                {
                    s = new Vector3(s.x * t.m_localScale.x, s.y * t.m_localScale.y, s.z * t.m_localScale.z);
                }
                return s;
            }
        }

        public Vector3 forward
        {
            get => rotation * new Vector3(0f, 0f, 1f);
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 s = m_localScale;
            Vector3 local = m_localPosition + m_localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
            return m_parent is null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = m_parent is null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(d);
            }
        }

        public void Rotate(Vector3 eulers)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            float len = (float)System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            double half = angle * System.Math.PI / 360.0;
            float s = len == 0f ? 0f : (float)System.Math.Sin(half) / len;
            m_localRotation = m_localRotation * new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
        }
    }
}
