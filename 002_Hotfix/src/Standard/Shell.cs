/*
 * Makes a shell that the player can pick up. Awake wires hover and click from the
 * TeleportEventListener. Hovering highlights the shell and shows a tip at most once per three
 * seconds, and clicking sends the first client function as an interaction request. On a SUCCESS
 * reply the shell plays a first-pick or repeat sound, reports the pick, broadcasts
 * UpdateShellCount and plays the pick-up animation toward the hand or head that clicked.
 * functionList is filled by OnReceiveClientFunction, so a click before it arrives does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Baidu.VR;
using Baidu.Meta.MCK.MetaCore;
using System.Collections;
using Hotfix.Standard.NPC;
using Baidu.Meta.MCK.World.Protocol.Defines;
using System.Collections.Generic;
using Baidu.APPFramework.InputSDK;
using System;
using Teleport;
using BaiduVR.HighlightRendering;
using com.ootii.Messages;
using Baidu.VR.Zion;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.Avatar;
using DG.Tweening;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.AvatarLogic;

namespace Hotfix.Standard
{
    public class Shell : NPCNetwork
    {
        /// <summary>
        /// Computed once, when the class is loaded, from the hash of the current account name.
        /// FirstPickUp appends a suffix to it to form a separate PlayerPrefs key.
        /// </summary>
        public static string ID = GlobalData.Instance.AccountInfo.name.GetHashCode().ToString();
        public string FirstPickUp = ID + "FirstPickUp";
        private baidu.VR.SpeechAsistant.AudioPlay _audioPlayer;
        private TeleportEventListener _eventListener;

        private bool _tipsTrigger = true;

        public override void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<Baidu.VR.Player>() != null)
            {
                // Reads and sets the PlayerPrefs entry under ID, marking it 1 the first time a
                // collider belonging to a Baidu.VR.Player enters.
                int firstPickUp = PlayerPrefs.GetInt(ID, 0);

                if (firstPickUp == 0)
                    PlayerPrefs.SetInt(ID, 1);
            }
        }

        public override void Awake()
        {
            base.Awake();
            // ExtralDatas are read by index: slot 0 must hold an AudioPlay and slot 1 a
            // TeleportEventListener.
            _audioPlayer = BaseMono.ExtralDatas[0].parama.GetComponent<baidu.VR.SpeechAsistant.AudioPlay>();
            _eventListener = BaseMono.ExtralDatas[1].parama.GetComponent<TeleportEventListener>();
            _eventListener.onTriggerClick += OnClick;
            _eventListener.onHoverEnter += OnHoverEnter;
            _eventListener.onHoverExit += OnHoverExit;

            // Removed in OnDestroy with the same arguments.
            MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
        }

        private void OnHoverEnter(GazeType gt)
        {
            // _tipsTrigger is cleared here and set back by TipsInterval after 3 seconds. Hovering
            // again within that time only turns the highlight on.
            if (_tipsTrigger)
            {
                _tipsTrigger = false;
                StartCoroutine(TipsInterval());
                Baidu.Meta.MCK.UI.Utils.ShowTips(Lang.Instance.FormatString("pick_shell_success"));
            }
            BaseMono.GetComponent<Highlighter>().On();
        }

        private IEnumerator TipsInterval()
        {
            yield return new WaitForSeconds(3);
            _tipsTrigger = true;
        }

        private void OnHoverExit(GazeType gt)
        {
            BaseMono.GetComponent<Highlighter>().Off();
        }

        private void OnClick(GazeType gt)
        {
            // Read before the request is sent, and the callback uses this captured value. The
            // first-pick branch therefore depends on the flag as it was at click time.
            int firstPickUp = PlayerPrefs.GetInt(FirstPickUp, 0);
            if (functionList != null && functionList.Count > 0)
            {
                // The request is "#", then TriggerType, a space and Name. For TriggerType "click"
                // and Name "pick" it becomes "#click pick".
                SendInteractionRequest("#" + functionList[0].TriggerType + " " + functionList[0].Name, (NetworkErrorCode errorCode, string message) => 
                {
                    if (errorCode == NetworkErrorCode.SUCCESS)
                    {
                        if (firstPickUp == 0)
                        {
                            PlayerPrefs.SetInt(FirstPickUp, 1);
                            PickOnlyOnce();
                            // True on iOS, Android, Windows and OSX: every platform but VR.
                            if (!(DllMain.curPlatform != PlatformPath.IOS && DllMain.curPlatform != PlatformPath.ANDROID && DllMain.curPlatform != PlatformPath.WINDOWS) || DllMain.curPlatform == PlatformPath.OSX)
                            {
                                MessageDispatcher.SendMessage("openPickShellTip");
                            }
                        }
                        else
                        {
                            PickUpAudio();
                        }

                        DllMain.ReportBusiness("1", "", "10", GlobalData.Instance.CoinXirang.ToString(), "场景拾取");
                        MessageDispatcher.SendMessage("UpdateShellCount");

                        if (functionList[0].Type == "add_currency") Baidu.Meta.MCK.UI.Utils.ShowTips("Shell_Get");

                        // The fly target follows the input that clicked: the left hand, the right
                        // hand, or the head transform for any other gaze type.
                        if (gt == GazeType.GazeLeft)
                        {
                            PickShellManager.Instance.Play(BaseMono.transform, Singleton2<Baidu.APPFramework.InputSDK.Player>.Instance.leftHand.transform);
                        }
                        else if (gt == GazeType.GazeRight)
                        {
                            PickShellManager.Instance.Play(BaseMono.transform, Singleton2<Baidu.APPFramework.InputSDK.Player>.Instance.rightHand.transform);
                        }
                        else
                        {
                            PickShellManager.Instance.Play(BaseMono.transform, Singleton2<Baidu.VR.Player>.Instance.hmdTransform);
                        }
                    }
                    else if(errorCode == NetworkErrorCode.PICK_UP_EXCEPTION)
                    {
                        // Any error code other than SUCCESS and PICK_UP_EXCEPTION gets no
                        // feedback.
                        Baidu.Meta.MCK.UI.Utils.ShowTips(Lang.Instance.FormatString("pick_once"));
                    }
                });
            }
        }

        protected override void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            functionList = clientFunction;
        }

        private void NearByAudio()
        {
            string txt = Lang.Instance.FormatString("first_find_vr");
            // On VR, channel 7 selects the guest text and other channels keep first_find_vr.
            // Platforms other than VR use first_find_mobile.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                MainConfig mainConfig = Zion.Instance.MainConfig.GetConfig<MainConfig>();
                if (mainConfig.channelID == 7)
                {//访客推荐
                    txt = Lang.Instance.FormatString("first_find_vr_guest");
                }
            }
            else
            {
                txt = Lang.Instance.FormatString("first_find_mobile");
            }
            PlayAudio(txt);
        }

        private void PickUpAudio()
        {
            AudioEffectPlayer.Instance.PlayEffect("pick_up_shell", null);
        }

        private void PickOnlyOnce()
        {
            AudioEffectPlayer.Instance.PlayEffect("first_pick_up", null);
        }

        private void PlayAudio(string txt)
        {
        }

        //Core事件处理
        public void OnInternalCoreEvent(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.CoreEvent info = (Baidu.Meta.MCK.MetaCore.Message.CoreEvent)rMessage.Data;
        }
    }
}
