/*
 * Holds three small helpers. A static check rejects a repeat of the same event name within 0.3
 * seconds of game time. A generic wrapper hands out the framework's `Singleton<T>` instance. A
 * queue runs actions one at a time: each action must call `Dequeue` to start the next one.
 */
using System;


namespace Hotfix.Standard
{
	public class AvoidEventDoubleTrigger
	{

		public static bool CanTrigger(string eventName)
		{
			var result = true;

			// Only a repeat of the last name is throttled, and the stored time is refreshed even
			// on rejection. For example, calls at 0.0, 0.2 and 0.4 for one name give true, false,
			// false, because each gap from the previous call is 0.2.
			if (_LastEventName == eventName)
			{
				if ((UnityEngine.Time.time - _LastEventTime) < _timeSpan)
				{
					result = false;
				}

			}

			_LastEventName = eventName;
			_LastEventTime = UnityEngine.Time.time;

			return result;
		}


		private static string _LastEventName = "";
		/// <summary>
		/// The static initializer reads Time.time when the class is first touched.
		/// </summary>
		private static float _LastEventTime = UnityEngine.Time.time;
		private static float _timeSpan = 0.3f;
	}
	
	public class Singleton<T> where T : new()
	{
		public static T Inst => Instance;

		// 将实例的赋值封装到一个静态方法之中
		public static T Instance => SingletonCreator.instance;

		private class SingletonCreator
		{
			static SingletonCreator() { }
			/// <summary>
			/// The nested class defers fetching the instance until Instance is first read.
			/// </summary>
			internal static readonly T instance = Baidu.VR.Singleton<T>.Instance;
		}
	}

	public class ActionQueue
	{
		private bool isPoping = false;
		private System.Collections.Generic.Queue<System.Action> _queue = new System.Collections.Generic.Queue<System.Action>();
		public System.Collections.Generic.Queue<System.Action> m_Queue { get { return _queue; } }

		public void ClearQueue()
		{
			_queue.Clear();
			isPoping = false;
		}
		/// <summary>
		/// 添加一个带回调的事件在末尾
		/// </summary>
		/// <param name="action"></param>
		public void Enqueue(System.Action action)
		{
			_queue.Enqueue(action);


			// Only the first enqueue on an idle queue starts execution. Later enqueues just wait
			// until some action calls Dequeue.
			if (!isPoping)
			{
				isPoping = true;
				Dequeue();
			}
		}

		/// <summary>
		/// 执行下一个
		/// </summary>
		public void Dequeue()
		{
			// An empty queue clears isPoping, so the next Enqueue runs its action immediately.
			// Dequeue itself leaves isPoping true after running an action.
			if (_queue.Count <= 0)
			{
				isPoping = false;
				return;
			}

			var action = _queue.Dequeue();
			action();

		}


	}
	}
