/*
 * Runs queued tip actions one per 0.5 s on a repeating timer that the constructor starts. Enqueue
 * runs the first action at once when the queue is idle. isPoping goes false once a tick finds the
 * queue empty.
 */
using System;
using System.Collections.Generic;

namespace Hotfix.Standard.UI
{
    public class TipsQueManager : Singleton<TipsQueManager>
    {
		private bool isPoping = false;

		public TipsQueManager()
		{
			_startQueue();
		}
		private Queue<Action> _queue = new Queue<Action>();

		public Queue<Action> m_Queue
		{
			get { return _queue; }
		}

		private void _startQueue()
		{
			//开启一个间隔0.5秒的队列
			Utils.InvokeRepeat(0.5f, () => {
				// Each tick runs at most one action, whether or not the queue is marked busy.
				Dequeue();
			});
		}
		public void ClearQueue()
		{
			_queue.Clear();
			isPoping = false;
		}
		public void Enqueue(Action action)
		{
			_queue.Enqueue(action);
			if (!isPoping) {
				isPoping = true;
				Dequeue();
			}
		}

		/// <summary>
		/// Example: enqueuing A, B and C on an idle queue runs A at once, then B and C on the
		/// following ticks. The tick after that clears isPoping.
		/// </summary>
		public void Dequeue()
		{
			if (_queue.Count > 0)
			{
				Action action = _queue.Dequeue();
				action.Invoke();
			}
			else {
				isPoping = false;
			}
		}
	}
}
