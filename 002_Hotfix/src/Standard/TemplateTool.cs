/*
 * ActionQueTemplate runs queued actions one at a time. The first Enqueue into an idle queue runs
 * its action at once, and later actions wait for Dequeue. The constructor hands Dequeue to
 * Utils.InvokeRepeat with the interval from SetQueTime. isPoping records whether the queue is
 * draining, and a Dequeue on an empty queue clears it and calls OnEmpty. CommonInfo wraps
 * GlobalData lookups for the current space and gives the current Unix time in milliseconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Baidu.VR;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Teleport;
using Object = UnityEngine.Object;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Avatar;
using DG.Tweening;
using com.ootii.Messages;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.World.Protocol.Defines;
using TMPro;
using System.Timers;
using System.Linq;
using Baidu.Meta.MCK.BackPack;

namespace Hotfix.Standard
{
    public class ActionQueTemplate:Singleton<ActionQueTemplate>
    {
        public virtual float SetQueTime()
        {
            return 1f;
        }

        public virtual void OnEmpty()
        {

        }

        private bool isPoping = false;
        /// <summary>
        /// SetQueTime is virtual and called from this constructor. An override therefore runs
        /// before the subclass constructor body and cannot rely on that subclass's fields.
        /// </summary>
        public ActionQueTemplate()
        {
            _startQueue();
        }

        public Queue<Action> m_Queue
        {
            get
            {
                return _queue;
            }
        }

        private Queue<Action> _queue = new Queue<Action>();
        private void _startQueue()
        {
            var SECONDS = SetQueTime();
            Utils.InvokeRepeat(SECONDS, () =>
            {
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
            // For example, enqueuing A, B and C on an idle queue runs A at once, while B and C
            // stay queued for later Dequeue calls.
            if (!isPoping)
            {
                isPoping = true;
                Dequeue();
            }
        }

        public void Dequeue()
        {
            if (_queue.Count <= 0)
            {
                isPoping = false;
                OnEmpty();
                return;
            }

            var action = _queue.Dequeue();
            action();
        }
    }

    //公共用法
    public class CommonInfo
    {
        public static ulong currentSpaceId
        {
            get
            {
                return GlobalData.Instance.GetCurSpaceId();
            }
        }

        public static string currentSpaceName
        {
            get
            {
                var space = GlobalData.Instance.GetCurSpace();
                // An empty string stands in for the name when there is no current space.
                return space == null ? string.Empty : space.name;
            }
        }

        public static Baidu.Meta.MCK.MetaCore.Space currentSpace
        {
            get
            {
                return GlobalData.Instance.GetCurSpace();
            }
        }

        /// <summary>
        /// The epoch is kept in UTC, so the difference with UTC Now gives Unix
        /// milliseconds.
        /// </summary>
        private static System.DateTime timeStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        public static long currentTime
        {
            get
            {
                // Convert.ToInt64 rounds the double to nearest with ties to even, so 1000.5 ms
                // gives 1000 and 1001.5 ms gives 1002.
                return Convert.ToInt64((System.DateTime.UtcNow - timeStart).TotalMilliseconds);
            }
        }
    }
}
