using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Baidu.APPFramework;
using Baidu.APPFramework.Native;
using Baidu.Meta.MCK.Loading;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using com.ootii.Messages;
using UnityEngine;
using Xunit;
using DllMain = Hotfix.DllMain;
using Object = UnityEngine.Object;
using static Tests.App.MainLogicShellKit;

namespace Tests.App
{
    /// <summary>The helpers of these job tests.</summary>
    internal static class MainLogicShellKit
    {
        /// <summary>Records the messages of one type while in scope.</summary>
        public sealed class Heard : IDisposable
        {
            private readonly string type;
            private readonly MessageHandler handler;
            public List<IMessage> Messages { get; } = new List<IMessage>();

            public Heard(string type)
            {
                this.type = type;
                handler = m => Messages.Add(m);
                MessageDispatcher.AddListener(type, handler);
            }

            public void Dispose() => MessageDispatcher.RemoveListener(type, handler);
        }

        public static class Layer
        {
            private static Type Type(string name) => typeof(DllMain).Assembly.GetType(name, true);

            /// <summary>Sets a static field of a layer class that the tests cannot name (internal classes).</summary>
            public static void SetStatic(string type, string field, object value) =>
                Type(type).GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

            /// <summary>A placeholder object hosting the named layer behaviour, as a scene or prefab of the app holds it.</summary>
            public static XRBehaviourHost Host(string className, string asset = null)
            {
                GameObject go = Object.Instantiate(Resources.Load<GameObject>(asset ?? className));
                go.name = asset ?? className;
                var host = go.AddComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>();
                host.scriptClassName = className;
                EngineLoop.RunFrame(); // the host creates the named class on its first frame, as the app's scene objects do
                return new XRBehaviourHost(host);
            }
        }

        /// <summary>Keeps the loading screen's state; Dispose puts it back (open with its mode and extra, or closed).</summary>
        public sealed class LoadingState : IDisposable
        {
            private readonly LoadingService service = (LoadingService)ILoadingService.Service;
            private readonly bool open;
            private readonly LoadingMode mode;
            private readonly OpenExtra extra;

            public LoadingState()
            {
                open = service.IsLoading;
                mode = service.Mode;
                extra = service.Extra;
            }

            public void Dispose()
            {
                if (open) service.Open(mode, 0, 100, extra); else service.Close();
            }
        }

        public sealed class XRBehaviourHost
        {
            public Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity Unity { get; }
            public XRBehaviourHost(Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity unity) => Unity = unity;
            public GameObject Go => Unity.gameObject;
            public Transform Slot(int i) => Unity.ExtralDatas[i].parama;
        }
    }

    /// <summary>MainLogic's world events.</summary>
    [Collection("App")]
    public class MainLogicTests
    {
        private const string MainLogic = "Hotfix.Standard.MainLogic";
        private readonly AppFixture app;

        public MainLogicTests(AppFixture app)
        {
            this.app = app;
        }

        private static GameObject EnterWorld()
        {
            Layer.SetStatic(MainLogic, "waitInitMainUI", false);
            GlobalData.SendCoreEvent("EnterWorld");
            GameObject ui = null;
            Assert.True(AppFixture.RunUntil(() => (ui = AppFixture.Window("UI/MainUIPanel.prefab")) != null, 10));
            return ui;
        }

        private static void LeaveWorld()
        {
            GlobalData.SendCoreEvent("LeaveWorld");
            EngineLoop.RunFrame();
        }

        // Not Transform.Find: on the player placeholder it makes a missing child.
        private static Transform PlayerCollider()
        {
            foreach (Transform child in Baidu.VR.Player.Instance.transform)
            {
                if (child != null && child.name == "PlayerCollider") return child;
            }
            return null;
        }

        [Fact]
        public void EnterWorld_AddsAFeetTriggerThatFollowsThePlayer_LeaveWorldRemovesIt()
        {
            EnterWorld();
            Transform collider = PlayerCollider();
            Assert.NotNull(collider);
            Assert.True(collider.GetComponent<CapsuleCollider>().isTrigger);
            Assert.True(collider.GetComponent<Rigidbody>().isKinematic);

            var player = Baidu.VR.Player.Instance;
            Vector3 hmd = player.hmdTransform.position;
            player.hmdTransform.position = new Vector3(3, 1.6f, 4);
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(3, player.trackingOriginTransform.position.y, 4), collider.position);
            player.hmdTransform.position = hmd;

            LeaveWorld();
            Assert.Null(AppFixture.Window("UI/MainUIPanel.prefab"));
            Assert.True(PlayerCollider() == null);
        }

        [Fact]
        public void MainUiPanel_SetsTheFlag_SendsMainUIPanelOpened_AndBindsTheJoystick()
        {
            DllMain.mainUIPanelOpened = false;
            using var opened = new Heard("MainUIPanelOpened");
            EnterWorld();
            Assert.True(DllMain.mainUIPanelOpened);
            Assert.Single(opened.Messages);
            var joystick = Hotfix.Standard.Utils.JoyCtrl;
            Assert.Same(Baidu.VR.Player.Instance.gameObject, joystick.gameObject);

            // A second panel (the guide end) replaces the first: one main panel at a time.
            GameObject first = AppFixture.Window("UI/MainUIPanel.prefab");
            Layer.SetStatic(MainLogic, "allGuideCompleted", false);
            MessageDispatcher.SendMessage(BDMessageType.AllGuideComplete);
            Assert.True(AppFixture.RunUntil(() => first == null && AppFixture.Window("UI/MainUIPanel.prefab") != null, 10));
            Assert.Equal(2, opened.Messages.Count);
            LeaveWorld();
            // Leaving removes the joystick of the last panel. Each panel adds one and MainLogic keeps only
            // the last, so the first panel's may remain: removed here for the tests that follow.
            Assert.True(Hotfix.Standard.Utils.JoyCtrl == null);
            if (joystick != null) Object.Destroy(joystick);
        }

        [Fact]
        public void WhileTheGuideIsPending_EnterWorldOpensNoMainUi_TheGuideEndOpensIt()
        {
            Layer.SetStatic(MainLogic, "allGuideCompleted", false);
            Layer.SetStatic(MainLogic, "waitInitMainUI", true);
            GlobalData.SendCoreEvent("EnterWorld");
            EngineLoop.RunFrames(3);
            Assert.Null(AppFixture.Window("UI/MainUIPanel.prefab"));

            using var voice = new Heard("StartVoice");
            MessageDispatcher.SendMessage(BDMessageType.AllGuideComplete);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/MainUIPanel.prefab") != null, 10));
            Assert.Single(voice.Messages);

            // Once per process: a second guide end neither reopens the panel nor restarts voice.
            MessageDispatcher.SendMessage(BDMessageType.AllGuideComplete);
            Assert.Single(voice.Messages);
            LeaveWorld();
        }

        [Fact]
        public void FirstBigWorldLoad_StandsInForTheGuideEnd_ThenMarksTheStartFinishedAfterOneSecond()
        {
            Layer.SetStatic(MainLogic, "allGuideCompleted", false);
            DllMain.applyActiveFinished = false;
            using var voice = new Heard("StartVoice");
            MessageDispatcher.SendMessage("OnBigWorldFirstTimeLoadFinished");
            Assert.Single(voice.Messages);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/MainUIPanel.prefab") != null, 10));
            EngineLoop.RunFrames(40);
            Assert.False(DllMain.applyActiveFinished);
            Assert.True(AppFixture.RunUntil(() => DllMain.applyActiveFinished, 20));
            LeaveWorld();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EnterSpace_WaitsForTheLoading_ThenStartsVoiceMicOff_AndXiaoduOnlyWithAudioPermission(bool granted)
        {
            var device = Singleton2<DeviceInterface>.Instance;
            var xiaodu = Singleton2<VoiceCheck>.Instance;
            xiaodu.CloseXiaoDu();
            if (granted) device.Granted.Add(PermissionType.Audio);
            Layer.SetStatic(MainLogic, "waitInitMainUI", false);
            using var voice = new Heard("StartVoice");
            using var loading = new LoadingState();
            ILoadingService.Service.Open(LoadingMode.SceneSwitch, 0, 100);
            try
            {
                GlobalData.SendCoreEvent("EnterSpace");
                EngineLoop.RunFrames(5);
                Assert.Empty(voice.Messages);
                ILoadingService.Service.Close();
                Assert.True(AppFixture.RunUntil(() => voice.Messages.Count > 0, 5));
                Assert.All(voice.Messages.Select(m => (StartVoice)m.Data), start => Assert.Equal((false, true), (start.enableMic, start.enableSpeaker)));
                Assert.Equal(granted, xiaodu.Listening);
            }
            finally
            {
                device.Granted.Remove(PermissionType.Audio);
                xiaodu.CloseXiaoDu();
            }
        }

        [Theory]
        [InlineData(true, Baidu.Meta.MCK.MetaEntrance.PlayerJoystickControllerAdaptor.MoveMode.Once)]
        [InlineData(false, Baidu.Meta.MCK.MetaEntrance.PlayerJoystickControllerAdaptor.MoveMode.Continuous)]
        public void EnterSpace_MovesStepwiseAlongWallsInInternalSpaces_ContinuouslyElsewhere(bool isInternal, Baidu.Meta.MCK.MetaEntrance.PlayerJoystickControllerAdaptor.MoveMode mode)
        {
            var player = Baidu.VR.Player.Instance;
            Space space = GlobalData.Instance.CurSpace;
            GlobalData.Instance.CurSpace = new Space { isInternal = isInternal };
            using var loading = new LoadingState();
            try
            {
                ILoadingService.Service.Open(LoadingMode.SceneSwitch, 0, 100);
                GlobalData.SendCoreEvent("EnterSpace");
                ILoadingService.Service.Close();
                EngineLoop.RunFrames(2);
                var joystick = player.GetComponent<PlayerJoystickController>();
                Assert.Equal(mode, joystick.GetComponent<Baidu.Meta.MCK.MetaEntrance.PlayerJoystickControllerAdaptor>().CurMoveMode);
                Assert.Equal(isInternal, joystick.CanAlongWall);
                Assert.Equal(isInternal, player.GetComponent<PlayerThirdCamera>().RotLerp);
            }
            finally
            {
                GlobalData.Instance.CurSpace = space;
            }
        }

        [Theory]
        [InlineData(PermissionType.Audio, true, 1, true)]
        [InlineData(PermissionType.Audio, false, 1, false)]
        [InlineData(PermissionType.CAMERA, true, 0, false)]
        public void PermissionResult_StartsVoiceForAudio_AndXiaoduOnlyOnSuccess(PermissionType type, bool success, int voices, bool listening)
        {
            var xiaodu = Singleton2<VoiceCheck>.Instance;
            xiaodu.CloseXiaoDu();
            using var voice = new Heard("StartVoice");
            MessageDispatcher.SendMessageData("NewPermissionResult", new PermissionResultData { permissionType = type, success = success });
            Assert.Equal(voices, voice.Messages.Count);
            Assert.Equal(listening, xiaodu.Listening);
            xiaodu.CloseXiaoDu();
        }

        [Fact]
        public void LeaveSpace_EndsVoice()
        {
            using var end = new Heard("EndVoice");
            GlobalData.SendCoreEvent("LeaveSpace");
            Assert.Single(end.Messages);
        }

        [Fact]
        public void VoiceBan_MutesTheStatusBar_OrWaitsForTheMainUi()
        {
            // Before the main UI: remembered, then handed to the status bar when the panel loads.
            MessageDispatcher.SendMessage("VoiceUserBan");
            GameObject ui = EnterWorld();
            var bar = ui.transform.Find("Self-adaption/StatusBar").GetComponent<Baidu.Meta.MCK.MainUI.StatusBar>();
            Assert.True(bar.needMuteMic);

            bar.micEnabled = true;
            MessageDispatcher.SendMessage("VoiceUserBan");
            Assert.False(bar.micEnabled);
            LeaveWorld();
        }

        [Fact]
        public void VoiceForbid_ShowsTheViolationNotice_AndStartsTheCountdown()
        {
            GameObject ui = EnterWorld();
            var bar = ui.transform.Find("Self-adaption/StatusBar").GetComponent<Baidu.Meta.MCK.MainUI.StatusBar>();
            GlobalData.SendCoreEvent("VoiceForbid", new VoiceForbid { forbid = true, countdown = 30, num = 2 }, true);
            Assert.Equal(30, bar.MuteCountDown);
            GameObject notice = null;
            Assert.True(AppFixture.RunUntil(() => (notice = AppFixture.Window("UI/ViolationNoticeWindow.prefab")) != null, 10));

            // A second forbid replaces the notice.
            GlobalData.SendCoreEvent("VoiceForbid", new VoiceForbid { forbid = true, countdown = 10, num = 3 }, true);
            EngineLoop.RunFrames(3);
            Assert.True(notice == null);
            Assert.Single(UIManager.Instance.Opened.Where(w => w != null && w.activeSelf && w.name.StartsWith("UI/ViolationNoticeWindow.prefab")));

            // Without forbid only the countdown changes.
            GlobalData.SendCoreEvent("VoiceForbid", new VoiceForbid { forbid = false, countdown = 5, num = 4 }, true);
            EngineLoop.RunFrames(3);
            Assert.Equal(5, bar.MuteCountDown);
            Assert.Single(UIManager.Instance.Opened.Where(w => w != null && w.activeSelf && w.name.StartsWith("UI/ViolationNoticeWindow.prefab")));
            UIManager.Instance.Close(AppFixture.Window("UI/ViolationNoticeWindow.prefab"));
            LeaveWorld();
        }

        [Fact]
        public void Switches_Microphone_PlayerCollider_AndShortcutKeysForNonVrHands()
        {
            MessageDispatcher.SendMessageData(BDMessageType.SwitchMicrophone, true);
            Assert.Equal("SetMicrophoneEnable(True)", RtcClient.Instance.Calls.Last());

            EnterWorld();
            MessageDispatcher.SendMessageData("ControlPlayerCollider", false);
            Assert.False(PlayerCollider().gameObject.activeSelf);
            MessageDispatcher.SendMessageData("ControlPlayerCollider", true);
            Assert.True(PlayerCollider().gameObject.activeSelf);
            LeaveWorld();

            bool before = Hotfix.Standard.UI.ShortcutKeysManager.IsWorking;
            Hotfix.Standard.UI.ShortcutKeysManager.SetIsWorking(false);
            MessageDispatcher.SendMessageData("OnVRHandLayerChanged", false);
            Assert.True(Hotfix.Standard.UI.ShortcutKeysManager.IsWorking);
            MessageDispatcher.SendMessageData("OnVRHandLayerChanged", false); // a second one keeps the state saved before the first
            MessageDispatcher.SendMessageData("OnVRHandLayerChanged", true);
            Assert.False(Hotfix.Standard.UI.ShortcutKeysManager.IsWorking);
            Hotfix.Standard.UI.ShortcutKeysManager.SetIsWorking(before);
        }

        private static Transform Child(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child != null && child.name == name) return child;
            }
            return null;
        }

        [Fact]
        public void OnTheHeadset_EnterWorldLoadsHandsAndBracelet_ButtonsOpenTheMenuAndSwitchWalkRun()
        {
            int was = DllMain.curPlatform;
            var player = Baidu.VR.Player.Instance;
            var motion = Singleton2<Baidu.APPFramework.InputSDK.MotionController>.Instance;
            var self = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model;
            if (self == null) Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = new GameObject("Self").AddComponent<Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel>();
            DllMain.curPlatform = Hotfix.Standard.PlatformPath.Phone;
            try
            {
                GlobalData.SendCoreEvent("EnterWorld");
                Assert.True(AppFixture.RunUntil(() => Child(player.leftHand, "LeftHand") != null && Child(player.rightHand, "RightHand") != null && Child(player.leftHand, "Bracelet") != null, 10));
                Assert.Null(AppFixture.Window("UI/MainUIPanel.prefab"));
                var stick = Hotfix.Standard.Utils.JoyCtrl.moveJoystick;
                Assert.IsType<VrPhysicalJoystick>(stick);

                // While loading, the collider message also stops the headset's stick.
                MessageDispatcher.SendMessageData("ControlPlayerCollider", false);
                Assert.False(stick.enabled);
                MessageDispatcher.SendMessageData("ControlPlayerCollider", true);
                Assert.True(stick.enabled);

                using var menu = new Heard("activateMenu");
                motion.Down.Add(KeyEnums.OculusTouch_Button_X);
                EngineLoop.RunFrame();
                motion.Down.Clear();
                Assert.Single(menu.Messages);

                bool running = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model.Running;
                motion.Up.Add(KeyEnums.Axis2DRightDown);
                EngineLoop.RunFrame();
                motion.Up.Clear();
                Assert.NotEqual(running, Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model.Running);
            }
            finally
            {
                motion.Down.Clear();
                motion.Up.Clear();
                LeaveWorld();
                DllMain.curPlatform = was;
                if (self == null) Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = null;
            }
        }

        [Fact]
        public void SceneLoaded_HidesTheTeleportLaser()
        {
            var laser = new GameObject("MoveTeleport").AddComponent<MoveTeleport>();
            MoveTeleport.instance = laser;
            GlobalData.SendCoreEvent("SceneLoaded", null, true);
            Assert.False(laser.gameObject.activeSelf);
            MoveTeleport.instance = null;
            Object.Destroy(laser.gameObject);
        }
    }
    /// <summary>Shell pick-ups and their windows.</summary>
    [Collection("App")]
    public class ShellTests
    {
        private readonly AppFixture app;

        public ShellTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The flying shells now shown (the pool's active objects).</summary>
        private static Transform[] FlyingShells() =>
            Object.FindObjectsOfType<Transform>().Where(t => t != null && t.gameObject.activeInHierarchy && t.name == "Common/Baidu_Ani.prefab(Clone)").ToArray();

        /// <summary>The shell appears at the origin, arcs 0.8 high at half time, lands and goes back to the pool.</summary>
        private static void AssertFlight(Transform origin, Transform target)
        {
            Transform shell = null;
            Assert.True(AppFixture.RunUntil(() => (shell = FlyingShells().SingleOrDefault()) != null, 5));
            Assert.True(Vector3.Distance(origin.position, shell.position) < 0.05f * Vector3.Distance(origin.position, target.position) + 0.1f);
            Vector3 apex = (origin.position + target.position) / 2 + Vector3.up * 0.8f;
            Assert.True(AppFixture.RunUntil(() => Vector3.Distance(shell.position, apex) < 0.05f, 40));
            Assert.True(AppFixture.RunUntil(() => !shell.gameObject.activeSelf, 40));
            Assert.True(Vector3.Distance(shell.position, target.position) < 0.01f);
        }

        private static (XRBehaviourHost host, NetworkObject net, TeleportEventListener click) Shell()
        {
            XRBehaviourHost host = Layer.Host("Hotfix.Standard.Shell", "Shell");
            host.Go.transform.position = new Vector3(10, 0, 10);
            var net = host.Go.GetComponent<NetworkObject>();
            net.Id = 4242;
            net.ReceiveClientFunctions(new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction>
            {
                new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Type = "add_currency", TriggerType = "click", Name = "pick_shell" },
            });
            return (host, net, host.Slot(1).GetComponent<TeleportEventListener>());
        }

        [Fact]
        public void ClickAShell_SendsThePickRequest_OnSuccessCountsAndFliesTheShellToTheHead()
        {
            var (host, _, click) = Shell();
            var shell = (Hotfix.Standard.Shell)host.Unity.DllClass;
            PlayerPrefs.SetInt(shell.FirstPickUp, 0);
            using var count = new Heard("UpdateShellCount");
            using var tip = new Heard("openPickShellTip");

            click.onTriggerClick(Teleport.GazeType.RightHand);
            NetworkCall call = NetworkManager.Instance.Sent.Last();
            Assert.Equal("SendInteractionRequest", call.Name);
            Assert.Equal(4242UL, call.Args[0]);
            Assert.Equal("#click pick_shell", call.Args[1]);

            call.Reply(NetworkErrorCode.SUCCESS, "");
            Assert.Equal("first_pick_up", AudioEffectPlayer.Instance.Played.Last());
            Assert.Single(tip.Messages);
            Assert.Single(count.Messages);
            Assert.Equal("Shell_Get", Baidu.Meta.MCK.UI.Utils.Shown.Last());
            AssertFlight(host.Go.transform, Baidu.VR.Player.Instance.hmdTransform);

            // The next pick of the same account plays the normal sound and no first-pick tip.
            click.onTriggerClick(Teleport.GazeType.RightHand);
            NetworkManager.Instance.Sent.Last().Reply(NetworkErrorCode.SUCCESS, "");
            Assert.Equal("pick_up_shell", AudioEffectPlayer.Instance.Played.Last());
            Assert.Single(tip.Messages);
            EngineLoop.RunFrames(60);
            Object.Destroy(host.Go);
        }

        [Theory]
        [InlineData(Hotfix.Standard.PlatformPath.WINDOWS, 1)]
        [InlineData(Hotfix.Standard.PlatformPath.VR, 0)]
        public void TheFirstPickTip_ShowsOffTheHeadsetOnly(int platform, int tips)
        {
            var (host, _, click) = Shell();
            PlayerPrefs.SetInt(((Hotfix.Standard.Shell)host.Unity.DllClass).FirstPickUp, 0);
            using var tip = new Heard("openPickShellTip");
            int was = DllMain.curPlatform;
            DllMain.curPlatform = platform;
            try
            {
                click.onTriggerClick(Teleport.GazeType.GazeRight);
                NetworkManager.Instance.Sent.Last().Reply(NetworkErrorCode.SUCCESS, "");
            }
            finally
            {
                DllMain.curPlatform = was;
            }
            Assert.Equal(tips, tip.Messages.Count);
            Assert.Equal("first_pick_up", AudioEffectPlayer.Instance.Played.Last());
            EngineLoop.RunFrames(60);
            Object.Destroy(host.Go);
        }

        [Fact]
        public void AShellPickedTwice_TellsPickOnce_AndCountsNothing()
        {
            var (host, _, click) = Shell();
            using var count = new Heard("UpdateShellCount");
            click.onTriggerClick(Teleport.GazeType.GazeLeft);
            NetworkManager.Instance.Sent.Last().Reply(NetworkErrorCode.PICK_UP_EXCEPTION, "picked");
            Assert.Equal("pick_once", Baidu.Meta.MCK.UI.Utils.Shown.Last());
            Assert.Empty(count.Messages);
            EngineLoop.RunFrames(3);
            Assert.Empty(FlyingShells());
            Object.Destroy(host.Go);
        }

        [Fact]
        public void WithoutClientFunctions_AClickSendsNothing_HoverTipsAtMostEveryThreeSeconds()
        {
            XRBehaviourHost host = Layer.Host("Hotfix.Standard.Shell", "Shell");
            var listener = host.Slot(1).GetComponent<TeleportEventListener>();
            int sent = NetworkManager.Instance.Sent.Count;
            listener.onTriggerClick(Teleport.GazeType.GazeLeft);
            Assert.Equal(sent, NetworkManager.Instance.Sent.Count);

            int tips = Baidu.Meta.MCK.UI.Utils.Shown.Count;
            listener.onHoverEnter(Teleport.GazeType.GazeLeft);
            listener.onHoverEnter(Teleport.GazeType.GazeLeft);
            Assert.Equal(tips + 1, Baidu.Meta.MCK.UI.Utils.Shown.Count);
            EngineLoop.RunFrames(151);
            listener.onHoverEnter(Teleport.GazeType.GazeLeft);
            Assert.Equal(tips + 2, Baidu.Meta.MCK.UI.Utils.Shown.Count);
            Object.Destroy(host.Go);
        }

        [Theory]
        [InlineData("$pick_success 9001", 1)]
        [InlineData("$pick_fail 9001", 0)]
        public void AnotherPlayersPickup_FliesTheShellToThatAvatarsChest(string push, int flights)
        {
            var shellObject = new GameObject("NetShell").AddComponent<NetworkObject>();
            shellObject.transform.position = new Vector3(-5, 0, 2);
            NetworkSetting.Instance.Objects[9001] = shellObject;
            XRBehaviourHost avatar = Layer.Host("Hotfix.Standard.PickShellNetwork", "Avatar");
            avatar.Go.transform.position = new Vector3(1, 0, 1);
            try
            {
                avatar.Go.GetComponent<NetworkAvatar>().ReceiveInteractionUpd(push);
                if (flights == 1)
                {
                    AssertFlight(shellObject.transform, avatar.Go.GetComponent<Baidu.Meta.MCK.AvatarLogic.AvatarModelBase>().GetChestTransform());
                }
                else
                {
                    EngineLoop.RunFrames(3);
                    Assert.Empty(FlyingShells());
                }
            }
            finally
            {
                NetworkSetting.Instance.Objects.Remove(9001);
                Object.Destroy(avatar.Go);
                Object.Destroy(shellObject.gameObject);
            }
        }

        [Fact]
        public void ShellActivity_ShowsItsTexts_RulesOpenTheShellActivePage_CloseDestroysIt()
        {
            XRBehaviourHost window = Layer.Host("Hotfix.Standard.ShellActive", "UI/ShellActive.prefab");
            Assert.Equal(Lang.Instance.FormatString("shell_active_title"), window.Slot(2).GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(Lang.Instance.FormatString("confirmBtn"), window.Slot(4).GetComponent<UnityEngine.UI.Text>().text);

            window.Slot(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            GameObject page = null;
            Assert.True(AppFixture.RunUntil(() => (page = AppFixture.Window("UI/ProtocolWebView.prefab")) != null, 5));
            var web = page.GetComponent<Baidu.Vuplex.CommonWebView>();
            Assert.Equal(Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol.SHELL_ACTIVE, web.url);
            web.closeClickEvent();
            EngineLoop.RunFrame();
            Assert.True(page == null);

            window.Slot(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.True(window.Go == null);
        }

        [Fact]
        public void HandCounter_ShowsTheCoins_OnChange_AndHidesTenSecondsAfterTheLastChange()
        {
            long coins = GlobalData.Instance.CoinXirang;
            GlobalData.Instance.CoinXirang = 120;
            XRBehaviourHost hand = Layer.Host("Hotfix.Standard.ShellHandUI", "ShellHandUI");
            var text = hand.Slot(0).GetComponent<UnityEngine.UI.Text>();
            var ani = hand.Slot(1).GetComponent<Animation>();
            try
            {
                EngineLoop.RunFrame();
                Assert.Equal("120", text.text);
                Assert.Equal(new[] { "PickShellHandUI" }, ani.Played);

                EngineLoop.RunFrames(400);
                GlobalData.Instance.CoinXirang = 130;
                MessageDispatcher.SendMessage("UpdateShellCount");
                Assert.Equal("130", text.text);
                Assert.Equal(new[] { "PickShellHandUI" }, ani.Played);

                EngineLoop.RunFrames(480);
                Assert.Single(ani.Played);
                Assert.True(AppFixture.RunUntil(() => ani.Played.Count == 2, 40));
                Assert.Equal("PickShellHandHide", ani.Played[1]);

                GlobalData.Instance.CoinXirang = 131;
                EngineLoop.RunFrame();
                Assert.Equal("PickShellHandUI", ani.Played.Last());
            }
            finally
            {
                GlobalData.Instance.CoinXirang = coins;
                Object.Destroy(hand.Go);
            }
        }

        [Fact]
        public void CountdownEnd_CapturesTheView_SendsItAsJpeg_AndShowsIt()
        {
            XRBehaviourHost camera = Layer.Host("Hotfix.Standard.TakePhoto", "TakePhoto");
            Assert.False(camera.Slot(4).gameObject.activeSelf);
            camera.Slot(2).GetComponent<UnityEngine.UI.RawImage>().texture = new RenderTexture(8, 6, 24);
            using var upload = new Heard("UploadPhoto");

            camera.Slot(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(new[] { "" }, camera.Slot(0).GetComponent<Animation>().Played);
            Assert.False(camera.Unity.DllClass.OnUIEventListener("CountDownComplete", camera.Go));

            byte[] jpg = Convert.FromBase64String(((UploadPhoto)upload.Messages.Single().Data).photo);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2).ToArray());
            var stored = (Texture2D)camera.Slot(3).GetComponent<UnityEngine.UI.RawImage>().texture;
            Assert.Equal((8, 6), (stored.width, stored.height));
            Assert.True(camera.Unity.DllClass.OnUIEventListener("Other", camera.Go));
            Object.Destroy(camera.Go);
        }
    }
    /// <summary>ReconnectManager, Welcome and Zion.</summary>
    [Collection("App")]
    public class ConnectionAndBootTests
    {
        private readonly AppFixture app;

        public ConnectionAndBootTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The app reports its connection or login status as an internal core event (DllMain hands it to ReconnectManager).</summary>
        private static void Status(string type) => GlobalData.SendCoreEvent(type, null, true);

        private static CommonRemindWindow RetryWindow(string text)
        {
            CommonRemindWindow window = null;
            Assert.True(AppFixture.RunUntil(() => (window = UIManager.Instance.Opened
                .Where(w => w != null && w.activeSelf && w.name.StartsWith("UI/ServiceRetaining.prefab", StringComparison.Ordinal))
                .Select(w => w.GetComponent<CommonRemindWindow>())
                .LastOrDefault(c => c.content.text == Lang.Instance.FormatString(text))) != null, 5));
            return window;
        }

        [Fact]
        public void Reconnecting_ShowsTheWindow_SuccessClosesItWithATip()
        {
            Status("Connected");
            Status("Reconnecting");
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/ReconnectingWindow.prefab")) != null, 5));

            Status("ReconnectSussess");
            Assert.Equal("重新连接到服务器", Baidu.Meta.MCK.UI.Utils.Shown.Last());
            EngineLoop.RunFrame();
            Assert.True(window == null);
            Assert.Null(AppFixture.Window("UI/ReconnectingWindow.prefab"));
        }

        [Fact]
        public void ReconnectedBeforeTheWindowLoads_OpensNoWindow()
        {
            Status("Connected");
            Status("Reconnecting");
            Status("ReconnectSussess");
            EngineLoop.RunFrames(3);
            Assert.Null(AppFixture.Window("UI/ReconnectingWindow.prefab"));
        }

        [Fact]
        public void Disconnected_ShowsOneRetryWindowThatBlocksTheJoystick_RetryRestartsTheApp()
        {
            var joystick = Baidu.VR.Player.Instance.GetComponent<PlayerJoystickController>();
            Status("Connected");
            Status("Reconnecting");
            EngineLoop.RunFrames(2);
            Status("Disconnected");
            Status("Disconnected");
            CommonRemindWindow window = RetryWindow("network_exception");
            Assert.Null(AppFixture.Window("UI/ReconnectingWindow.prefab"));
            Assert.Single(UIManager.Instance.Opened.Where(w => w != null && w.activeSelf && w.GetComponent<CommonRemindWindow>()?.content?.text == "network_exception"));
            Assert.Equal("", window.remainTimeTxt.text);
            Assert.False(joystick.UiPlayerMoveEnabled);

            window.confirmBtn.onClick.Invoke();
            Assert.Equal((true, true), Baidu.APPFramework.Utility.App.Restarts.Last());
            joystick.UiPlayerMoveEnabled = true;
            Status("Connected");
        }

        [Fact]
        public void LoginFailed_ShowsTheRetryWindowWithTheLoginMessage()
        {
            int restarts = Baidu.APPFramework.Utility.App.Restarts.Count;
            CommonRemindWindow window;
            Status("LoginFailed");
            window = RetryWindow("login_failed");
            window.confirmBtn.onClick.Invoke();
            Assert.Equal(restarts + 1, Baidu.APPFramework.Utility.App.Restarts.Count);
            Baidu.VR.Player.Instance.GetComponent<PlayerJoystickController>().UiPlayerMoveEnabled = true;
        }

        [Theory]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win, RenderMode.WorldSpace)]
        [InlineData(Baidu.VR.Unity.staticPlatform.PC_WIN_EDITOR, RenderMode.ScreenSpaceOverlay)]
        public void Welcome_ResetsThePose_TurnsHandsOff_OverlaysTheCanvasOnEditors_ThenFinishesTheStep(int platform, RenderMode mode)
        {
            int was = DllMain.curPlatform;
            var canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
            RenderMode before = canvas.renderMode;
            canvas.renderMode = RenderMode.WorldSpace;
            Singleton2<PlayerSetting>.Instance.position = new Vector3(5, 5, 5);
            PlayerSetting.inputMode(true);
            DllMain.StepFinished = false;
            DllMain.curPlatform = platform;
            try
            {
                XRBehaviourHost welcome = Layer.Host("Hotfix.Standard.Welcome", "Welcome");
                EngineLoop.RunFrame();
                Assert.True(DllMain.StepFinished);
                Assert.Equal(Vector3.zero, Singleton2<PlayerSetting>.Instance.position);
                Assert.False(PlayerSetting.NeedHand);
                Assert.Equal(mode, canvas.renderMode);
                Object.Destroy(welcome.Go);
            }
            finally
            {
                DllMain.curPlatform = was;
                DllMain.StepFinished = true;
                canvas.renderMode = before;
            }
        }

        [Theory]
        [InlineData("7", 7, 0, 10)]
        [InlineData("seven", 0, 1, 12)]
        [InlineData(null, 0, 0, 10)]
        public void ZionInit_LoadsTheCanvasAndLabels_ReadsTheChannel_LoadsTheConfigsLessTheDeferred_ThenCallsBack(string channel, int id, int protocol, int deferred)
        {
            int wasProtocol = PlayerPrefs.GetInt("protocol", 0);
            PlayerPrefs.SetInt("protocol", protocol);
            string folder = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            string file = System.IO.Path.Combine(folder, "channel.txt");
            System.IO.Directory.CreateDirectory(folder);
            if (channel == null) System.IO.File.Delete(file); else System.IO.File.WriteAllText(file, channel);
            var zion = Hotfix.Standard.Zion.Instance;
            zion.ChannelID = -1;
            bool called = false;
            try
            {
                zion.InitAsync(() => called = true);
                Assert.True(AppFixture.RunUntil(() => called, 60));
                Assert.Equal(id, zion.ChannelID);
                Assert.NotNull(zion.uiCanvas);
                Assert.NotNull(GameObject.Find("NameManager(Clone)"));
                Assert.Same(zion.MainConfig, GlobalData.Instance.MainConfig);
                var load = ((Baidu.Meta.MCK.Config.Protocol.ConfigManager)zion.MainConfig).Loads.Last();
                Assert.Equal("pc/configs.json", load.Path);
                Assert.Equal(deferred, load.Delays.Count);
                Assert.Equal(protocol == 1, load.Delays.Contains("Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarControlData"));
            }
            finally
            {
                PlayerPrefs.SetInt("protocol", wasProtocol);
                System.IO.File.Delete(file);
            }
        }
    }
    /// <summary>TemplateTool's common info and the Utils helpers that jobs use.</summary>
    [Collection("App")]
    public class UtilsHelperTests
    {
        private readonly AppFixture app;

        public UtilsHelperTests(AppFixture app)
        {
            this.app = app;
        }

        private static CommonRemindWindow MessageBox(string content)
        {
            CommonRemindWindow box = null;
            AppFixture.RunUntil(() => (box = UIManager.Instance.Opened
                .Where(w => w != null && w.activeSelf && w.name.StartsWith("UI/ServiceRetaining.prefab", StringComparison.Ordinal))
                .Select(w => w.GetComponent<CommonRemindWindow>())
                .LastOrDefault(c => c.content.text.StartsWith(content, StringComparison.Ordinal))) != null, 5);
            return box;
        }

        private static string Url(IMessage m) => (string)m.Data.GetType().GetField("url").GetValue(m.Data);

        [Fact]
        public void OpenUrl_SendsTheWebPageStampedWithTheCurrentUnixMilliseconds()
        {
            using var web = new Heard("NewOpenWeb");
            long before = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Hotfix.Standard.Utils.OpenUrl("https://example.test/page", true);
            long after = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            string url = Url(web.Messages.Single());
            Assert.StartsWith("https://example.test/page?timestamp=", url);
            long stamp = long.Parse(url.Substring(url.IndexOf('=') + 1));
            Assert.InRange(stamp, before - 1, after + 1);
        }

        [Theory]
        [InlineData("", false, false, 0)]
        [InlineData("https://example.test", true, false, 0)]
        [InlineData("https://example.test", true, true, 1)]
        public void OpenUrl_RefusesAnEmptyUrl_AndWhileNavigatingUnlessAllowed(string url, bool naving, bool allow, int sent)
        {
            var navi = Baidu.VR.Player.Instance.GetComponent<Baidu.Meta.MCK.NavMap.PlayerNaviController>();
            navi.Target = naving ? Vector3.one : (Vector3?)null;
            using var web = new Heard("NewOpenWeb");
            Hotfix.Standard.Utils.OpenUrl(url, false, allow);
            navi.Target = null;
            Assert.Equal(sent, web.Messages.Count);
        }

        [Fact]
        public void CurrentSpaceName_IsEmptyWithoutASpace()
        {
            Space space = GlobalData.Instance.CurSpace;
            GlobalData.Instance.CurSpace = null;
            Assert.Equal("", Hotfix.Standard.CommonInfo.currentSpaceName);
            GlobalData.Instance.CurSpace = space;
        }

        [Fact]
        public void TransNPC_MovesThePlayersTrackingOrigin()
        {
            Transform origin = Baidu.VR.Player.Instance.trackingOriginTransform;
            Vector3 was = origin.position;
            Hotfix.Standard.Utils.TransNPC(new Vector3(12, 0, -7));
            Assert.Equal(new Vector3(12, 0, -7), origin.position);
            origin.position = was;
        }

        [Theory]
        [InlineData(0L, 100L, 100L, 1L, NetworkReachability.ReachableViaCarrierDataNetwork, null)]
        [InlineData(31L, 100L, 100L, 50L, NetworkReachability.ReachableViaLocalAreaNetwork, "存储空间不足")]
        [InlineData(32L, 100L, 100L, 1L << 30, NetworkReachability.ReachableViaLocalAreaNetwork, null)]
        [InlineData(33L, 2048L, 2048L, 1L << 30, NetworkReachability.ReachableViaCarrierDataNetwork, "检测到该区域新资源")]
        [InlineData(34L, 10L, 2048L, 1L << 30, NetworkReachability.ReachableViaCarrierDataNetwork, null)]
        public void SpaceDownload_AsksOnlyWhenSpaceIsShortOrAFullDownloadGoesOverMobileData(long project, long update, long total, long freeKb, NetworkReachability net, string prompt)
        {
            var device = Singleton2<DeviceInterface>.Instance;
            long free = device.FreeDiskSpace;
            NetworkReachability reach = Application.internetReachability;
            device.FreeDiskSpace = freeKb * 1024;
            Application.internetReachability = net;
            int windows = UIManager.Instance.Opened.Count(w => w != null && w.activeSelf);
            try
            {
                Hotfix.Standard.Utils.SpaceDownload(project, update, total);
                if (prompt == null)
                {
                    EngineLoop.RunFrames(3);
                    Assert.Equal(windows, UIManager.Instance.Opened.Count(w => w != null && w.activeSelf));
                    return;
                }
                CommonRemindWindow box = MessageBox(prompt);
                Assert.NotNull(box);
                (box.Type == RemindWindowType.TwoChoose ? box.cancelBtn : box.confirmBtn).onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(box == null);
            }
            finally
            {
                device.FreeDiskSpace = free;
                Application.internetReachability = reach;
            }
        }

        [Theory]
        [InlineData(200, "{\"code\":0,\"data\":{\"avatar\":\"https://cdn.test/head.png\"}}", "https://cdn.test/head.png")]
        [InlineData(200, "{\"code\":0,\"data\":{}}", null)]
        [InlineData(500, "oops", "user_icon")]
        public void AvatarHeadIcon_AsksTheServerForTheUser_ThenLoadsTheImage_OrFallsBackToTheDefaultIcon(int status, string reply, string sprite)
        {
            var head = new GameObject("Head").AddComponent<UnityEngine.UI.Image>();
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/avatar/query", StringComparison.Ordinal) ? (status, reply) : saved(path, body);
            try
            {
                Hotfix.Standard.Utils.GetAvartarHeadIcon(head, "u-42");
                if (sprite == null)
                {
                    AppFixture.RunUntil(() => app.Server.Last("/avatar/query").Query == "?user_id=u-42", 200);
                    EngineLoop.RunFrames(5);
                    Assert.Null(head.sprite);
                }
                else
                {
                    Assert.True(AppFixture.RunUntil(() => head.sprite != null, 200));
                    Assert.Equal(sprite, head.sprite.name);
                }
                var request = app.Server.Last("/avatar/query");
                Assert.Equal(("GET", "?user_id=u-42"), (request.Method, request.Query));
            }
            finally
            {
                app.Server.Reply = saved;
                Object.Destroy(head.gameObject);
            }
        }

        [Theory]
        [InlineData(Baidu.Meta.MCK.Config.Define.BackPack.PropConfigSrc.InnerCfg, "inner_icon")]
        [InlineData(Baidu.Meta.MCK.Config.Define.BackPack.PropConfigSrc.PdcCfg, "https://cdn.test/prop.png")]
        public void PropIcon_UsesTheAtlasForBuiltInProps_AndTheCacheForServerProps(Baidu.Meta.MCK.Config.Define.BackPack.PropConfigSrc src, string icon)
        {
            var cfg = new Baidu.Meta.MCK.Config.Define.BackPack.BackpackItemsDetailsConfig { CfgSrc = src, ItemIconBig = icon };
            var img = new GameObject("Prop").AddComponent<UnityEngine.UI.Image>();
            Sprite got = null;
            Hotfix.Standard.Utils.SetPropIcon(img, cfg);
            Hotfix.Standard.Utils.GetPropIcon(cfg, s => got = s);
            Assert.True(AppFixture.RunUntil(() => img.sprite != null && got != null, 3));
            Assert.Equal((icon, icon), (img.sprite.name, got.name));
            Object.Destroy(img.gameObject);
        }

        [Fact]
        public void ModalPrompts_CallTheChosenActionAndClose()
        {
            var chosen = new List<string>();
            Hotfix.Standard.Utils.ShowTwoChooseWindow("t", "two-choice", "no", () => chosen.Add("no"), "yes", () => chosen.Add("yes"));
            MessageBox("two-choice").confirmBtn.onClick.Invoke();
            Hotfix.Standard.Utils.ShowTwoChooseWindow("t", "two-choice", "no", () => chosen.Add("no"), "yes", () => chosen.Add("yes"));
            MessageBox("two-choice").cancelBtn.onClick.Invoke();
            Hotfix.Standard.Utils.ShowOneChooseWindow("t", "one-choice", "ok", () => chosen.Add("ok"));
            MessageBox("one-choice").confirmBtn.onClick.Invoke();
            Hotfix.Standard.Utils.ShowTipWindow("tip-window");
            CommonRemindWindow tip = MessageBox("tip-window");
            Assert.Equal(RemindWindowType.OneChoose, tip.Type);
            tip.onConfirmClick.Invoke();
            EngineLoop.RunFrame();

            Assert.Equal(new[] { "yes", "no", "ok" }, chosen);
            Assert.Null(MessageBox("two-choice"));
            Assert.Null(MessageBox("one-choice"));
            Assert.Null(MessageBox("tip-window"));
        }

        [Fact]
        public void OnTheHeadsetDuringLoading_PromptsMoveTheHandsToTheLoadingLayer_AndPutThemBack()
        {
            int was = DllMain.curPlatform;
            var motion = Baidu.APPFramework.InputSDK.MotionController.Instance;
            int loadingLayer = Hotfix.Standard.Utils.GetVrLoadingLayer;
            int hands = motion.HandLayer;
            using var loading = new LoadingState();
            motion.HandLayer = 7;
            DllMain.curPlatform = Hotfix.Standard.PlatformPath.VR;
            ILoadingService.Service.Open(LoadingMode.SceneSwitch, 0, 100);
            try
            {
                Hotfix.Standard.Utils.ShowTwoChooseWindow("t", "vr-two", "no", null, "yes", null);
                Assert.Equal(loadingLayer, motion.HandLayer);
                MessageBox("vr-two").confirmBtn.onClick.Invoke();
                Assert.Equal(7, motion.HandLayer);

                // The one-choice prompt also puts them back when the loading panel ends first.
                Hotfix.Standard.Utils.ShowOneChooseWindow("t", "vr-one", "ok", null);
                Assert.Equal(loadingLayer, motion.HandLayer);
                CommonRemindWindow box = MessageBox("vr-one");
                MessageDispatcher.SendMessage("OnLoadingPanelEnd");
                Assert.Equal(7, motion.HandLayer);
                box.confirmBtn.onClick.Invoke();
            }
            finally
            {
                DllMain.curPlatform = was;
                motion.HandLayer = hands;
            }
        }

        [Fact]
        public void TimedTip_ShowsOnceWithinItsTime_ThenAgain_PropTipsJoinTheQueue()
        {
            var shown = Baidu.Meta.MCK.UI.Utils.Shown;
            EngineLoop.RunFrames(60); // let an earlier timed tip's time run out
            int timed = shown.Count(t => t == "timed_tip");
            Hotfix.Standard.Utils.ShowTipsOnlyOnceWithTime("timed_tip", 1f);
            Hotfix.Standard.Utils.ShowTipsOnlyOnceWithTime("timed_tip", 1f);
            Hotfix.Standard.Utils.ShowPropTips("got ", null, " x1");
            EngineLoop.RunFrames(45);
            Assert.Equal(timed + 1, shown.Count(t => t == "timed_tip"));
            Assert.Contains("got  x1", shown);

            Hotfix.Standard.Utils.ShowTipsOnlyOnceWithTime("timed_tip", 1f);
            EngineLoop.RunFrames(30);
            Assert.Equal(timed + 1, shown.Count(t => t == "timed_tip"));
            EngineLoop.RunFrames(30);
            Hotfix.Standard.Utils.ShowTipsOnlyOnceWithTime("timed_tip", 1f);
            Assert.True(AppFixture.RunUntil(() => shown.Count(t => t == "timed_tip") == timed + 2, 30));
            Assert.Throws<ArgumentNullException>(() => Hotfix.Standard.Utils.ShowTipsOnlyOnceWithTime(null, 1f));
        }

        [Theory]
        [InlineData(KeyCode.W, true, true)]
        [InlineData(KeyCode.D, true, true)]
        [InlineData(KeyCode.None, true, false)]
        [InlineData(KeyCode.W, false, false)]
        public void JoystickInUse_OnPcWhenAMoveKeyIsHeldAndUiMoveIsOn(KeyCode key, bool moveEnabled, bool inUse)
        {
            var joystick = Baidu.VR.Player.Instance.GetComponent<PlayerJoystickController>();
            Hotfix.Standard.Utils.JoyCtrl = joystick;
            joystick.UiPlayerMoveEnabled = moveEnabled;
            Input.Held.Add(key);
            try
            {
                Assert.Equal(inUse, Hotfix.Standard.Utils.CheckJoystickMove());
            }
            finally
            {
                Input.Held.Clear();
                joystick.UiPlayerMoveEnabled = true;
            }
        }

        [Fact]
        public void GetFixComponent_AttachesTheNamedBehaviourToTheHost()
        {
            GameObject go = Object.Instantiate(Resources.Load<GameObject>("Npc"));
            var host = go.AddComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>();
            var behaviour = Hotfix.Standard.Utils.GetFixComponent(host, "Hotfix.Standard.ShellHandUI");
            Assert.IsType<Hotfix.Standard.ShellHandUI>(behaviour);
            Assert.Same(host, behaviour.BaseMono);
            Object.Destroy(go);
        }

        [Fact]
        public void Helpers_Text_Md5_Layers_AndIntParsingWithADefault()
        {
            Assert.Equal("a 1 b", Hotfix.Standard.Utils.GetText("a {0} b", 1));
            Assert.Throws<ArgumentNullException>(() => Hotfix.Standard.Utils.GetText(null));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hotfix.Standard.Utils.MD5("abc"));
            Assert.Equal(12, Hotfix.Standard.Utils.TryParseIntDefault("12", 5));
            Assert.Equal(5, Hotfix.Standard.Utils.TryParseIntDefault("x", 5));

            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            child.layer = 3;
            var old = new Dictionary<GameObject, int>();
            Hotfix.Standard.Utils.SetGameObjectLayer(root, 9, old);
            Assert.Equal((9, 9), (root.layer, child.layer));
            Hotfix.Standard.Utils.RecoverGameObjectLayer(root, old);
            Assert.Equal((0, 3), (root.layer, child.layer));
            Object.Destroy(root);
        }
    }
}

