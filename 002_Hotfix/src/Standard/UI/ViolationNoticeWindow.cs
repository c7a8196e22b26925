/*
 * Shows a violation notice whose text depends on a violation count, and calls the closeNotice
 * action when the user confirms or, outside VR, closes it. SetUIContent runs Start itself so the
 * references exist before it chooses which of the three texts is visible.
 */
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.MetaCore;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class ViolationNoticeWindow : XRBehaviour
    {
        Button _confirmBtn;
        Text _content1;
        Text _content2;
        Text _content3;

        Button _closeBtn;

        public Action closeNotice;

        /// <summary>
        /// A count of 0 changes nothing, and 1 and 2 show the first and second text. Every other
        /// value, including 3 and above or a negative number, shows the third. Every nonzero count
        /// also shows the confirm button.
        /// </summary>
        public void SetUIContent(long ViolationNum)
        {
            // Start is called here directly so the fields are filled even before Unity has run it;
            // when both run, RemoveAllListeners keeps the confirm button to a single listener.
            Start();

            switch (ViolationNum)
            {
                case 0:
                    break;
                case 1:
                    showContentExclusive(_content1.gameObject);
                    showButtonExclusive(_confirmBtn.gameObject);
                    break;
                case 2:
                    showContentExclusive(_content2.gameObject);
                    showButtonExclusive(_confirmBtn.gameObject);
                    break;
                default:
                    showContentExclusive(_content3.gameObject);
                    showButtonExclusive(_confirmBtn.gameObject);
                    break;

            }
        }

        public override void Start()
        {
            base.Start();
            _confirmBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            _content1 = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            _content2 = BaseMono.ExtralDatas[2].parama.GetComponent<Text>();
            _content3 = BaseMono.ExtralDatas[3].parama.GetComponent<Text>();
            _confirmBtn.GetComponentInChildren<Text>().text = Lang.Instance.FormatString("confirmBtn");
            _confirmBtn.onClick.RemoveAllListeners();
            _confirmBtn.onClick.AddListener(() => ConfirmButtonClick());

            // Reference 4 is read only outside VR, so the VR layout needs no close button.
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                _closeBtn = BaseMono.ExtralDatas[4].parama.GetComponent<Button>();
                _closeBtn.onClick.AddListener(() => ExitButtonClick());
            }
        }

        private void ConfirmButtonClick()
        {
            // closeNotice must be assigned before any click, because both buttons invoke it
            // without a null check.
            closeNotice();
        }

        private void ExitButtonClick()
        {
            closeNotice();
        }

        public void showContentExclusive(GameObject toShow)
        {
            _content1.gameObject.SetActive(false);
            _content2.gameObject.SetActive(false);
            _content3.gameObject.SetActive(false);
            toShow.SetActive(true);
        }

        public void showButtonExclusive(GameObject toShow)
        {
            _confirmBtn.gameObject.SetActive(false);
            toShow.SetActive(true);
        }
    }

}
