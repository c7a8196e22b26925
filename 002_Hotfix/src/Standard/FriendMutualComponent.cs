/*
 * Makes avatars respond to ray trigger and hover for friend interaction, and sizes their capsule
 * collider. Start caches AvatarModelBase and calls Check. Check wires the TeleportEventListener
 * events to FriendModelManager and starts TryGetModel on the shared CoroutineZion runner.
 * TryGetModel waits for the model and a collider, then sizes the collider by static id: 100 or 101
 * follow avatarHeight and resize again on SetColliderCallBack, 4 or 5 get 1.3, and all others get
 * 1.7. On VR, the 100/101 path then waits for VRCallBack to be assigned and passes it the avatar
 * height. OnDestroy stops both coroutine handles.
 */
using System;
using System.Collections;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.Friend;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard
{
    /// <summary>
    /// 玩家之间射线交互的脚本组件
    /// </summary>
    public class FriendMutualComponent : XRBehaviour
    {
        /// <summary>
        /// Also serves as the guard in Check that stops events from being subscribed twice.
        /// </summary>
        private TeleportEventListener _thisFrientLister;
        /// <summary>
        /// Handle kept so OnDestroy can stop the coroutine on the shared runner.
        /// </summary>
        private Coroutine IEnumeratorSetCollider;
        private Coroutine IEnumeratorTrySetVRCallBack;

        // ##临时处理：ILRuntime & iOS
        private AvatarModelBase model;
        /// <summary>
        /// One cached instance is reused by every yield in TrySetVRCallBack.
        /// </summary>
        private WaitForEndOfFrame waitForEndOfFrame;

        /// <summary>
        /// Set from outside. TrySetVRCallBack waits until it is non-null.
        /// </summary>
        public Action<float> VRCallBack;
        public override void Start()
        {
            base.Start();
            waitForEndOfFrame = new WaitForEndOfFrame();

            // May still be null here; TryGetModel retries it every frame.
            model = GetComponent<AvatarModelBase>();
            Check();
        }

        /// <summary>
        /// 当机器人和玩家完全APPLY之后，调用该方法
        /// 设置碰撞体大小（之前怀疑是和玩家位置同步相关，已经去掉了该代码，暂时不知道是否有影响）
        /// </summary>
        private void Check()
        {
            // Unity's Object bool check. Once the listener is cached, later calls return without
            // subscribing again.
            if (_thisFrientLister)
                return;
            _thisFrientLister = BaseMono.gameObject.GetComponent<TeleportEventListener>();
            _thisFrientLister.onTriggerClick += this.OnTrigger;
            _thisFrientLister.onHoverEnter += this.OnHoverEnter;
            _thisFrientLister.onHoverExit += this.OnHoverExit;

            // Runs on CoroutineZion rather than this behaviour, so OnDestroy must stop it
            // explicitly.
            IEnumeratorSetCollider = CoroutineZion.Instance.StartCoroutine(TryGetModel());
        }

        private IEnumerator TryGetModel()
        {
            while (model == null)
            {
                model = GetComponent<AvatarModelBase>();
                yield return null;
            }

            if (model.GetStaticId() == 100 || model.GetStaticId() == 101)
            {
                // Later height changes from the model resize the collider through
                // SetColliderCallBack.
                model.SetColliderCallBack += SetColliderCallBack;

                CapsuleCollider collider = GetComponentInChildren<CapsuleCollider>();

                // For a player the collider is searched under the parent; otherwise it is searched
                // under this object. The loop retries every frame until one is found.
                while (collider == null)
                {
                    if (model.IsPlayer())
                    {
                        collider = transform.parent.GetComponentInChildren<CapsuleCollider>();
                    }
                    else
                    {
                        collider = GetComponentInChildren<CapsuleCollider>();
                    }
                    yield return null;
                }
                setColliderSize(collider);
            }
            else if (model.GetStaticId() == 4 || model.GetStaticId() == 5)
            {
                CapsuleCollider collider = GetComponentInChildren<CapsuleCollider>();
                while (collider == null)
                {
                    // A player with no parent searches nothing this frame and keeps waiting.
                    if (model.IsPlayer() && transform.parent != null)
                    {
                        collider = transform.parent.GetComponentInChildren<CapsuleCollider>();
                    }
                    else if (!model.IsPlayer())
                    {
                        collider = GetComponentInChildren<CapsuleCollider>();
                    }
                    yield return null;
                }
                collider.height = 1.3f;
                // Setting center.y to half the height puts the capsule's bottom at local y 0. For
                // example, a height of 1.3 gives a center y of 0.65.
                collider.center = new Vector3(collider.center.x, collider.height / 2, collider.center.z);
            }
            else
            {
                CapsuleCollider collider = GetComponentInChildren<CapsuleCollider>();
                while (collider == null)
                {
                    if (model.IsPlayer() && transform.parent != null)
                    {
                        collider = transform.parent.GetComponentInChildren<CapsuleCollider>();
                    }
                    else if (!model.IsPlayer())
                    {
                        collider = GetComponentInChildren<CapsuleCollider>();
                    }
                    yield return null;
                }
                // Only the height changes; the center keeps its value.
                collider.height = 1.7f;
            }
        }

        private void SetColliderCallBack()
        {
            if (model == null)
            {
                LoggerUtils.LogError("Player model is null!!!");
                return;
            }
            CapsuleCollider collider;
            if (model.IsPlayer())
            {
                collider = this.transform.parent.GetComponentInChildren<CapsuleCollider>();
            }
            else
            {
                collider = this.GetComponentInChildren<CapsuleCollider>();
            }
            setColliderSize(collider);
        }
        private void setColliderSize(CapsuleCollider collider)
        {

            // Returns when the collider or model is missing, and resizes only static ids 100 and
            // 101.
            if (collider == null || model == null)
            {
                return;
            }

            if (model.GetStaticId() == 100 || model.GetStaticId() == 101)
            {
                collider.height = model.avatarHeight;
                // Heights below 1.6 are raised to 1.7. For example, an avatarHeight of 1.5 becomes
                // 1.7, while 1.8 stays 1.8. The center then sits at half the height, with x and z
                // set to 0.
                if (collider.height < 1.6f)
                {
                    collider.height = 1.7f;
                }
                collider.center = new Vector3(0, collider.height / 2, 0);

                //临时处理：VR机型UpdateFrameCamera后再赋值，iOS地面高度轻微有偏差
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    // On VR only, a coroutine forwards the height once VRCallBack is assigned.
                    IEnumeratorTrySetVRCallBack = CoroutineZion.Instance.StartCoroutine(TrySetVRCallBack(collider));
                }
            }
        }

        private IEnumerator TrySetVRCallBack(CapsuleCollider collider)
        {
            while (VRCallBack == null)
            {
                yield return waitForEndOfFrame;
            }
            // Waits one more end of frame after the callback appears before calling it.
            yield return waitForEndOfFrame;

            // Skips the call if the collider was destroyed during the wait.
            if (collider != null)
            {
                VRCallBack(model.avatarHeight);
            }
        }

        /// <summary>
        /// Both coroutines belong to the shared runner, so they keep running unless they are
        /// stopped here.
        /// </summary>
        public override void OnDestroy()
        {
            if (IEnumeratorSetCollider != null)
            {
                CoroutineZion.Instance.StopCoroutine(IEnumeratorSetCollider);
            }

            if (IEnumeratorTrySetVRCallBack != null)
            {
                CoroutineZion.Instance.StopCoroutine(IEnumeratorTrySetVRCallBack);
            }
        }

        private void OnTrigger(Teleport.GazeType gt)
        {
            // Passes this avatar's GameObject on the trigger click.
            Singleton2<FriendModelManager>.Instance.ToOthersTrigger(BaseMono.gameObject);
        }

        private void OnHoverExit(Teleport.GazeType gt)
        {
            // Hover exit passes true and hover enter passes false for the same request.
            Singleton2<FriendModelManager>.Instance.ToOthersRequest(BaseMono.gameObject, true);
        }

        private void OnHoverEnter(Teleport.GazeType gt)
        {
            Singleton2<FriendModelManager>.Instance.ToOthersRequest(BaseMono.gameObject, false);
        }
    }
}
