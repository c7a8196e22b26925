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

namespace Tests.App
{
    /// <summary>Records the messages of one type while in scope.</summary>
    internal sealed class Heard : IDisposable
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

    internal static class Layer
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
            return new XRBehaviourHost(host);
        }
    }

    internal sealed class XRBehaviourHost
    {
        public Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity Unity { get; }
        public XRBehaviourHost(Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity unity) => Unity = unity;
        public GameObject Go => Unity.gameObject;
        public Transform Slot(int i) => Unity.ExtralDatas[i].parama;
    }

    /// <summary>MainLogic's world events (J61–J69).</summary>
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
        public void J61_EnterWorld_AddsAFeetTriggerThatFollowsThePlayer_LeaveWorldRemovesIt()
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
        public void J62_MainUiPanel_SetsTheFlag_SendsMainUIPanelOpened_AndBindsTheJoystick()
        {
            DllMain.mainUIPanelOpened = false;
            using var opened = new Heard("MainUIPanelOpened");
            EnterWorld();
            Assert.True(DllMain.mainUIPanelOpened);
            Assert.Single(opened.Messages);
            var joystick = Hotfix.Standard.Utils.JoyCtrl;
            Assert.Same(Baidu.VR.Player.Instance.gameObject, joystick.gameObject);
            LeaveWorld();
            Assert.True(joystick == null);
        }

        [Fact]
        public void J61_WhileTheGuideIsPending_EnterWorldOpensNoMainUi_TheGuideEndOpensIt()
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
        public void J63_FirstBigWorldLoad_StandsInForTheGuideEnd_ThenMarksTheStartFinishedAfterOneSecond()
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
        public void J64_EnterSpace_WaitsForTheLoading_ThenStartsVoiceMicOff_AndXiaoduOnlyWithAudioPermission(bool granted)
        {
            var device = Singleton2<DeviceInterface>.Instance;
            var xiaodu = Singleton2<VoiceCheck>.Instance;
            xiaodu.CloseXiaoDu();
            if (granted) device.Granted.Add(PermissionType.Audio);
            Layer.SetStatic(MainLogic, "waitInitMainUI", false);
            using var voice = new Heard("StartVoice");
            ILoadingService.Service.Open(LoadingMode.SceneSwitch, 0, 100);
            try
            {
                GlobalData.SendCoreEvent("EnterSpace");
                EngineLoop.RunFrames(5);
                Assert.Empty(voice.Messages);
                ILoadingService.Service.Close();
                Assert.True(AppFixture.RunUntil(() => voice.Messages.Count > 0, 5));
                var start = (StartVoice)voice.Messages.Single().Data;
                Assert.False(start.enableMic);
                Assert.True(start.enableSpeaker);
                Assert.Equal(granted, xiaodu.Listening);
            }
            finally
            {
                ILoadingService.Service.Close();
                device.Granted.Remove(PermissionType.Audio);
                xiaodu.CloseXiaoDu();
            }
        }

        [Theory]
        [InlineData(PermissionType.Audio, true, 1, true)]
        [InlineData(PermissionType.Audio, false, 1, false)]
        [InlineData(PermissionType.CAMERA, true, 0, false)]
        public void J65_PermissionResult_StartsVoiceForAudio_AndXiaoduOnlyOnSuccess(PermissionType type, bool success, int voices, bool listening)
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
        public void J66_LeaveSpace_EndsVoice()
        {
            using var end = new Heard("EndVoice");
            GlobalData.SendCoreEvent("LeaveSpace");
            Assert.Single(end.Messages);
        }

        [Fact]
        public void J67_VoiceBan_MutesTheStatusBar_OrWaitsForTheMainUi()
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
        public void J67_VoiceForbid_ShowsTheViolationNotice_AndStartsTheCountdown()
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
            UIManager.Instance.Close(AppFixture.Window("UI/ViolationNoticeWindow.prefab"));
            LeaveWorld();
        }

        [Fact]
        public void J68_Switches_Microphone_PlayerCollider_AndShortcutKeysForNonVrHands()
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
            MessageDispatcher.SendMessageData("OnVRHandLayerChanged", true);
            Assert.False(Hotfix.Standard.UI.ShortcutKeysManager.IsWorking);
            Hotfix.Standard.UI.ShortcutKeysManager.SetIsWorking(before);
        }

        [Fact]
        public void J69_SceneLoaded_HidesTheTeleportLaser()
        {
            var laser = new GameObject("MoveTeleport").AddComponent<MoveTeleport>();
            MoveTeleport.instance = laser;
            GlobalData.SendCoreEvent("SceneLoaded", null, true);
            Assert.False(laser.gameObject.activeSelf);
            MoveTeleport.instance = null;
            Object.Destroy(laser.gameObject);
        }
    }
}
