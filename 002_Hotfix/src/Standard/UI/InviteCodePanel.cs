/*
 * Drives the invite-code screen. It registers itself with UIManager, wires up the input field for
 * the current platform, enables the confirm button only while text is present, and sends the
 * entered code as an InviteCodeBind message. VR uses a VrInputFieldCustom and the listed non-VR
 * platforms use a standard InputField, so every method branches on DllMain.curPlatform in the same
 * way. ShowErrorTips is the public entry point for showing the error banner, which hides itself
 * again after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MainUI;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine.EventSystems;
using Hotfix.Standard;
using TMPro;
using DG.Tweening;
using static Baidu.Meta.MCK.MainUI.UIManager;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.Loading;
using Baidu.Meta.MCK.Config;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define.MetaMsg;
using com.ootii.Messages;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.BaiduInput.VR;
using Baidu.VR.IME;

namespace Hotfix.Standard.UI
{
    public class InviteCodePanel : XRBehaviour
    {
        private InputField _inviteCodeInput;
        private VrInputFieldCustom _inviteCodeInputVR;
        //未输入任何邀请码时的默认文案
        private GameObject _errorTips;
        private GameObject _confirmBtn;


        /// <summary>
        /// Event names come from UI bindings, and unknown names simply fall through. Every event is
        /// still passed on to the base listener.
        /// </summary>
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "InviteCode_Back")
            {
                OnClickBackBtn();
            }
            else if (EventType == "InviteCode_Confirm")
            {
                OnClickConfirmBtn();
            }
            else if (EventType == "InviteCode_CloseErrorTips")
            {
                CloseErrorTips();
            }
            return base.OnUIEventListener(EventType, go);
        }

        public override void Awake()
        {
            // The object is renamed before registration because UIManager.AddPanel is keyed by
            // this name.
            BaseMono.gameObject.name = "InviteCodePanel";
            Baidu.Meta.MCK.MainUI.UIManager.Instance.AddPanel(BaseMono.gameObject.name, BaseMono.gameObject);
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // ExtralDatas slots are positional: slot 0 holds the input field, slot 1 the error
                // tips and slot 2 the confirm button.
                _inviteCodeInputVR = BaseMono.ExtralDatas[0].parama.GetComponent<VrInputFieldCustom>();
                _inviteCodeInputVR.onValueChanged.AddListener(OnValueChanged);
            }
            else if (DllMain.curPlatform == PlatformPath.Android || DllMain.curPlatform == PlatformPath.iOS || DllMain.curPlatform == PlatformPath.PC || DllMain.curPlatform == PlatformPath.Rokid)
            {
                _inviteCodeInput = BaseMono.ExtralDatas[0].parama.GetComponent<InputField>();
                _inviteCodeInput.caretBlinkRate = 1;
                _inviteCodeInput.onValueChanged.AddListener(OnValueChanged);
            }
            _errorTips = BaseMono.ExtralDatas[1].parama.gameObject;
            _confirmBtn = BaseMono.ExtralDatas[2].parama.gameObject;
        }

        private void OnValueChanged(string arg0)
        {
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // Null or empty text disables confirm, so the confirm button can only send a
                // non-empty code.
                _confirmBtn.GetComponent<Button>().interactable = !string.IsNullOrEmpty(_inviteCodeInputVR.text);
            }
            else if (DllMain.curPlatform == PlatformPath.Android || DllMain.curPlatform == PlatformPath.iOS || DllMain.curPlatform == PlatformPath.PC || DllMain.curPlatform == PlatformPath.Rokid)
            {
                _confirmBtn.GetComponent<Button>().interactable = !string.IsNullOrEmpty(_inviteCodeInput.text);
            }
        }


        private void OnClickBackBtn()
        {
            // Backing out of the invite screen logs the user out and then quits the application.
            ILoginService.Service.Logout();
            UnityEngine.Application.Quit();
        }


        private void OnClickConfirmBtn()
        {
            // The code is read from whichever input field matches the platform. On a platform
            // outside both branches, the code field keeps its default value.
            var data = new Baidu.Meta.MCK.MetaCore.Message.InviteCodeBind();
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                data.code = _inviteCodeInputVR.text;
            }
            else if (DllMain.curPlatform == PlatformPath.Android || DllMain.curPlatform == PlatformPath.iOS || DllMain.curPlatform == PlatformPath.PC || DllMain.curPlatform == PlatformPath.Rokid)
            {
                data.code = _inviteCodeInput.text;
            }
            MessageDispatcher.SendMessageData(NetMsg.InviteCodeBind.ToString(), data);
        }

        public void ShowErrorTips()
        {
            _errorTips.SetActive(true);
            // Each call schedules its own CloseErrorTips after a delay of 2.0. If ShowErrorTips is
            // called again within that window, the first timer can hide the tips early.
            Timer.DelayInvoke(2.0f, CloseErrorTips);
        }

        private void CloseErrorTips()
        {
            _errorTips.SetActive(false);
        }
    }

}
