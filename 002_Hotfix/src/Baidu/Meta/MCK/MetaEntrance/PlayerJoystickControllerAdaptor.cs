/*
 * Keeps the facing direction of the player's PlayerJoystickController in step with this object's
 * transform. Soft mode (Continuous is the same value) lets the controller refresh its own
 * rotation. Hard mode (Once) turns that off, listens for "UserJoyStickMove" messages, and in
 * Update pushes this transform's forward to the controller whenever it changes. Each time
 * CurMoveMode is set, the controller's target forward is first reset to this transform, and then
 * the refresh flag and the listener are updated; hasListen keeps the listener from being added or
 * removed twice.
 */
using com.ootii.Messages;
using Baidu.VR;
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;

namespace Baidu.Meta.MCK.MetaEntrance
{
    /// <summary>
    /// 用于对应之前项目原本的PlayerJoystickController组件
    /// </summary>
    public class PlayerJoystickControllerAdaptor : MonoBehaviour
    {
        /// <summary>
        /// Continuous and Once are aliases, so Continuous == Soft and Once == Hard compare equal.
        /// </summary>
        public enum MoveMode { Soft, Hard, Continuous = Soft, Once = Hard }
        MoveMode curMoveMode = MoveMode.Soft;
        public MoveMode CurMoveMode
        {
            get => curMoveMode;
            set
            {
                curMoveMode = value;
                // Seeds the controller's target with the current forward before the mode switch,
                // so the new mode starts from this object's facing.
                RefreshRotation();
                Ctrl.CanRefreshRot = curMoveMode == MoveMode.Soft;
                if(curMoveMode == MoveMode.Hard)
                {
                    if (!hasListen)
                    {
                        hasListen = true;
                        MessageDispatcher.AddListener("UserJoyStickMove", RecvUserJoystickMove);
                    }
                }else
                {
                    if (hasListen)
                    {
                        hasListen = false;
                        MessageDispatcher.RemoveListener("UserJoyStickMove", RecvUserJoystickMove);
                    }
                }
            }
        }

        bool hasListen = false;

        public void RecvUserJoystickMove(IMessage rMessage)
        {
            // Applies the controller's target forward only when it differs from this transform,
            // and records it as the last pushed value.
            Vector3 v = Ctrl.TargetRotForward;
            if (transform.forward != v)
            {
                targetRotForward = v;
                Ctrl.SetPlayerForward(v);
            }
        }

        Vector3 targetRotForward;
        PlayerJoystickController ctrl;
        private PlayerJoystickController Ctrl
        {
            get
            {
                // The player's controller is looked up lazily and the lookup is retried on every
                // access until it is found.
                if(ctrl == null)
                    ctrl = Player.Instance.GetComponent<PlayerJoystickController>();
                return ctrl;
            }
        }

        private void Awake()
        {
            var controllerType = typeof(PlayerJoystickController);

            targetRotForward = transform.forward;
        }

        private void OnDestroy()
        {
            if (hasListen)
            {
                hasListen = false;
                MessageDispatcher.RemoveListener("UserJoyStickMove",RecvUserJoystickMove);
            }
        }

        private void Update()
        {
            // Does nothing until the player's controller exists.
            if(Ctrl == null)
                return;

            if(curMoveMode == MoveMode.Hard)
            {
                // Compares against the last pushed forward, so SetPlayerForward is called only
                // when the transform has actually turned.
                if (targetRotForward != transform.forward)
                {
                    targetRotForward = transform.forward;
                    Ctrl.SetPlayerForward(targetRotForward);
                }
            }
        }

        private void RefreshRotation()
        {
            targetRotForward = transform.forward;
            Ctrl.TargetRotForward = targetRotForward;
        }
    }
}
