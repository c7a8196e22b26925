/*
 * A debug overlay for local NPC testing. It builds two sets of controls, one for VR and one for
 * other platforms, and wires both to the same LocalNpcDebug actions. Show picks the active panel
 * from DllMain.curPlatform, Hide turns both panels off, and Destroy closes and removes the whole
 * object. The shared isShownProfiler flag drives two things: SetProfilerPanel, which switches the
 * show/hide button pair and fills the device texts, and Update, which refreshes the FPS and
 * network counts while the flag is set. Show, Hide and Destroy also set
 * LocalNpcDebug.Inst.IsNpcDebugPanelHidden and register or unregister the window with UIManager.
 */
using Baidu.APPFramework.Native;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class LocalNpcDebugWindow : XRBehaviour
    {
        private GameObject debugPanel;
        private GameObject profilerPanel;
        private Button btnProfiler;
        private GameObject btnShowProfiler;
        private GameObject btnHideProfiler;
        private Button btnCreatNpc;
        private Button btnClearNpc;
        private Button btnClearAllNpc;
        private Button btnHidePanel;
        private Button btnQuitPanel;
        private Text txtDeviceManufacturer;
        private Text txtDeviceModel;
        private Text txtDevicePhoneVersion;
        private Text txtVersion;
        private Text txtFps;
        private Text txtNetworkObjectNum;

        private GameObject debugPanelVR;
        private Button btnCreatNpcVR;
        private Button btnClearNpcVR;
        private Button btnClearAllNpcVR;
        private Button btnProfilerVR;
        private GameObject btnShowProfilerVR;
        private GameObject btnHideProfilerVR;
        private Button btnQuitPanelVR;

        /// <summary>
        /// Shared by the desktop and VR profiler buttons. Hide does not clear it, so a later Show
        /// restores the profiler panel in the state it had before.
        /// </summary>
        private bool isShownProfiler = false;
        /// <summary>
        /// Counts Update calls, not seconds; see Update for how often the count is refreshed.
        /// </summary>
        private float networkObjectTimer = 0;

        public override void Awake()
        {
            // Slot indices do not follow field order: 0 to 12 and 21 to 23 are desktop widgets and
            // 13 to 20 are VR controls. If the slot list on the prefab changes, these numbers must
            // change with it.
            debugPanel = Utils.Get(0, this);
            profilerPanel = Utils.Get(1, this);
            btnProfiler = Utils.Get(2, this).GetComponent<Button>();
            btnShowProfiler = Utils.Get(3, this);
            btnHideProfiler = Utils.Get(4, this);
            btnCreatNpc = Utils.Get(5, this).GetComponent<Button>();
            btnClearNpc = Utils.Get(6, this).GetComponent<Button>();
            btnClearAllNpc = Utils.Get(7, this).GetComponent<Button>();
            btnHidePanel = Utils.Get(8, this).GetComponent<Button>();
            btnQuitPanel = Utils.Get(9, this).GetComponent<Button>();
            txtDeviceModel = Utils.Get(10, this).GetComponent<Text>();
            txtVersion = Utils.Get(11, this).GetComponent<Text>();
            txtFps = Utils.Get(12, this).GetComponent<Text>();

            txtDeviceManufacturer = Utils.Get(21, this).GetComponent<Text>();
            txtDevicePhoneVersion = Utils.Get(22, this).GetComponent<Text>();
            txtNetworkObjectNum = Utils.Get(23, this).GetComponent<Text>();

            debugPanelVR = Utils.Get(13, this);
            btnCreatNpcVR = Utils.Get(14, this).GetComponent<Button>();
            btnClearNpcVR = Utils.Get(15, this).GetComponent<Button>();
            btnClearAllNpcVR = Utils.Get(16, this).GetComponent<Button>();
            btnProfilerVR = Utils.Get(17, this).GetComponent<Button>();
            btnShowProfilerVR = Utils.Get(18, this);
            btnHideProfilerVR = Utils.Get(19, this);
            btnQuitPanelVR = Utils.Get(20, this).GetComponent<Button>();

            // Each desktop button and its VR counterpart register the same handler and toggle the
            // same flag, so both control sets give the same state.
            btnProfiler.onClick.AddListener(() =>
            {
                isShownProfiler = !isShownProfiler;
                SetProfilerPanel();
            });

            btnCreatNpc.onClick.AddListener(() =>
            {
                LocalNpcDebug.Inst.CreatNpc();
            });

            btnClearNpc.onClick.AddListener(() =>
            {
                LocalNpcDebug.Inst.ClearNpc(10);
            });

            btnClearAllNpc.onClick.AddListener(() =>
            {
                LocalNpcDebug.Inst.ClearAllNpc();
            });

            btnHidePanel.onClick.AddListener(() =>
            {
                Hide();
            });

            // Quit goes through Destroy, which unregisters the window from UIManager before the
            // object is removed.
            btnQuitPanel.onClick.AddListener(() =>
            {
                Destroy();
            });

            btnProfilerVR.onClick.AddListener(() =>
            {
                isShownProfiler = !isShownProfiler;
                SetProfilerPanel();
            });

            btnCreatNpcVR.onClick.AddListener(() =>
            {
                LocalNpcDebug.Inst.CreatNpc();
            });

            btnClearNpcVR.onClick.AddListener(() =>
            {
                LocalNpcDebug.Inst.ClearNpc(10);
            });

            btnClearAllNpcVR.onClick.AddListener(() =>
            {
                LocalNpcDebug.Inst.ClearAllNpc();
            });

            btnQuitPanelVR.onClick.AddListener(() =>
            {
                Destroy();
            });
        }

        /// <summary>
        /// Does nothing while the profiler is off. FPSCounter.Inst.Update is ticked only here, so
        /// the FPS figure advances only while the profiler is shown.
        /// </summary>
        public override void Update()
        {
            if (isShownProfiler)
            {
                FPSCounter.Inst.Update();
                txtFps.text = FPSCounter.Inst.CurrentFPSText;

                // Trace: the timer goes from 0 to 1 on one frame, which is not above 1, and from 1
                // to 2 on the next. That passes the check, resets the timer to 0 and refreshes, so
                // the count is recomputed every second frame.
                networkObjectTimer++;
                if (networkObjectTimer > 1)
                {
                    networkObjectTimer = 0f;
                    UpdateNearbyCount();
                }
            }
        }

        public void Show()
        {
            // After these two lines exactly one of the two panels is active, chosen by platform.
            var curIsVRPlatform = DllMain.curPlatform == PlatformPath.VR;

            debugPanel.SetActive(!curIsVRPlatform);
            debugPanelVR.SetActive(curIsVRPlatform);
            // Re-applies the profiler state kept from before Hide and re-reads the device texts.
            SetProfilerPanel();
            LocalNpcDebug.Inst.IsNpcDebugPanelHidden = false;
            UIManager.Instance.Open(BaseMono.gameObject);
        }

        public void Hide()
        {
            debugPanel.SetActive(false);
            debugPanelVR.SetActive(false);
            // SetProfilerPanel turns the profiler panel on when isShownProfiler is true, so it is
            // switched off again right after. The flag itself is kept for the next Show.
            SetProfilerPanel();
            profilerPanel.SetActive(false);
            LocalNpcDebug.Inst.IsNpcDebugPanelHidden = true;
            UIManager.Instance.Close(BaseMono.gameObject);
        }

        public void Destroy()
        {
            // Unlike Hide, this clears the hidden flag before closing and removing the object.
            LocalNpcDebug.Inst.IsNpcDebugPanelHidden = false;
            UIManager.Instance.Close(BaseMono.gameObject);
            GameObject.Destroy(BaseMono.gameObject);
        }

        /// <summary>
        /// Called from Show, Hide and both profiler buttons. Each call re-reads the device and app
        /// version strings from DeviceInterface and recounts network objects, whether or not the
        /// profiler panel ends up visible.
        /// </summary>
        private void SetProfilerPanel()
        {
            var curIsVRPlatform = DllMain.curPlatform == PlatformPath.VR;
            if (curIsVRPlatform)
            {
                btnShowProfilerVR.SetActive(!isShownProfiler);
                btnHideProfilerVR.SetActive(isShownProfiler);
            }
            else
            {
                btnShowProfiler.SetActive(!isShownProfiler);
                btnHideProfiler.SetActive(isShownProfiler);
            }

            profilerPanel.SetActive(isShownProfiler);
            txtDeviceManufacturer.text = DeviceInterface.Instance.GetManufacturer();
            txtDeviceModel.text = DeviceInterface.Instance.GetModel();
            txtDevicePhoneVersion.text = DeviceInterface.Instance.GetVersion();
            txtVersion.text = DeviceInterface.Instance.GetAppVersion();
            UpdateNearbyCount();
        }

        void UpdateNearbyCount()
        {
            // Players and objects are shown as one sum: for example, 3 players and 12 objects
            // display as 15.
            var curPlayerNum = NetworkSetting.Instance.GetAllPlayer().Count;
            var curObjectNum = NetworkSetting.Instance.GetAllObjects().Count;

            txtNetworkObjectNum.text = (curPlayerNum + curObjectNum).ToString();
        }
    }
}
