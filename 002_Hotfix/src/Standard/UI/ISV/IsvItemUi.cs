/*
 * Renders one recycled cell of the floor list. Awake binds the widgets from the BaseMono
 * extra-data slots, and OnRenderer reads the bound IsvItemData and redraws the cell. A click sends
 * the item out as a message. On VR the click also stores the item as IsvUIManager's vrClickData.
 * Every cell listens for that VR message and lights its own mask only when its index matches the
 * stored one. Off VR a click sends a different message and no mask is touched.
 */
using Baidu.Meta.MCK.Config.Define.ISV;
using Baidu.Meta.MCK.MetaCore;
using DG.Tweening;
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.ISV
{
    public class IsvItemUi : DynamicInfinityItem
    {
        public Text nameText;
        public Text layersText;
        public Image showImage;
        public Text personText;
        public GameObject nullIcon;
        public GameObject mengban;
        public IsvItemData info;
        public GameObject firstFloorObj;
        public GameObject downloadObj;
        public Text downloadSizeText;
        public override void Awake()
        {
            base.Awake();
            // The slot order 0 to 8 is set by the prefab's extra-data list. Slot 5 is read only on
            // VR, so mengban stays null on other platforms, and SetMengBan must not touch it
            // there.
            nameText = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            layersText = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            showImage = BaseMono.ExtralDatas[2].parama.GetComponent<Image>();
            personText = BaseMono.ExtralDatas[3].parama.GetComponent<Text>();
            nullIcon = BaseMono.ExtralDatas[4].parama.gameObject;
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                mengban = BaseMono.ExtralDatas[5].parama.gameObject;
            }
            downloadObj = BaseMono.ExtralDatas[6].parama.gameObject;
            downloadSizeText = BaseMono.ExtralDatas[7].parama.GetComponent<Text>();
            firstFloorObj = BaseMono.ExtralDatas[8].parama.gameObject;
            Initialized = true;
            // Registered here and removed in OnDestroy, so each live cell receives every VR click
            // broadcast.
            RegisterMsg();
        }

        protected override void OnRenderer()
        {
            base.OnRenderer();
            info = GetData<IsvItemData>();
            RefreshUI(info);
        }

        private void RefreshUI(IsvItemData info)
        {
            string s = info.project_name;
            // Names longer than six characters are cut to five characters plus an ellipsis. A
            // seven-character name shows its first five, then "...". A name of exactly six
            // characters is shown whole.
            if (s.Length > 6)
            {
                nameText.text = s.Substring(0,5) + "...";
            }
            else
            {
                nameText.text = s;
            }
            // D2 pads the floor to at least two digits: floor 3 shows "03层" and floor 120 shows
            // "120层".
            layersText.text = info.floor.ToString("D2") + "层";
            SetMengBan();

            // Checked once per render. The download badge further down is shown only when the
            // space is not yet present locally.
            bool isExist = ZoneDownload_UIManager.Inst.IsSpaceExist(info.spaceId);
            // Index 0 is the exit entry that IsvUIManager adds first with no index set. It gets
            // its own icon and shows no picture or download badge.
            if (info.index == 0)
            {
                firstFloorObj.SetActive(true);
                nullIcon.SetActive(false);
                showImage.gameObject.SetActive(false);
                downloadObj.gameObject.SetActive(false);
            }
            else
            {
                if (string.IsNullOrEmpty(info.background_png_url))
                {
                    nullIcon.SetActive(true);
                    showImage.gameObject.SetActive(false);
                    firstFloorObj.SetActive(false);
                    downloadObj.gameObject.SetActive(!isExist);
                    // The size is divided by 1024 twice and shown to one decimal: 5,242,880
                    // becomes "5.0MB".
                    downloadSizeText.text = (info.size / 1024f / 1024f).ToString("F1")+"MB";
                }
                else
                {
                    firstFloorObj.SetActive(false);
                    // The placeholder stays on until the sprite arrives, so a slow or failed load
                    // leaves the null icon showing.
                    nullIcon.SetActive(true);
                    showImage.gameObject.SetActive(false);
                    // Cells are recycled, so a late callback is ignored when the cell now shows a
                    // different item.
                    LocalCacheTools.Instance.LoadSprite(info.background_png_url, (i, s) =>
                    {
                        if (this.info == null || this.info.background_png_url != info.background_png_url) return;
                        // A result code of 0 is treated as a loaded sprite. Any other code only
                        // logs, and the placeholder stays.
                        if (i == 0)
                        {
                            showImage.sprite = s;
                            showImage.gameObject.SetActive(true);
                            nullIcon.SetActive(false);
                        }
                        else Baidu.APPFramework.Utility.LoggerUtils.LogError("图片加载失败." + info.background_png_url);
                    });
                    downloadObj.gameObject.SetActive(!isExist);
                    downloadSizeText.text = (info.size / 1024f / 1024f).ToString("F1") + "MB";
                }
            }
            personText.text = "0";
        }

        /// <summary>
        /// Runs both from RefreshUI, with no message, and as the broadcast handler. The message
        /// content is ignored, and the mask is recomputed from vrClickData and this cell's index.
        /// Off VR the method does nothing.
        /// </summary>
        private void SetMengBan(IMessage m = null)
        {
            if (DllMain.curPlatform != PlatformPath.VR)
            {
            }
            else
            {
                if (IsvUIManager.Inst.vrClickData == null || info == null)
                {
                    mengban.SetActive(false);
                }
                else
                {
                    mengban.SetActive(info.index == IsvUIManager.Inst.vrClickData.index);
                }
            }
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "ISV_ITEM_CLICK")
            {
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    // Stored before sending, so each cell's SetMengBan, which this message
                    // triggers, compares against the new selection.
                    IsvUIManager.Inst.vrClickData = info;
                    Baidu.Meta.MCK.MetaCore.Utils.Send(IsvMsg.ISV_MSG_VRCLICKSHOWIMGITEM.ToString(), info);
                }
                else
                {
                    Baidu.Meta.MCK.MetaCore.Utils.Send(IsvMsg.ISV_MSG_CLICKSHOWIMGITEM.ToString(), info);
                }
            }
            return base.OnUIEventListener(EventType, go);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            CancelRegisterMsg();
        }
        private void RegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(IsvMsg.ISV_MSG_VRCLICKSHOWIMGITEM.ToString(), SetMengBan);
        }

        private void CancelRegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(IsvMsg.ISV_MSG_VRCLICKSHOWIMGITEM.ToString(), SetMengBan);
        }

    }
}
