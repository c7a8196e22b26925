/*
 * Plays a one-time fly-in animation and hides it for users who have already seen it. Awake reads
 * four transforms from BaseMono.ExtralDatas in a fixed order: start, altitude, end and body. Start
 * launches a login-check coroutine and builds a DOTween sequence. The sequence waits 5 s, rises to
 * the altitude point over 5 s, turns toward the end point, shrinks, moves to the end over 3 s and
 * deactivates the object. The tween starts without waiting for the check, and the coroutine
 * deactivates the object once it finds the user's flag already set.
 */
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using DG.Tweening;
using UnityEngine;

namespace Hotfix.Standard
{
    /// <summary>
    /// 不明飞行物
    /// </summary>
    class FlyingSaucer : XRBehaviour
    {

        /// <summary>
        /// 飞碟本体
        /// </summary>
        private Transform saucer;
        /// <summary>
        /// 初始位置
        /// </summary>
        private Transform initPos;
        /// <summary>
        /// 定高位置
        /// </summary>
        private Transform altitudePos;
        /// <summary>
        /// 终点位置
        /// </summary>
        private Transform endPos;

        public override void Awake()
        {
            base.Awake();

            // ExtralDatas must hold at least four entries, in this order.
            initPos = BaseMono.ExtralDatas[0].parama.transform;
            altitudePos = BaseMono.ExtralDatas[1].parama.transform;
            endPos = BaseMono.ExtralDatas[2].parama.transform;
            saucer = BaseMono.ExtralDatas[3].parama.transform;
        }

        public override void Start()
        {
            base.Start();
            StartCoroutine(CheckFirstLogin());

            var sequence = DOTween.Sequence();

            // Snaps the body to the start point so the first move begins from initPos.
            saucer.localPosition = initPos.localPosition;
            sequence
                .AppendInterval(5)
                .Append(saucer.DOLocalMove(altitudePos.localPosition, 5))
                .AppendCallback(() =>
                {
                    // Vector3.Angle is unsigned (0–180) and is truncated to an int here, so the
                    // turn is always added in the same direction.
                    int angle = (int)Vector3.Angle(saucer.forward, endPos.localPosition - saucer.localPosition);
                    float recordAngle = saucer.GetChild(saucer.childCount - 1).localEulerAngles.y;

                    // The target yaw is the last child's current yaw plus the angle. For example,
                    // a yaw of 30 and an angle of 45 give 75 degrees.
                    sequence.Append(saucer.Find("feichuan_zhenghe_low").DORotate(new Vector3(0, recordAngle + angle, 0), 1));
                })
                .AppendInterval(1)
                .AppendCallback(() =>
                {
                    // The 3 s shrink is started on its own, so it runs alongside the following 3 s
                    // move.
                    saucer.Find("feichuan_zhenghe_low").DOScale(0, 3);
                })
                .Append(saucer.DOLocalMove(endPos.localPosition, 3))
                .AppendCallback(() =>
                {
                    BaseMono.gameObject.SetActive(false);
                });
        }

        private IEnumerator CheckFirstLogin()
        {
            // Waits frame by frame until user data exists, because the key needs HashId.
            while (Baidu.VR.Singleton<GlobalData>.Instance.Me == null)
            {
                yield return 0;
            }

            // The key joins HashId with " isFirstLogin", so each account on the device keeps its
            // own flag.
            string userFirstLogin = Baidu.VR.Singleton<GlobalData>.Instance.Me.HashId + " isFirstLogin";
            //是否已经登陆过
            if (PlayerPrefs.HasKey(userFirstLogin) && PlayerPrefs.GetInt(userFirstLogin) == 1)
            {
                BaseMono.gameObject.SetActive(false);
            }
            else
            {
                // The first visit sets the flag, so later sessions hide the object.
                PlayerPrefs.SetInt(userFirstLogin, 1);
            }

            yield return 0;
        }
    }
}
