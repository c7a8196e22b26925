/*
 * Single-button popup filled from a PopObj. RefreshUI copies the title, body, button label and
 * callback, and a "Btn" UI event runs the callback and then asks PopUIManager to close this
 * window.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 单按钮弹窗
    /// </summary>
    public class OneButonPop : PopWindowBase
    {
        private Text _title;
        private Text _content;
        private Text _btnText;
        private Action _callBack; //执行回调


        public override void Awake()
        {
            base.Awake();
            _title = Utils.Get(0, this).GetComponent<Text>();
            _content = Utils.Get(1, this).GetComponent<Text>();
            _btnText = Utils.Get(2, this).GetComponent<Text>();
        }

        protected override void refreshUI(PopObj pop)
        {
            _title.text = pop.Title;
            _content.text = pop.Text;
            // The single button takes its label from LeftBtnText.
            _btnText.text = pop.LeftBtnText;
            _callBack = pop.CallBack;
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "Btn")
            {
                // The callback runs before the close. The PopUIManager request stack is not popped
                // here.
                _callBack?.Invoke();
                Singleton<PopUIManager>.Inst.ClosePop(BaseMono.GetComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>());
            }

            return base.OnUIEventListener(EventType, go);
        }
    }
}
