/*
 * Button item for a client function. SetInfo keeps the function and splits its description into a
 * title, a content line and an optional title color. Clicks are passed to OnClickEvent with this
 * item, and SetSelect toggles the selection sprite.
 */
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine.UI;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public class TransMultiSpaceItem : XRBehaviour
    {
        private Button _btnItem;
        private Text _txtTitle;
        private Text _txtContent;
        private GameObject _selectSprite;

        public Action<TransMultiSpaceItem> OnClickEvent;

        private ClientFunction _funcData;

        public ClientFunction FuncData { get { return this._funcData; } }

        public override void Awake()
        {
            this._btnItem = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            this._txtTitle = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            this._txtContent = BaseMono.ExtralDatas[2].parama.GetComponent<Text>();

            this._selectSprite = BaseMono.ExtralDatas[3].parama.gameObject;

            this._btnItem.onClick.AddListener(() =>
            {
                this.OnClickEvent?.Invoke(this);
            });

        }

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="func"></param>
        public void SetInfo(ClientFunction func)
        {
            this._funcData = func;
            // A null func clears FuncData but leaves both texts as they were.
            if (func != null)
            {
                // Desc is read as "title|content|color": "Hall|Meet friends|FFCC00" wraps the
                // title in <color=#FFCC00> rich text and shows "Meet friends" as content; with no
                // '|' only the title changes and the content text keeps its old value.
                var descs = func.Desc.Split('|');

                var title = descs[0];
                if (descs.Length >= 3)
                {
                    title = string.Format("<color=#{0}>" + title + "</color>", descs[2]);
                }
                this._txtTitle.text = title;
                if (descs.Length >= 2)
                {
                    this._txtContent.text = descs[1];
                }
            }
        }

        /// <summary>
        /// 设置选中状态
        /// </summary>
        /// <param name="val"></param>
        public void SetSelect(bool val)
        {
            this._selectSprite.SetActive(val);
        }
    }
}
