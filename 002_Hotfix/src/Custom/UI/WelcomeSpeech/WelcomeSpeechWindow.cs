/*
 * Welcome-speech window that wires its four extra-data objects (login button, audio player, text,
 * look-around button) in Awake. It hands clicks to the onConfirmLogin and onConfirmLookAround
 * callbacks set by its owner.
 */
using baidu.VR.SpeechAsistant;
using UnityEngine.UI;
using UnityEngine;
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Custom.UI.WelcomeSpeech
{
    public class WelcomeSpeechWindow : XRBehaviour
    {

        private Button _loginRegisterBtn;

        public AudioPlay _audioPlay;
        private Button _goToSee;
        private Text _welecomeTxt;
        public System.Action onConfirmLogin;
        public System.Action onConfirmLookAround;

        public override void Awake()
        {
            // Only the login button is null-checked; slots 1 to 3 must hold their components.
            _loginRegisterBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            if (_loginRegisterBtn != null)
            {
                _loginRegisterBtn.onClick.AddListener(LoginRegisterButtonClick);
            }

            _audioPlay = BaseMono.ExtralDatas[1].parama.GetComponent<AudioPlay>();
            _welecomeTxt = BaseMono.ExtralDatas[2].parama.GetComponent<Text>();
            _goToSee = BaseMono.ExtralDatas[3].parama.GetComponent<Button>();
            _goToSee.onClick.AddListener(GoToSee);
        }
        public void SetText(string txt)
        {
            _welecomeTxt.text = txt;
        }
        private void LoginRegisterButtonClick()
        {
            onConfirmLogin?.Invoke();
        }

        private void GoToSee()
        {
            // The speech-end event is sent before onConfirmLookAround runs, so its listeners see
            // it first.
            Baidu.Meta.MCK.Login.ILoginService.Service.EventCenter.Send(Baidu.Meta.MCK.Login.EventType.WelecomeSpeechEnd);
            onConfirmLookAround?.Invoke();
        }
    }
}
