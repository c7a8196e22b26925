/*
 * Lets the local player sit on a chair. Entering the trigger shows an interaction panel, using the
 * same request-counter scheme as the cabinet panel. DoAction seats the avatar at this transform
 * and starts a check every 0.1 s. The check calls DoAction(false) when the joystick moves while
 * the player is sitting. Leaving the trigger closes the panel and calls DoAction(false) if IsOn.
 * Chair40SwitchCamera adds camera-switch messages around sitting and standing.
 */
using System;
using Baidu.Meta.MCK.Avatar;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.MetaCore;
using DG.Tweening;
using UnityEngine;
using Baidu.VR;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World;
using Hotfix.Standard.UI.Interactive;

namespace Hotfix.Standard.UI
{
    public class Chair40 : BaseInteractiveObj
    {
        private const string _sitState = "#player_basic_state PLAYER_SIT";
        private const string _standState = "#player_basic_state PLAYER_STAND";

        public GameObject interactivePanel = null;
        /// <summary>
        /// Raised by every open and close. An instantiate callback keeps its panel only if its
        /// number is still current.
        /// </summary>
        private int _panelRequest = 0;


        public override void OnIni() {}

        public override void OnPlayerTriggerEnter(Collider other)
        {
            OpenInteractionUI(gameObject);
        }

        public override void OnPlayerTriggerExit(Collider other)
        {
            CloseInteractionUI();

            // Leaving while IsOn passes !IsOn, which is false here.
            if (IsOn)
            {
                DoAction(!IsOn);
            }
        }

        public override void DoAction()
        {
            AvatarUtil.SelfAvatar.PlayerSit(transform);
            CloseInteractionUI();
            // The previous repeating check is killed first, so only one runs at a time.
            seq?.Kill();
            seq = Utils.InvokeRepeat(0.1f, CheckUpdate);
        }

        public override void UnDoAction()
        {
            AvatarUtil.SelfAvatar.PlayerDoAction(PlayerAnimationState.PLAYER_STAND);
            seq?.Kill();
            // Cleared so a later Kill through the null-conditional does nothing.
            seq = null;
        }

        public void OpenInteractionUI(GameObject go)
        {
            if (interactivePanel != null)
            {
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }
            int request = ++_panelRequest;
            Utils.InstantiateAsyncCommon(@"UI/InteractionPanel.prefab", obj =>
            {
                if (request != _panelRequest)
                {
                    UnityEngine.Object.Destroy(obj.Result);
                    return;
                }
                interactivePanel = obj.Result;
                interactivePanel.GetComponent<BaseInteractionPanel>().OnInit(this);
                Singleton2<UIManager>.Instance.interactiveTrans.localScale = Vector3.one;
                Singleton2<UIManager>.Instance.Open(interactivePanel);
            });
        }

        public void CloseInteractionUI()
        {
            _panelRequest++;
            if (interactivePanel != null)
            {
                Singleton2<UIManager>.Instance.Close(interactivePanel);
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }
        }

        private Sequence seq = null;

        public void CheckUpdate()
        {
            // All three conditions must hold: the chair is on, the joystick moved, and the avatar
            // reports it is sitting.
            if (IsOn && Utils.CheckJoystickMove() && AvatarUtil.SelfAvatar.CheckDoingSit())
            {
                DoAction(false);
            }
        }
    }

    public class Chair40SwitchCamera : Chair40
    {
        public override void OnPlayerTriggerEnter(Collider other)
        {
            // On VR while on a vehicle, entering the trigger shows no panel.
            if (PlatformPath.IsVRPlatform() && IsOnVehicle())
            {
                return;
            }

            base.OnPlayerTriggerEnter(other);
        }

        public override void DoAction()
        {
            base.DoAction();

            if (IsOnVehicle())
            {
                // The fake first-person camera is requested only when seated while on a vehicle.
                com.ootii.Messages.MessageDispatcher.SendMessageData(MessageKey.SwitchFakeFirstPersonCamera.ToString());
            }
        }

        public override void UnDoAction()
        {
            base.UnDoAction();
            // The third-person switch is sent on every undo, whether or not the player is on a
            // vehicle.
            com.ootii.Messages.MessageDispatcher.SendMessageData(MessageKey.SwitchThirdPersonCamera.ToString());
        }

        private bool IsOnVehicle()
        {
            // A null Me counts as not on a vehicle.
            return GlobalData.Instance.Me != null && GlobalData.Instance.Me.IsOnVehicle;
        }
    }
}
