/*
 * Runs queued actions one at a time. Enqueue starts the first action at once when the manager is
 * idle. Each later action runs only when Dequeue is called again, and Dequeue on an empty queue
 * marks the manager idle.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Hotfix.Standard.UI
{
    public class TopPinQueueManager : Singleton<TopPinQueueManager>
    {
        private bool isPoping = false;
        private Queue<Action> _queue = new Queue<Action>();
        public Queue<Action> m_Queue => _queue;
        
        /// <summary>
        /// Drops pending actions and marks the manager idle, so the next Enqueue runs at once.
        /// </summary>
        public void ClearQueue()
        {
            _queue.Clear();
            isPoping = false;
        }
        
        public void Enqueue(Action action)
        {
            _queue.Enqueue(action);
            if(!isPoping)
            {
                isPoping = true;
                Dequeue();
            }
        }

        public void Dequeue()
        {
            if(_queue.Count <= 0)
            {
                isPoping = false;
                return;
            }

            var action = _queue.Dequeue();
            action.Invoke();
        }
    }
}
