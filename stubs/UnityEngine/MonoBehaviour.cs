// Stand-in of the engine's MonoBehaviour (coroutines) and its yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_on;
        internal bool m_started;

        internal override void ResetCopy()
        {
            m_awoken = m_on = m_started = false;
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = this, m_root = routine };
            c.m_stack.Push(routine);
            Life.s_coroutines.Add(c);
            Life.Step(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == (object)this)
            {
                routine.m_done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine) => StopWhere(c => c.m_root == routine);
        public void StopAllCoroutines() => StopWhere(c => true);

        void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in Life.s_coroutines)
            {
                if (c.m_owner == (object)this && match(c))
                {
                    c.m_done = true;
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal Life.Wait m_wait;
        internal double m_until;
        internal object m_waitOn;
        internal int m_frame;
        internal int m_stamp;
        internal bool m_done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Checked once per frame (and when first yielded): the coroutine waits while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => !m_predicate();
    }

    // An operation that completes on a later frame (web requests, unloads).
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_completed;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    m_completed += value;
                }
            }
            remove => m_completed -= value;
        }

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            Action<AsyncOperation> c = m_completed;
            m_completed = null;
            if (c != null)
            {
                Life.Safe(() => c(this));
            }
        }
    }
}
