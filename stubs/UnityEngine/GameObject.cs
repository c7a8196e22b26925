// Stand-in of the engine's GameObject and Component model (activity, components, placeholders, hosted scripts).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // A component that hosts a hot-update script (not a Component) and answers for it in GetComponent<T>.
    internal interface IScriptHost
    {
        object Script { get; }
    }

    internal static class ScriptHosting
    {
        // Set by the app's hosting stand-in: adds the host component for the script type and returns the script.
        internal static Func<GameObject, Type, object> Add;
        // Set by the same stand-in: hosts on a new placeholder what the app's prefab of that key holds.
        internal static Action<GameObject> Made;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_placeholder;
        internal bool m_asset;
        internal int m_sceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
            Attach(new Transform());
        }

        internal GameObject(string name, bool unused)
        {
            m_name = name ?? "";
            m_sceneHandle = SceneManager.ActiveHandle;
            Life.Register(this);
        }

        // An active object flagged as a placeholder (a blank engine asset, laid out by a RectTransform); 'asset' keeps it out of the scene (a prefab).
        internal static GameObject Placeholder(string name, bool asset = false)
        {
            var go = new GameObject(name) { m_placeholder = true, m_asset = asset };
            go.transform.ReplaceWith(new RectTransform());
            ScriptHosting.Made?.Invoke(go);
            return go;
        }

        public Transform transform => (Transform)m_components[0];
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.m_sceneHandle);

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.m_parent)
                {
                    GameObject g = t.gameObject;
                    if (!g.m_activeSelf || g.m_destroyed || (t.m_parent is null && g.m_asset))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsPlaceholder
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.m_parent)
                {
                    if (t.gameObject.m_placeholder)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            m_activeSelf = value;
            Life.Refresh(this);
        }

        public bool CompareTag(string t) => tag == t;

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        // ---- adding ----
        public T AddComponent<T>() => (T)AddAny(typeof(T));
        public object AddComponent(Type componentType) => AddAny(componentType);

        internal object AddAny(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type))
            {
                if (ScriptHosting.Add == null || (type.IsAbstract && !IsPlaceholder) || type.IsInterface)
                {
                    Debug.LogError($"AddComponent: cannot add {type.FullName} to {m_name}");
                    return null;
                }
                return ScriptHosting.Add(this, type);
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(transform) || type.IsAbstract ? transform : transform.ReplaceWith((Transform)Activator.CreateInstance(type, true));
            }
            if (type.IsAbstract)
            {
                Debug.LogError($"AddComponent: cannot add the abstract {type.FullName} to {m_name}");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb)
            {
                Life.Register(mb);
                Life.RefreshOne(mb);
            }
            return c;
        }

        // ---- finding components ----
        // A component that is a 'type', or the script of a host component when the script is one.
        internal object Find(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            foreach (Component c in m_components)
            {
                if (c is IScriptHost h && type.IsInstanceOfType(h.Script))
                {
                    return h.Script;
                }
            }
            return null;
        }

        internal void FindAll(Type type, List<object> into)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    into.Add(c);
                }
                else if (c is IScriptHost h && type.IsInstanceOfType(h.Script))
                {
                    into.Add(h.Script);
                }
            }
        }

        // GetComponent: on a placeholder a missing component (or hosted script) is added.
        internal object Get(Type type)
        {
            object found = Find(type);
            // An abstract hot-update behaviour too: the prefab hosts the class its key names.
            if (found == null && IsPlaceholder && !type.IsInterface && (!type.IsAbstract || !typeof(Component).IsAssignableFrom(type)))
            {
                found = AddAny(type);
            }
            return found;
        }

        public T GetComponent<T>() => (T)Get(typeof(T));
        public Component GetComponent(Type type) => Get(type) as Component;

        public T[] GetComponents<T>()
        {
            var list = new List<object>();
            FindAll(typeof(T), list);
            return Cast<T>(list);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in transform.Subtree())
            {
                if (g == this || includeInactive || g.activeInHierarchy)
                {
                    object o = g.Find(typeof(T));
                    if (o != null)
                    {
                        return (T)o;
                    }
                }
            }
            return IsPlaceholder ? (T)Get(typeof(T)) : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<object>();
            foreach (GameObject g in transform.Subtree())
            {
                if (includeInactive || g.activeInHierarchy)
                {
                    g.FindAll(typeof(T), list);
                }
            }
            return Cast<T>(list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.m_parent)
            {
                object o = t.gameObject.Find(typeof(T));
                if (o != null)
                {
                    return (T)o;
                }
            }
            return IsPlaceholder ? (T)Get(typeof(T)) : default;
        }

        static T[] Cast<T>(List<object> list)
        {
            var a = new T[list.Count];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = (T)list[i];
            }
            return a;
        }

        // ---- finding objects ----
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject g in Life.SceneObjects())
            {
                bool isRoot = g.transform.m_parent is null;
                if (g.m_name == first && g.activeInHierarchy && (isRoot || !name.StartsWith("/")))
                {
                    if (slash < 0)
                    {
                        return g;
                    }
                    Transform t = g.transform.FindStrict(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;

        internal override string GetName() => m_gameObject != null ? m_gameObject.m_name : m_name;

        internal override void SetName(string value)
        {
            if (m_gameObject != null)
            {
                m_gameObject.name = value;
            }
            else
            {
                m_name = value ?? "";
            }
        }

        // Called on a copy made by Instantiate, before its fields are remapped.
        internal virtual void ResetCopy()
        {
        }

        // Called on a copy made by Instantiate after every copy's fields are remapped; 'copy' maps a value
        // of the original hierarchy to its copy (components, game objects, lists, stand-in helper objects).
        internal virtual void Cloned(Component original, Func<object, object> copy)
        {
        }

        public bool CompareTag(string t) => m_gameObject.tag == t;
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    if (this is MonoBehaviour mb && !m_destroyed)
                    {
                        Life.RefreshOne(mb);
                    }
                }
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
