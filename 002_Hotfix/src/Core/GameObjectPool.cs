/*
 * Keeps idle copies of one template GameObject on a stack. Get pops one, or instantiates a fresh
 * copy that survives scene loads when the stack is empty, then runs the get callback. Release runs
 * the release callback and pushes the object back. Only idle objects are held, so countInactive is
 * the stack size and countActive is countAll minus that.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;

namespace Hotfix.Core
{
    internal class GameObjectPool
    {
        public int countAll { get; private set; }
        public int countActive
        {
            get { return countAll - countInactive; }
        }
        public int countInactive
        {
            get { return m_Stack.Count; }
        }

        private readonly Stack<GameObject> m_Stack = new Stack<GameObject>();
        private readonly UnityAction<GameObject> m_ActionOnGet;
        private readonly UnityAction<GameObject> m_ActionOnRelease;
        private readonly GameObject m_Go;

        public GameObjectPool(GameObject go, UnityAction<GameObject> actionOnGet,
            UnityAction<GameObject> actionOnRelease)
        {
            m_Go = go;
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
        }

        public GameObject Get()
        {
            GameObject element;
            if (m_Stack.Count == 0)
            {
                element = Object.Instantiate(m_Go);
                Object.DontDestroyOnLoad(element);
                // countAll counts only copies made here and never decreases, since nothing in the
                // pool destroys them.
                countAll++;
            }
            else
            {
                element = m_Stack.Pop();
            }
            if (m_ActionOnGet != null)
                m_ActionOnGet(element);
            return element;
        }

        public void Release(GameObject element)
        {
            // Only the top of the stack is compared; the error is logged but the object is still
            // pushed.
            if (m_Stack.Count > 0 && m_Stack.Peek() == element)
                LoggerUtils.LogError("Internal error. Trying to destroy object that is already released to pool.");
            if (m_ActionOnRelease != null)
                m_ActionOnRelease(element);
            m_Stack.Push(element);
        }

    }
}
