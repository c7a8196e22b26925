/*
 * Radio option for the personal space UI: clicking its button passes this item to the callback
 * stored by SetOnClick, and SetSelected shows or hides the on-state object.
 */
using System;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 个人空间-单选项组件
    /// </summary>
    public class PersonalSpaceRadioItem : XRBehaviour
    {
        GameObject radioOff;
        GameObject radioOn;
        Button radioBtn;

        Action<PersonalSpaceRadioItem> action;

        public override void Awake()
        {
            radioOff = Utils.Get(0, this);
            radioOn = Utils.Get(1, this);

            radioBtn = Utils.Get(2, this).GetComponent<Button>();
            // Until SetOnClick runs, a click does nothing; passing the item itself tells a shared
            // handler which one was clicked.
            radioBtn.onClick.AddListener(() =>
            {
                action?.Invoke(this);
            });
        }

        public void SetOnClick(Action<PersonalSpaceRadioItem> action)
        {
            this.action = action;
        }

        /// <summary>
        /// Changes only this item's marker, so other items in a group are not deselected here.
        /// </summary>
        public void SetSelected(bool val)
        {
            radioOn.SetActive(val);
        }
    }
}
