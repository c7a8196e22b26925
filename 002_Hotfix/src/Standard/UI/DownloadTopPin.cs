/*
 * Shows a banner for one zone download and closes it on a click, when a countdown runs out, or
 * when its project's download state changes. RefreshUI binds a ProjectData and shows the content
 * text and buttons for its status, plus the progress slider and the ask panel when not on iPhone.
 * Message handlers compare project ids with the bound data: progress repaints the banner, deletion
 * closes it at once, and trigger, success, failure or pause only mark it to close the next time it
 * is disabled. VRDownloadTopPin registers no handlers and destroys its object on Close instead of
 * going through UIManager.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.UI;

using UnityEngine;
using UnityEngine.UI;
using Baidu.Meta.MCK.AvatarLogic;

namespace Hotfix.Standard.UI
{
    public class DownloadTopPin : XRBehaviour
    {
        public override void Awake()
        {
            _iniObj();
        }

        private void _iniObj()
        {
            // Awake and RefreshUI both call this method, and the flag keeps the lookups, listeners
            // and countdown from being set up twice.
            if (_initialized)
            {
                return;
            }

            _img = Utils.Get(0, this);
            _content = Utils.Get(1, this).GetComponent<Text>();
            _btnReDownload = Utils.Get(2, this);
            _btnGoto = Utils.Get(3, this);
            _btnOpenList = Utils.Get(4, this);
            _blank = Utils.Get(5, this);

            // Indices 6 to 9 are read only when not on iPhone. On iPhone these four fields stay
            // null, and every use of them sits behind the same platform check.
            if (DllMain.curPlatform != PlatformPath.iPhonePlayer)
            {
                _rightPart = Utils.Get(6, this);
                _slider = Utils.Get(7, this).GetComponent<Slider>();
                _btnPreDownloadEnsure = Utils.Get(8, this).GetComponent<Button>();
                _btnPreDownloadCancel = Utils.Get(9, this).GetComponent<Button>();
            }

            // This must follow the lookups, because the button listeners use ?. and would be
            // skipped if the buttons were still null.
            MsgRegisger();
            // Starts the auto-close countdown for every banner, including VRDownloadTopPin.
            _waitToClose();
            _initialized = true;
        }

        /// <summary>
        /// Returns whether the banner stays interactable: false after download, goto and openList,
        /// and true for blank and for any unknown event.
        /// </summary>
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            var isInteractable = true;
            if (EventType == "download")
            {
                Close();
                Singleton<ZoneDownload_UIManager>.Inst.Download(_data);
                DownLoadMsg.DOWNLOAD_TRIGGER.ToString().Send(_data);
                isInteractable = false;
            }
            else if (EventType == "go")
            {
                // While the user rides a vehicle, the banner shows a tip and stays open.
                if (Baidu.VR.Singleton<GlobalData>.Instance.Me.IsOnVehicle)
                {
                    Utils.ShowTipsOnlyOnceWithTime("OnVehicleTips", 0);
                    isInteractable = false;
                    return isInteractable;
                }
                DownLoadMsg.BTN_GOTO.ToString().Send(_data);
                isInteractable = false;
                Close();

            }
            else if (EventType == "openList")
            {
                Singleton<ZoneDownload_UIManager>.Inst.OpenDownloadPanel();
                isInteractable = false;
                // This is true when the data is null or not downloading, so only a running
                // download keeps the banner open.
                if (_data == null || (_data != null && _data.status != DownLoadStatus.DOWNLOAD))
                {
                    Close();
                }
            }
            else if (EventType == "blank")
            {
                isInteractable = true;
                if (_data == null || (_data != null && _data.status != DownLoadStatus.DOWNLOAD))
                {
                    Close();
                }
            }
            return isInteractable;
        }

        public override void OnDestroy()
        {
            UnityEngine.Debug.LogError("TopPin Destory");
            // Removes exactly the handlers that MsgRegisger added and stops the DelayInvke repeat.
            // The string must match the method name used in _waitToClose.
            DownLoadMsg.DOWNLOAD_TRIGGER.ToString().BeRemoved(_onRefresh);
            DownLoadMsg.DOWNLOAD_SUCCESS.ToString().BeRemoved(_onRefresh);
            DownLoadMsg.DOWNLOAD_FAIL.ToString().BeRemoved(_onRefresh);
            DownLoadMsg.BTN_TASK_PAUSE.ToString().BeRemoved(_onRefresh);
            DownLoadMsg.BTN_AFFIRM_DELETE.ToString().BeRemoved(_onDelete);
            DownLoadMsg.ZONE_DOWNLOADING.ToString().BeRemoved(_onDownloading);
            if (DllMain.curPlatform != PlatformPath.iPhonePlayer)
            {
                _btnPreDownloadEnsure?.onClick.RemoveListener(_onPreDownloadEnsure);
                _btnPreDownloadCancel?.onClick.RemoveListener(_onPreDownloadCancel);
            }
            CancelInvoke("DelayInvke");
            base.OnDestroy();
        }

        /// <summary>
        /// Virtual so that VRDownloadTopPin can register nothing. Trigger, success, failure and
        /// pause share _onRefresh, while deletion and progress have their own handlers.
        /// </summary>
        protected virtual void MsgRegisger()
        {
            DownLoadMsg.DOWNLOAD_TRIGGER.ToString().OnReceive(_onRefresh);
            DownLoadMsg.DOWNLOAD_SUCCESS.ToString().OnReceive(_onRefresh);
            DownLoadMsg.DOWNLOAD_FAIL.ToString().OnReceive(_onRefresh);
            DownLoadMsg.BTN_TASK_PAUSE.ToString().OnReceive(_onRefresh);
            DownLoadMsg.BTN_AFFIRM_DELETE.ToString().OnReceive(_onDelete);
            DownLoadMsg.ZONE_DOWNLOADING.ToString().OnReceive(_onDownloading);
            if (DllMain.curPlatform != PlatformPath.iPhonePlayer)
            {
                _btnPreDownloadEnsure?.onClick.AddListener(_onPreDownloadEnsure);
                _btnPreDownloadCancel?.onClick.AddListener(_onPreDownloadCancel);
            }
        }

        /// <summary>
        /// Only progress for the bound project repaints the banner, and null data on either side is
        /// ignored.
        /// </summary>
        private void _onDownloading(com.ootii.Messages.IMessage rMessage)
        {
            var newInfo = (ProjectData)rMessage.Data;
            if (_data != null && newInfo != null)
            {
                if (_data.projectId == newInfo.projectId)
                {
                    RefreshUI(newInfo);
                }
            }
        }

        /// <summary>
        /// Passes the total size for both size arguments and does not close the banner. It does
        /// nothing until RefreshUI has bound data.
        /// </summary>
        private void _onPreDownloadEnsure()
        {
            if (_data != null)
            {
                Utils.SpaceDownload(_data.projectId, _data.totalSize, _data.totalSize);
            }
        }

        private void _onPreDownloadCancel()
        {
            Close();
        }

        /// <summary>
        /// BTN_AFFIRM_DELETE carries a DownloadItem, so the project comes from its info field. A
        /// match closes the banner immediately.
        /// </summary>
        private void _onDelete(com.ootii.Messages.IMessage rMessage)
        {
            var d0 = _data;
            var item = (DownloadItem)rMessage.Data;
            var d1 = item.info;
            if (d1 == null || d0 == null)
            {
                return;
            }
            if (d1.projectId == d0.projectId)
            {
                Close();
            }
        }

        private void _onRefresh(com.ootii.Messages.IMessage rMessage)
        {
            _solve((ProjectData)rMessage.Data);
        }

        /// <summary>
        /// Does not close at once: it sets _toBeClose, and OnDisable closes the banner the next
        /// time the object is disabled.
        /// </summary>
        private void _solve(ProjectData data)
        {
            var d0 = _data;
            if (data == null || d0 == null)
            {
                return;
            }

            if (data.projectId == d0.projectId)
            {
                _toBeClose = true;
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // base.OnDisable runs first, and then a marked banner goes through Close.
            if (_toBeClose)
            {
                Close();
            }
        }

        /// <summary>
        /// Null data is logged and leaves the banner unchanged. Statuses not listed below, such as
        /// PAUSE, hide every button and keep the previous content text.
        /// </summary>
        public void RefreshUI(ProjectData item)
        {
            if (item == null)
            {
                LoggerUtils.LogError("DownloadTopPin  RefreshUI  item=null");
                return;
            }

            // Called here as well in case RefreshUI runs before Awake.
            _iniObj();
            _data = item;

            // The goto button is never shown inside a person space.
            if (DllMain.IsInPersonSpace)
            {
                _btnGoto.SetActive(false);
            }
            else
            {
                _btnGoto.SetActive(_data.status == DownLoadStatus.SUCCESS);
            }
            _btnReDownload.SetActive(_data.status == DownLoadStatus.FAIL);
            _btnOpenList.SetActive(_data.status == DownLoadStatus.DOWNLOAD || _data.status == DownLoadStatus.DEFAULT || _data.status == DownLoadStatus.WAIT);
            if (DllMain.curPlatform != PlatformPath.iPhonePlayer)
            {
                _rightPart.SetActive(_data.status == DownLoadStatus.ASK);
            }

            if (_data.status == DownLoadStatus.SUCCESS)
            {
                _content.text = Utils.GetText("ZoneDownload_DownloadSuccess", _data.name);
            }
            else if (_data.status == DownLoadStatus.FAIL)
            {
                _content.text = Utils.GetText("ZoneDownload_DownloadFail", _data.name);
            }
            else if (_data.status == DownLoadStatus.DOWNLOAD)
            {
                _content.text = Utils.GetText("ZoneDownload_Downloading1", _data.name);
                if (DllMain.curPlatform != PlatformPath.iPhonePlayer)
                {
                    // A zero total sets the slider to 0 instead of dividing. Otherwise, curSize
                    // 512 of totalSize 2048 gives 0.25.
                    if (_data.totalSize == 0)
                    {
                        _slider.value = 0;
                    }
                    else
                    {
                        var progress = (double)_data.curSize / _data.totalSize;
                        _slider.value = (float)progress;
                    }
                    _slider.SetActive(true);
                }

                // _blank is hidden only here and is not shown again for the other statuses.
                _blank.SetActive(false);
            }
            else if (_data.status == DownLoadStatus.DEFAULT || _data.status == DownLoadStatus.WAIT)
            {
                _content.text = Utils.GetText("ZoneDownload_Downloading", _data.name);
            }
            else if (_data.status == DownLoadStatus.ASK)
            {
                _content.text = Utils.GetText("ZoneDownload_PreDownload", _data.name);
            }
        }

        /// <summary>
        /// Runs every second. The counter starts at 10 and is reduced here; at 0 the banner closes
        /// unless its zone is still downloading.
        /// </summary>
        private void DelayInvke()
        {
            // On iPhone the banner closes at 0 whatever its status. Elsewhere a downloading banner
            // stays open, and the counter is held at 0 so the status is checked again every
            // second; _data must be bound by then. The first call comes one second after start, so
            // the close check first happens at about 11 seconds.
            if (_timeToClose <= 0)
            {
                if (DllMain.curPlatform == PlatformPath.iPhonePlayer)
                {
                    Close();
                }
                else
                {
                    if (_data.status != DownLoadStatus.DOWNLOAD)
                    {
                        Close();
                    }
                }
                _timeToClose = 0;
            }
            else
            {
                _timeToClose--;
            }
        }

        /// <summary>
        /// InvokeRepeating finds DelayInvke by name, first after one second and then every second,
        /// so renaming the method stops the countdown.
        /// </summary>
        private void _waitToClose()
        {
            _timeToClose = 10;
            InvokeRepeating("DelayInvke", 1, 1);
        }

        /// <summary>
        /// Virtual so that VRDownloadTopPin can destroy the object instead. UIManager is asked to
        /// close it, and then the object is deactivated if it still exists. Setting _timeToClose to
        /// 0 makes any later DelayInvke call take the close branch.
        /// </summary>
        public virtual void Close()
        {
            Singleton2<UIManager>.Instance.Close(gameObject);
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }

            _timeToClose = 0;
        }

        /// <summary>
        /// Read and lowered by DelayInvke, and set to 0 by Close.
        /// </summary>
        protected float _timeToClose = 0;
        private bool _initialized = false;
        /// <summary>
        /// Set by _solve when the bound project's download state changes, and read in OnDisable.
        /// </summary>
        private bool _toBeClose = false;

        /// <summary>
        /// The bound project. It is null until RefreshUI runs, and the handlers check for that.
        /// </summary>
        protected ProjectData _data;
        private GameObject _img;
        private Text _content;
        private GameObject _btnGoto;
        private GameObject _btnReDownload;
        private GameObject _btnOpenList;
        private GameObject _blank;
        private Button _btnPreDownloadEnsure;
        private Button _btnPreDownloadCancel;

        private GameObject _rightPart;
        private Slider _slider;

        private DG.Tweening.Sequence _seq;
    }

    /// <summary>
    /// This variant subscribes to no messages or buttons, leaves OnDestroy empty to match, and
    /// removes itself with Destroy on Close. RefreshUI, clicks and the countdown still come from
    /// DownloadTopPin.
    /// </summary>
    public class VRDownloadTopPin : DownloadTopPin
    {
        public override void OnDestroy()
        {
        
        }

        protected override void MsgRegisger()
        {

        }

        public override void Close()
        {
            if (gameObject != null)
            {
                GameObject.Destroy(gameObject);
            }

            _timeToClose = 0;
        }
    }
}
