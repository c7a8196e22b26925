/*
 * Two-button popup filled from a PopObj. The left button runs CallBack and the right one runs
 * CallBackOnCancel; each then closes the window through PopUIManager.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class TwoButonPop : PopWindowBase
    {
        private Text _title;
        private Text _content;
        private Text _leftBtnText;
        private Text _rightBtnText;
        private Action _callBack; //执行回调
        private Action _callBackOnCancel; //执行回调

        public override void Awake()
        {
            base.Awake();
            _title = Utils.Get(0, this).GetComponent<Text>();
            _content = Utils.Get(1, this).GetComponent<Text>();
            _leftBtnText = Utils.Get(2, this).GetComponent<Text>();
            _rightBtnText = Utils.Get(3, this).GetComponent<Text>();
        }

        /// <summary>
        /// Labels come from LeftBtnText and RightBtnText. Both callbacks are replaced on every
        /// refresh, so a reused cached window fires only the latest request's callbacks.
        /// </summary>
        protected override void refreshUI(PopObj pop)
        {
            _title.text = pop.Title;
            _content.text = pop.Text;
            _leftBtnText.text = pop.LeftBtnText;
            _rightBtnText.text = pop.RightBtnText;
            _callBack = pop.CallBack;
            _callBackOnCancel = pop.CallBackOnCancel;
        }

        /// <summary>
        /// BtnLeft and BtnRight are the event names that trigger callbacks; any other event only
        /// reaches the base handler. Each callback runs before the close, and the PopUIManager
        /// stack is not popped here.
        /// </summary>
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "BtnLeft")
            {
                _callBack?.Invoke();
                Singleton<PopUIManager>.Inst.ClosePop(BaseMono.GetComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>());
            }
            else if (EventType == "BtnRight")
            {
                _callBackOnCancel?.Invoke();
                Singleton<PopUIManager>.Inst.ClosePop(BaseMono.GetComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>());
            }

            // Button events also reach the base handler after the window has been asked to close.
            return base.OnUIEventListener(EventType, go);
        }
    }
}
