/*
 * Renders one row of a zone download list from a ProjectData and turns the row's button clicks
 * into download actions and messages. The list passes the row its data through OnRenderer. Clicks
 * go through OnUIEventListener, which changes the data, calls the download manager and broadcasts
 * DownLoadMsg messages. Download results arrive through OnDownloading and OnCancel. Every path
 * ends in RefreshUI, which runs Reset and then SetStatus; SetStatus moves the button for the
 * current status to the last slot of the button area and hides every other slot except delete.
 */
using Baidu.APPFramework.Utility;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine.UI;
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.AvatarEmoji;
using Baidu.Meta.MCK.BeginnerGuide;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.MainUI;

namespace Hotfix.Standard.UI
{
    public class DownloadItem : DynamicInfinityItem
    {
        /// <summary>
        /// Builds the child references and registers the message handlers. RefreshUI and
        /// OnDownloading repeat this lazily if they run first.
        /// </summary>
        public override void Awake()
        {
            iniObj();
        }

        /// <summary>
        /// Always returns false. Download and pause clicks that arrive within 0.5 seconds of the
        /// last accepted click are refused with a busy tip, and any other accepted click also
        /// resets that clock. Example: a delete at 10.0 s followed by a download at 10.3 s gives
        /// 0.3 &lt; 0.5, so the download is refused and NowTime stays at 10.0. A click that passes
        /// ends in RefreshUI, so changes to info show at once.
        /// </summary>
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (!Initialized)
                return false;
            float nowLimitTime = 0.5f;
            if (EventType == "Btn_Pause")
            {
                if (Time.realtimeSinceStartup - NowTime < nowLimitTime)
                {
                    Utils.ShowTipsOnlyOnceWithTime("ZoneDownload_Busy",nowLimitTime);
                    return false;
                }
            }
            // Both platform branches end up with the same 0.5-second window here, and retry clicks
            // are not throttled at all.
            nowLimitTime = DllMain.curPlatform == PlatformPath.IOS ? 0.5f : nowLimitTime;
            if (EventType == "Btn_Download")
            {
                if (Time.realtimeSinceStartup - NowTime < nowLimitTime)
                {
                    Utils.ShowTipsOnlyOnceWithTime("ZoneDownload_Busy", nowLimitTime);
                    return false;
                }
            }
            NowTime = Time.realtimeSinceStartup;
            if (EventType == "Btn_Download" || EventType == "Btn_Retry")
            {
                // While the manager reports that downloads cannot continue, the click does nothing
                // and the row is not refreshed.
                if (!Singleton<ZoneDownload_UIManager>.Inst.CanGoOnDownLoad)
                    return false;
                Singleton<ZoneDownload_UIManager>.Inst.Download(info);
                // DownloadTopPin listens for this message and marks a banner for the same project
                // to close.
                DownLoadMsg.DOWNLOAD_TRIGGER.ToString().Send(info);
            }
            else if (EventType == "Btn_Delete")
            {
                // This only flags the row: the RefreshUI at the end swaps the normal buttons for
                // the confirm-delete area. Nothing is removed until Btn_AffirmDelete.
                info.isDeleteClicked = true;
                DownLoadMsg.TASK_INFO_MODIFY.ToString().Send(info);
            }
            else if (EventType == "Btn_Pause")
            {
                if (!Singleton<ZoneDownload_UIManager>.Inst.CanGoOnDownLoad)
                    return false;
                // A waiting item skips StopDownloadTask, but every paused item is still marked
                // PAUSE, announced and saved locally.
                if (info.status != DownLoadStatus.WAIT)
                    SpaceManager.StopDownloadTask(info.projectId);
                info.status = DownLoadStatus.PAUSE;
                DownLoadMsg.BTN_TASK_PAUSE.ToString().Send(info);
                DownLoadMsg.TASK_INFO_MODIFY.ToString().Send(info);
                SpaceManager.SaveLocalProjectData(info);
            }
            else if (EventType == "Btn_Goto")
            {
                // Clicks are ignored while the vehicle tip is showing.
                if (TipsManager.Instance.IsShowOnVehicleTips())
                    return false;
                DownLoadMsg.BTN_GOTO.ToString().Send(info);
            }
            else if (EventType == "Btn_CancelDelete")
            {
                info.isDeleteClicked = false;
                DownLoadMsg.TASK_INFO_MODIFY.ToString().Send(info);
            }
            else if (EventType == "Btn_AffirmDelete")
            {
                info.isDeleteClicked = false;
                // The flag is cleared and the status reset to DEFAULT before the messages go out,
                // so receivers get a cleared item.
                info.status = DownLoadStatus.DEFAULT;
                // This message carries the row itself, not its ProjectData.
                // DownloadTopPin._onDelete casts the data to DownloadItem and reads info from it.
                DownLoadMsg.BTN_AFFIRM_DELETE.ToString().Send(this);
                DownLoadMsg.DELETE_ITEM.ToString().Send(info);
                SpaceManager.RemoveLocalProject(info.projectId);
            }
            RefreshUI(info);
            return false;
        }

        protected override void OnRenderer()
        {
            base.OnRenderer();
            // Takes the row's data from the list. The info field keeps this object for the message
            // handlers and later clicks.
            info = GetData<ProjectData>();
            RefreshUI(info);
        }

        /// <summary>
        /// Reset must run before SetStatus. SetStatus assumes the slider is shown, the total size
        /// is hidden and the delete confirmation is closed, and the DEFAULT status relies entirely
        /// on the values Reset sets.
        /// </summary>
        private void RefreshUI(ProjectData info)
        {
            if (!Initialized)
            {
                iniObj();
            }
            Reset();
            SetStatus(info);
        }

        private void iniObj()
        {
            // Utils.Get is called with fixed indices 0 to 16, and each index binds one child to
            // one field, so swapping two indices puts the wrong object in a field.
            _normal_btn_area = Utils.Get(0, this);
            _affirmDelete_btn_area = Utils.Get(1, this);
            _name = Utils.Get(2, this).GetComponent<Text>();
            _slider = Utils.Get(3, this).GetComponent<Slider>();
            _status = Utils.Get(4, this).GetComponent<Text>();
            _progress = Utils.Get(5, this).GetComponent<Text>();

            _fillGreen = Utils.Get(6, this).GetComponent<RectTransform>();
            _fillYellow = Utils.Get(7, this).GetComponent<RectTransform>();
            _fillRed = Utils.Get(8, this).GetComponent<RectTransform>();
            _newFlag = Utils.Get(9, this);

            _btnDownload = Utils.Get(10, this);
            _btnDelete = Utils.Get(11, this);
            _btnPause = Utils.Get(12, this);
            _btnGoto = Utils.Get(13, this);
            _btnRetry = Utils.Get(14, this);

            _totalSize = Utils.Get(15, this).GetComponent<Text>();

            _fillGrey = Utils.Get(16, this).GetComponent<RectTransform>();
            // Handlers registered here are removed in OnDestroy. Initialized is set last, so a
            // lookup that throws leaves the row uninitialized.
            _msgRegister();
            Initialized = true;
        }

        private void _msgRegister()
        {
            // Failure, progress and success all go to OnDownloading, which filters by project id.
            // A cancel goes to OnCancel, which does not filter.
            DownLoadMsg.DOWNLOAD_FAIL.ToString().OnReceive(OnDownloading);
            DownLoadMsg.ZONE_DOWNLOADING.ToString().OnReceive(OnDownloading);
            DownLoadMsg.DOWNLOAD_SUCCESS.ToString().OnReceive(OnDownloading);
            DownLoadMsg.DOWNLOAD_CANCEL.ToString().OnReceive(OnCancel);
        }

        private void _msgUnRegister()
        {
            DownLoadMsg.DOWNLOAD_FAIL.ToString().BeRemoved(OnDownloading);
            DownLoadMsg.ZONE_DOWNLOADING.ToString().BeRemoved(OnDownloading);
            DownLoadMsg.DOWNLOAD_SUCCESS.ToString().BeRemoved(OnDownloading);
            DownLoadMsg.DOWNLOAD_CANCEL.ToString().BeRemoved(OnCancel);
        }

        /// <summary>
        /// A cancel for any project repaints this row from its own info, unless the row has no data
        /// or downloads are blocked.
        /// </summary>
        private void OnCancel(com.ootii.Messages.IMessage rMessage)
        {
            if (info == null || !Singleton<ZoneDownload_UIManager>.Inst.CanGoOnDownLoad)
                return;
            RefreshUI(info);
        }

        public override void OnDestroy()
        {
            _msgUnRegister();
        }

        /// <summary>
        /// If a message arrives before Awake, the row initializes itself and pulls its data first,
        /// so the project-id check has something to compare against.
        /// </summary>
        private void OnDownloading(com.ootii.Messages.IMessage rMessage)
        {
            if (!Initialized)
            {
                iniObj();
                OnRenderer();
            }
            var newInfo = (ProjectData)rMessage.Data;
            // Messages for other projects are ignored. The message's object is rendered, while the
            // info field keeps its previous reference.
            if (info == null || newInfo.projectId != info.projectId)
                return;
            RefreshUI(newInfo);
        }

        /// <summary>
        /// The Button lookup is cached. If the pause object has no Button, nothing changes and the
        /// lookup is tried again on the next call.
        /// </summary>
        void SetPauseBtnEnable(bool interactable)
        {
            if (btnButtonBtn == null)
            {
                btnButtonBtn = _btnPause.GetComponentInChildren<Button>();
            }

            if (btnButtonBtn == null)
                return;
            btnButtonBtn.interactable = interactable;
        }

        private void SetStatus(ProjectData info)
        {
            // A zero total leaves the progress text empty and avoids dividing by zero.
            if (info.totalSize == 0)
            {
                _progress.text = "";
                _slider.value = 0;
            }
            else
            {
                if (info.curSize > info.totalSize)
                {
                    // Clamps the stored data itself, so the bar never goes past 1.
                    info.curSize = info.totalSize;
                }
                // Both sizes are divided by 1024 and shown with two decimals. For example, curSize
                // 512 and totalSize 2048 give "0.50m/2.00m" and a slider value of 0.25.
                _progress.text = $"{info.curSize / (1024.0f):f2}m/{info.totalSize / (1024.0f):f2}m";
                var progress = (double)info.curSize / info.totalSize;
                _slider.value = (float)progress;
            }

            _name.text = info.name;
            // The total is shown without decimals, so a totalSize of 3072 formats as "3".
            _totalSize.text = Utils.GetText("ZoneDownload_Size", string.Format("{0:f0}", (info.totalSize / 1024.0f)));

            // Each status picks a fill colour and moves its action button to the last slot of the
            // button area. DEFAULT has no case, so it keeps the download button, green fill and
            // status text from Reset.
            switch (info.status)
            {
                case DownLoadStatus.PAUSE:
                    // While downloads cannot continue, a paused row shows a fixed text and a
                    // disabled pause button in the last slot.
                    if (!Singleton<ZoneDownload_UIManager>.Inst.CanGoOnDownLoad)
                    {
                        _status.text = "暂停中...";
                        _slider.fillRect = _fillYellow;
                        SetPauseBtnEnable(false);
                        _btnPause.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
                        break;
                    }

                    _status.text = Utils.GetText("ZoneDownload_Status_Pause");
                    _slider.fillRect = _fillYellow;
                    SetPauseBtnEnable(true);
                    _btnDownload.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
                    break;
                case DownLoadStatus.DOWNLOAD:
                    _status.text = Utils.GetText("ZoneDownload_Status_Download");
                    _slider.fillRect = _fillGreen;
                    SetPauseBtnEnable(true);
                    _btnPause.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
                    break;
                // A waiting item shows an empty grey bar even if a progress value was set above.
                case DownLoadStatus.WAIT:
                    _status.text = Utils.GetText("ZoneDownload_Status_Wait");
                    _slider.fillRect = _fillGrey;
                    _slider.value = 0;
                    SetPauseBtnEnable(true);
                    _btnPause.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
                    break;
                case DownLoadStatus.FAIL:
                    _status.text = Utils.GetText("ZoneDownload_Status_Fail");
                    _slider.fillRect = _fillRed;
                    _btnRetry.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
                    break;
                // Success replaces the bar with the total-size text and offers the goto button.
                case DownLoadStatus.SUCCESS:
                    _status.text = Utils.GetText("ZoneDownload_Status_Success");
                    _slider.gameObject.SetActive(false);
                    _totalSize.gameObject.SetActive(true);
                    _slider.fillRect = _fillGreen;
                    _btnGoto.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
                    break;
            }

            // The text colour comes from the Image on the chosen fill, except while downloading,
            // when the grey fill's colour is used. Every fill object therefore needs an Image
            // component.
            if (info.status == DownLoadStatus.DOWNLOAD)
            {
                _status.color = _fillGrey.gameObject.GetComponent<Image>().color;
            }
            else
            {
                _status.color = _slider.fillRect.gameObject.GetComponent<Image>().color;
            }

            // All fills must share the parent of _fillGreen. Only the child that is the slider's
            // current fill stays active.
            for (var i = 0; i < _fillGreen.parent.childCount; i++)
            {
                var child = _fillGreen.parent.GetChild(i);
                child.SetActive(child.GetComponent<RectTransform>() == _slider.fillRect);
            }

            // Hides every slot except the last, skipping the delete button, whose state is left
            // unchanged. Example: for FAIL the retry button was moved last, so download, pause and
            // goto are hidden and retry is shown.
            for (var i = 0; i < _normal_btn_area.transform.childCount - 1; i++)
            {
                if (_normal_btn_area.transform.GetChild(i) != _btnDelete.transform)
                {
                    _normal_btn_area.transform.GetChild(i).SetActive(false);
                }
            }

            _normal_btn_area.transform.GetChild(_normal_btn_area.transform.childCount - 1).SetActive(true);
            // Applied after the buttons, so a pending delete hides the whole normal area whatever
            // the status chose.
            SetItemDeleteStatus(info.isDeleteClicked);
            _newFlag.SetActive(info.isNew);
        }

        private void SetItemDeleteStatus(bool isDeleteClicked)
        {
            _affirmDelete_btn_area.SetActive(isDeleteClicked);
            _normal_btn_area.SetActive(!isDeleteClicked);
        }

        private void Reset()
        {
            // Restores the defaults that SetStatus builds on, including closing the delete
            // confirmation. SetStatus reopens it from isDeleteClicked.
            _slider.gameObject.SetActive(true);
            _totalSize.gameObject.SetActive(false);
            SetItemDeleteStatus(false);
            // This moves the download button to the last slot.
            _btnDownload.transform.SetSiblingIndex(_normal_btn_area.transform.childCount - 1);
            _status.text = Utils.GetText("ZoneDownload_Status_Download");
            _slider.fillRect = _fillGreen;
            _slider.value = 0;
        }

        private UnityEngine.UI.Text _name;
        private UnityEngine.UI.Slider _slider;
        private UnityEngine.UI.Text _progress;
        private UnityEngine.UI.Text _status;
        private UnityEngine.GameObject _normal_btn_area;
        private UnityEngine.GameObject _affirmDelete_btn_area;
        private UnityEngine.RectTransform _fillGreen;
        private UnityEngine.RectTransform _fillYellow;
        private UnityEngine.RectTransform _fillRed;
        private UnityEngine.RectTransform _fillGrey;
        private UnityEngine.GameObject _newFlag;
        private UnityEngine.UI.Text _totalSize;
        private UnityEngine.GameObject _btnDownload;
        private UnityEngine.GameObject _btnDelete;
        private UnityEngine.GameObject _btnPause;
        private UnityEngine.GameObject _btnGoto;
        private UnityEngine.GameObject _btnRetry;
        /// <summary>
        /// The row's current project. It is null until OnRenderer runs, and the message handlers
        /// check for that.
        /// </summary>
        public ProjectData info;
        /// <summary>
        /// Realtime of the last click that passed the throttle in OnUIEventListener.
        /// </summary>
        private float NowTime;
        /// <summary>
        /// Cached Button under the pause object, filled on first use by SetPauseBtnEnable.
        /// </summary>
        private Button btnButtonBtn;
    }
}
