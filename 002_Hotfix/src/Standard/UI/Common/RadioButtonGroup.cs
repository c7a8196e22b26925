/*
 * A single-choice button group. In Awake, RadioButtonComponent reads a title and named
 * RadioButtonItem children from the host's ExtralDatas list and keys each item by its parameter
 * name. ShowItemExclusive marks one item selected and all the others unselected. Each
 * RadioButtonItem only forwards its click to onSeclect, so the selection changes only when
 * ShowItemExclusive is called.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UnityEngine;

namespace Hotfix.Standard.UI.Common
{
    // 单选按钮的组件 (一组单选按钮，收藏和个人默认形象都会用到)
    public class RadioButtonComponent : XRBehaviour
    {
        protected Text Title;
        protected Dictionary<string, RadioButtonItem> ModeBtns = new Dictionary<string, RadioButtonItem>();

        public override void Awake()
        {
            // Entry 0 is always the title. Buttons start at entry 1, and entries with no object,
            // an empty name or no RadioButtonItem are skipped.
            Title = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            int paramCnt = BaseMono.ExtralDatas.Count;
            for (int i = 1; i < paramCnt; ++i)
            {
                if (BaseMono.ExtralDatas[i].parama != null)
                {
                    string paramName = BaseMono.ExtralDatas[i].paramaName;
                    RadioButtonItem item = BaseMono.ExtralDatas[i].parama.GetComponent<RadioButtonItem>();
                    if (!string.IsNullOrEmpty(paramName) && item != null)
                    {
                        // Add throws on a duplicate name, so parameter names must be unique.
                        ModeBtns.Add(paramName, item);
                    }
                }
                
            }
        }

        public virtual void ShowItemExclusive(string selectedMode)
        {
            // An unknown mode is only logged. The loop still runs, and every item ends up
            // unselected.
            if (!ModeBtns.ContainsKey(selectedMode))
            {
                LoggerUtils.LogError("RadioButtonComponent showItemExclusive 没有这个radioItem " + selectedMode);
            }
            foreach (var item in ModeBtns)
            {
                ModeBtns[item.Key].ShowItem(item.Key == selectedMode);
            }
            
        }

        public Button GetRadioBtnByName(string itemName)
        {
            if (ModeBtns.ContainsKey(itemName))
                return ModeBtns[itemName].btn;
            LoggerUtils.LogError("RadioButtonComponent getRadioBtnByName 没有这个RadioBtn " + itemName);
            return null;
        }
    }

    public class RadioButtonItem : XRBehaviour
    {
        public Button btn { get; private set; }
        private Image selectedBG;
        private Image btnImg;  // vr平台才会用到这个来改变按钮颜色
        public Action onSeclect;
        private Color showColor;
        private Color notShowColor;
        private bool isVr;

        public override void Awake()
        {
            btn = BaseMono.gameObject.GetComponent<Button>();
            btnImg = btn.GetComponent<Image>();
            // The item's own ExtralDatas entry 0 holds the background image that marks the
            // selected state.
            selectedBG = BaseMono.ExtralDatas[0].parama.GetComponent<Image>();
            btn.onClick.AddListener(OnClick);
            showColor = new Color(75f / 255f, 141f / 255f, 1f, 1f);
            notShowColor = new Color(75f / 255f, 141f / 255f, 1f);
            isVr = DllMain.curPlatform == PlatformPath.VR;
        }

        public virtual void ShowItem(bool isShow)
        {
            selectedBG.enabled = isShow;
            // Only the VR platform tints the button image. Other platforms toggle the background
            // alone.
            if (isVr)
            {
                btnImg.color = isShow ? showColor : notShowColor;
            }   
        }

        private void OnClick()
        {
            onSeclect?.Invoke();
        }

    }
}
