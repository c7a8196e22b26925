using System;
using System.Text.RegularExpressions;
# if !NET_4_6
using Regex = System.Text.RegularExpressions.Regex;
#endif //!NET_4_6
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Task = System.Threading.Tasks.Task;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 个人空间-空间名称修改窗口
    /// </summary>
    public class PersonalSpaceNameEditor : XRBehaviour
    {
        private InputField txt_editor;
        private Button btnCancel, btnConfirm, btnClose;
        private Action<string> onConfirm;
        private Action onClose;

        public override void Awake()
        {
            txt_editor = Utils.Get(0, this).GetComponent<InputField>();
            btnCancel = Utils.Get(1, this).GetComponent<Button>();
            btnConfirm = Utils.Get(2, this).GetComponent<Button>();
            btnClose = Utils.Get(3, this).GetComponent<Button>();

            btnCancel.onClick.AddListener(() =>
            {
                onClose?.Invoke();
            });
            btnConfirm.onClick.AddListener(() =>
            {
                if (CheckInput())
                {
                    onConfirm?.Invoke(txt_editor.text);
                }
            });
            btnClose.onClick.AddListener(() =>
            {
                onClose?.Invoke();
            });
        }

        public void Show(string spaceName, Action<string> onConfirm, Action onClose)
        {
            txt_editor.text = spaceName;
            this.onConfirm = onConfirm;
            this.onClose = onClose;
        }

        private bool CheckInput()
        {
            return true;
        }
    }
}
