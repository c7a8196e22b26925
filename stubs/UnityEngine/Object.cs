// Stand-in of the engine's base object: names, instantiation (deep copy), destruction and the null test of destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = Interlocked.Increment(ref s_nextId);
        internal string m_name = "";
        internal bool m_destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value ?? "";

        public int GetInstanceID() => m_id;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn)
            {
                return true;
            }
            if (an || bn)
            {
                return an ? b.m_destroyed : a.m_destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);

        static readonly MethodInfo s_memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)s_memberwise.Invoke(original, null);
                copy.m_id = Interlocked.Increment(ref s_nextId);
                copy.m_name = original.m_name + "(Clone)";
                CopyFields(copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), typeof(Object));
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CloneNode(source, map, pairs);
            root.m_name = source.m_name + "(Clone)";
            root.m_sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            foreach (var (from, to) in pairs)
            {
                CopyFields(to, map, to is Transform ? typeof(Transform) : typeof(Component));
            }
            foreach (var (from, to) in pairs)
            {
                to.Cloned(from, v => CopyValue(v, map));
            }
            Transform t = root.transform, st = source.transform;
            if (st.m_parent is not null && (parent is null || worldStays))
            {
                t.position = st.position;
                t.rotation = st.rotation;
                t.m_localScale = st.lossyScale;
            }
            if (parent != null)
            {
                t.SetParentQuiet(parent, worldStays);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            Life.Refresh(root);
            return (Object)map[original];
        }

        static GameObject CloneNode(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_name, false);
            go.m_activeSelf = src.m_activeSelf;
            go.m_placeholder = src.m_placeholder;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            foreach (Component c in src.m_components)
            {
                var copy = (Component)s_memberwise.Invoke(c, null);
                copy.m_id = Interlocked.Increment(ref s_nextId);
                copy.m_gameObject = go;
                copy.ResetCopy();
                go.m_components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
                if (copy is MonoBehaviour mb)
                {
                    Life.Register(mb);
                }
            }
            foreach (Transform child in src.transform.m_children)
            {
                var cg = CloneNode(child.gameObject, map, pairs);
                cg.transform.m_parent = go.transform;
                go.transform.m_children.Add(cg.transform);
            }
            return go;
        }

        // Copies the fields declared below 'stop': references into the copied hierarchy are remapped, lists and
        // arrays copied, the engine stand-ins' helper objects (events and the like) copied, delegates (runtime listeners) dropped.
        internal static void CopyFields(object target, Dictionary<object, object> map, Type stop)
        {
            for (Type t = target.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.FieldType.IsValueType)
                    {
                        f.SetValue(target, CopyValue(f.GetValue(target), map));
                    }
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Type || v is MemberInfo)
            {
                return v;
            }
            if (map.TryGetValue(v, out object done))
            {
                return done;
            }
            if (v is Delegate)
            {
                return null;
            }
            if (v is Object)
            {
                return v;
            }
            Type t = v.GetType();
            if (t.IsValueType)
            {
                return v;
            }
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                if (!t.GetElementType().IsValueType)
                {
                    for (int i = 0; i < na.Length; i++)
                    {
                        na.SetValue(CopyValue(na.GetValue(i), map), i);
                    }
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                if (!typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
                {
                    foreach (object e in (IList)v)
                    {
                        nl.Add(CopyValue(e, map));
                    }
                }
                return nl;
            }
            // The hosts' ExtralDatas entries are serialized data too: copied, their references into the copy remapped.
            if (t.Assembly == typeof(Object).Assembly && t.IsClass && t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro") || t.Name == "BehaviourParamas"))
            {
                object c = s_memberwise.Invoke(v, null);
                map[v] = c;
                CopyFields(c, map, typeof(object));
                return c;
            }
            return v;
        }

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
            {
                Life.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
            {
                Life.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.m_sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
            }
        }

        // ---- finding ----
        public static T FindObjectOfType<T>()
        {
            foreach (object o in Life.FindAll(typeof(T), false))
            {
                return (T)o;
            }
            return default;
        }

        public static T[] FindObjectsOfType<T>()
        {
            var list = new List<T>();
            foreach (object o in Life.FindAll(typeof(T), false))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }
    }
}
