/*
 * Runs a panel for editing a photo frame. The user steps through frame styles of one type and
 * fills the frame's picture slots from three sources: album photos, authenticated collection items
 * and NFT backpack items. The result is saved to the server through WallFrameMgr. Three parallel
 * lists indexed by frame slot hold the shared editing state. They are rebuilt each time a style's
 * UI finishes loading, refilled from the saved frame when the styles match, changed by the row
 * select and cancel callbacks, and read by SaveEditor. Album and collection data arrive through
 * dispatcher messages, and the asyncCnt counter holds off saving and style switching until both
 * have arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.Config.Define.PhotoFrame;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Baidu.Meta.MCK.SCSceneLoader;

namespace Hotfix.Standard.UI
{
    using Interactive;
    using Collection;

    /// <summary>
    /// The panel component. Awake wires up the controls and starts the data loads, and Close tears
    /// everything down and destroys the panel object.
    /// </summary>
    public class PhotoFrameEditorPanel : XRBehaviour
    {
        private Text txtTitleNode;
        private RawImage rtModel;
        private Text txtName;
        private Button btnPrev;
        private Button btnNext;
        private Text txtCurSelectNum;
        private Transform photoStyleRoot;

        /// <summary>
        /// Spawned item rows go under the three content transforms. The scroll view transforms are
        /// each the grandparent of their content, and the tab toggles show and hide them.
        /// </summary>
        private Transform tfContent;
        private Transform tfScrollView;
        private Transform collectionContent;
        private Transform collectionScrollView;
        private Transform nftContent;
        private Transform nftScrollView;
        /// <summary>
        /// Template for every item row. It stays inactive, and each clone is activated when it is
        /// spawned.
        /// </summary>
        private GameObject itemPrefab;

        private Button btnSave;
        private Button btnBack;
        private Toggle togAlbum;
        private Toggle togCollection;
        private Toggle togNFT;
        
        private Button tips;

        /// <summary>
        /// Holds one entry per picture slot of the loaded frame: the album material id, collection
        /// id or NFT item id (as a string) shown in that slot, or null when the slot is empty. An
        /// entry's position plus one is the index sent on save.
        /// </summary>
        private List<string> editPhotoMaterails = new List<string>();
        /// <summary>
        /// Records the source of each slot's id, or None for an empty slot. SaveEditor uses it to
        /// pick the field the id is saved under.
        /// </summary>
        private List<PhotoType> editPhotoTypes = new List<PhotoType>();
        /// <summary>
        /// Slot GameObjects taken from the frame UI's ExtralDatas. They are used to clear a slot's
        /// image by index.
        /// </summary>
        private List<GameObject> editPhotoObjs = new List<GameObject>();

        /// <summary>
        /// Set by SetOnClose and invoked near the end of Close.
        /// </summary>
        private Action OnCloseAct;

        private PhotoFrameStyle curStyle;
        /// <summary>
        /// Styles of the same type as the one passed to SetStyle. Prev and Next cycle through this
        /// list.
        /// </summary>
        private List<PhotoFrameStyle> typeStyleList;

        /// <summary>
        /// Position of curStyle within typeStyleList.
        /// </summary>
        private int pageIndex = 0;
        private int curSelectedNum = 0;
        /// <summary>
        /// Number of requests still pending. Awake starts it at two (album and collection), each
        /// message handler takes one off, and a save adds one until its callback runs. While it is
        /// above zero, saving and style switching only show a wait tip.
        /// </summary>
        private int asyncCnt = 0;
        private bool HasAsyncOperation => asyncCnt > 0;

        private GameObject curPreviewModel;

        private int totalPhotoNum;
        /// <summary>
        /// Spawned rows for each source. The selection, refresh and reset methods walk these lists
        /// to update the rows' marks.
        /// </summary>
        private List<GameObject> photoAlbumSlots = new List<GameObject>();
        private List<GameObject> photoCollectionSlots = new List<GameObject>();
        private List<GameObject> nftCollectionSlots = new List<GameObject>();
        /// <summary>
        /// The source tab the user is browsing. A tab handler sets it when its toggle turns on.
        /// </summary>
        private PhotoType curPhotoType = PhotoType.Album;

        /// <summary>
        /// Instance of the current style's editor UI. Its selectedIndex and selectedItem name the
        /// frame slot that a picked row goes into.
        /// </summary>
        private PhotoFrameStyleBase curPhotoFrameStyleUI;

        public override void Awake()
        {
            // All control references are resolved from indexed child objects through Utils.Get
            // before any listener is attached.
            txtTitleNode = Utils.Get(1, this).GetComponent<Text>();
            
            rtModel = Utils.Get(2, this).GetComponent<RawImage>();
            txtName = Utils.Get(3, this).GetComponent<Text>();
            btnPrev = Utils.Get(4, this).GetComponent<Button>();
            btnNext = Utils.Get(5, this).GetComponent<Button>();
            txtCurSelectNum = Utils.Get(6, this).GetComponent<Text>();

            
            tfContent = Utils.Get(7, this).transform;
            tfScrollView = tfContent.parent.parent;
            itemPrefab = Utils.Get(8, this);
            itemPrefab.SetActive(false);

            btnSave = Utils.Get(9, this).GetComponent<Button>();
            btnBack = Utils.Get(10, this).GetComponent<Button>();
            togAlbum = Utils.Get(11, this).GetComponent<Toggle>();
            togCollection = Utils.Get(12, this).GetComponent<Toggle>();
            
            
            collectionContent = Utils.Get(13, this).transform;
            collectionScrollView = collectionContent.parent.parent;
            
            photoStyleRoot = Utils.Get(14, this).transform;
            
            tips = Utils.Get(15, this).GetComponent<Button>();

            togNFT = Utils.Get(16, this).GetComponent<Toggle>();
            nftContent = Utils.Get(17, this).transform;
            nftScrollView = nftContent.parent.parent;
            
            
            
            btnPrev.onClick.AddListener(() => { PrevPhotoFrame(); });
            btnNext.onClick.AddListener(() => { NextPhotoFrame(); });
            btnSave.onClick.AddListener(() => { SaveEditor(); });
            btnBack.onClick.AddListener(() => { Close(); });
            tips.onClick.AddListener(OnClickShowTip);
            
            // The album tab starts selected. Its value-changed listener is attached only
            // afterwards, so setting isOn here does not call OnClickAlbum.
            togAlbum.isOn = true;
            curPhotoType = PhotoType.Album;
            
            togAlbum.onValueChanged.AddListener(OnClickAlbum);
            togCollection.onValueChanged.AddListener(OnClickCollection);
            togNFT.onValueChanged.AddListener(OnClickNFT);

            // The message listeners are registered before the requests below, so even a reply
            // delivered during a request call reaches its handler.
            AddEventListener();

            // Adds one count per message-based request, and OnPhotoAlbumData and
            // OnCollectionDataLoaded each take one off. NFT rows are built at once by a direct
            // call, so they add nothing to the count.
            asyncCnt++;
            WallFrameMgr.Inst.GetPhotoAlbumData();
            asyncCnt++;
            WallFrameMgr.Inst.GetCollectionData();
            OnNFTCollectionDataLoaded();
        }
        private void OnClickShowTip()
        {
            // Loads the reminder window prefab asynchronously, and the window is built when the
            // load completes.
            InternalAddressable.LoadAssetAsync<GameObject>(Baidu.VR.Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += OnClickLoadShowTip;
        }

        private void OnClickLoadShowTip(AsyncOperationHandle<GameObject> obj)
        {
            // The reminder window is opened through UIManager, and its confirm button closes and
            // destroys it again. The panel keeps no reference to it.
            GameObject go = Instantiate(obj.Result);
            CommonRemindWindow commonRemindWindow = go.GetComponent<CommonRemindWindow>();
            commonRemindWindow.Init(HotfixLang.Instance.FormatErrorString("tips_frame_title"), HotfixLang.Instance.FormatErrorString("tips_frame_content"), RemindWindowType.Confirm, "",
                HotfixLang.Instance.FormatErrorString("confirm"), RemindWindowColor.Green);
            UIManager.Instance.Open(go);
            // Keeps the panel itself active while the reminder window is open.
            gameObject.SetActive(true);
            commonRemindWindow.confirmBtn.onClick.AddListener(() =>
            {
                UIManager.Instance.Close(go);
                Destroy(go);
            });
        }

        private void SaveEditor()
        {
            // Saving is refused while any request is still pending, including an earlier save.
            if (TryShowWaitTips()) return;

            PhotoFrameSaveInfo saveInfo = new PhotoFrameSaveInfo();
            List<PhotoMaterailInfo> pics = new List<PhotoMaterailInfo>();
            // Builds one entry per frame slot in slot order. Empty slots are sent too, carrying
            // only their index.
            for (int i = 0; i < editPhotoMaterails.Count; i++)
            {
                PhotoMaterailInfo info = new PhotoMaterailInfo();
                // Slot positions are sent one-based, so the first slot goes out as index 1. The
                // restore methods subtract one again.
                info.index = i + 1;
                if (!string.IsNullOrEmpty(editPhotoMaterails[i]))
                {
                    if (editPhotoTypes[i] == PhotoType.Album)
                    {
                        info.material_id = editPhotoMaterails[i];
                    }
                    else if (editPhotoTypes[i] == PhotoType.Collection)
                    {
                        info.collection_id = editPhotoMaterails[i];
                    }
                    else if (editPhotoTypes[i] == PhotoType.NFT)
                    {
                        // An NFT slot is saved as "itemId,assetId", with the asset id taken from
                        // the game backpack item whose nId, as a string, equals the stored id. For
                        // item 42 with asset id 7 this gives "42,7".
                        var list = BackpackDataManager.Instance.GetDataList(BackpackTabIndex.Game);
                        var packItem = list.Find(obj => obj.nId.ToString() == editPhotoMaterails[i]);
                        info.nft_info = editPhotoMaterails[i] + ","+packItem.NFTCfg.AssetId;
                    }
                }
                pics.Add(info);
            }

            // Local copy of what is being saved. It is applied to WallFrameMgr only after the
            // server confirms the save.
            var data = new PersonalPhotoFrameInfo();
            data.id = WallFrameMgr.Inst.CurPhotoFrameId;
            data.style = curStyle.id;
            data.pic = pics;

            saveInfo.style = curStyle.id.ToString();
            saveInfo.pic = pics;

            // The save counts as pending until its callback runs, which holds off a second save or
            // a style switch in the meantime.
            asyncCnt++;
            WallFrameMgr.Inst.ReqSetPhoto(saveInfo,
                (error, s) =>
                {
                    // The success tip and the local copy update happen only when no error is reported.
                    asyncCnt--;
                    // The pending count has already been released on both paths, so a failed save
                    // leaves the panel usable.
                    if (error != NetworkErrorCode.SUCCESS)
                    {
                        Baidu.Meta.MCK.UI.Utils.ShowTips("保存失败");
                        return;
                    }
                    Baidu.Meta.MCK.UI.Utils.ShowTips("保存成功");
                    WallFrameMgr.Inst.UpdatePersonalPhotoFrameInfo(data);
                    WallFrameDataReport.Report(WallFrameDataReport.Action_Save);
                });
        }

        private void AddEventListener()
        {
            // Both handlers stay registered until Close removes them with the same arguments.
            MessageDispatcher.AddListener("OnPhotoAlbumData", OnPhotoAlbumData, true);
            MessageDispatcher.AddListener("OnCollectionDataLoaded", OnCollectionDataLoaded, true);
        }

        private void RemoveEventListener()
        {
            MessageDispatcher.RemoveListener("OnPhotoAlbumData", OnPhotoAlbumData, true);
            MessageDispatcher.RemoveListener("OnCollectionDataLoaded", OnCollectionDataLoaded, true);
        }

        public void SetOnClose(Action onCloseAct)
        {
            OnCloseAct = onCloseAct;
        }

        /// <summary>
        /// A null style only clears curStyle. The title, the style list and the preview are left as
        /// they are.
        /// </summary>
        public void SetStyle(PhotoFrameStyle style)
        {
            curStyle = style;
            if (style != null)
            {
                PhotoFrameConfig cfg =
                    Zion.Instance.MainConfig.GetConfig<PhotoFrameConfig>();
                // This is the list of styles that Prev and Next cycle through. pageIndex starts at
                // the given style's position in the list.
                typeStyleList = cfg.GetTypeStyles(style);
                // If the style is not in the list, IndexOf gives -1. Next then moves to 0, and
                // Prev goes to -2 and wraps to the last entry.
                pageIndex = typeStyleList.IndexOf(style);

                txtTitleNode.text = "/编辑画框";
                UpdateModel();
            }
        }

        /// <summary>
        /// Opens the panel and reports an editor-open event. It loads nothing itself.
        /// </summary>
        public void Show()
        {
            UIManager.Instance.Open(gameObject);
            WallFrameDataReport.Report(WallFrameDataReport.Action_Editor);
        }

        /// <summary>
        /// Listeners come off first, so later data messages no longer reach the panel. Then the
        /// frame UI is destroyed, the UI manager closes the panel, the caller's callback runs, and
        /// finally the BaseMono object is destroyed.
        /// </summary>
        public void Close()
        {
            RemoveEventListener();
            ClearPreviewModel();
            UIManager.Instance.Close(gameObject);
            OnCloseAct?.Invoke();
            Destroy(BaseMono.gameObject);
        }



        /// <summary>
        /// Returns true after showing a wait tip when a request is pending. Callers return at once
        /// in that case.
        /// </summary>
        private bool TryShowWaitTips()
        {
            if (HasAsyncOperation)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("请稍等，数据加载中");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Steps back through typeStyleList and wraps from the first entry to the last. With four
        /// styles, index 0 becomes 3.
        /// </summary>
        private void PrevPhotoFrame()
        {
            if (TryShowWaitTips()) return;
            pageIndex--;
            if (pageIndex < 0)
            {
                pageIndex = typeStyleList.Count - 1;
            }

            curStyle = typeStyleList[pageIndex];
            UpdateModel();
        }

        private void NextPhotoFrame()
        {
            if (TryShowWaitTips()) return;
            pageIndex++;
            // Wraps with modulo. With four styles, index 3 becomes 4 and then 0.
            pageIndex %= typeStyleList.Count;

            // Each switch reloads the preview. When the new UI arrives, the current slot contents
            // are discarded.
            curStyle = typeStyleList[pageIndex];
            UpdateModel();
        }

        /// <summary>
        /// Swaps the toggle's Selected and UnSelected marks, records the source type when the
        /// toggle turns on, and shows this tab's scroll view. Called with false, it shows both
        /// other views, so the visible view is settled by the call with true for the newly chosen
        /// tab.
        /// </summary>
        private void OnClickAlbum(bool isOn)
        {
            togAlbum.transform.Find("Selected").SetActive(isOn);
            togAlbum.transform.Find("UnSelected").SetActive(!isOn);
            
            if(isOn)
                curPhotoType = PhotoType.Album;
            
            tfScrollView.SetActive(isOn);
            collectionScrollView.SetActive(!isOn);
            nftScrollView.SetActive(!isOn);
            
            // The marks are refreshed so the rows match whatever the frame holds now.
            RefreshAlbumSlotStaus();
        }
        
        /// <summary>
        /// Follows the same pattern as OnClickAlbum, for the collection tab and its scroll view.
        /// </summary>
        private void OnClickCollection(bool isOn)
        {
            togCollection.transform.Find("Selected").SetActive(isOn);
            togCollection.transform.Find("UnSelected").SetActive(!isOn);
            
            if(isOn)
                curPhotoType = PhotoType.Collection;
            
            tfScrollView.SetActive(!isOn);
            collectionScrollView.SetActive(isOn);
            nftScrollView.SetActive(!isOn);
            
            RefreshCollectionSlotStaus();
        }
        
        /// <summary>
        /// Follows the same pattern as OnClickAlbum, for the NFT tab and its scroll view.
        /// </summary>
        private void OnClickNFT(bool isOn)
        {
            togNFT.transform.Find("Selected").SetActive(isOn);
            togNFT.transform.Find("UnSelected").SetActive(!isOn);
            
            if(isOn)
                curPhotoType = PhotoType.NFT;
            
            tfScrollView.SetActive(!isOn);
            collectionScrollView.SetActive(!isOn);
            nftScrollView.SetActive(isOn);
            
            RefreshNFTSlotStaus();
        }

        /// <summary>
        /// 刷新相应的Item的激活状态
        /// </summary>
        private void RefreshAlbumSlotStaus()
        {
            // A row is marked when its id appears in any frame slot. The ids are compared as plain
            // strings, whichever slot holds them.
            for (int i = 0; i < photoAlbumSlots.Count; i++)
            {
                var dragmable = photoAlbumSlots[i];
                PhotoFrameItem item = dragmable.GetComponent<PhotoFrameItem>();
                bool isSelected = editPhotoMaterails.IndexOf(item.Info.material_id) != -1;
                item.SetSelected(isSelected);
            }
        }
        
        private void RefreshCollectionSlotStaus()
        {
            for (int i = 0; i < photoCollectionSlots.Count; i++)
            {
                var dragmable = photoCollectionSlots[i];
                PhotoFrameItem item = dragmable.GetComponent<PhotoFrameItem>();
                bool isSelected = editPhotoMaterails.IndexOf(item.collectionId) != -1;
                item.SetSelected(isSelected);
            }
        }
        
        private void RefreshNFTSlotStaus()
        {
            for (int i = 0; i < nftCollectionSlots.Count; i++)
            {
                var dragmable = nftCollectionSlots[i];
                PhotoFrameItem item = dragmable.GetComponent<PhotoFrameItem>();
                // NFT ids are stored as strings, so the row's ulong id is converted before the
                // lookup.
                bool isSelected = editPhotoMaterails.IndexOf(item.nftItemId.ToString()) != -1;
                item.SetSelected(isSelected);
            }
        }

        /// <summary>
        /// Starts loading the current style's UI and resets the count and every row's mark. The
        /// slot lists are rebuilt only in the load callback, so until then the count text is
        /// computed from the old lists against the new style's pic_num.
        /// </summary>
        private void UpdateModel()
        {
            if (curStyle != null)
            {
                txtName.text = curStyle.name;
                SetModelImage(curStyle);
                curSelectedNum = 0;
                SetCurrentSelectedNum();
                ResetPhotoAlbumUIState();
            }
        }
        
        /// <summary>
        /// Unmarks every row in all three tabs. SetModelImage marks the saved rows again if the new
        /// style matches the saved frame.
        /// </summary>
        private void ResetPhotoAlbumUIState()
        {
            foreach (var item in photoAlbumSlots)
            {
                PhotoFrameItem objectScript = item.transform.GetComponent<PhotoFrameItem>();
                objectScript.SetSelected(false);
            }

            foreach (var item in photoCollectionSlots)
            {
                PhotoFrameItem objectScript = item.transform.GetComponent<PhotoFrameItem>();
                objectScript.SetSelected(false);
            }
            foreach (var item in nftCollectionSlots)
            {
                PhotoFrameItem objectScript = item.transform.GetComponent<PhotoFrameItem>();
                objectScript.SetSelected(false);
            }
        }

        private void SetModelImage(PhotoFrameStyle style)
        {
            // When the UI instance arrives, the edit lists are cleared and the old frame UI is
            // destroyed. Only then is the new one parented under photoStyleRoot, at the style's
            // editor height and scale. Because the clearing happens in this callback, anything
            // picked between the request and its completion is dropped.
            InternalAddressable.InstantiateAsync(style.ui_path, null, false, true).Completed += (obj) =>
            {
                //设置UI编辑器中属性
                editPhotoMaterails.Clear();
                editPhotoTypes.Clear();
                editPhotoObjs.Clear();

                ClearPreviewModel();

                curPhotoFrameStyleUI = obj.Result.GetComponent<PhotoFrameStyleBase>();
                curPhotoFrameStyleUI.transform.SetParent(photoStyleRoot, false);
                curPhotoFrameStyleUI.transform.localPosition = new Vector3(0, style.pos_y_editor, 0);
                curPhotoFrameStyleUI.transform.localRotation = Quaternion.identity;
                curPhotoFrameStyleUI.transform.localScale = Vector3.one * style.scale_editor;
                curPhotoFrameStyleUI?.SetUIMode(PhotoUIMode.Editor);

                var script = curPhotoFrameStyleUI.GetComponent<XRBehaviourUnity>();
                // Creates one empty edit entry per ExtralDatas element. The frame's slot count
                // therefore comes from that component, not from pic_num.
                for (int i = 0; i < script.ExtralDatas.Count; i++)
                {
                    editPhotoObjs.Add(script.ExtralDatas[i].parama.gameObject);
                    editPhotoMaterails.Add(null);
                    editPhotoTypes.Add(PhotoType.None);
                }

                //更新UI
                var personalInfo = WallFrameMgr.Inst.CurPhotoFrameInfo;
                // Saved pictures are restored only when the saved frame uses this exact style.
                // Switching to any other style leaves every slot empty.
                if (personalInfo != null && personalInfo.style == style.id)
                {
                    WallFrameMgr.Inst.SetPhotoImageList(curPhotoFrameStyleUI.gameObject,
                        WallFrameMgr.Inst.CurPhotoFrameInfo);
                    SetPhotoAlbumSelected();
                    SetPhotoCollectionSelected();
                    SetNFTCollectionSelected();
                    SetCurrentSelectedNum();
                }

            };
        }

        /// <summary>
        /// Creates a render texture sized to the RawImage's rect and keeps the image hidden until
        /// the end of the frame. It is enabled only if it still exists at that point.
        /// </summary>
        IEnumerator RefreshRoleImage()
        {
            rtModel.color = Color.white;
            rtModel.enabled = false;
            
            rtModel.texture = WallFrameMgr.Inst.CreateRenderTexture((int) rtModel.rectTransform.rect.width,(int) rtModel.rectTransform.rect.height);
            WallFrameMgr.Inst.SetRenderTextureActive(true);
            
            yield return new WaitForEndOfFrame();
            
            if (rtModel != null)
                rtModel.enabled = true;
        }

        /// <summary>
        /// DestroyImmediate removes the objects at once, so the old frame UI is gone before the new
        /// instance is parented under the same root.
        /// </summary>
        private void ClearPreviewModel()
        {
            if (curPhotoFrameStyleUI != null)
            {
                DestroyImmediate(curPhotoFrameStyleUI.gameObject);
            }

            if (curPreviewModel != null)
            {
                DestroyImmediate(curPreviewModel);
            }
        }

        #region UI

        /// <summary>
        /// Handles the album list reply. It takes one off the pending count, spawns one row per
        /// album entry under tfContent, then applies the saved frame to all three tabs and updates
        /// the count.
        /// </summary>
        private void OnPhotoAlbumData(IMessage rMessage)
        {
            asyncCnt--;
            photoAlbumSlots.Clear();
            var photoAlbums = WallFrameMgr.Inst.PhotoAlbumList;
            totalPhotoNum = photoAlbums.Count;

            for (int i = 0; i < totalPhotoNum; i++)
            {
                var dragmable = Instantiate(itemPrefab);
                dragmable.SetActive(true);
                dragmable.name = "PhotoFrameItem" + i;
                dragmable.transform.SetParent(tfContent);
                // On VR, each row's local transform is reset: rotation and scale to identity, and
                // position to the panel's own local x and y with z set to 0.
                if (DllMain.curPlatform == PlatformPath.VR )
                {
                    dragmable.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,0f);
                    dragmable.transform.localRotation = Quaternion.identity;
                    dragmable.transform.localScale = Vector3.one;
                }

                PhotoFrameItem objectScript = dragmable.transform.GetComponent<PhotoFrameItem>();
                if (objectScript != null)
                {
                    objectScript.type = PhotoType.Album;
                    objectScript.SetInfo(photoAlbums[i]);
                    // Routes the row's select and cancel clicks into TrySetFrameMat through
                    // OnSelectedPhoto and OnCancelPhoto.
                    objectScript.OnSelected = OnSelectedPhoto;
                    objectScript.OnCancel = OnCancelPhoto;
                }

                photoAlbumSlots.Add(dragmable);
            }

            // The saved frame is applied to every tab now that the album rows exist. If the frame
            // UI loaded earlier, this fills the album slots that SetModelImage could not match
            // yet.
            SetPhotoAlbumSelected();
            SetPhotoCollectionSelected();
            SetNFTCollectionSelected();
            SetCurrentSelectedNum();
        }

        /// <summary>
        /// Handles the collection reply. Rows are made only for items with status
        /// NFT_Authentication_Passed, and each is named after its collection item id.
        /// </summary>
        private void OnCollectionDataLoaded(IMessage rMessage)
        {
            asyncCnt--;
            photoCollectionSlots.Clear();
            var collectionData = CollectionManager.Inst.collectionItemsData.datas;
            var photoCollections =
                collectionData.Where(obj => obj.status == CollectionItemStatus.NFT_Authentication_Passed).ToList();;
            for (int i = 0; i < photoCollections.Count; i++)
            {
                var dragmable = Instantiate(itemPrefab);
                dragmable.SetActive(true);
                dragmable.name = "PhotoFrameCollectionItem" + photoCollections[i].collectionItemId;
                dragmable.transform.SetParent(collectionContent);
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    dragmable.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,0f);
                    dragmable.transform.localRotation = Quaternion.identity;
                    dragmable.transform.localScale = Vector3.one;
                }

                PhotoFrameItem objectScript = dragmable.transform.GetComponent<PhotoFrameItem>();
                if (objectScript != null)
                {
                    objectScript.type = PhotoType.Collection;
                    objectScript.SetCollectionInfo(photoCollections[i].resourcePath, photoCollections[i].collectionItemId.ToString());
                    objectScript.OnSelected = OnSelectedPhoto;
                    objectScript.OnCancel = OnCancelPhoto;
                }
                photoCollectionSlots.Add(dragmable);
            }

            // Collection data may arrive after the frame has loaded, so saved collection slots are
            // applied again here.
            SetPhotoCollectionSelected();
            SetCurrentSelectedNum();
        }
        
        /// <summary>
        /// Builds NFT rows from WallFrameMgr.nftPictureUrls, read right after GetNFTCollectionData
        /// is called. Each key is a backpack item id, and its value is passed on to the row. Only
        /// entries present at that moment get rows.
        /// </summary>
        private void OnNFTCollectionDataLoaded()
        {
            nftCollectionSlots.Clear();
            
            var backpackDatas = BackpackDataManager.Instance.GetDataList(BackpackTabIndex.Game);
            WallFrameMgr.Inst.GetNFTCollectionData();
            foreach (var pair in WallFrameMgr.Inst.nftPictureUrls)
            {
                var dragmable = Instantiate(itemPrefab);
                dragmable.SetActive(true);
                dragmable.name = "NFTCollectionItem" + pair.Key;
                dragmable.transform.SetParent(nftContent);
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    dragmable.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,0f);
                    dragmable.transform.localRotation = Quaternion.identity;
                    dragmable.transform.localScale = Vector3.one;
                }

                PhotoFrameItem objectScript = dragmable.transform.GetComponent<PhotoFrameItem>();
                if (objectScript != null)
                {
                    objectScript.type = PhotoType.NFT;
                    var data = backpackDatas.Find(obj => obj.nId == pair.Key);
                    // A row whose id has no match in the game backpack list is still added to the
                    // list. The panel attaches no info or callbacks to it, though, so its clicks
                    // never reach TrySetFrameMat.
                    if (data != null)
                    {
                        objectScript.SetNFTInfo(pair.Key, data.NFTCfg.AssetId,pair.Value);
                        objectScript.OnSelected = OnSelectedPhoto;
                        objectScript.OnCancel = OnCancelPhoto;
                    }
                }
                nftCollectionSlots.Add(dragmable);
            }
        }

        /// <summary>
        /// Restores the saved album picks. For each saved picture, every album row with the same
        /// material id is marked and its id is stored at the saved index minus one (saved index 2
        /// fills slot 1). Matched rows are moved to the front of the list in saved order through
        /// their sibling index.
        /// </summary>
        void SetPhotoAlbumSelected()
        {
            var photoFrameInfo = WallFrameMgr.Inst.CurPhotoFrameInfo;
            if (photoFrameInfo != null && curStyle != null)
            {
                if (photoFrameInfo.style == curStyle.id)
                {
                    int sortIndex = 0;
                    for (int i = 0; i < photoFrameInfo.pic.Count; i++)
                    {
                        int index = photoFrameInfo.pic[i].index - 1;
                        for (int j = 0; j < photoAlbumSlots.Count; j++)
                        {
                            var item = photoAlbumSlots[j];
                            PhotoFrameItem objectScript = item.GetComponent<PhotoFrameItem>();
                            string serverMaterialId = photoFrameInfo.pic[i].material_id;
                            if (objectScript.Info.material_id == serverMaterialId)
                            {
                                // Stops scanning rows for this saved entry once its position in
                                // the saved list, i, is at or past the frame's slot count.
                                if (i >= editPhotoMaterails.Count)
                                {
                                    break;
                                }

                                curSelectedNum++;
                                objectScript.SetSelected(true);
                                editPhotoMaterails[index] = serverMaterialId;
                                editPhotoTypes[index] = PhotoType.Album;
                                item.transform.SetSiblingIndex(sortIndex);
                                sortIndex++;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Performs the same restore as SetPhotoAlbumSelected, matching rows by collection id.
        /// </summary>
        void SetPhotoCollectionSelected()
        {
            var photoFrameInfo = WallFrameMgr.Inst.CurPhotoFrameInfo;
            if (photoFrameInfo != null && curStyle != null)
            {
                if (photoFrameInfo.style == curStyle.id)
                {
                    int sortIndex = 0;
                    for (int i = 0; i < photoFrameInfo.pic.Count; i++)
                    {
                        int index = photoFrameInfo.pic[i].index - 1;
                        for (int j = 0; j < photoCollectionSlots.Count; j++)
                        {
                            var item = photoCollectionSlots[j];
                            PhotoFrameItem objectScript = item.GetComponent<PhotoFrameItem>();
                            string serverMaterialId = photoFrameInfo.pic[i].collection_id;
                            if (objectScript.collectionId == serverMaterialId)
                            {
                                if (i >= editPhotoMaterails.Count)
                                {
                                    break;
                                }

                                curSelectedNum++;
                                objectScript.SetSelected(true);
                                editPhotoMaterails[index] = serverMaterialId;
                                editPhotoTypes[index] = PhotoType.Collection;
                                item.transform.SetSiblingIndex(sortIndex);
                                sortIndex++;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Performs the same restore for NFT rows. nft_info holds "itemId,assetId", and only the
        /// part before the first comma is parsed as a ulong and compared, so for "42,7" the row
        /// with id 42 matches. Empty or unparsable entries are skipped.
        /// </summary>
        void SetNFTCollectionSelected()
        {
            var photoFrameInfo = WallFrameMgr.Inst.CurPhotoFrameInfo;
            if (photoFrameInfo != null && curStyle != null)
            {
                if (photoFrameInfo.style == curStyle.id)
                {
                    int sortIndex = 0;
                    for (int i = 0; i < photoFrameInfo.pic.Count; i++)
                    {
                        int index = photoFrameInfo.pic[i].index - 1;
                        for (int j = 0; j < nftCollectionSlots.Count; j++)
                        {
                            var item = nftCollectionSlots[j];
                            PhotoFrameItem objectScript = item.GetComponent<PhotoFrameItem>();
                            ulong serverNFTId;
                            if (!Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(photoFrameInfo.pic[i].nft_info))
                            {
                                if (ulong.TryParse(photoFrameInfo.pic[i].nft_info.Split(',')[0], out serverNFTId) &&
                                    objectScript.nftItemId == serverNFTId)
                                {
                                    if (i >= editPhotoMaterails.Count)
                                    {
                                        break;
                                    }

                                    curSelectedNum++;
                                    objectScript.SetSelected(true);
                                    editPhotoMaterails[index] = serverNFTId.ToString();
                                    editPhotoTypes[index] = PhotoType.NFT;
                                    item.transform.SetSiblingIndex(sortIndex);
                                    sortIndex++;
                                }
                            }
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// The count text changes only when TrySetFrameMat reports a change.
        /// </summary>
        private void OnSelectedPhoto(PhotoFrameItem slot)
        {
            if (TrySetFrameMat(slot, true))
            {
                SetCurrentSelectedNum();
            }
        }

        private void OnCancelPhoto(PhotoFrameItem slot)
        {
            if (TrySetFrameMat(slot, false))
            {
                SetCurrentSelectedNum();
            }
        }

        /// <summary>
        /// Returns true only when it changed the frame. Selecting puts the row's picture into the
        /// slot currently selected in the style UI, but only if that id is in no slot yet.
        /// Cancelling empties whichever slot holds the id. Any other type returns false.
        /// </summary>
        private bool TrySetFrameMat(PhotoFrameItem slot, bool isSetupMat)
        {
            if (slot.type == PhotoType.Album)
            {
                if (isSetupMat)
                {
                    int queueIndex = editPhotoMaterails.IndexOf(slot.Info.material_id);
                    if (queueIndex == -1)
                    {
                        // The target is the slot selected in the frame UI, and SetPhotoTexture
                        // replaces whatever that slot held.
                        int index = curPhotoFrameStyleUI.selectedIndex;
                        slot.SetSelected(true);
                        SetPhotoTexture(index, slot.Info, slot.Texture,slot.IsTextureRotY180);
                        return true;
                    }

                    return false;
                }
                else
                {
                    int index = editPhotoMaterails.IndexOf(slot.Info.material_id);
                    if (index != -1)
                    {
                        // The entry is set to null before ClearPhotoTexture runs. The lookup there
                        // by the same id then usually finds nothing, and the lists keep one entry
                        // per slot.
                        editPhotoMaterails[index] = null;
                        editPhotoTypes[index] = PhotoType.None;
                        ClearPhotoTexture(index, slot.Info);
                        slot.SetSelected(false);
                        return true;
                    }

                    return false;
                }
            }
            else if (slot.type == PhotoType.Collection)
            {
                if (isSetupMat)
                {
                    int queueIndex = editPhotoMaterails.IndexOf(slot.collectionId);
                    if (queueIndex == -1)
                    {
                        int index = curPhotoFrameStyleUI.selectedIndex;
                        slot.SetSelected(true);
                        SetPhotoTexture(index, slot.collectionId, slot.collectionResourcePath,slot.Texture,slot.IsTextureRotY180);
                        return true;
                    }

                    return false;
                }
                else
                {
                    int index = editPhotoMaterails.IndexOf(slot.collectionId);
                    if (index != -1)
                    {
                        editPhotoMaterails[index] = null;
                        editPhotoTypes[index] = PhotoType.None;
                        ClearPhotoTexture(index, slot.collectionId);
                        slot.SetSelected(false);
                        return true;
                    }

                    return false;
                }
            }
            else if(slot.type == PhotoType.NFT)
            {
                if (isSetupMat)
                {
                    int queueIndex = editPhotoMaterails.IndexOf(slot.nftItemId.ToString());
                    if (queueIndex == -1)
                    {
                        int index = curPhotoFrameStyleUI.selectedIndex;
                        slot.SetSelected(true);
                        SetPhotoTexture(index, slot.nftItemId, slot.Texture);
                        return true;
                    }

                    return false;
                }
                else
                {
                    int index = editPhotoMaterails.IndexOf(slot.nftItemId.ToString());
                    if (index != -1)
                    {
                        editPhotoMaterails[index] = null;
                        editPhotoTypes[index] = PhotoType.None;
                        ClearNFTPhotoTexture(index,slot.nftItemId.ToString());
                        slot.SetSelected(false);
                        return true;
                    }

                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Unmarks the row whose id was just replaced in a slot. Only the loop for the given type
        /// reads real ids. The other loops compare an empty string, and callers pass only non-empty
        /// ids, so those never match.
        /// </summary>
        private void CancelPrevSlotItem(string prevMaterialId, PhotoType type)
        {
            for (int i = 0; i < photoAlbumSlots.Count; i++)
            {
                var dragmable = photoAlbumSlots[i];
                PhotoFrameItem item = dragmable.GetComponent<PhotoFrameItem>();
                string itemMaterialId = "";
                if (type == PhotoType.Album)
                {
                    itemMaterialId = item.Info.material_id;
                }

                if (itemMaterialId == prevMaterialId)
                {
                    curSelectedNum--;
                    item.SetSelected(false);
                }
            }
            
            for (int i = 0; i < photoCollectionSlots.Count; i++)
            {
                var dragmable = photoCollectionSlots[i];
                PhotoFrameItem item = dragmable.GetComponent<PhotoFrameItem>();
                string itemMaterialId = "";
                if (type == PhotoType.Collection)
                {
                    itemMaterialId = item.collectionId;
                }
                if (itemMaterialId == prevMaterialId)
                {
                    curSelectedNum--;
                    item.SetSelected(false);
                }
            }

            for (int i = 0; i < nftCollectionSlots.Count; i++)
            {
                var dragmable = nftCollectionSlots[i];
                PhotoFrameItem item = dragmable.GetComponent<PhotoFrameItem>();
                string itemMaterialId = "";
                if (type == PhotoType.NFT)
                {
                    itemMaterialId = item.nftItemId.ToString();
                }
                if (itemMaterialId == prevMaterialId)
                {
                    curSelectedNum--;
                    item.SetSelected(false);
                }
            }
        }

        /// <summary>
        /// Shows an album picture in the selected frame slot. WallFrameMgr first sets the image by
        /// id, then any texture the row already holds is passed, cast to Texture2D, with its
        /// rotation flag. If the slot held a different id, that row is unmarked before the slot is
        /// overwritten.
        /// </summary>
        private void SetPhotoTexture(int index, UserMaterial info, Texture tex, bool IsTextureRotY180)
        {
            var picture = curPhotoFrameStyleUI.selectedItem;
            if (picture != null)
            {
                var photoItem = picture.GetComponent<PhotoFrameStyleItem>();
                WallFrameMgr.Inst.SetPhotoImage(photoItem, info.material_id);
                if (tex != null)
                {
                    photoItem.SetPhotoImage(tex as Texture2D, IsTextureRotY180);
                }

                string prevMaterialId = editPhotoMaterails[index];
                string materialId = info.material_id;
                if (!string.IsNullOrEmpty(prevMaterialId) && prevMaterialId != materialId)
                {
                    CancelPrevSlotItem(prevMaterialId, PhotoType.Album);
                }

                editPhotoMaterails[index] = materialId;
                editPhotoTypes[index] = PhotoType.Album;
            }
        }
        
        /// <summary>
        /// Collection variant of SetPhotoTexture. It follows the same steps, keyed by collection
        /// id.
        /// </summary>
        private void SetPhotoTexture(int index, string collectionId,string localPath, Texture tex, bool IsTextureRotY180=false)
        {
            var picture = curPhotoFrameStyleUI.selectedItem;
            if (picture != null)
            {
                var photoItem = picture.GetComponent<PhotoFrameStyleItem>();
                WallFrameMgr.Inst.SetPhotoImage(photoItem, collectionId);
                if (tex != null)
                {
                    photoItem.SetPhotoImage(tex as Texture2D, IsTextureRotY180);
                }

                string prevMaterialId = editPhotoMaterails[index];
                string materialId = collectionId;
                if (!string.IsNullOrEmpty(prevMaterialId) && prevMaterialId != collectionId)
                {
                    CancelPrevSlotItem(prevMaterialId, PhotoType.Collection);
                }

                editPhotoMaterails[index] = collectionId;
                editPhotoTypes[index] = PhotoType.Collection;
            }
        }
        
        /// <summary>
        /// NFT variant of SetPhotoTexture. The id is stored in its string form, and the row texture
        /// is applied without rotation.
        /// </summary>
        private void SetPhotoTexture(int index, ulong nftItemId,Texture tex)
        {
            var picture = curPhotoFrameStyleUI.selectedItem;
            if (picture != null)
            {
                var photoItem = picture.GetComponent<PhotoFrameStyleItem>();
                WallFrameMgr.Inst.SetPhotoImage(photoItem, nftItemId.ToString());
                if (tex != null)
                {
                    photoItem.SetPhotoImage(tex as Texture2D, false);
                }

                string prevMaterialId = editPhotoMaterails[index];
                string materialId = nftItemId.ToString();
                if (!string.IsNullOrEmpty(prevMaterialId) && prevMaterialId !=nftItemId.ToString())
                {
                    CancelPrevSlotItem(prevMaterialId, PhotoType.NFT);
                }

                editPhotoMaterails[index] = nftItemId.ToString();
                editPhotoTypes[index] = PhotoType.NFT;
            }
        }

        /// <summary>
        /// Clears the image of the slot at index. It then removes the id's entry from both the id
        /// and type lists if it is still found there. editPhotoObjs is never shortened.
        /// </summary>
        private void ClearPhotoTexture(int index, UserMaterial info)
        {
            var picture = editPhotoObjs[index];
            var photoItem = picture.GetComponent<PhotoFrameStyleItem>();
            photoItem?.ClearPhotoImage();

            int queueIndex = editPhotoMaterails.IndexOf(info.material_id);
            if (queueIndex != -1)
            {
                editPhotoMaterails.RemoveAt(queueIndex);
                editPhotoTypes.RemoveAt(queueIndex);
            }
        }
        
        private void ClearPhotoTexture(int index, string collectionId)
        {
            var picture = editPhotoObjs[index];
            var photoItem = picture.GetComponent<PhotoFrameStyleItem>();
            photoItem?.ClearPhotoImage();

            int queueIndex = editPhotoMaterails.IndexOf(collectionId);
            if (queueIndex != -1)
            {
                editPhotoMaterails.RemoveAt(queueIndex);
                editPhotoTypes.RemoveAt(queueIndex);
            }
        }
        /// <summary>
        /// NFT version of ClearPhotoTexture. It looks up the string form of the item id.
        /// </summary>
        private void ClearNFTPhotoTexture(int index, string nftItemId)
        {
            var picture = editPhotoObjs[index];
            var photoItem = picture.GetComponent<PhotoFrameStyleItem>();
            photoItem?.ClearPhotoImage();

            int queueIndex = editPhotoMaterails.IndexOf(nftItemId);
            if (queueIndex != -1)
            {
                editPhotoMaterails.RemoveAt(queueIndex);
                editPhotoTypes.RemoveAt(queueIndex);
            }
        }


        /// <summary>
        /// Counts the non-empty slot entries rather than using curSelectedNum, and shows that
        /// number against the style's pic_num. Two filled slots in a four-picture style read "2/4".
        /// </summary>
        private void SetCurrentSelectedNum()
        {
            int realSelectedNum = 0;
            foreach (var materailId in editPhotoMaterails)
            {
                if (!string.IsNullOrEmpty(materailId))
                {
                    realSelectedNum++;
                }
            }

            txtCurSelectNum.text = realSelectedNum + "/" + curStyle.pic_num;
        }

        #endregion
    }
}
