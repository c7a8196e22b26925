// Stand-in of the app's singletons (Baidu.VR.Singleton, Singleton2, SingletonDontDestroy) and its base yield instruction.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Baidu.VR
{
    // One instance per type for all the singleton flavours: a component type gets its own object, any other type is constructed.
    internal static class SingletonStore
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        internal static object Get(Type type, bool keep)
        {
            if (type == typeof(Baidu.APPFramework.InputSDK.Player))
            {
                type = typeof(Player);
            }
            lock (instances)
            {
                if (instances.TryGetValue(type, out object found) && !(found is Object o && o == null))
                {
                    return found;
                }
                object made;
                if (typeof(Component).IsAssignableFrom(type))
                {
                    // The player rig is an app prefab: a blank placeholder; other components get a plain object.
                    var go = typeof(Player).IsAssignableFrom(type) ? GameObject.Placeholder(type.Name) : new GameObject(type.Name);
                    if (keep)
                    {
                        Object.DontDestroyOnLoad(go);
                    }
                    // Stored before its Awake runs, so an Awake that asks for the instance gets this one.
                    go.SetActive(false);
                    made = go.AddComponent(type);
                    instances[type] = made;
                    go.SetActive(true);
                }
                else
                {
                    made = Activator.CreateInstance(type, true);
                    instances[type] = made;
                }
                return made;
            }
        }
    }

    public class Singleton<T>
    {
        public static T Instance => (T)SingletonStore.Get(typeof(T), false);
    }

    public class Singleton2<T> where T : class
    {
        public static T Instance => (T)SingletonStore.Get(typeof(T), false);
    }

    public class SingletonDontDestroy<T> where T : class
    {
        public static T Instance => (T)SingletonStore.Get(typeof(T), true);
    }

    /// <summary>A wait that ends once the subclass sets m_isDone.</summary>
    public abstract class ZionBaseYieldInstruction : CustomYieldInstruction
    {
        protected bool m_isDone;

        public virtual bool IsDone() => m_isDone;
        public override bool keepWaiting => !m_isDone;
        public virtual void Update() { }
    }
}
