/*
 * Renders one row of the space-transfer list and keeps its name, tag, icon, selection mark and
 * download-state widgets in step with the bound TransItemData. OnRenderer rebinds the row whenever
 * the list reuses it, and RefreshUI redraws everything from that data. A click sends TRANS_SPACE
 * carrying the row's data and marks the row chosen. The panel answers by sending TRANS_DISCLICK
 * for the previous choice, which clears the mark on matching rows. LOAD_STATE_CHANGE messages
 * redraw the download state only when their projectId matches the row's data.
 */
using System;
using com.ootii.Messages;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;

namespace Hotfix.Standard.UI.NPCTrans
{
    /// <summary>
    /// 可被Trans的拓展节点
    /// </summary>
    internal class NPCUITranSpaceItemUI : DynamicInfinityItem
    {
        /// <summary>
        /// Set on each render and null until the first one, so both message handlers return early
        /// on a row that has never been bound.
        /// </summary>
        private TransItemData nowTransData;
        private Text nameText;
        private GameObject chooseObj;
        private Image detailImage;

        private Text specialTxt;
        private GameObject specialObj;

        private GameObject noDownDetailObj;
        private GameObject downIngDetailObj;
        private GameObject downedDetailObj;
        private Image progress;

        /// <summary>
        /// Local copy of the selection mark, so DisClick only touches rows that currently show it.
        /// </summary>
        private bool isChoose = false;
        /// <summary>
        /// Captured once from the icon's initial sprite and used whenever a row has no icon or its
        /// load fails, so a reused row never keeps another space's picture.
        /// </summary>
        private Sprite defaultSprite;

        public override void Awake()
        {
            base.Awake();
            RegisterMsg();

            nameText = ExtralDatas[0].parama.GetComponent<Text>();
            chooseObj = Utils.Get(1, this);
            detailImage = ExtralDatas[2].parama.GetComponent<Image>();

            specialTxt = ExtralDatas[3].parama.GetComponent<Text>();
            specialObj = specialTxt.transform.parent.gameObject;

            noDownDetailObj = Utils.Get(4, this);
            downIngDetailObj = Utils.Get(5, this);
            downedDetailObj = Utils.Get(6, this);
            progress = ExtralDatas[7].parama.GetComponent<Image>();

            if (defaultSprite == null) { defaultSprite = detailImage.sprite; }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            UnRegisterMsg();
        }

        private void RegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(TransSpaceMsg.TRANS_DISCLICK.ToString(), DisClick);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(TransSpaceMsg.LOAD_STATE_CHANGE.ToString(), DownChange);
        }

        private void UnRegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(TransSpaceMsg.TRANS_DISCLICK.ToString(), DisClick);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(TransSpaceMsg.LOAD_STATE_CHANGE.ToString(), DownChange);
        }

        private void DownChange(IMessage rMessage)
        {
            ProjectData pData = rMessage.Data as ProjectData;
            // The message data is cast with "as", so a payload of another type is ignored rather
            // than throwing.
            if (pData == null || nowTransData==null)
                return;
            if (pData.projectId == nowTransData.projectId)
            {
                ChangeState();
            }
        }

        private void DisClick(IMessage rMessage)
        {
            TransItemData transData = (TransItemData)rMessage.Data;
            if (nowTransData == null)
            {
                return;
            }
            // Matching is by projectId rather than by reference, so every chosen row for the
            // previously chosen project is cleared.
            if (transData.projectId == nowTransData.projectId && isChoose)
            {
                isChoose = false;
                chooseObj.SetActive(false);
            }
        }

        protected override void OnRenderer()
        {
            base.OnRenderer();
            // Rows are pooled by the list renderer, so this runs each time a row is bound to
            // different data and must fully overwrite the previous state.
            nowTransData = this.GetData<TransItemData>();
            RefreshUI();
        }

        private string RemoveRichText(string content)
        {
            return System.Text.RegularExpressions.Regex.Replace(content, @"<.+?>", "");
        }

        private void RefreshUI()
        {
            if(nowTransData == null) { return; }
            // Selection is shared through TransUIMgr; with nothing chosen the null-conditional
            // yields null, the comparison is false and the row shows unselected.
            isChoose = nowTransData.index == Singleton<TransUIMgr>.Inst.GetNowChooseData?.index? true : false;
            chooseObj.SetActive(isChoose);
            string content = "";
            // Names starting with '<' are treated as rich text and stripped with a lazy tag
            // pattern, e.g. "<b>Hall</b>" becomes "Hall".
            if(nowTransData.name[0] == '<')
            {
                content = RemoveRichText(nowTransData.name);
            }
            else
            {
                content = nowTransData.name;
            }
            nameText.text = Utils.GetLongStr(7, content);

            specialObj.SetActive(!string.IsNullOrEmpty(nowTransData.specialName));
            specialTxt.text = nowTransData.specialName;

            ChangeState();
            // Reset before the asynchronous load so the old icon is not shown while the new one is
            // fetched.
            detailImage.sprite = defaultSprite;
            if (!string.IsNullOrEmpty(nowTransData.iconUrl))
            {
                // The callback may run after the row has been reused; it only writes the sprite
                // if the row still shows the space it was requested for.
                TransItemData requestedData = nowTransData;
                LocalCacheTools.Instance.LoadSprite(nowTransData.iconUrl, (int code, Sprite sp) =>
                {
                    if (requestedData != nowTransData)
                    {
                        return;
                    }
                    // A code of 0 takes the loaded sprite; any other code falls back to the
                    // default.
                    if (code == 0)
                    {
                        detailImage.sprite = sp;
                    }
                    else
                    {
                        detailImage.sprite = defaultSprite;
                    }
                });
            }
        }

        private void ChangeState()
        {
            // The manager toggles the three state objects for the given status; this uses the
            // row's own curSize and totalSize, which DownChange does not copy from the message.
            Singleton<TransUIMgr>.Inst.ChangeByState(noDownDetailObj, downIngDetailObj, downedDetailObj, nowTransData.status);

            if (Singleton<TransUIMgr>.Inst.ShowDowningState(nowTransData.status))
            {
                // Progress is the byte fraction, e.g. curSize 30 of totalSize 120 gives a fill of
                // 0.25.
                double per = ((double)nowTransData.curSize / (double)nowTransData.totalSize);
                progress.fillAmount = (float)per;
            }
        }

        public override bool OnUIEventListener(string eventType, GameObject go)
        {
            if (eventType == "TRANS_NPC_CLICK")
            {
                // Sent with no delay; the panel's ReceiveClickTrans takes this data as the new
                // shared selection.
                Baidu.Meta.MCK.MetaCore.Utils.Send(TransSpaceMsg.TRANS_SPACE.ToString(), nowTransData, 0f);
                isChoose = true;
                chooseObj.SetActive(true);
            }
            return base.OnUIEventListener(eventType, go);
        }
    }
}
