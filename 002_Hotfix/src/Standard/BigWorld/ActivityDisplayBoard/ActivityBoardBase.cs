/*
 * Drives an in-world activity board. When enabled it requests an activity list over HTTP, with the
 * category coming from the GetData override, and parses each entry into ActivityBoardItemData. It
 * loads every thumbnail through LocalCacheTools and, once all loads have answered, cross-fades
 * through them every five seconds. In VR, gaze-hover on the Bg child within 4.5 units opens a
 * detail panel placed on the board; elsewhere, entering the trigger opens a shared interaction
 * panel, and DoAction or a tap opens a mobile detail panel. OnDisable undoes the fetch. The
 * interaction panel and its request counter are static and shared by every board.
 */
using DG.Tweening;
using UnityEngine;
using Hotfix.Core;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using Hotfix.Standard.UI.Interactive;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using System.Collections.Generic;
using Baidu.VR.LitJson;
using System.Collections;
using System;
using Hotfix.Standard.UI;
using Baidu.APPFramework.Utility;
using Baidu.APPFramework.InputSDK;

namespace Hotfix.Standard.BigWorld.ActivityDisplayBoard
{
    class ActivityBoardBase : BaseInteractiveObj
    {
        /// <summary>
        /// Subclasses override this to tell the detail panel which board they are; the base reports
        /// None.
        /// </summary>
        protected virtual ActivityBoardType Type
        {
            get
            {
                return ActivityBoardType.None;
            }
        }

        public override void Awake() {
            // The Image found at index 0 serves only as a template: SwitchImages clones it once
            // per sprite.
            image = Utils.Get(0, this).GetComponent<Image>();
            
            loadingImage = Utils.Get(1, this).gameObject;
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // In VR, hover comes from a TeleportEventListener on the Bg child, which is added
                // when absent. A hover only counts within PlayerInVRInteractiveRange.
                var triggerEventTarget = BaseMono.transform.Find("Bg");
                eventListener = triggerEventTarget.GetComponent<TeleportEventListener>();
                if (eventListener == null)
                    eventListener = triggerEventTarget.gameObject.AddComponent<TeleportEventListener>();
                eventListener.enabled = true;
                eventListener.onHoverEnter += delegate (Teleport.GazeType type) 
                { 
                    if (PlayerInVRInteractiveRange())
                    {
                        OnVRHoverEnter();
                    } 
                };
                BaseMono.GetComponent<Canvas>().sortingOrder = -1;
            }
            loadFinished = false;
        }

        public override void OnEnable()
        {
            // The loading indicator stays visible until SwitchImages sees every thumbnail
            // answered, and it stays up if the list comes back empty.
            loadingImage.SetActive(true);
            GetData();
        }

        public override void OnDisable()
        {
            // Teardown mirrors GetData: it stops the cycle, destroys the clones and releases each
            // sprite by its URL. It then clears datas and drops sprites so that late LoadSprite
            // callbacks no longer match.
            if (switchImagesCor != null)
            {
                App.Instance.StopCoroutine(switchImagesCor);
                switchImagesCor = null;
            }

            if (images != null)
            {
                for (int i = 0; i < images.Length; i++)
                {
                    UnityEngine.Object.Destroy(images[i].gameObject);
                }
                images = null;
            }

            for (int i = 0; i < datas.Count; i++)
            {
                LocalCacheTools.Instance.ReleaseSprite(datas[i].thumbnailUrl);
            }
            datas.Clear();
            sprites = null;
        }

        protected virtual void GetData()
        {
            // The base board asks for the "all" category.
            GetData("all");
        }

        protected void GetData(string typeDesc)
        {
            string url = HotfixHttpProtocol.ActivityBoardListUrl(typeDesc);
            InternalRpc.Http(url, "GET", "", delegate (int errorCode, string message)
            {
                // Two checks must pass: the transport error code must be 0, and then the JSON code
                // field must be 0, with a missing field reading as -1. A non-array data field or a
                // failed JSON code leaves datas as it was.
                if (errorCode == 0)
                {
                    JsonData d = JsonMapper.ToObject(message);
                    if (d.GetValue("code", -1) == 0)
                    {
                        JsonData list = d?.GetValue("data");
                        if (list?.GetJsonType() == JsonType.Array)
                        {
                            datas.Clear();
                            for (int i = 0; i < list.Count; i++)
                            {
                                ActivityBoardItemData item = GetItemData(list[i]);
                                datas.Add(item);
                            }
                        }
                    }

                    // An empty list returns here, so no sprites are loaded and no cycle starts.
                    if (datas.Count == 0)
                        return;

                    // A fresh sprite array replaces the old one, which makes callbacks from any
                    // earlier load fail the target check in LoadImage.
                    sprites = new Sprite[datas.Count];
                    loadedSpriteCount = 0;
                    LoadImages();

                    // A cycle still running from an earlier response is stopped, so only one
                    // coroutine touches images.
                    if (switchImagesCor != null)
                    {
                        App.Instance.StopCoroutine(switchImagesCor);
                        switchImagesCor = null;
                    }
                    switchImagesCor = SwitchImages();
                    App.Instance.StartCoroutine(switchImagesCor);
                }
                else
                {
                    LoggerUtils.LogError(string.Format("Receive Data Error: url: {0}, errorcode: {1}, message: {2}", url, errorCode, message), GetType().Name);
                }
            });
        }

        protected ActivityBoardItemData GetItemData(JsonData item)
        {
            var activityBoardItemData = new ActivityBoardItemData();

            activityBoardItemData.activityId = item.GetValue("activity_id", 0);
            activityBoardItemData.activityName = item.GetValue("activity_name", "");
            activityBoardItemData.activityDesc = item.GetValue("activity_desc", "");
            activityBoardItemData.associatedItem = item.GetValue("associated_item", "");
            activityBoardItemData.positionName = item.GetValue("position_name", "");
            activityBoardItemData.associatedStatus = item.GetValue("associated_status", "");
            activityBoardItemData.startTime = item.GetValue("start_time", 0L);
            activityBoardItemData.endTime = item.GetValue("end_time", 0L);

            // associated_place has the form "spaceId,x,y,z": "12,1.5,0,-3" gives associatedSpaceId
            // 12 and associatedPlace (1.5, 0, -3). Any other number of parts leaves the space ID
            // at its default and the place at Vector3.zero.
            var associatedPlaceArray = item.GetValue("associated_place", "").Split(new char[] { ',' });
            if (associatedPlaceArray.Length == 4)
            {
                activityBoardItemData.associatedSpaceId = Utils.TryParseInt(associatedPlaceArray[0]);
                activityBoardItemData.associatedPlace = new Vector3(Utils.TryParseFloat(associatedPlaceArray[1]), Utils.TryParseFloat(associatedPlaceArray[2]), Utils.TryParseFloat(associatedPlaceArray[3]));
            }
            else
            {
                activityBoardItemData.associatedPlace = Vector3.zero;
            }
            LoggerUtils.Log(string.Format("Activity name: {0}, associated place: {1}", activityBoardItemData.activityName, activityBoardItemData.associatedPlace), GetType().Name);

            activityBoardItemData.type = item.GetValue("type", 0);
            activityBoardItemData.thumbnailUrl = item.GetValue("thumbnail_url", "");
            activityBoardItemData.orderNum = item.GetValue("order_num", 0);
            activityBoardItemData.updatedTime = item.GetValue("updated_time", 0L);
            activityBoardItemData.createdTime = item.GetValue("created_time", 0L);

            return activityBoardItemData;
        }

        private void LoadImages()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                LoadImage(i);
            }
        }

        private void LoadImage(int index)
        {
            // The array is captured per call so that the callback can tell whether its list is
            // still current.
            Sprite[] target = sprites;
            LocalCacheTools.Instance.LoadSprite(datas[index].thumbnailUrl, delegate (int code, Sprite sprite)
            {
                // A callback from a list that has since been dropped, and released, is ignored.
                if (target != sprites)
                    return;

                if (code == 0)
                {
                    sprites[index] = sprite;
                    sprite.texture.name = "ActivityBoardTexture";
                }

                // Failed loads still count and leave their slot null, so SwitchImages does not
                // wait forever on one bad URL.
                loadedSpriteCount++;
            });
        }

        private IEnumerator SwitchImages()
        {
            // Restarts at the first image each time a new list arrives.
            index = 0;

            // 等图片下载完成
            while (loadedSpriteCount < datas.Count)
            {
                yield return null;
            }
            loadFinished = true;
            loadingImage.SetActive(false);

            // Creates one clone of the template per sprite, parented next to it and hidden; then
            // the first clone is shown.
            images = new Image[sprites.Length];
            for (int i = 0; i < sprites.Length; i++)
            {
                images[i] = UnityEngine.Object.Instantiate(image.gameObject, image.transform.parent).GetComponent<Image>();
                images[i].sprite = sprites[i];
                Utils.SetActive(images[i], false);
            }
            Utils.SetActive(images[0], true);

            // A single sprite never enters the loop and stays as a still image.
            while (sprites.Length > 1)
            {
                yield return _waitInterval;
                // Each 5-second tick fades the next image in and the current one out over 1
                // second. index only advances in the fade-out's completion, so with three images
                // the board shows 0, 1, 2, and then the else branch wraps back to 0.
                if (index < sprites.Length - 1)
                {
                    Utils.SetActive(images[index + 1], true);
                    images[index + 1].color = new Color(1f, 1f, 1f, 0f);
                    images[index + 1].DOFade(1f, 1f);
                    images[index].DOFade(0f, 1f).onComplete = () =>
                    {
                        Utils.SetActive(images[index], false);
                        index++;
                    };
                }
                else if (index == sprites.Length - 1)
                {
                    Utils.SetActive(images[0], true);
                    images[0].color = new Color(1f, 1f, 1f, 0f);
                    images[0].DOFade(1f, 1f);
                    images[index].DOFade(0f, 1f).onComplete = () =>
                    {
                        Utils.SetActive(images[index], false);
                        index = 0;
                    };
                }
            }
        }

        public override void OnPlayerTriggerEnter(Collider other)
        {
            // In VR the trigger only records presence; opening a panel there is left to gaze
            // hover.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                triggerStay = true;
            }
            // 其它设备到达了交互范围则显示交互面板
            else if (loadFinished && datas != null && datas.Count > 0)
            {
                OpenInteractionUI(gameObject);
            }
        }

        public void OpenInteractionUI(GameObject go)
        {
            // interactivePanel is static, so opening on one board replaces any panel that another
            // board left open.
            if (interactivePanel != null)
            {
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }

            // Each open or close bumps the shared counter. A load that finishes after a newer
            // request destroys its own result, for example one opened as 5 and then closed (6).
            int request = ++interactionRequest;
            Utils.InstantiateAsyncCommon("UI/ActivityBoardInteractionPanel.prefab", delegate (AsyncOperationHandle<GameObject> obj) 
            {
                if (request != interactionRequest)
                {
                    UnityEngine.Object.Destroy(obj.Result);
                    return;
                }
                interactivePanel = obj.Result;
                interactivePanel.GetComponent<BaseInteractionPanel>().OnInit(this);
                UIManager.Instance.interactiveTrans.localScale = Vector3.one;
                UIManager.Instance.Open(interactivePanel);
            });
        }

        public override void OnPlayerTriggerExit(Collider other)
        {
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                triggerStay = false;
            }
            else
            {
                CloseInteractionUI();
            }
        }

        public void CloseInteractionUI()
        {
            // Bumping the counter first also cancels a panel that is still loading.
            interactionRequest++;
            if (interactivePanel != null)
            {
                UIManager.Instance.Close(interactivePanel);
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }
        }

        public override void DoAction()
        {
            OpenDetailPanel();
        }

        public override void UnDoAction()
        {
        }

        private void OpenDetailPanel()
        {
            // Only non-VR platforms load the mobile detail prefab here. Each call creates a new
            // instance, initialised at the image currently shown.
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                Utils.InstantiateAsyncCommon("mobile/UI/ActivityBoardDetailPanel.prefab", delegate (AsyncOperationHandle<GameObject> obj)
                {
                    var panel = obj.Result;
                    UIManager.Instance.Open(panel);
                    detailPanel = panel.GetComponent<ActivityBoardDetailPanel>();
                    detailPanel.InitPanelData(datas, Type, index);
                });
            }
        }

        private bool PlayerInVRInteractiveRange()
        {
            // Squared distance avoids a square root: a value under 20.25 means closer than 4.5
            // units.
            return Vector3.SqrMagnitude(Player.Instance.transform.position - BaseMono.transform.position) < 4.5f * 4.5f;
        }

        private void OnVRHoverEnter()
        {
            // Hover is ignored while a detail panel is closing.
            if (DllMain.curPlatform == PlatformPath.VR && ActivityBoardDetailPanel.closingPanel)
                return;

            if (loadFinished && datas != null && datas.Count > 0)
            {
                // The VR panel is created once and then only shown again with the current list,
                // at the current image.
                if (detailPanelObj != null)
                {
                    detailPanel.InitPanelData(datas, Type, index);
                    detailPanelObj.SetActive(true);
                    detailPanel.CurActivityIndex = index;
                    detailPanel.RefreshPanel(index);
                }
                else if (!isVrDetailPanelLoading)
                {
                    // The flag blocks further loads while the first is in flight, so hovers during
                    // the load do nothing.
                    isVrDetailPanelLoading = true;
                    Utils.InstantiateAsync("UI/ActivityBoardDetailPanel.prefab", delegate (AsyncOperationHandle<GameObject> obj)
                    {
                        detailPanelObj = obj.Result;
                        detailPanel = detailPanelObj.GetComponent<ActivityBoardDetailPanel>();
                        detailPanel.InitPanelData(datas, Type, index);
                        // The panel sits on the board's parent, unrotated and 0.05 units along
                        // local -z.
                        detailPanelObj.transform.parent = BaseMono.transform.parent;
                        detailPanelObj.transform.localRotation = Quaternion.identity;
                        detailPanelObj.transform.localPosition = new Vector3(0f, 0f, -0.05f);
                        isVrDetailPanelLoading = false;
                    });
                }
                else
                {
                }
            }
        }

        private void OnVRHoverExit()
        {
        }

        public void OnMobileTriggerClick()
        {
            Transform thirdPersonCameraTrans = Player.Instance.GetComponent<PlayerThirdCamera>().GetThirdCamera().transform;
            // The check passes when the camera lies on the side opposite the board's forward axis.
            // With forward (0,0,1) and the camera at z -3 relative to the board, the dot product
            // is -3, so the check passes.
            bool playerVisible = Vector3.Dot(BaseMono.transform.forward, thirdPersonCameraTrans.position - BaseMono.transform.position) < 0.0f;

            if (loadFinished && datas != null && datas.Count > 0 && playerVisible)
            {
                OpenDetailPanel();
            }
        }

        protected Image image;
        protected GameObject loadingImage;
        /// <summary>
        /// Shared with the detail panel through InitPanelData and replaced on every successful
        /// fetch.
        /// </summary>
        protected List<ActivityBoardItemData> datas = new List<ActivityBoardItemData>();
        protected Sprite[] sprites;
        protected Image[] images;
        /// <summary>
        /// Counts answered thumbnail loads, successful or not; SwitchImages waits for this count to
        /// reach datas.Count.
        /// </summary>
        protected int loadedSpriteCount;
        protected bool loadFinished;
        protected bool isVrDetailPanelLoading;
        IEnumerator switchImagesCor;
        public static GameObject interactivePanel;
        /// <summary>
        /// Static request token matched in OpenInteractionUI's load callback.
        /// </summary>
        private static int interactionRequest;
        public GameObject detailPanelObj;

        protected bool triggerStay;
        protected TeleportEventListener eventListener;
        protected ActivityBoardDetailPanel detailPanel;

        /// <summary>
        /// Position of the image currently shown, used to open the detail panel at the same
        /// activity.
        /// </summary>
        protected int index;
        private WaitForSeconds _waitInterval = new WaitForSeconds(5);
    }
}
