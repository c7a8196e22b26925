/*
 * Shows a paged detail view of a list of activity board items: name, start and end times, place,
 * description, a page counter and a thumbnail, with controls to page, travel to the item's place
 * and close. A caller passes the list through InitPanelData, and OnEnable starts InitPanel, which
 * waits for that data, lays out one or two images and calls RefreshPanel. Paging changes
 * CurActivityIndex, slides the two images past each other with MoveImages and then refreshes the
 * content. On VR, gaze triggers replace button clicks, a row of dots marks the current page, and
 * closing only deactivates the panel.
 */
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Hotfix.Standard.BigWorld.ActivityDisplayBoard;
using System;
using Baidu.APPFramework.Utility;
using Baidu.VR;
using com.ootii.Messages;

namespace Hotfix.Standard.UI
{
    class ActivityBoardDetailPanel : XRBehaviour
    {
        /// <summary>
        /// Unix epoch converted to local time. DateTime.ToLocalTime treats this unspecified-kind
        /// value as UTC, so second offsets added in RefreshPanel come out as local wall-clock
        /// times.
        /// </summary>
        private readonly DateTime timeStart = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime();
        private Image image1;
        private Image image2;
        private Text titleText;
        private Text activitNameText;
        private Text activityDateText;
        private Text activityPlaceText;
        private Text imageCountText;
        private Text activityDetailText;
        private Button prevBtn;
        private Button nextBtn;
        private Button gotoBtn;
        private Button closeBtn;

        private TeleportEventListener prevTrigger;
        private TeleportEventListener nextTrigger;
        private TeleportEventListener gotoTrigger;
        private TeleportEventListener closeTrigger;

        private GameObject dotObj;
        private GameObject dotsGroup;

        private List<ActivityBoardItemData> datas;
        private ActivityBoardType type;
        /// <summary>
        /// True while a slide from MoveImages is running. The VR gaze triggers for prev and next
        /// check it, so a page turn cannot start mid-slide.
        /// </summary>
        private bool moving;
        /// <summary>
        /// Static, so it can be read without a panel instance. ClosePanel holds it true for half a
        /// second after a VR close.
        /// </summary>
        public static bool closingPanel;
        private int curActivityIndex;
        /// <summary>
        /// Wraps around. With 5 activities, setting 5 gives 0 and setting -1 gives 4.
        /// </summary>
        public int CurActivityIndex
        { 
            get{

                return this.curActivityIndex;
            }
            set
            {
                if (value > this.activityCount - 1)
                {
                    this.curActivityIndex = 0;
                }
                else if (value < 0) 
                {
                    this.curActivityIndex = this.activityCount - 1;
                }
                else
                {
                    this.curActivityIndex = value;
                }
            }
        }
        private int activityCount;
        private float imageWidth;
        private Image curImage;
        private Image nextImage;
        private Vector3 targetPos;
        /// <summary>
        /// Set by InitPanelData, and InitPanel polls it every frame before building the view. Only
        /// Awake clears it, so once data has arrived, a later OnEnable rebuilds the view from the
        /// last data straight away.
        /// </summary>
        private bool dataInited;

        public override void Awake()
        {
            // The view's parts are fetched by position through Utils.Get: 0–1 are images, 2–7
            // texts, 8–11 buttons, and on VR 12–13 are the dot template and its container.
            // Changing that order breaks these lookups.
            image1 = Utils.Get(0, this).GetComponent<Image>();
            image2 = Utils.Get(1, this).GetComponent<Image>();
            titleText = Utils.Get(2, this).GetComponent<Text>();
            // The title is hidden on VR, though InitPanel still fills in its text.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                Utils.SetActive(titleText, false);
            }
            activitNameText = Utils.Get(3, this).GetComponent<Text>();
            activityDateText = Utils.Get(4, this).GetComponent<Text>();
            activityPlaceText = Utils.Get(5, this).GetComponent<Text>();
            imageCountText = Utils.Get(6, this).GetComponent<Text>();
            activityDetailText = Utils.Get(7, this).GetComponent<Text>();
            prevBtn = Utils.Get(8, this).GetComponent<Button>();
            nextBtn = Utils.Get(9, this).GetComponent<Button>();
            gotoBtn = Utils.Get(10, this).GetComponent<Button>();
            closeBtn = Utils.Get(11, this).GetComponent<Button>();
            // Outside VR, button clicks drive the panel. On VR, a TeleportEventListener on each
            // button object drives it through onTriggerClick, and one is added when absent. Prev
            // and next ignore clicks while a slide is running.
            if(DllMain.curPlatform != PlatformPath.VR)
            {
                prevBtn.onClick.AddListener(OnClickPrev);
                nextBtn.onClick.AddListener(OnClickNext);
                gotoBtn.onClick.AddListener(OnClickGoto);
                closeBtn.onClick.AddListener(OnClickClose);
            }
            else
            {
                prevTrigger = Utils.Get(8, this).GetComponent<TeleportEventListener>();
                if (prevTrigger == null) prevTrigger = Utils.Get(8, this).AddComponent<TeleportEventListener>();
                prevTrigger.enabled = true;
                prevTrigger.onTriggerClick += (Teleport.GazeType type) => { if (!this.moving) OnClickPrev(); };
                nextTrigger = Utils.Get(9, this).GetComponent<TeleportEventListener>();
                if (nextTrigger == null) nextTrigger = Utils.Get(9, this).AddComponent<TeleportEventListener>();
                nextTrigger.enabled = true;
                nextTrigger.onTriggerClick += (Teleport.GazeType type) => { if (!this.moving) OnClickNext(); };
                gotoTrigger = Utils.Get(10, this).GetComponent<TeleportEventListener>();
                if (gotoTrigger == null) gotoTrigger = Utils.Get(10, this).AddComponent<TeleportEventListener>();
                gotoTrigger.enabled = true;
                gotoTrigger.onTriggerClick += (Teleport.GazeType type) => { OnClickGoto(); };
                closeTrigger = Utils.Get(11, this).GetComponent<TeleportEventListener>();
                if (closeTrigger == null) closeTrigger = Utils.Get(11, this).AddComponent<TeleportEventListener>();
                closeTrigger.enabled = true;
                closeTrigger.onTriggerClick += (Teleport.GazeType type) => { OnClickClose(); };
                dotObj = Utils.Get(12, this);
                dotsGroup = Utils.Get(13, this);
            }
            // Cleared here so that InitPanel waits until InitPanelData runs. The static closing
            // flag is also reset.
            this.dataInited = false;
            closingPanel = false;
        }

        public override void OnEnable()
        {
            // Runs on every activation, so a VR panel hidden by OnClickClose rebuilds its view
            // when shown again.
            StartCoroutine(this.InitPanel());
        }

        /// <summary>
        /// Stores the list and its count, then sets the starting index through the wrapping setter;
        /// for example, curIndex 7 with 5 items becomes 0. datas must not be null, because its
        /// Count is read here.
        /// </summary>
        public void InitPanelData(List<ActivityBoardItemData> datas, ActivityBoardType type, int curIndex = 0)
        {
            this.datas = datas;
            this.type = type;
            // The count is assigned before CurActivityIndex because the setter wraps against it.
            this.activityCount = datas.Count;
            this.CurActivityIndex = curIndex;
            this.dataInited = true;
        }

        private IEnumerator InitPanel()
        {
            // Yields one frame at a time until InitPanelData has run, so the data may be supplied
            // before or after activation.
            while (!dataInited)
            {
                yield return null;
            }
            // The title depends on the board type, with a generic title for any other type.
            switch (this.type)
            {
                case ActivityBoardType.HotEvents: this.titleText.text = "热门活动"; break;
                case ActivityBoardType.PopularRecommendation: this.titleText.text = "人气推荐"; break;
                default: this.titleText.text = "活动列表"; break;
            }
            // With no items it logs and stops, leaving the title set and the rest of the panel as
            // it was.
            if (this.datas == null || this.datas.Count == 0)
            {
                LoggerUtils.LogError("初始化失败，数据为空", "ActivityBoardDetailPanel");
                yield break;
            }
            // A single item needs no paging. The prev and next buttons, the counter and the second
            // image are hidden, and only image1 is used.
            if (this.activityCount == 1)
            {
                Utils.SetActive(this.prevBtn, false);
                Utils.SetActive(this.nextBtn, false);
                Utils.SetActive(this.imageCountText, false);
                Utils.SetActive(this.image2, false);
                curImage = this.image1;
                if(DllMain.curPlatform == PlatformPath.VR)
                {
                    InitDots();
                }
                // Index 0 is the only valid page here, since the wrapping setter has already
                // mapped any curIndex to 0.
                RefreshPanel(0);
            }
            else
            {
                Utils.SetActive(this.prevBtn, true);
                Utils.SetActive(this.nextBtn, true);
                Utils.SetActive(this.imageCountText, true);
                Utils.SetActive(this.image2, true);
                // image1 starts as the shown image at the origin, and image2 waits one image width
                // to the right. This is the layout MoveImages expects.
                curImage = this.image1;
                this.nextImage = image2;
                // The image's RectTransform width is the slide distance for every page turn.
                imageWidth = image1.GetComponent<RectTransform>().sizeDelta.x;
                curImage.transform.localPosition = Vector3.zero;
                nextImage.transform.localPosition = new Vector3(imageWidth, 0);
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    InitDots();
                }
                RefreshPanel(CurActivityIndex);
            }
        }

        /// <summary>
        /// Fills every field from datas[index]. Callers pass CurActivityIndex, and the counter and
        /// the sprite callback read the property rather than index, so the two must agree.
        /// </summary>
        public void RefreshPanel(int index)
        {
            ActivityBoardItemData data = this.datas[index];
            this.activitNameText.text = data.activityName;
            DateTime start;
            DateTime end;
            try
            {
                // startTime and endTime are seconds since the epoch, scaled to ticks; for example,
                // 86400 gives one day after timeStart. An out-of-range value makes the addition
                // throw, and the catch then uses the epoch for both times.
                start = this.timeStart + new TimeSpan(data.startTime * TimeSpan.TicksPerSecond);
                end = this.timeStart + new TimeSpan(data.endTime * TimeSpan.TicksPerSecond);
            }
            catch (System.Exception e)
            {
                LoggerUtils.LogError(e.Message, "ActivityBoardDetailPanel");
                start = this.timeStart;
                end = this.timeStart;
            }
            // A zero start, or one that fell back to the epoch, leaves the date line blank. The
            // end time never shows on its own.
            if (data.startTime == 0 || start == timeStart)
                activityDateText.text = "";
            else
                activityDateText.text = $"开始时间:{start:yyyy/MM/dd  HH:mm}    结束时间:{end:yyyy/MM/dd  HH:mm}";
            // The place line is blank when IsNullOrEmpty holds for positionName; otherwise it is
            // prefixed with its label.
            if (Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(data.positionName))
                activityPlaceText.text = "";
            else
                activityPlaceText.text = "地点:" + data.positionName;
            activityDetailText.text = "活动介绍:" + data.activityDesc;
            // The counter is one-based: index 2 of 5 items shows 3/5.
            imageCountText.text = $"{CurActivityIndex + 1}/{activityCount}";
            targetPos = data.associatedPlace;
            // A zero associatedPlace means there is no destination. The go-to button is shown only
            // for a non-zero position, which OnClickGoto later uses.
            if(targetPos != Vector3.zero)
            {
                Utils.SetActive(gotoBtn, true);
            }
            else
            {
                Utils.SetActive(gotoBtn, false);
            }
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // Dots are refreshed only on VR, where InitDots has created them.
                RefreshDots(index);
            }
            // The sprite comes from LocalCacheTools, and only a result code of 0 sets it. Until
            // then, curImage keeps whatever sprite it already had.
            LocalCacheTools.Instance.LoadSprite(data.thumbnailUrl, (int code, Sprite sprite) =>
            {
                if (code == 0 && this.datas[this.CurActivityIndex].thumbnailUrl == data.thumbnailUrl)
                {
                    // The sprite is set on the current image only while the activity shown still
                    // has this thumbnail, so a late sprite from an earlier page is dropped.
                    curImage.sprite = sprite;
                }
            });
        }

        /// <summary>
        /// Decrements with wrap, so 0 goes to the last item, slides the images to the right, then
        /// refreshes. MoveImages must run first so that curImage is the incoming image when the
        /// thumbnail arrives.
        /// </summary>
        private void OnClickPrev()
        {
            this.CurActivityIndex--;
            MoveImages(true);
            RefreshPanel(this.CurActivityIndex);
        }

        /// <summary>
        /// Mirrors OnClickPrev in the other direction: the last item wraps to 0 and the images
        /// slide left.
        /// </summary>
        private void OnClickNext()
        {
            this.CurActivityIndex++;
            MoveImages(false);
            RefreshPanel(this.CurActivityIndex);
        }
        
        /// <summary>
        /// Any navigation in progress is stopped before a new one starts.
        /// </summary>
        private void OnClickGoto()
        {
            PlayerNaviController navi = Player.Instance.GetComponent<PlayerNaviController>();
            if (navi.IsNaving())
            {
                navi.StopNaviMove();
            }
            // On VR, reachability is checked with CanArrive. If the place is reachable, the
            // bracelet main UI and the VR minimap are opened, and after a one-second delay
            // navigation starts and the panel closes. Otherwise a navigation-failure tip is shown
            // and the panel stays open.
            if(DllMain.curPlatform == PlatformPath.VR)
            {
                if (navi.CanArrive(this.targetPos))
                {
                    UIManager.Instance.braceletUI.SocketUITrans.SetBracelteMainActive(true);
                    MessageDispatcher.SendMessage("OpenVRMiniMap", 0f);
                    Timer.DelayInvoke(1f, () =>
                    {
                        Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.GoToDestination(this.targetPos);
                        OnClickClose();
                    });
                }
                else
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips("Map_Navigation_Fail");
                }
            }
            else
            {
                // Outside VR, navigation starts at once and the panel is closed and destroyed.
                Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.GoToDestination(this.targetPos);
                OnClickClose();
            }
        }

        /// <summary>
        /// Outside VR, the panel is closed through UIManager and destroyed, so it must be built
        /// again to be shown. On VR it is only deactivated and can be re-enabled, and ClosePanel
        /// raises closingPanel for half a second.
        /// </summary>
        private void OnClickClose()
        {
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                UIManager.Instance.Close(this.gameObject);
                UnityEngine.Object.Destroy(this.gameObject);
            }
            else
            {
                this.gameObject.SetActive(false);
                // The coroutine is started on CoroutineZion.Instance because this panel's object
                // has just been deactivated.
                CoroutineZion.Instance.StartCoroutine(ClosePanel());
            }
        }

        /// <summary>
        /// Swaps curImage and nextImage, puts the incoming image one width off to the side and
        /// tweens both over 0.5 s. With width 800 and moveRight false, moveVal is (-800,0): the new
        /// image starts at (800,0) and moves to the origin, while the old one moves from the origin
        /// to (-800,0). With moveRight true the signs flip.
        /// </summary>
        private void MoveImages(bool moveRight)
        {
            Image tmp = this.curImage;
            this.curImage = this.nextImage;
            this.nextImage = tmp;
            Vector3 moveVal = new Vector3(this.imageWidth, 0);
            if (!moveRight)
                moveVal = -moveVal;
            this.curImage.transform.localPosition = -moveVal;
            this.nextImage.transform.localPosition = Vector3.zero;
            // Page turns stay blocked until the incoming image's tween completes. Its onComplete
            // re-enables them and clears moving, and both tweens take the same 0.5 s.
            EnableTurnPage(false);
            this.moving = true;
            this.curImage.rectTransform.DOLocalMove(Vector3.zero, 0.5f).onComplete += () =>
            {
                EnableTurnPage(true);
                this.moving = false;
            } ;
            this.nextImage.rectTransform.DOLocalMove(moveVal, 0.5f);
        }

        /// <summary>
        /// Outside VR, only the buttons' interactable flags change. On VR, the gaze listeners are
        /// toggled as well, since those listeners exist only there.
        /// </summary>
        private void EnableTurnPage(bool enabled)
        {
            this.prevBtn.interactable = enabled;
            this.nextBtn.interactable = enabled;
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                this.prevTrigger.enabled = enabled;
                this.nextTrigger.enabled = enabled;
            }
        }

        /// <summary>
        /// Overlapping closes share this static flag, and the first coroutine to finish sets it
        /// false.
        /// </summary>
        private IEnumerator ClosePanel()
        {
            closingPanel = true;
            yield return new WaitForSeconds(0.5f);
            closingPanel = false;
        }

        private void InitDots()
        {
            // Dots are added when a data set has more items than existing dots, and extra dots
            // are hidden.
            for (int i = this.dotsGroup.transform.childCount; i < this.activityCount; i++)
            {
                // Each clone of the dot template is parented under dotsGroup with its local
                // position and rotation reset, and is added after the existing dots.
                GameObject obj = UnityEngine.Object.Instantiate(dotObj);
                obj.transform.parent = this.dotsGroup.transform;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.SetActive(true);
            }
            // Children beyond activityCount stay in the group but are hidden, so a smaller list
            // reuses the first dots.
            for (int i = 0; i < this.dotsGroup.transform.childCount; i++)
            {
                this.dotsGroup.transform.GetChild(i).gameObject.SetActive(i < this.activityCount);
            }
        }

        /// <summary>
        /// Walks the first activityCount dots and selects only the one at index. It relies on
        /// InitDots having created at least that many children.
        /// </summary>
        private void RefreshDots(int index)
        {
            for (int i = 0; i < this.activityCount; i++)
            {
                if (i == index)
                {
                    SetDotState(this.dotsGroup.transform.GetChild(i), true);
                }
                else
                {
                    SetDotState(this.dotsGroup.transform.GetChild(i), false);
                }
            }
        }

        /// <summary>
        /// Each dot has two children: child 0 is active when the dot is not selected and child 1
        /// when it is, so exactly one of them shows.
        /// </summary>
        private void SetDotState(Transform dot, bool selected)
        {
            if (dot != null)
            {
                Utils.SetActive(dot.GetChild(0), !selected);
                Utils.SetActive(dot.GetChild(1), selected);
            }
        }
    }
}
