/*
 * A modal confirmation dialog. Awake binds four child widgets by index. Close and cancel simply
 * close the window, while confirm runs the caller-supplied onConfirm callback and then closes. The
 * opener sets onConfirm and calls InitWindow with a name and count to fill in the localized
 * description.
 */
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionAddConfirmWindow : XRBehaviour
    {
        private Button closeBtn;
        private Text descText;
        private Button cancelBtn;
        private Button confirmBtn;
        /// <summary>
        /// The opener sets this before the user clicks confirm. If it is null, confirming only
        /// closes the window.
        /// </summary>
        public Action onConfirm;

        public override void Awake()
        {
            closeBtn = Utils.Get(0, this).GetComponent<Button>();
            descText = Utils.Get(1, this).GetComponent<Text>();
            confirmBtn = Utils.Get(2, this).GetComponent<Button>();
            cancelBtn = Utils.Get(3, this).GetComponent<Button>();
            closeBtn.onClick.AddListener(OnClickClose);
            cancelBtn.onClick.AddListener(OnClickClose);
            confirmBtn.onClick.AddListener(OnClickConfirm);
        }

        public void InitWindow(string name, int count)
        {
            descText.text = Utils.GetText("Collection_Add_Confirm", name, count);
        }

        private void OnClickClose()
        {
            Utils.Close(this.gameObject);
        }

        private void OnClickConfirm()
        {
            onConfirm?.Invoke();
            Utils.Close(this.gameObject);
        }
    }
}
