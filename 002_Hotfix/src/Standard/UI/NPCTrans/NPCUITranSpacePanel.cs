/*
 * Drives the space-transfer panel: a pooled list of spaces, world and personal tabs, and a detail
 * pane for the chosen space with download size, progress and description. The chosen space lives
 * in TransUIMgr through NowChooseData, so the panel and its rows read the same selection. Rows
 * report clicks with TRANS_SPACE. ReceiveClickTrans then deselects the old row through
 * TRANS_DISCLICK, stores the new choice and redraws the detail. LOAD_STATE_CHANGE messages for the
 * chosen project copy the sizes into it and redraw progress. Button events start a download check,
 * travel to a downloaded space, or go to a personal space by the ID typed in.
 */
using System;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;

namespace Hotfix.Standard.UI.NPCTrans
{
    /// <summary>
    /// 空间传输面板
    /// </summary>
    internal class NPCUITranSpacePanel : ScrollViewPanel<TransItemData>
    {
        private GameObject downloadDynamicList;
        private GameObject scrollBar;//下载区域滚动条

        private DynamicInfinityListRenderer renderList;

        private GameObject worldSpaceNoBtnChooseObj;//没点击世界空间的缺口位置
        private GameObject worldSpaceBtnChooseObj;//选中世界空间的缺口位置

        private GameObject personSpaceNoBtnChooseObj;//没点击个人空间的缺口位置
        private GameObject personSpaceBtnChooseObj; //选中个人空间的缺口位置

        private Text detailName;//右侧详情标题

        private GameObject noDownDetailObj;//还没有下载的详情
        private GameObject downIngDetailObj;//下载中的详情
        private GameObject downedDetailObj;//已下载的详情

        private Text downDetailTxt;//本地没有右边详情地图文字(本地没有文字)
        private Text downIngProgressTxt;//本地下载的右边详情里面的进度文字
        private Scrollbar donwScrollbar;//本地下载的右边详情里面的进度条

        private GameObject worldSpaceObj;
        private GameObject personSpaceObj;

        private InputField inputfield;

        private GameObject copyObj;
        private GameObject noDetailObj;
        private Text detailTxt;
        private ScrollRect detailScroll;



        /// <summary>
        /// Reads and writes go straight to the TransUIMgr singleton, so the choice survives closing
        /// the panel and is visible to every row.
        /// </summary>
        private TransItemData NowChooseData
        {
            get
            {
                return Singleton<TransUIMgr>.Inst.GetNowChooseData;
            }
            set
            {
                Singleton<TransUIMgr>.Inst.SetNowChooseData(value);
            }
        }

        public override void Awake()
        {
            base.Awake();
            base.Awake();
            m_Item = Utils.Get(0, this);
            downloadDynamicList = Utils.Get(1, this);
            scrollBar = Utils.Get(2, this);
            // The panel's list is the manager's list; Refresh reads it again on every call, so a
            // list the manager has replaced is picked up.
            m_dataList = Singleton<TransUIMgr>.Inst.TransItemDataLists;

            var rend = downloadDynamicList.GetComponent<DynamicInfinityListRenderer>();
            // Row size, spacing and a count of 3 differ per platform; on any other platform
            // SetParam is not called and the renderer keeps its own settings.
            if (DllMain.curPlatform == PlatformPath.WINDOWS)
            {
                SetParam(rend, m_Item, false, 370f, 450f, 35f, 20f, 3);
            }
            else if (DllMain.curPlatform == PlatformPath.ANDROID || DllMain.curPlatform == PlatformPath.IOS)
            {
                SetParam(rend, m_Item, false, 324f, 400f, 24f, 24f, 3);
            }

            renderList = rend;

            // The first Refresh waits for this init callback, because it positions the list, which
            // needs the renderer ready.
            InitRendererList(null, null, () =>
            {
                Refresh();
            });

            worldSpaceBtnChooseObj = Utils.Get(3, this);
            personSpaceBtnChooseObj = Utils.Get(4, this);
            noDownDetailObj = Utils.Get(5, this);
            downIngDetailObj = Utils.Get(6, this);
            downedDetailObj = Utils.Get(7, this);

            downDetailTxt = ExtralDatas[8].parama.GetComponent<Text>();
            downIngProgressTxt = ExtralDatas[9].parama.GetComponent<Text>();
            donwScrollbar = ExtralDatas[10].parama.GetComponent<Scrollbar>();

            detailName = ExtralDatas[11].parama.GetComponent<Text>();

            worldSpaceObj = Utils.Get(12, this);
            personSpaceObj = Utils.Get(13, this);

            inputfield = ExtralDatas[14].parama.GetComponent<InputField>();

            worldSpaceNoBtnChooseObj = Utils.Get(16, this);
            personSpaceNoBtnChooseObj = Utils.Get(17, this);

            noDetailObj = Utils.Get(18, this);
            detailTxt = ExtralDatas[19].parama.GetComponent<Text>();
            detailScroll = detailTxt.GetComponentInParent<ScrollRect>();
            RegisterMsg();
        }

        public override void OnEnable()
        {
            // Before the renderer has initialised, the init callback performs the first Refresh,
            // so enabling does nothing here; later enables refresh directly.
            if (renderList != null && !renderList.mHasInited)
            {
                return;
            }

            Refresh();
        }

        public override void OnDisable()
        {
            base.OnDisable();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            UnRegisterMsg();
        }

        private void RegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(TransSpaceMsg.TRANS_SPACE.ToString(), ReceiveClickTrans);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(TransSpaceMsg.LOAD_STATE_CHANGE.ToString(), DownChange);
        }

        private void UnRegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(TransSpaceMsg.TRANS_SPACE.ToString(), ReceiveClickTrans);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(TransSpaceMsg.LOAD_STATE_CHANGE.ToString(), DownChange);
        }

        private void DownChange(IMessage rMessage)
        {
            ProjectData pData = rMessage.Data as ProjectData;
            // Only progress for the currently chosen project is shown; other projects are left to
            // the rows.
            if (pData == null || NowChooseData == null)
                return;
            if (pData.projectId == NowChooseData.projectId)
            {
                // Sizes are copied into the shared choice, and the redraw passes no firstChange so
                // the description and its scroll position are left alone.
                NowChooseData.curSize = pData.curSize;
                NowChooseData.totalSize = pData.totalSize;
                ShowSpaceDetail();
            }
        }

        private void ReceiveClickTrans(IMessage rMessage)
        {
            TransItemData transData = (TransItemData)rMessage.Data;
            // Sent before the selection is replaced, so rows still receive the previous choice and
            // can clear their mark.
            Baidu.Meta.MCK.MetaCore.Utils.Send(TransSpaceMsg.TRANS_DISCLICK.ToString(), NowChooseData, 0f);
            NowChooseData = transData;
            ShowSpaceDetail(true);
        }

        private void Refresh()
        {
            m_dataList = Singleton<TransUIMgr>.Inst.TransItemDataLists;
            RefreshUI();

            ShowWorldBtnChoose(true);
            // Keeps an existing choice across reopens, otherwise takes the first entry in the
            // list.
            NowChooseData = Singleton<TransUIMgr>.Inst.GetNowChooseData == null? m_dataList[0] : Singleton<TransUIMgr>.Inst.GetNowChooseData;
            ShowSpaceDetail(true);
            // Scrolls the list so the chosen space's row is brought into view.
            LocateRenderItemAtTargetTwo(NowChooseData, 0f);
        }

        private void ShowWorldBtnChoose(bool bshow)
        {
            worldSpaceBtnChooseObj.SetActive(bshow);
            worldSpaceNoBtnChooseObj.SetActive(!bshow);

            personSpaceBtnChooseObj.SetActive(!bshow);
            personSpaceNoBtnChooseObj.SetActive(bshow);

            worldSpaceObj.SetActive(bshow);
            personSpaceObj.SetActive(!bshow);

            // Leaving the world tab clears the personal-space ID field.
            if (!bshow)
            {
                inputfield.text = "";
            }
        }

        public override bool OnUIEventListener(string eventType, GameObject go)
        {
            switch (eventType)
            {
                case "WORLD_SPACE_CLICK":
                    ShowWorldBtnChoose(true);
                    break;

                case "PERSON_SPACE_CLICK":
                    ShowWorldBtnChoose(false);
                    break;

                case "TRANS_CLOSE":
                    Utils.Close(this.gameObject);
                    break;

                case "LOOK_DETAIL":
                    Singleton<ZoneDownload_UIManager>.Inst.OpenDownloadPanel();
                    break;

                case "TRANS_DOWN":
                    CheckSpaceDownloaded();
                    break;

                case "GOTO_SPACE":
                    GotoNewSpace();
                    break;

                case "GOTO_PERSON":
                    // An empty ID shows a tip instead of calling the manager.
                    if (!string.IsNullOrEmpty(inputfield.text))
                        Singleton<TransUIMgr>.Inst.GotoPersonSpace(inputfield.text);
                    else
                        Baidu.Meta.MCK.UI.Utils.ShowTips("请输入正确的空间ID");
                    break;
            }
            return base.OnUIEventListener(eventType, go);
        }

        private void CheckSpaceDownloaded()
        {
            if (NowChooseData == null)
            {
                return;
            }
            long spaceId = NowChooseData.spaceId;
            // The spaceId is captured for the error log, because the callback reports only the
            // projectId.
            SpaceManager.CheckUpdate(spaceId, (projectId, needUpdate, updateSize, totalSize) =>
            {
                LoggerUtils.Log($"TransNpc::CheckUpdate projectId:{projectId} needUpdate:{needUpdate} updateSize:{updateSize} totalSize:{totalSize}");
                // A projectId of 0 ends the check silently.
                if (projectId == 0)
                {
                    return;
                }
                else if (!needUpdate)
                {
                    // No update needed is logged as an error and clears the project's new flag
                    // instead of downloading.
                    LoggerUtils.LogError($"spaceId ={spaceId} needUpdate={needUpdate} error!!!!");
                    Singleton<ZoneDownload_UIManager>.Inst.ClearNew(projectId);
                    return;
                }

                // Otherwise the download starts with the update and total sizes from the check.
                Utils.SpaceDownload(projectId, updateSize, totalSize);
            });
        }

        private void GotoNewSpace()
        {
            if (NowChooseData == null)
            {
                return;
            }

            // Travel is only allowed once the chosen space's download status is SUCCESS.
            if (NowChooseData.status != DownLoadStatus.SUCCESS)
            {
                return;
            }

            // After travel starts, the project is marked as no longer new and saved locally, if
            // the download manager knows it.
            Singleton<TransUIMgr>.Inst.TransTo(NowChooseData.index, NowChooseData.spaceId);

            ProjectData projectData = Singleton<ZoneDownload_UIManager>.Inst.GetProjectData(NowChooseData.projectId);
            if (projectData != null)
            {
                projectData.isNew = false;
                SpaceManager.SaveLocalProjectData(projectData);
            }
        }

        private void ShowSpaceDetail(bool firstChange = false)
        {
            if (NowChooseData == null)
            {
                return;
            }

            detailName.text = NowChooseData.name;
            Singleton<TransUIMgr>.Inst.ChangeByState(noDownDetailObj, downIngDetailObj, downedDetailObj, NowChooseData.status);

            // Only a new selection or a refresh resets the description; progress updates skip this
            // so the reader's scroll is kept.
            if (firstChange)
            {
                if (String.IsNullOrEmpty(NowChooseData.detailDescription))
                {
                    noDetailObj.SetActive(true);
                    Utils.SetActive(detailScroll, false);
                    detailTxt.text = "";
                }
                else
                {
                    Utils.SetActive(detailScroll, true);
                    noDetailObj.SetActive(false);
                    detailTxt.text = "";
                    // Moves the description text back to the top so a new description does not
                    // open where the last one was scrolled to.
                    detailTxt.rectTransform.anchoredPosition = Vector2.zero;
                    detailTxt.text = NowChooseData.detailDescription;
                }
            }

            // The size is divided by 1024 to get MB, and again for GB above 1024, e.g. a totalSize
            // of 2,097,152 gives 2048 then "2GB", and 3072 gives "3MB".
            float mbSize = NowChooseData.totalSize / 1024;
            string info = "";
            if (mbSize > 1024)
            {
                mbSize /= 1024;
                info = $"{mbSize}GB";
            }
            else
            {
                info = $"{mbSize}MB";
            }
            downDetailTxt.text = "进入该副本需下载地图包(约" + info + "）";

            // Progress is curSize over totalSize, e.g. 30 of 120 shows the bar at 0.25 and "25%".
            if (Singleton<TransUIMgr>.Inst.ShowDowningState(NowChooseData.status))
            {
                double per = ((double)NowChooseData.curSize / (double)NowChooseData.totalSize);
                donwScrollbar.size = (float)per;
                downIngProgressTxt.text = $"空间下载中：{(int)(per * 100)}%";
                // For PAUSE and WAIT the bar keeps the fraction, but the percentage text is
                // replaced by a paused or waiting label.
                if(NowChooseData.status == DownLoadStatus.PAUSE)
                {
                    downIngProgressTxt.text = $"空间下载中：已暂停";
                }
                else if(NowChooseData.status == DownLoadStatus.WAIT)
                {
                    downIngProgressTxt.text = $"空间下载中：等待中";
                }
            }
        }
    }
}
