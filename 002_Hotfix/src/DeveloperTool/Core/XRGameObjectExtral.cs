using System;
using System.Collections.Generic;
using UnityEngine;
using Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition;

namespace Hotfix.DeveloperTool.Core
{
    /// <summary>
    /// Lookups for script behaviours hosted on XRBehaviourUnity components, matched by script class
    /// name or by type.
    /// </summary>
    public static class XRGameObjectExtral
    {
        #region 

        //针对热更协议类的特殊处理

        public static T GetComponent<T>(this Transform trans, string TrueClassName) where T : XRBehaviour
        {
            // Every host component on the object is scanned in order; the first match wins.
            XRBehaviourUnity[] component = trans.GetComponents<XRBehaviourUnity>();
            if (component == null) return null;

            System.Type type = typeof(T);
            for (int i = 0; i < component.Length; i++)
            {
                // An exact name match returns at once, even before later components are checked
                // for type.
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    return (T)component[i].DllClass;
                }

                //完全两个类。一个是热更协议基类，另一个是继承自这个基类的具体逻辑，此时type与component[i].DllClass类型不同，
                //需进行基类和子类的比较
                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                // A subclass match returns at once too, so an earlier subclass can win over a
                // later exact name match.
                if (bCheckSubclass)
                {
                    return (T)component[i].DllClass;
                }
            }
            return null;
        }

        public static T GetComponent<T>(this GameObject obj, string TrueClassName) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = obj.GetComponents<XRBehaviourUnity>();
            if (component == null) return null;
            System.Type type = typeof(T);
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    return (T)component[i].DllClass;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    return (T)component[i].DllClass;
                }
            }
            return null;
        }

        public static T GetComponent<T>(this Transform trans) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = trans.GetComponents<XRBehaviourUnity>();
            if (component == null) return null;

            System.Type type = typeof(T);
            // The expected name is the full name of T, such as "Hotfix.Foo" for a class Foo in
            // namespace Hotfix; a nested class name does not include its outer class.
            string TrueClassName = type.Namespace + "." + type.Name;
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    return (T)component[i].DllClass;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    return (T)component[i].DllClass;
                }
            }
            return null;
        }

        public static T GetComponent<T>(this GameObject obj) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = obj.GetComponents<XRBehaviourUnity>();
            if (component == null) return null;
            System.Type type = typeof(T);
            string TrueClassName = type.Namespace + "." + type.Name;
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    return (T)component[i].DllClass;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    return (T)component[i].DllClass;
                }
            }
            return null;
        }

        //获取这个组件的所有实例脚本
        public static T[] GetComponents<T>(this Transform trans, string TrueClassName) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = trans.GetComponents<XRBehaviourUnity>();
            List<T> ret = new List<T>();
            // The list is built first, but with no components null is returned rather than an
            // empty array.
            if (component == null) return null;

            System.Type type = typeof(T);
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    ret.Add((T)component[i].DllClass);
                    continue;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    ret.Add((T)component[i].DllClass);
                    continue;
                }
            }
            // An object with no matching script yields an empty array.
            return ret.ToArray();
        }


        public static T[] GetComponents<T>(this GameObject obj, string TrueClassName) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = obj.GetComponents<XRBehaviourUnity>();
            List<T> ret = new List<T>();
            if (component == null) return null;
            System.Type type = typeof(T);
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    ret.Add((T)component[i].DllClass);
                    continue;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    ret.Add((T)component[i].DllClass);
                    continue;
                }
            }
            return ret.ToArray();
        }


        public static T[] GetComponents<T>(this Transform trans) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = trans.GetComponents<XRBehaviourUnity>();
            if (component == null) return null;

            List<T> ret = new List<T>();

            System.Type type = typeof(T);
            string TrueClassName = type.Namespace + "." + type.Name;
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    ret.Add((T)component[i].DllClass);
                    continue;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    ret.Add((T)component[i].DllClass);
                }
            }
            return ret.ToArray();
        }

        public static T[] GetComponents<T>(this GameObject obj) where T : XRBehaviour
        {
            XRBehaviourUnity[] component = obj.GetComponents<XRBehaviourUnity>();

            List<T> ret = new List<T>();

            if (component == null) return null;
            System.Type type = typeof(T);
            string TrueClassName = type.Namespace + "." + type.Name;
            for (int i = 0; i < component.Length; i++)
            {
                if (component[i].scriptClassName.Equals(TrueClassName))
                {
                    ret.Add((T)component[i].DllClass);
                    continue;
                }

                bool bCheckSubclass = type.IsAssignableFrom(component[i].DllClass.GetType());
                if (bCheckSubclass)
                {
                    ret.Add((T)component[i].DllClass);
                }
            }
            return ret.ToArray();
        }
        #endregion

    }
}
