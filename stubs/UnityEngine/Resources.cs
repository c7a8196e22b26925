// Stand-in of the engine's Resources and ScriptableObject: an asset loaded by path is a blank placeholder named after it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!s_cache.TryGetValue((path, systemTypeInstance), out Object asset) || !Object.Alive(asset))
            {
                int slash = path.LastIndexOf('/');
                asset = Blank(systemTypeInstance, slash < 0 ? path : path.Substring(slash + 1));
                s_cache[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            EngineLoop.Post(op.Complete);
            return op;
        }

        // A blank asset of 'type': a prefab placeholder (out of the scene) for game objects and components,
        // otherwise an instance made with the type's simplest constructor (default arguments).
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = GameObject.Placeholder(name, true);
                return type == typeof(Object) || type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            ConstructorInfo best = null;
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (best == null || c.GetParameters().Length < best.GetParameters().Length)
                {
                    best = c;
                }
            }
            if (type.IsAbstract || best == null)
            {
                return null;
            }
            var args = Array.ConvertAll(best.GetParameters(), p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            var o = (Object)best.Invoke(args);
            o.name = name;
            return o;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
