using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Hotfix.DeveloperTool.Core
{
    /// <summary>
    /// Reuses instances of one template; countAll counts only objects this pool created.
    /// </summary>
    internal class GameObjectPool
    {
        private readonly Stack<GameObject> m_Stack = new Stack<GameObject>();

        private readonly UnityAction<GameObject> m_ActionOnGet;
        private readonly UnityAction<GameObject> m_ActionOnRelease;
        private readonly GameObject m_Go;

        public int countAll { get; private set; }
        /// <summary>
        /// Derived, not stored: with 5 created and 2 on the stack, 3 are active.
        /// </summary>
        public int countActive { get { return countAll - countInactive; } }
        public int countInactive { get { return m_Stack.Count; } }

        public GameObjectPool(GameObject go, UnityAction<GameObject> actionOnGet, UnityAction<GameObject> actionOnRelease)
        {
            m_Go = go;
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
        }

        public GameObject Get(bool needDontDestroyOnLoad=true)
        {
            GameObject element;
            if (m_Stack.Count == 0)
            {
                element = GameObject.Instantiate(m_Go);
                // Pooled objects survive scene loads by default; pass false to keep a new one
                // scene-bound.
                if(needDontDestroyOnLoad)GameObject.DontDestroyOnLoad(element);
                countAll++;
            }
            else
            {
                element = m_Stack.Pop();
            }
            // Pushed objects are deactivated by Release, so a popped one is reactivated before the
            // get callback sees it.
            if (element.activeSelf==false)
            {
                element.SetActive(true);
            }
            if (m_ActionOnGet != null) m_ActionOnGet(element);
            return element;
        }

        public void Release(GameObject element)
        {
            if (element.activeSelf == true)
            {
               element.SetActive(false);
            }
            // Only the top of the stack is checked, so a double release of an object deeper in the
            // stack is not logged.
            if (m_Stack.Count > 0 && m_Stack.Peek() == element)
                Baidu.APPFramework.Utility.LoggerUtils.LogError("Internal error. Trying to destroy object that is already released to pool.");
            // The release callback runs after deactivation and before the object becomes available
            // again.
            if (m_ActionOnRelease != null) m_ActionOnRelease(element);
            m_Stack.Push(element);
        }
    }
}
