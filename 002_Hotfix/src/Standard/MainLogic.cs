/*
 * Runs as a persistent behaviour that listens for world, space, voice, permission and input
 * messages and sets up or tears down the local player's controls to match. On entering the world,
 * the Phone platform path adds joystick and navigation components, a bracelet and asynchronously
 * loaded hand models. Mobile, Pad, AR and PC instead load the main UI panel, whose load callback
 * adds those components. Every entry also creates a kinematic trigger capsule, which Update keeps
 * at the player's feet. Voice starts with the microphone off once guides complete or a space
 * finishes loading, and permission prompts and results feed back through StartVoice messages.
 */
using System;
using System.Collections;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Friend;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.Avatar;
using Baidu.Meta.MCK.UI;
using System.Collections.Generic;
using Baidu.Meta.MCK.NavMap;
using Baidu.VR;
using Baidu.VR.Zion;
using Baidu.APPFramework;
using Baidu.APPFramework.InputSDK;
using UnityEngine.XR;
using Baidu.APPFramework.Native;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Settings;
using Hotfix.Standard.UI;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.Loading;
using Player = Baidu.VR.Player;
using UIManager = Baidu.Meta.MCK.UI.UIManager;

namespace Hotfix.Standard
{
    class MainLogic : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        /// <summary>
        /// Set by OnEnterWorld and cleared by OnLeaveWorld; Update handles controller buttons on
        /// the Phone path only while this is true.
        /// </summary>
        private bool inWorld = false;
        private GameObject mainUIObject = null;
        private GameObject playerColliderObj = null;
        private PlayerJoystickController playerJoystickController = null;
        private PlayerNaviController playerNaviController = null;
        /// <summary>
        /// Holds a voice ban that arrived before the status bar existed. InitMainUIPhone passes it
        /// to the StatusBar once the panel loads, then clears it.
        /// </summary>
        private bool needMuteMic = false;
        private GameObject StatusBar = null;
        private GameObject violationNoticeObject = null;
        /// <summary>
        /// Kept in a field because the notice window loads asynchronously; the load callback reads
        /// whatever count is stored when it completes.
        /// </summary>
        private long violationCount;
        /// <summary>
        /// While true, OnEnterWorld skips building the main UI and DelayEnterSpaceInit skips
        /// InitVoice. OnAllGuideComplete and OnLeaveWorld clear it.
        /// </summary>
        public static bool waitInitMainUI = false;

        private GameObject _bracelet;
        private GameObject _leftHand;
        private GameObject _rightHand;

        /// <summary>
        /// Both stay -1 until the left-hand model finishes loading in OnEnterWorld; its callback
        /// then sets both to that model's layer.
        /// </summary>
        private int oriHandLayer = -1;
        private int curHandLayer = -1;
        /// <summary>
        /// Saved on the move away from the VR hand only, so further non-VR-hand messages keep the
        /// state from before the first one.
        /// </summary>
        private bool oriShotcutWorking = ShortcutKeysManager.IsWorking;
        /// <summary>
        /// Starts true, so the first non-VR-hand message counts as a move away and saves the
        /// shortcut state.
        /// </summary>
        private bool onVRHand = true;

        /// <summary>
        /// Looked up on every access. The null-conditional yields null when the motion controller
        /// has no hand of that type.
        /// </summary>
        Transform VRLeftHand => Singleton2<MotionController>.Instance.GetHand(Teleport.GazeType.LeftHand)?.transform;
        Transform VRRightHand => Singleton2<MotionController>.Instance.GetHand(Teleport.GazeType.RightHand)?.transform;
        /// <summary>
        /// Per-child original layers, filled by Utils.SetGameObjectLayer. They are null whenever
        /// the hands sit on their original layer.
        /// </summary>
        Dictionary<GameObject, int> oriVRLeftHandLayers = null;
        Dictionary<GameObject, int> oriVRRightHandLayers = null;

        /// <summary>
        /// Reads the left hand's layer, falls back to the right hand, and returns -1 when neither
        /// exists. Writes go through SetVRHandlayer.
        /// </summary>
        public int VRHandLayer
        {
            get
            {
                var hand = VRLeftHand;
                if (hand == null) hand = VRRightHand;
                if (hand == null) return -1;
                return hand.gameObject.layer;
            }
            set
            {
                SetVRHandlayer(value);
            }
        }

        /// <summary>
        /// Returns -1 until the left-hand model has loaded.
        /// </summary>
        public int VROriHandLayer
        {
            get { return oriHandLayer; }
        }

        /// <summary>
        /// Moving to any layer other than the original records each child's layer the first time it
        /// moves, so the dictionaries keep the layers as they were before the first move away from
        /// the original. Returning to the original restores from them and drops them. Repeating the
        /// current layer does nothing.
        /// </summary>
        void SetVRHandlayer(int layer)
        {
            // A repeated layer returns here, before either hand is touched.
            if (layer == curHandLayer) return;
            curHandLayer = layer;

            var leftHand = VRLeftHand;
            var rightHand = VRRightHand;
            if (layer != oriHandLayer)
            {
                // The dictionaries are created only on the first move away. For example, with
                // original layer 5, setting 10 records the children's 5s, setting 12 reuses the
                // same dictionaries, and setting 5 restores the 5s.
                if (oriVRLeftHandLayers == null || oriVRRightHandLayers == null)
                {
                    oriVRLeftHandLayers = new Dictionary<GameObject, int>();
                    oriVRRightHandLayers = new Dictionary<GameObject, int>();
                }
                if (leftHand != null) Utils.SetGameObjectLayer(leftHand.gameObject, layer, oriVRLeftHandLayers);
                if (rightHand != null) Utils.SetGameObjectLayer(rightHand.gameObject, layer, oriVRRightHandLayers);
            }
            else
            {
                if (leftHand != null) Utils.RecoverGameObjectLayer(leftHand.gameObject, oriVRLeftHandLayers);
                if (rightHand != null) Utils.RecoverGameObjectLayer(rightHand.gameObject, oriVRRightHandLayers);
                // Cleared after the restore so the next move away starts a fresh record.
                oriVRLeftHandLayers = null;
                oriVRRightHandLayers = null;
            }
        }

        public override void Awake()
        {
            // Kept across scene loads, so the listeners registered below stay active until
            // OnDestroy.
            DontDestroyOnLoad(gameObject);
            MessageDispatcher.AddListener($"{MetaCoreMessageType.OnBigWorldFirstTimeLoadFinished}", OnBigWorldFirstTimeLoadFinished, true);
            MessageDispatcher.AddListener($"{MetaCoreMessageType.NewCoreEvent}", OnCoreEvent);
            MessageDispatcher.AddListener($"{MetaCoreMessageType.NewInternalCoreEvent}", OnInternalCoreEvent);
            MessageDispatcher.AddListener($"{MetaCoreMessageType.VoiceUserBan}", OnVoiceUserBan);
            MessageDispatcher.AddListener(BDMessageType.SwitchMicrophone, OnSwitchMic);
            MessageDispatcher.AddListener($"{PermissionMessageType.NewPermissionResult}", OnPermissionResult, true);
            MessageDispatcher.AddListener($"{MetaCoreMessageType.ControlPlayerCollider}", OnControlPlayerCollider, true);
            MessageDispatcher.AddListener($"{MotionControllerMessageType.OnVRHandLayerChanged}", OnVRHandLayerChanged, true);
            // The guide-complete listener exists only on Mobile and PC builds; OnDestroy removes
            // it under the same condition.
            if (DllMain.IsMobile || DllMain.IsPC)
            {
                MessageDispatcher.AddListener(BDMessageType.AllGuideComplete, OnAllGuideComplete);
            }
        }

        public override void Start()
        {
            // Runs once at Start and expects the Head/Canvas child to exist. SetPlayerCanvans
            // dereferences the Find result without a null check.
            SetPlayerCanvans();
        }

        public override void OnDestroy()
        {
            // Calls OnLeaveWorld first so the objects created for the world are destroyed. The
            // removals below mirror Awake's registrations, including the true flag on the same
            // listeners.
            OnLeaveWorld();
            MessageDispatcher.RemoveListener($"{MetaCoreMessageType.NewCoreEvent}", OnCoreEvent);
            MessageDispatcher.RemoveListener($"{MetaCoreMessageType.NewInternalCoreEvent}", OnInternalCoreEvent);
            MessageDispatcher.RemoveListener($"{MetaCoreMessageType.VoiceUserBan}", OnVoiceUserBan);
            MessageDispatcher.RemoveListener(BDMessageType.SwitchMicrophone, OnSwitchMic);
            if (DllMain.IsMobile || DllMain.IsPC)
            {
                MessageDispatcher.RemoveListener(BDMessageType.AllGuideComplete, OnAllGuideComplete);
            }
            MessageDispatcher.RemoveListener($"{PermissionMessageType.NewPermissionResult}", OnPermissionResult, true);
            MessageDispatcher.RemoveListener($"{MetaCoreMessageType.ControlPlayerCollider}", OnControlPlayerCollider, true);
            MessageDispatcher.RemoveListener($"{MetaCoreMessageType.OnBigWorldFirstTimeLoadFinished}", OnBigWorldFirstTimeLoadFinished, true);
            MessageDispatcher.RemoveListener($"{MotionControllerMessageType.OnVRHandLayerChanged}", OnVRHandLayerChanged, true);
        }

        private void OnControlPlayerCollider(IMessage rMessage)
        {
            // The payload must be a bool; any other type makes the cast throw.
            bool isActice = (bool)rMessage.Data;
            PlayerColliderOpen(isActice);
        }

        private void OnBigWorldFirstTimeLoadFinished(IMessage rMessage)
        {
            // Outside the Phone path, the first big-world load forces guide completion if it has
            // not happened yet. OnAllGuideComplete guards itself, so this runs its setup at most
            // once.
            if (DllMain.curPlatform != PlatformPath.Phone)
            {
                if (!allGuideCompleted)
                {
                    OnAllGuideComplete(null);
                }

                 // After half a second, asks the player's joystick controller, if one exists, to
                 // correct the player position.
                 Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(
                    0.5f,
                    () => 
                    {
                        var scp = Player.Instance.GetComponent<PlayerJoystickController>();
                        if(scp!=null)
                        {
                            scp.FixPlayerPosition();
                        }
                    }
                    );
            }

            // On every platform, one second after the first load, marks activation finished and
            // runs DllMain.ProcFlutterSet.
            Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(
                1f,
                () => 
                {
                    DllMain.applyActiveFinished = true;
                    DllMain.ProcFlutterSet();
                }
                );
        }

        private void OnVRHandLayerChanged(IMessage rMessage)
        {
            // The payload must be a bool: true means the VR hand is active, false means it is not.
            var isVRHand = (bool)rMessage.Data;
            if(!isVRHand)
            {
                // Example: if IsWorking is false and two false messages arrive, the first saves
                // false and forces shortcuts on, and the second keeps the saved false. A later
                // true message restores false.
                if (onVRHand) oriShotcutWorking = ShortcutKeysManager.IsWorking;
                ShortcutKeysManager.SetIsWorking(true);
            }
            else
            {
                ShortcutKeysManager.SetIsWorking(oriShotcutWorking);
            }
            onVRHand = isVRHand;
        }

        /// <summary>
        /// Static, and nothing in this class resets it. OnEnterWorld also sets it when it builds
        /// the UI immediately, so later guide-complete messages do nothing.
        /// </summary>
        public static bool allGuideCompleted = false;
        private void OnAllGuideComplete(IMessage rMessage)
        {
            // The guard makes the UI build and InitVoice run only on the first completion.
            if (allGuideCompleted) return;
            allGuideCompleted = true;
            waitInitMainUI = false;
            if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad
                || DllMain.curPlatform == PlatformPath.AR || DllMain.curPlatform == PlatformPath.PC)
            {
                InitMainUIPhone();
            }
            InitVoice();
        }

        private void OnCoreEvent(IMessage rMessage)
        {
            // Matches the event type string against the enum names' text. Types that match none of
            // the four are ignored.
            var coreEvent = (CoreEvent)rMessage.Data;
            if (coreEvent.type == $"{MetaCoreMessageType.EnterWorld}")
            {
                OnEnterWorld();
            }
            else if (coreEvent.type == $"{MetaCoreMessageType.LeaveWorld}")
            {
                OnLeaveWorld();
            }
            else if (coreEvent.type == $"{MetaCoreMessageType.EnterSpace}")
            {
                OnEnterSpace();
            }
            else if (coreEvent.type == $"{MetaCoreMessageType.LeaveSpace}")
            {
                OnLeaveSpace();
            }
        }

        private void OnEnterWorld()
        {
            // The Phone path builds controller-based input on the player object. Components added
            // here are destroyed again by OnLeaveWorld.
            if (DllMain.curPlatform == PlatformPath.Phone)
            {
                // 禁用默认示能
                Player.Instance.leftHand?.gameObject?.GetComponentInChildren<AllowTeleportWhileAttachedToHand>()?.gameObject.SetActive(false);
                Player.Instance.rightHand?.gameObject?.GetComponentInChildren<AllowTeleportWhileAttachedToHand>()?.gameObject.SetActive(false);

                Singleton2<PlayerUI>.Instance.SetShellConutActive(true);

                // Utils.JoyCtrl is assigned before the ClientManager compatibility call, and the
                // physical joystick becomes the controller's move input.
                playerJoystickController = Player.Instance.gameObject.AddComponent<PlayerJoystickController>();
                Utils.JoyCtrl = playerJoystickController;
                ClientManager.InitCompatibilityPlayerJoystickController();
                // 使用物理摇杆
                VrPhysicalJoystick PhysicalJoystick = Player.Instance.gameObject.AddComponent<VrPhysicalJoystick>();
                playerJoystickController.moveJoystick = PhysicalJoystick;
                playerNaviController = Player.Instance.gameObject.AddComponent<PlayerNaviController>();
                playerNaviController.customResource = false;
                ClientManager.InitCompatibilityPlayerNaviController();

                // Runs after the hand setup above, as its summary requires.
                _iniEventCamDistance();

                // 加载腕隐部分
                if (_bracelet == null)
                {
                    // 加载腕隐
                    IMainUIService mainUIService = ServiceManager.Get<IMainUIService>();
                    // The bracelet is parented to the left controller hand. OnLeaveWorld does not
                    // destroy it, so later entries skip this load.
                    mainUIService.ShowVRBracelet(bracelet =>
                    {
                        bracelet.name = "Bracelet";
                        var hand = Singleton2<MotionController>.Instance.GetHand(Teleport.GazeType.LeftHand).transform;
                        bracelet.transform.SetParent(hand);
                        bracelet.SetActive(true);
                        _bracelet = bracelet;
                    });
                }

                // 加载左手
                if (_leftHand == null)
                {
                    // Loads asynchronously, and the hand-layer fields are set only in this
                    // callback. Until it completes, VROriHandLayer reads -1.
                    InternalAddressable.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("VR_LeftHand.prefab"), null, false).Completed += (i) =>
                    {
                        var lhand = i.Result;
                        lhand.name = "LeftHand";
                        var hand = Singleton2<MotionController>.Instance.GetHand(Teleport.GazeType.LeftHand).transform;
                        // Activates the controller hand, then gives the model a zero local pose so
                        // it sits exactly on the controller.
                        hand.gameObject.SetActive(true);
                        lhand.transform.SetParent(hand);
                        lhand.transform.localPosition= Vector3.zero;
                        lhand.transform.localRotation = Quaternion.identity;
                        lhand.SetActive(true);
                        _leftHand = lhand;
                        oriHandLayer = _leftHand.layer;
                        curHandLayer = _leftHand.layer;
                    };
                }

                // 加载右手
                if (_rightHand == null)
                {
                    // Same load for the right hand, except that it leaves the layer fields alone;
                    // only the left model defines the original layer.
                    InternalAddressable.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("VR_RightHand.prefab"), null, false).Completed += (i) =>
                    {
                        var rhand = i.Result;
                        rhand.name = "RightHand";
                        var hand = Singleton2<MotionController>.Instance.GetHand(Teleport.GazeType.RightHand).transform;
                        hand.gameObject.SetActive(true);
                        rhand.transform.SetParent(hand);
                        rhand.transform.localPosition= Vector3.zero;
                        rhand.transform.localRotation= Quaternion.identity;
                        rhand.SetActive(true);
                        _rightHand = rhand;
                    };
                }
            }
            else if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad
                || DllMain.curPlatform == PlatformPath.AR || DllMain.curPlatform == PlatformPath.PC)
            {
                // Mobile, Pad, AR and PC switch the input mode and lift the tracking transform to
                // head height.
                PlayerSetting.inputMode(true);
                //临时方案，AR眼睛缩放问题
                Player.Instance.trackingInterliningTransform.localPosition = new Vector3(0, PLAYER_HEAD_HEIGHT, 0);
                // Without a pending guide, builds the UI now and marks guides complete, so a later
                // guide-complete message cannot build it a second time.
                if (!waitInitMainUI) // 手机端等首次新手引导结束后再加载
                {
                    InitMainUIPhone();
                    allGuideCompleted = true;
                }
            }

            // From here on, Update handles controller buttons on the Phone path.
            inWorld = true;

            // 初始化角色碰撞体
            var playerGameObject = Player.Instance.gameObject;
            // A new collider object is created on every entry; OnLeaveWorld destroys it.
            playerColliderObj = new GameObject("PlayerCollider");
            playerColliderObj.layer = 28; // Player
            playerColliderObj.tag = "SelfPlayer";
            playerColliderObj.transform.parent = playerGameObject.transform;
            // The object is placed at the feet before its collider is added, so the capsule starts
            // in the right place.
            UpdatePlayerColliderPos();
            var collider = playerColliderObj.AddComponent<CapsuleCollider>();
            // A 1.6 height centred at 0.8 makes the capsule span from the feet up to 1.6 above
            // them.
            collider.height = PLAYER_HEAD_HEIGHT;
            collider.center = new Vector3(0, 0.8f, 0);
            collider.isTrigger = true;
            // A kinematic rigidbody without gravity lets the trigger report contacts without
            // physics moving the player.
            var rigidbody = playerColliderObj.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
            // During loading, the collider and the Phone move joystick are switched off until a
            // ControlPlayerCollider message turns them back on.
            if (ILoadingService.Service.IsLoading)
            {
                PlayerColliderOpen(false);
            }
        }

        /// <summary>
        /// Also the height used for the tracking transform on the Mobile, Pad, AR and PC path.
        /// </summary>
        private const float PLAYER_HEAD_HEIGHT = 1.6f;

        private void InitMainUIPhone()
        {
            // Any existing panel is destroyed first, so a rebuild replaces it rather than stacking
            // a second one.
            if (mainUIObject != null)
            {
                GameObject.Destroy(mainUIObject);
                mainUIObject = null;
            }
            InternalAddressable.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/MainUIPanel.prefab"), null, false).Completed += (obj) =>
            {
                mainUIObject = obj.Result;
                Singleton2<UIManager>.Instance.Open(mainUIObject);
                StatusBar = mainUIObject.transform.Find("Self-adaption/StatusBar")?.gameObject;
                // Tries the nested path first, then the root child. If neither exists, .gameObject
                // throws and the rest of the callback is skipped.
                if (StatusBar == null) StatusBar = mainUIObject.transform.Find("StatusBar").gameObject;

                // The controllers are added only once the panel has loaded. Only Mobile and Pad
                // take the panel's on-screen Joystick; AR and PC leave moveJoystick unset.
                playerJoystickController = Player.Instance.gameObject.AddComponent<PlayerJoystickController>();
                Utils.JoyCtrl = playerJoystickController;
                ClientManager.InitCompatibilityPlayerJoystickController();
                if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad)
                {
                    var joystick = mainUIObject.GetComponentInChildren<Joystick>();
                    playerJoystickController.moveJoystick = joystick;
                }

                playerNaviController = Player.Instance.gameObject.AddComponent<PlayerNaviController>();
                playerNaviController.customResource = false;
                ClientManager.InitCompatibilityPlayerNaviController();
                // Applies a ban that arrived before the status bar existed, then clears the flag
                // even when no StatusBar was found.
                if (needMuteMic)
                {
                    if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad
                        || DllMain.curPlatform == PlatformPath.AR || DllMain.curPlatform == PlatformPath.PC)
                    {
                        if (StatusBar)
                        {
                            StatusBar.GetComponent<StatusBar>().needMuteMic = true;
                        }
                    }
                    needMuteMic = false;
                }

                // Sets the opened flag and sends MainUIPanelOpened after every successful panel
                // load.
                DllMain.mainUIPanelOpened = true;
                MessageDispatcher.SendMessage("MainUIPanelOpened", 0); // 旧流程，主要是处理活动中下线挂账后，也需要恢复成主界面背包状态的情况
            };
        }

        private void InitVoice()
        {
            PlayerPrefs.SetInt("Brtc", 1); //Application.Version就不起作用了
            int firstBRTC = PlayerPrefs.GetInt("Brtc", 0);
            if (firstBRTC == 0 && DllMain.curPlatform != PlatformPath.Phone)
            {
                PlayerPrefs.SetInt("Brtc", 1);
                InternalAddressable.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab"), null, false).Completed += OnRetainingLoadComplete;
            }
            else
            {
                // Starts voice with the speaker on and the mic off. On VR without audio permission
                // it also loads the permission panel.
                StartVoice startVoice = new StartVoice();
                startVoice.enableMic = false;
                startVoice.enableSpeaker = true;
                MessageDispatcher.SendMessageData($"{MetaCoreMessageType.StartVoice}", startVoice);
                if (!Singleton2<DeviceInterface>.Instance.HasUserAuthorizedPermission(PermissionType.Audio))
                {
                    // 没有权限，在首页时弹权限弹窗
                    if (DllMain.curPlatform == PlatformPath.VR)
                    {
                        InternalAddressable.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/RequestPermissionPanelVR.prefab"), null, false).Completed += OnPermissionPanelLoaded;
                    }
                }
            }

            // Independently of the branch above, StartXiaodu runs only when audio permission is
            // already granted.
            if (Singleton2<DeviceInterface>.Instance.HasUserAuthorizedPermission(PermissionType.Audio))
            {
                Singleton2<VoiceCheck>.Instance.StartXiaodu();
            }
        }

        private void OnLeaveWorld()
        {
            // Also called from OnDestroy, so each step checks for null and clears the field, which
            // makes repeat calls harmless. The bracelet and hand models are kept.
            inWorld = false;
            waitInitMainUI = false;
            if (mainUIObject != null)
            {
                GameObject.Destroy(mainUIObject);
                mainUIObject = null;
            }
            if (playerColliderObj != null)
            {
                GameObject.Destroy(playerColliderObj);
                playerColliderObj = null;
            }
            if (playerJoystickController != null)
            {
                // Destroy is given the component itself, so only the component is removed and the
                // player object stays.
                GameObject.Destroy(playerJoystickController);
                playerJoystickController = null;
            }
            if (playerNaviController != null)
            {
                GameObject.Destroy(playerNaviController);
                playerNaviController = null;
            }
        }

        private void OnEnterSpace()
        {
            // The coroutine runs on the App singleton instead of on this behaviour.
            SingletonDontDestroy<App>.Instance.StartCoroutine(DelayEnterSpaceInit());
        }

        private IEnumerator DelayEnterSpaceInit()
        {

            // Polls once per frame until loading ends, so the controllers and voice start only
            // after the space has loaded.
            while (ILoadingService.Service.IsLoading)
                yield return null;

            InitController();

            if (!waitInitMainUI)
            {
                InitVoice();
            }
        }

        private void InitController()
        {
            // Applies only off VR. An internal space gets Once move mode and wall sliding; any
            // other space gets Continuous. The camera's RotLerp follows the same flag.
            if(!DllMain.IsVR)
            {
                bool isInternal = DllMain.IsInternalSpace;
                var playctrl = Player.Instance.GetComponent<PlayerJoystickController>();
                if (playctrl != null)
                {
                    PlayerJoystickControllerAdaptor adptor = playctrl.GetComponent<PlayerJoystickControllerAdaptor>();
                    // The adaptor is added only if missing, so entering several spaces reuses one
                    // instance.
                    if(adptor == null) adptor = playctrl.gameObject.AddComponent<PlayerJoystickControllerAdaptor>();
                    adptor.CurMoveMode = isInternal ? PlayerJoystickControllerAdaptor.MoveMode.Once : PlayerJoystickControllerAdaptor.MoveMode.Continuous;
                    playctrl.CanAlongWall = isInternal;
                }

                var ctrl = Player.Instance.GetComponent<PlayerThirdCamera>();
                if (ctrl != null)
                {
                    ctrl.RotLerp = isInternal;
                }
            }

        }

        private void OnPermissionPanelLoaded(AsyncOperationHandle<GameObject> obj)
        {
            var go = obj.Result;
            RequestPermissionPanelVR panelVR = go.GetComponent<RequestPermissionPanelVR>();
            // Choosing the panel's action requests audio permission; the answer comes back through
            // OnPermissionResult.
            panelVR.SetPermissionType(PermissionType.Audio, () =>
            {
                PermissionType[] permissionTypes = new PermissionType[]
                {
                    PermissionType.Audio
                };
                Singleton2<DeviceInterface>.Instance.RequestPemission(permissionTypes);
            });
            Singleton2<UIManager>.Instance.Open(go);
        }

        private void OnRetainingLoadComplete(AsyncOperationHandle<GameObject> obj)
        {
            var go = obj.Result;
            CommonRemindWindow window = go.GetComponent<CommonRemindWindow>();
            window.Init(Lang.Instance.FormatString("permission_title"), "为保证您正常体验，特向您申请以下权限，申请后可于系统设置关闭授权。\n\n麦克风：用于即时的语音交流和唤起语音智能助手", RemindWindowType.Confirm, Lang.Instance.FormatString("cancel"), "继续", RemindWindowColor.Dark);
            Singleton2<UIManager>.Instance.Open(go);
            // On confirm, closes the window. If audio is granted it starts voice with the mic off
            // and runs StartXiaodu; otherwise it requests permission and OnPermissionResult
            // continues the flow.
            window.onConfirmClick.AddListener(() =>
            {
                Singleton2<UIManager>.Instance.Close(go);
                if (Singleton2<DeviceInterface>.Instance.HasUserAuthorizedPermission(PermissionType.Audio))
                {
                    StartVoice startVoice = new StartVoice();
                    startVoice.enableMic = false;
                    startVoice.enableSpeaker = true;
                    MessageDispatcher.SendMessageData($"{MetaCoreMessageType.StartVoice}", startVoice);
                    Singleton2<VoiceCheck>.Instance.StartXiaodu();
                }
                else
                {
                    PermissionType[] permissionTypes = new PermissionType[]
                    {
                        PermissionType.Audio
                    };
                    Singleton2<DeviceInterface>.Instance.RequestPemission(permissionTypes);
                }
            });
            // On cancel, disables the microphone and still starts voice speaker-only.
            window.onCancelClick.AddListener(() =>
            {
                Singleton2<UIManager>.Instance.Close(go);
                RtcClient.Instance.SetMicrophoneEnable(false);
                StartVoice startVoice = new StartVoice();
                startVoice.enableMic = false;
                startVoice.enableSpeaker = true;
                MessageDispatcher.SendMessageData($"{MetaCoreMessageType.StartVoice}", startVoice);
            });
        }

        public void OnPermissionResult(IMessage rMessage)
        {
            PermissionResultData data = (PermissionResultData)rMessage.Data;
            // Any audio result, granted or denied, starts voice with the mic off; StartXiaodu runs
            // only on success.
            if (data.permissionType == PermissionType.Audio)
            {
                StartVoice startVoice = new StartVoice();
                startVoice.enableMic = false;
                startVoice.enableSpeaker = true;
                MessageDispatcher.SendMessageData($"{MetaCoreMessageType.StartVoice}", startVoice);
                if (data.success)
                {
                    Singleton2<VoiceCheck>.Instance.StartXiaodu();
                }
            }
        }

        private void OnLeaveSpace()
        {
            // Leaving a space ends voice; it starts again through DelayEnterSpaceInit on the next
            // space.
            MessageDispatcher.SendMessage($"{MetaCoreMessageType.EndVoice}", 0);
        }

        private void OnSceneLoaded()
        {
            // 解决常暗场景传送后，左手激光未隐藏问题
            if (MoveTeleport.instance != null)
            {
                // Deactivates the teleport object, if present, after a scene load on Mobile, Pad,
                // AR and PC.
                MoveTeleport.instance.gameObject.SetActive(false);
            }
        }

        public override void Update()
        {
            // On the Phone path in the world, A or X sends activateMenu, and releasing either
            // stick direction toggles walk and run.
            if (inWorld && DllMain.curPlatform == PlatformPath.Phone)
            {
                // A(OculusTouch_Button_A)、X(OculusTouch_Button_X)打开菜单
                if (Player.Instance.leftHand != null)
                {
                    if (Singleton2<MotionController>.Instance.GetButtonDown(KeyEnums.OculusTouch_Button_A) ||
                        Singleton2<MotionController>.Instance.GetButtonDown(KeyEnums.OculusTouch_Button_X))
                    {
                        MessageDispatcher.SendMessage("activateMenu", 0);
                    }
                }

                // 左右摇杆 步行跑步
                if ((Player.Instance.leftHand != null && Singleton2<MotionController>.Instance.GetButtonUp(KeyEnums.Axis2DDown)) ||
                    (Player.Instance.rightHand != null && Singleton2<MotionController>.Instance.GetButtonUp(KeyEnums.Axis2DRightDown)))
                {
                    AvatarUtil.SelfAvatar.SwitchWalkRun();
                }
            }

            // Runs every frame on every platform; it does nothing when no collider object exists.
            UpdatePlayerColliderPos();
            if (DllMain.curPlatform == PlatformPath.Phone)
                HideStickWhenArmDown();
        }

        void HideStickWhenArmDown()
        {
        }

        private MeshRenderer _controllerVisibleL = null;
        private MeshRenderer _controllerVisibleR = null;
        /// <summary>
        /// Fetched lazily and cached. The check relies on Unity's bool conversion, so a destroyed
        /// controller counts as absent.
        /// </summary>
        private MeshRenderer controllerVisibleL
        {
            get
            {
                if (_controllerVisibleL == null && leftController)
                    _controllerVisibleL = leftController.GetComponent<MeshRenderer>();
                return _controllerVisibleL;
            }
        }

        private MeshRenderer controllerVisibleR
        {
            get
            {
                if (_controllerVisibleR == null && rightController)
                    _controllerVisibleR = rightController.GetComponent<MeshRenderer>();
                return _controllerVisibleR;
            }
        }

        private Transform _leftController = null;
        private void SetNeoL(Transform tr, string parentPath)
        {
        }

        private Transform _rightController = null;
        private void SetNeoR(Transform tr, string parentPath)
        {
            // Searches depth first and keeps the last child whose name contains "Neo". For
            // example, with two matches, the one visited later wins.
            foreach (Transform child in tr)
            {
                if (child.name.Contains("Neo"))
                {
                    _rightController = child;
                }
                SetNeoR(child, parentPath + "/" + child.name);
            }
        }

        /// <summary>
        /// Tries the fixed path first, then the search. A miss leaves the field null, so both are
        /// retried on the next access.
        /// </summary>
        private Transform leftController
        {
            get
            {
                if (Player.Instance.leftHand != null && _leftController == null)
                    _leftController = Player.Instance.leftHand.transform.Find("PvrHandLoaderLeft_LeftHand/PvrController0/controller/Neo3_L(Clone)");
                if (Player.Instance.leftHand != null && _leftController == null)
                    SetNeoL(Player.Instance.leftHand.transform, "LeftHand");
                return _leftController;
            }
        }

        private Transform rightController
        {
            get
            {
                if (Player.Instance.rightHand != null && _rightController == null)
                    _rightController = Player.Instance.rightHand.transform.Find("PvrHandLoaderRight_RightHand/PvrController1/controller/Neo3_L(Clone)");
                if (Player.Instance.rightHand != null && _rightController == null)
                    SetNeoR(Player.Instance.rightHand.transform, "RightHand");
                return _rightController;
            }
        }

        private bool TeleportLaserAutoHide()
        {
            // True only when the teleport pointer is attached to the right hand.
            if (Player.Instance.rightHand != null && MoveTeleport.instance != null && MoveTeleport.instance.PointerHand == Player.Instance.rightHand)
                return true;
            return false;
        }

        private void UpdatePlayerColliderPos()
        {
            if (playerColliderObj != null)
            {
                // Follows the player's estimated feet position, not the tracked head.
                playerColliderObj.transform.position = Player.Instance.feetPositionGuess;
            }
        }

        private void OnVoiceUserBan(IMessage rMessage)
        {
            // On Mobile, Pad, AR and PC, mutes through the status bar at once, or defers via
            // needMuteMic until the panel loads.
            if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad
                || DllMain.curPlatform == PlatformPath.AR || DllMain.curPlatform == PlatformPath.PC)
            {
                if (StatusBar)
                {
                    StatusBar.GetComponent<StatusBar>().MuteMicroPhone();
                }
                else
                {
                    needMuteMic = true;
                }
            }
        }

        private void OnSwitchMic(IMessage rMessage)
        {
            // The payload must be a bool and goes straight to the RTC microphone switch.
            var value = (bool)rMessage.Data;
            RtcClient.Instance.SetMicrophoneEnable(value);
        }

        public void OnInternalCoreEvent(IMessage rMessage)
        {
            var coreEvent = (CoreEvent)rMessage.Data;
            if (coreEvent.type == $"{MetaCoreMessageType.VoiceForbid}")
            {
                var info = (VoiceForbid)coreEvent.data;
                // On a forbid, any open notice window is closed and destroyed, then a new one is
                // loaded showing the stored count.
                if (info.forbid)
                {
                    violationCount = info.num;
                    if (violationNoticeObject != null)
                    {
                        Singleton2<UIManager>.Instance.Close(violationNoticeObject);
                        GameObject.Destroy(violationNoticeObject);
                    }
                    InternalAddressable.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ViolationNoticeWindow.prefab"), null, false).Completed += (obj) =>
                    {
                        violationNoticeObject = obj.Result;
                        // The close callback reads the field when it is invoked, so it acts on
                        // whatever window the field holds at that point.
                        violationNoticeObject.GetComponent<ViolationNoticeWindow>().closeNotice = () =>
                        {
                            Singleton2<UIManager>.Instance.Close(violationNoticeObject);
                            GameObject.Destroy(violationNoticeObject);
                        };
                        violationNoticeObject.GetComponent<ViolationNoticeWindow>().SetUIContent(violationCount);
                        Singleton2<UIManager>.Instance.Open(violationNoticeObject);
                    };
                }

                if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad
                    || DllMain.curPlatform == PlatformPath.AR || DllMain.curPlatform == PlatformPath.PC)
                {
                    // The mute countdown starts even when forbid is false, as long as the status
                    // bar exists.
                    if (StatusBar)
                    {
                        StatusBar.GetComponent<StatusBar>().StartMuteCountDown(info.countdown);
                    }
                }
            }
            else if (coreEvent.type == $"{MetaCoreMessageType.SceneLoaded}")
            {
                if (DllMain.curPlatform == PlatformPath.Mobile || DllMain.curPlatform == PlatformPath.Pad
                    || DllMain.curPlatform == PlatformPath.AR || DllMain.curPlatform == PlatformPath.PC)
                {
                    OnSceneLoaded();
                }
            }
        }

        /// <summary>
        /// 初始化事件交互相机距离（要放在右手柄创建后）
        /// </summary>
        private void _iniEventCamDistance()
        {
            Camera LeftCam = Player.Instance.leftHand?.gameObject?.GetComponentInChildren<ControllerLaserPointer>()?.eventCamera;
            Camera RightCam = Player.Instance.rightHand?.gameObject?.GetComponentInChildren<ControllerLaserPointer>()?.eventCamera;
            if (LeftCam != null)
            {
                // The left event camera ignores anything nearer than 0.75, while the right one
                // keeps a 0.01 near plane.
                LeftCam.nearClipPlane = 0.75f;
            }
            if (RightCam != null)
            {
                RightCam.nearClipPlane = 0.01f;
            }
        }

        private void SetPlayerCanvans()
        {
            Transform canvas = Player.Instance.transform.Find("Interlining/Head/Canvas");
            // Moves the head canvas under the tracking transform, so it follows that transform's
            // offset.
            canvas.transform.parent = Player.Instance.trackingInterliningTransform;
        }

        public void PlayerColliderOpen(bool isopen)
        {
            if (playerColliderObj != null)
            {
                playerColliderObj.SetActive(isopen);
            }

            // The move joystick is toggled only on the Phone path and only when a controller and
            // joystick exist.
            if (DllMain.curPlatform == PlatformPath.Phone && playerJoystickController != null && playerJoystickController.moveJoystick != null)
            {
                playerJoystickController.moveJoystick.enabled = isopen;
            }
        }
    }
}
