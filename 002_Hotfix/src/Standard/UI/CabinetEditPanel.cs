/*
 * Runs the cabinet editing screen. It has two tabbed lists, souvenirs and NFTs, built as
 * CabinetCollectionItem cells from backpack data. It also has a detail popup with an expiry
 * countdown, a render-texture model preview that rotates on drag, and a Place button that loads
 * the chosen item's model into the cabinet being edited and saves it. OnEnable rebuilds the
 * souvenir list each time, but builds the NFT list only while its content root has no children;
 * OnDisable destroys both lists and clears the selection. A cell click reaches SetSelected, which
 * moves the border and opens the detail, while isLoadingModel keeps Place disabled during a model
 * load.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using com.ootii.Messages;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR.Zion.Utils;
using DG.Tweening;
using Hotfix.Standard.SCComponent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Hotfix.Standard.UI
{
    public class CabinetEditPanel : XRBehaviour
    {
        private RawImage modelImg;
        private Toggle souvenirToggle;
        private Toggle nftToggle;
        private Transform souvenirScrollView;
        private Transform nftScrollView;
        private Transform souvenirContentRoot;
        private Transform nftContentRoot;
        private GameObject cabinetItemPrefab;
        private Button closeBtn;
        private CabinetCollectionItem selectedItem;
        private UIDragHandler dragHandler;

        private GameObject detailObj;
        private Image detailHeadImg;
        private Text nameText;
        private Text expireText;
        private Text detailText;
        private Button placeBtn;
        private Button outsideClickBtn;
        private GameObject loadingTips;
        private GameObject loadFailTips;
        /// <summary>
        /// Handle of the running countdown; null whenever no countdown is active.
        /// </summary>
        private Sequence seq;

        /// <summary>
        /// True from the start of LoadModel until either of its callbacks runs; SetSelected reads
        /// it so a new selection cannot re-enable Place mid-load.
        /// </summary>
        private bool isLoadingModel;
        /// <summary>
        /// Number of NFT cells that have a model, counted by the last LoadNFTItems; zero makes
        /// OnEnable request the NFT config again.
        /// </summary>
        private int nftModelCount;

        public override void Awake()
        {
            modelImg = this.Get("Model").GetComponent<RawImage>();
            souvenirToggle = this.Get("SouvenirToggle").GetComponent<Toggle>();
            nftToggle = this.Get("NFTToggle").GetComponent<Toggle>();
            souvenirScrollView = this.Get("SouvenirScrollView").transform;
            nftScrollView = this.Get("NFTScrollView").transform;
            souvenirContentRoot = this.Get("SouvenirContent").transform;
            nftContentRoot = this.Get("NFTContent").transform;
            cabinetItemPrefab = this.Get("CabinetItem");
            closeBtn = this.Get("CloseBtn").GetComponent<Button>();
            detailObj = this.Get("CabinetItemDetail");
            detailHeadImg = this.Get("BG/Head").GetComponent<Image>();
            nameText = this.Get("BG/Name").GetComponent<Text>();
            expireText = this.Get("BG/ExpireTime").GetComponent<Text>();
            detailText = this.Get("BG/Desc").GetComponent<Text>();
            placeBtn = this.Get("Place").GetComponent<Button>();
            outsideClickBtn = this.Get("OutsideClick").GetComponent<Button>();
            loadingTips = this.Get("LoadStatus/Loading");
            loadFailTips = this.Get("LoadStatus/LoadFail");

            dragHandler = this.Get("Model").GetComponent<UIDragHandler>();

            dragHandler.onDrag += OnDragModel;
            souvenirToggle.onValueChanged.AddListener(SetSouvenirToggleOn);
            nftToggle.onValueChanged.AddListener(SetNftToggleOn);
            closeBtn.onClick.AddListener(OnClickClose);
            outsideClickBtn.onClick.AddListener(OnClickCloseDetail);
            placeBtn.onClick.AddListener(OnClickSave);

            // Subscribed once in Awake and removed in OnDestroy, so the handler stays active while
            // the panel is disabled.
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(PropMsg.GLB_NFT_REFRESH.ToString(), OnNFTCfgRefresh);
        }

        public override void OnEnable()
        {
            LoadSouvenirItems();

            // NFT数据
            if (nftContentRoot.childCount == 0)
            {
                LoadNFTItems();
            }

            // No callback is passed; when a GLB_NFT_REFRESH message arrives, OnNFTCfgRefresh
            // builds the NFT list if it is still empty.
            if (nftModelCount == 0)
            {
                NftConfigManager.Instance.DownloadConfig(null);
            }

            loadingTips.SetActive(false);
            loadFailTips.SetActive(false);
            // Place is re-enabled on every open, and isLoadingModel is left as it was.
            placeBtn.interactable = true;
        }


        public override void OnDisable()
        {
            Utils.DestoryAllChild(souvenirContentRoot);
            Utils.DestoryAllChild(nftContentRoot);
            detailObj.SetActive(false);
            selectedItem = null;
            // The countdown reads selectedItem on each tick, so it stops with the selection.
            StopCD();
        }

        public override void OnDestroy()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(PropMsg.GLB_NFT_REFRESH.ToString(), OnNFTCfgRefresh);
        }

        /// <summary>
        /// Sizes the model camera's render target to the RawImage rect, with fractions truncated: a
        /// 512.7 x 300.2 rect gives a 512 x 300 target. The preview shows nothing until this has
        /// been called.
        /// </summary>
        public void InitCamera()
        {
            int width = (int)modelImg.rectTransform.rect.width;
            int height = (int)modelImg.rectTransform.rect.height;
            Camera c = SCManager.Inst.CreateModelCamera(width, height);
            modelImg.texture = c.targetTexture;
        }

        /// <summary>
        /// Only the "turned on" event does work, and it sets the visuals and scroll views for both
        /// tabs, so the matching "turned off" event can be ignored.
        /// </summary>
        private void SetSouvenirToggleOn(bool isOn)
        {
            if (isOn)
            {
                SetToggleOn(souvenirToggle.transform, true);
                SetToggleOn(nftToggle.transform, false);
                souvenirScrollView.gameObject.SetActive(true);
                nftScrollView.gameObject.SetActive(false);
            }
        }

        private void SetNftToggleOn(bool isOn)
        {
            if (isOn)
            {
                SetToggleOn(souvenirToggle.transform, false);
                SetToggleOn(nftToggle.transform, true);
                souvenirScrollView.gameObject.SetActive(false);
                nftScrollView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Expects each toggle to have children named Selected and UnSelected.
        /// </summary>
        private void SetToggleOn(Transform trans, bool isOn)
        {
            trans.Find("Selected").gameObject.SetActive(isOn);
            trans.Find("UnSelected").gameObject.SetActive(!isOn);
        }

        private void OnDragModel(PointerEventData data)
        {
            // Only horizontal movement rotates the preview, scaled by 0.05: a 100-pixel drag
            // passes 5 to RotateModelCamera.
            SCManager.Inst.RotateModelCamera(data.delta.x * 0.05f);
        }

        /// <summary>
        /// Needs a selected item. The model load is started first, and the cabinet IDs are then
        /// written and saved without waiting for its callbacks.
        /// </summary>
        private void OnClickSave()
        {
            LoadModel(selectedItem);
            SCManager.Inst.InteractCabinet.StaticId = selectedItem.data.nStaticId.ToString();
            SCManager.Inst.InteractCabinet.NId = selectedItem.data.nId.ToString();
            SCManager.Inst.InteractCabinet.type = selectedItem.type;
            SCManager.Inst.SaveModel();
        }

        private void OnClickClose()
        {
            Utils.Close(gameObject);
            SCManager.Inst.QuitCabinetEditMode();
        }

        private void OnClickCloseDetail()
        {
            detailObj.SetActive(false);
        }

        private void LoadSouvenirItems()
        {
            // Only entries whose config is a PropItemConfig with SubType 8 become souvenir cells.
            List<PackItemZData> listPackItem = BackpackDataManager.Instance.GetDataList(1);
            for (int i = 0; i < listPackItem.Count; i++)
            {
                PropItemConfig itemCfg = listPackItem[i].cfg as PropItemConfig;
                if (itemCfg != null && itemCfg.SubType == 8)
                {
                    GameObject go = UnityEngine.Object.Instantiate(cabinetItemPrefab);
                    // Assigning parent keeps the clone's world position; rotation and scale are
                    // then reset relative to the content root.
                    go.transform.parent = souvenirContentRoot;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<CabinetCollectionItem>().SetData(listPackItem[i], CabinetItemType.Souvenir, this);
                    // The clone is activated only after SetData has filled it.
                    go.SetActive(true);
                }
            }
        }

        private void OnNFTCfgRefresh(IMessage rMessage)
        {
            // The empty check stops repeated refresh messages from adding duplicate cells.
            if (nftContentRoot.childCount == 0)
                LoadNFTItems();
        }

        private void LoadNFTItems()
        {
            List<PackItemZData> listNFTData = BackpackDataManager.Instance.GetDataList(3);

            // Entries with no NFT config are counted as null, and entries with a config but no
            // model are skipped uncounted. With 10 entries, 2 null configs and 5 with models, 5
            // cells are made and the log reads "Total: 10 Null: 2 HasModel: 5".
            nftModelCount = 0;
            int nullConfigCount = 0;
            for (int i = 0; i < listNFTData.Count; i++)
            {
                if (listNFTData[i].NFTCfg != null)
                {
                    if (listNFTData[i].NFTCfg.HasModel)
                    {
                        nftModelCount++;

                        GameObject go = UnityEngine.Object.Instantiate(cabinetItemPrefab);
                        go.transform.parent = nftContentRoot;
                        go.transform.localRotation = Quaternion.identity;
                        go.transform.localScale = Vector3.one;
                        go.GetComponent<CabinetCollectionItem>().SetData(listNFTData[i], CabinetItemType.NFT, this);

                        go.SetActive(true);
                    }
                }
                else
                {
                    nullConfigCount++;
                }
            }

            LoggerUtils.Log(string.Format("LoadNFTItems Total: {0} Null: {1} HasModel: {2}", listNFTData.Count, nullConfigCount, nftModelCount), "CabientEditPanel");
        }

        /// <summary>
        /// A limitTime of 0 means no expiry: fixed text is shown and any countdown is stopped.
        /// Otherwise StartCD reads selectedItem, so it must already point at this item.
        /// </summary>
        private void ShowDetail(CabinetCollectionItem item)
        {
            detailHeadImg.sprite = item.img.sprite;
            nameText.text = item.data.cfg.ItemName;
            detailText.text = item.data.cfg.Desc;

            if (item.data.limitTime == 0)
            {
                expireText.text = Utils.GetText("Prop_NoLimitTime");
                ShowOverTime(false);
                StopCD();
            }
            else
            {
                StartCD();
            }

            detailObj.SetActive(true);
        }

        private void LoadModel(CabinetCollectionItem item)
        {
            loadFailTips.SetActive(false);
            loadingTips.SetActive(true);
            placeBtn.interactable = false;
            isLoadingModel = true;
            // Neither callback re-enables Place. The this != null checks skip the UI updates when
            // the panel has been destroyed before the load finishes.
            SCManager.Inst.InteractCabinet.LoadModelFromItemData(
                item.data,
                () =>
                {
                    if (this != null)
                    {
                        loadingTips.SetActive(false);
                        loadFailTips.SetActive(false);
                        isLoadingModel = false;
                    }
                },
                () =>
                {
                    if (this != null)
                    {
                        loadingTips.SetActive(false);
                        loadFailTips.SetActive(true);
                        isLoadingModel = false;
                    }
                });
        }

        /// <summary>
        /// Safe to call repeatedly; it kills and clears the sequence only when one exists.
        /// </summary>
        private void StopCD()
        {
            if (seq != null)
            {
                seq.Kill();
                seq = null;
            }
        }

        private void StartCD()
        {
            // StopCD always leaves seq null, so the check below always passes and any earlier
            // countdown is replaced.
            StopCD();
            if (seq == null)
            {
                // The remaining time is shown at once, then recomputed every 0.1 seconds; the
                // sequence stops itself when the time reaches zero. An already expired item starts
                // no sequence and leaves the expiry text as it was.
                TimeSpan sp = GetCDTime((long)selectedItem.data.limitTime);
                ShowOverTime(sp.TotalSeconds <= 0);
                if (sp.TotalSeconds > 0)
                {
                    expireText.text = GetShowTime(sp);
                    seq = Utils.InvokeRepeat(0.1f,
                        () =>
                        {
                            sp = GetCDTime((long)selectedItem.data.limitTime);
                            ShowOverTime(sp.TotalSeconds <= 0);
                            if (sp.TotalSeconds > 0)
                            {
                                expireText.text = GetShowTime(sp);
                            }
                            else
                            {
                                StopCD();
                            }
                        });
                }
            }
        }

        private string GetShowTime(TimeSpan ts)
        {
            return Utils.GetCDShowTime(ts);
        }

        private void ShowOverTime(bool isOverTime)
        {
        }

        /// <summary>
        /// Remaining time until the target in local time; the result is negative once the target
        /// has passed, e.g. a target 90 seconds ahead gives 90 seconds.
        /// </summary>
        private TimeSpan GetCDTime(long time)
        {
            var now = System.DateTime.Now;
            var targetTime = ParseDateTime(time);
            System.TimeSpan interval = targetTime - now;
            return interval;
        }

        /// <summary>
        /// Treats the value as seconds since the Unix epoch and converts the epoch to local time
        /// before adding, so 86400 gives one day after the epoch in local time.
        /// </summary>
        private System.DateTime ParseDateTime(long target)
        {
            System.DateTime dateParser = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            System.DateTime start = System.TimeZone.CurrentTimeZone.ToLocalTime(dateParser);
            System.TimeSpan span = System.TimeSpan.FromSeconds((double)target);
            return start + span;
        }

        /// <summary>
        /// Clicking the selected cell again re-shows its detail. Place is updated only when the
        /// selection changes, and selectedItem is assigned before ShowDetail because the countdown
        /// reads it.
        /// </summary>
        public void SetSelected(CabinetCollectionItem item)
        {
            selectedItem?.SetSelected(false);
            if (item != selectedItem)
            {
                placeBtn.interactable = !isLoadingModel;
            }
            selectedItem = item;
            ShowDetail(item);
            selectedItem?.SetSelected(true);
        }
    }
}
