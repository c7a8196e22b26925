using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.AvatarEmoji;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.Config.Define.Task;
using Baidu.Meta.MCK.Loading;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.Meta.MCK.SCSceneLoader.Protocol;
using Baidu.Meta.MCK.Share;
using Baidu.APPFramework;
using Baidu.VR.Zion.Global.Message;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Tips = Baidu.Meta.MCK.UI.Utils;
using GlobalData = Baidu.Meta.MCK.MetaCore.GlobalData;

namespace Tests.App
{
    /// <summary>HotfixUtilsMngr's handlers as the app sends their messages to the layer started by DllMain.Main, and the URLs they and the app's RPCs build.</summary>
    [Collection("App")]
    public class UtilsMngrTests
    {
        private readonly AppFixture app;

        public UtilsMngrTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>Listens to one message type for the span of a test; gives the data of each message received.</summary>
        internal sealed class Catch : IDisposable
        {
            private readonly string type;
            public List<object> Data { get; } = new List<object>();

            public Catch(string type)
            {
                this.type = type;
                MessageDispatcher.AddListener(type, Got);
            }

            private void Got(IMessage m) => Data.Add(m.Data);
            public void Dispose() => MessageDispatcher.RemoveListener(type, Got);
        }

        private static void Send(string type, object data) => MessageDispatcher.SendMessageData(type, data);

        /// <summary>Collects the exceptions that the engine logs (from frames, coroutines, callbacks) for the span of a test.</summary>
        internal sealed class Exceptions : IDisposable
        {
            public List<string> Logged { get; } = new List<string>();
            public Exceptions() => Application.logMessageReceived += Got;
            private void Got(string text, string trace, LogType type)
            {
                if (type == LogType.Exception)
                {
                    Logged.Add(text);
                }
            }
            public void Dispose() => Application.logMessageReceived -= Got;
        }

        private static TinyMapManager Map => Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst;

        [Fact]
        public void ShowTip_ShowsTheLocalizedText_AndTheOnceTipIsShownOnlyOnceWithinItsTime()
        {
            Send("ShowTip", new Args1 { arg1 = "WaitPanelVersion" });
            Assert.Equal("版本号:{0}", Tips.Shown.Last());

            string key = "UtilsMngr_OnceTip";
            Send("ShowTipsOnlyOnceWithTime", new Args2 { arg1 = key, arg2 = 1f });
            Send("ShowTipsOnlyOnceWithTime", new Args2 { arg1 = key, arg2 = 1f });
            AppFixture.RunUntil(() => false, 20);
            Assert.Equal(1, Tips.Shown.Count(t => t == key));

            AppFixture.RunUntil(() => false, 60);
            Send("ShowTipsOnlyOnceWithTime", new Args2 { arg1 = key, arg2 = 1f });
            Assert.True(AppFixture.RunUntil(() => Tips.Shown.Count(t => t == key) == 2, 60));
        }

        [Theory]
        [InlineData("HidingWindowBag", ShortcutKeysManager.KeyType.Bag)]
        [InlineData("ShortkeyHidePhotoWindow", ShortcutKeysManager.KeyType.Photo)]
        [InlineData("ShortkeyHideAlbumWindow", ShortcutKeysManager.KeyType.Album)]
        [InlineData("ShortkeyHideSettingWindow", ShortcutKeysManager.KeyType.Setting)]
        public void HideShortcutWindow_FreesTheShortcutSlot(string message, ShortcutKeysManager.KeyType type)
        {
            var field = typeof(ShortcutKeysManager).GetField("_currType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            bool working = ShortcutKeysManager.IsWorking;
            ShortcutKeysManager.SetIsWorking(true);
            try
            {
                ShortcutKeysManager.ShowingWindow(type);
                Assert.Equal(type, field.GetValue(null));
                Send(message, null);
                Assert.Equal(ShortcutKeysManager.KeyType.None, field.GetValue(null));
            }
            finally
            {
                ShortcutKeysManager.SetIsWorking(working);
            }
        }

        [Fact]
        public void GoToDestination_NavigatesToThePosition()
        {
            Send("GoToDestination", new Args1 { arg1 = new Vector3(4, 0, 9) });
            Assert.Equal(new Vector3(4, 0, 9), Map.Destinations.Last());
        }

        // The project's URL, its reply, and a failed reply
        [Theory]
        [InlineData(200, "{\"code\":0,\"data\":{\"project_id\":77,\"exitPositionInfo\":{\"start_x\":1.5,\"start_y\":2,\"start_z\":-3}}}", 1.5f, 2f, -3f)]
        [InlineData(200, "{\"code\":5,\"msg\":\"no such project\"}", 0f, 0f, 0f)]
        public void GetProjInfoAndGoToDestination_AsksTheProject_ThenGoesToItsExit(int status, string reply, float x, float y, float z)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/get") ? (status, reply) : saved(path, body);
            try
            {
                int before = Map.Destinations.Count;
                Send("GetProjInfoAndGoToDestination", new Args1 { arg1 = 77L });
                Assert.True(AppFixture.RunUntil(() => Map.Destinations.Count > before, 200));
                Assert.Equal(new Vector3(x, y, z), Map.Destinations.Last());
                var request = app.Server.Last("/xirang/api/v2/vr/client/project/get");
                Assert.Equal("GET", request.Method);
                Assert.Equal("?space_id=77&client_type=4", request.Query);
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        // The share link's host switches on the run environment (the app's CopyShareLink RPC asks the key first)
        [Theory]
        [InlineData(Baidu.Meta.MCK.Environment.Protocol.RunEnvironment.TEST, "https://vrfe.example/xirang/app/share/vr?shareKey=k-1")]
        [InlineData(Baidu.Meta.MCK.Environment.Protocol.RunEnvironment.AUDIT, "https://vr.example/xirang/app/share/vr?shareKey=k-1")]
        public void CopyShareLink_PostsForTheKey_ThenCopiesTheEnvironmentsLink(Baidu.Meta.MCK.Environment.Protocol.RunEnvironment environment, string link)
        {
            var entrance = Baidu.VR.Singleton2<Baidu.Meta.MCK.MetaEntrance.MetaEntrance>.Instance;
            var device = Baidu.VR.Singleton2<Baidu.APPFramework.Native.DeviceInterface>.Instance;
            var environmentWas = entrance.environment;
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/sharekey/getKey") ? (200, "{\"code\":0,\"data\":{\"space_key\":\"k-1\"}}") : saved(path, body);
            entrance.environment = environment;
            device.CopyTextToClipboard(null);
            try
            {
                Hotfix.Core.RpcHandler.OnRpcHandler(new Message { Data = "{\"id\":990001,\"type\":\"CopyShareLink\",\"param\":\"{\\\"tn\\\":\\\"wx\\\"}\"}" });
                Assert.True(AppFixture.RunUntil(() => device.Clipboard != null, 200));
                Assert.Equal(link, device.Clipboard);
                Assert.Contains("\"channel_id\":\"wx\"", app.Server.Last("/sharekey/getKey").Body);
            }
            finally
            {
                entrance.environment = environmentWas;
                app.Server.Reply = saved;
            }
        }

        [Fact]
        public void GetProjInfoAndGoToDestination_FailedReply_GoesNowhere()
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/get") ? (500, "down") : saved(path, body);
            using var exceptions = new Exceptions();
            try
            {
                int before = Map.Destinations.Count;
                int asked = app.Server.Requests.Count(r => r.Path.EndsWith("/project/get"));
                Send("GetProjInfoAndGoToDestination", new Args1 { arg1 = 78L });
                Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Count(r => r.Path.EndsWith("/project/get")) > asked, 200));
                AppFixture.RunUntil(() => false, 20);
                Assert.Equal(before, Map.Destinations.Count);
                Assert.Contains(exceptions.Logged, e => e.Contains("NullReferenceException"));
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        [Fact]
        public void TaskGoToDestination_Navigates_TipsAndSendsTheTaskWithItsFlagCleared()
        {
            var task = new TaskData { id = 31, isPosOk = true };
            using var sent = new Catch(((TaskMsg)2).ToString());
            Send("TaskGoToDestination", new Args2 { arg1 = task, arg2 = new Vector3(1, 2, 3) });
            Assert.Equal(new Vector3(1, 2, 3), Map.Destinations.Last());
            Assert.Equal("Task_NaviTip", Baidu.Meta.MCK.BackPack.Utils.Tips.Last());
            Assert.Same(task, Assert.Single(sent.Data));
            Assert.False(task.isPosOk);
        }

        [Theory]
        [InlineData("TaskGoToDestination")]
        [InlineData("TaskToDrawLine")]
        public void TaskNavigation_WithoutARoute_TipsTheFailureAndSendsNoTask(string message)
        {
            var task = new TaskData { id = 34, isPosOk = true };
            using var sent = new Catch(((TaskMsg)2).ToString());
            using var closed = new Catch("OnCloseMapPage");
            ulong navigating = Map.navigatingTaskId;
            Map.Reachable = false;
            try
            {
                Send(message, new Args2 { arg1 = task, arg2 = new Vector3(9, 9, 9) });
            }
            finally
            {
                Map.Reachable = true;
            }
            Assert.Equal("Map_Navigation_Fail", Baidu.Meta.MCK.BackPack.Utils.Tips.Last());
            Assert.Empty(sent.Data);
            Assert.Empty(closed.Data);
            Assert.True(task.isPosOk);
            Assert.Equal(navigating, Map.navigatingTaskId);
        }

        [Fact]
        public void TaskToDrawLine_DrawsOnce_RecordsTheTask_ClosesTheMap()
        {
            var task = new TaskData { id = 32 };
            int before = Map.Destinations.Count;
            using var sent = new Catch(((TaskMsg)2).ToString());
            using var closed = new Catch("OnCloseMapPage");
            Send("TaskToDrawLine", new Args2 { arg1 = task, arg2 = new Vector3(5, 0, 5) });
            Assert.Equal(before + 1, Map.Destinations.Count);
            Assert.Equal(32UL, Map.navigatingTaskId);
            Assert.Single(closed.Data);
            Assert.Same(task, Assert.Single(sent.Data));
        }

        [Fact]
        public void TaskToDrawLine_WithoutTask_DrawsTheLineAndSendsNoTask()
        {
            using var sent = new Catch(((TaskMsg)2).ToString());
            Send("TaskToDrawLine", new Args2 { arg1 = null, arg2 = new Vector3(6, 0, 6) });
            Assert.Equal(new Vector3(6, 0, 6), Map.Destinations.Last());
            Assert.Empty(sent.Data);
        }

        [Fact]
        public void TinyMap_TaskCompleteAndIconReset()
        {
            var task = new TaskData { id = 33 };
            Map.selectedTaskIcon = new GameObject("UtilsMngr_TaskIcon");
            Send("TinyMapOnTaskComplete", new Args2 { arg1 = task });
            Send("TinyMapSelectTaskIconSetNull", null);
            Assert.Same(task, Map.CompletedTasks.Last());
            Assert.Null(Map.selectedTaskIcon);
        }

        /// <summary>Messages without data are dropped by the handlers that check for it.</summary>
        [Theory]
        [InlineData("ShowTipsOnlyOnceWithTime")]
        [InlineData("TransNPC")]
        [InlineData("TaskGoToDestination")]
        [InlineData("TaskToDrawLine")]
        [InlineData("OpenUrl")]
        [InlineData("TinyMapOnTaskComplete")]
        [InlineData("SCManagerUseProp")]
        [InlineData("HandlePlayerAction")]
        public void MessageWithoutData_DoesNothing(string message)
        {
            int destinations = Map.Destinations.Count, tips = Tips.Shown.Count, effects = Emoji.Played.Count;
            using var web = new Catch(Baidu.Meta.MCK.MetaCore.Message.I_MessageMgrEvent.NewOpenWeb.ToString());
            Send(message, null);
            Assert.Equal(destinations, Map.Destinations.Count);
            Assert.Equal(tips, Tips.Shown.Count);
            Assert.Equal(effects, Emoji.Played.Count);
            Assert.Empty(web.Data);
        }

        // The PC window is left out: its GiftCenterPC posts to a fixed outside address, qrcode.example, on a thread.
        [Theory]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR, true, false)]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Andorid, false, true)]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.IOS, false, true)]
        public void OpenGiftCenter_TipsOnVR_AndGoesToTheAppsGiftCenterOnPhones(int platform, bool tip, bool message)
        {
            int tips = Tips.Shown.Count;
            using var gift = new Catch(SceneEvents.GotoGiftCenter.ToString());
            int was = DllMain.curPlatform;
            DllMain.curPlatform = platform;
            try
            {
                Send("OpenGiftCenter", null);
            }
            finally
            {
                DllMain.curPlatform = was;
            }
            Assert.Equal(tip, Tips.Shown.Count == tips + 1 && Tips.Shown.Last() == "ShellGift_SafeTip");
            Assert.Equal(message, gift.Data.Count == 1);
        }

        [Fact]
        public void TransNPC_MovesThePlayer()
        {
            Transform origin = Baidu.VR.Player.Instance.trackingOriginTransform;
            Vector3 was = origin.position;
            Send("TransNPC", new Args1 { arg1 = new Vector3(12, 1, -7) });
            Assert.Equal(new Vector3(12, 1, -7), origin.position);
            origin.position = was;
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void OpenUrl_OpensTheWebPage_UnlessNavigating(bool navigating, bool opened)
        {
            var navi = Baidu.VR.Player.Instance.GetComponent<PlayerNaviController>() ?? Baidu.VR.Player.Instance.gameObject.AddComponent<PlayerNaviController>();
            navi.Target = navigating ? new Vector3(1, 0, 1) : (Vector3?)null;
            try
            {
                using var web = new Catch(Baidu.Meta.MCK.MetaCore.Message.I_MessageMgrEvent.NewOpenWeb.ToString());
                Send("OpenUrl", new Args3 { arg1 = "https://page.example/page", arg2 = true, arg3 = false });
                Assert.Equal(opened, web.Data.Count == 1);
                if (opened)
                {
                    var page = (Baidu.Meta.MCK.MetaCore.Message.OpenWeb)web.Data[0];
                    Assert.StartsWith("https://page.example/page?timestamp=", page.url);
                    Assert.True(page.lite);
                }
            }
            finally
            {
                navi.Target = null;
            }
        }

        [Theory]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR, true)]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win, false)]
        public void ShowVRMainPanel_ShowsTheBraceletOnlyOnVR(int platform, bool shown)
        {
            var bracelet = Baidu.Meta.MCK.UI.UIManager.Instance.braceletUI.SocketUITrans;
            bracelet.SetBracelteMainActive(false);
            int was = DllMain.curPlatform;
            DllMain.curPlatform = platform;
            try
            {
                Send("ShowVRMainPanel", null);
            }
            finally
            {
                DllMain.curPlatform = was;
            }
            Assert.Equal(shown, bracelet.MainActive);
        }

        [Fact]
        public void SCManagerUseProp_AddsThePropsComponentToTheScene()
        {
            var item = new PackItemZData { cfg = new BackpackItemsDetailsConfig { Component_ID = "comp-42" } };
            Send("SCManagerUseProp", new Args1 { arg1 = item });
            var service = (SCSceneManagerService)ServiceManager.Get<ISCSceneManagerService>();
            Assert.Equal(("AddComponent", "comp-42"), (service.Pending.Last().name, service.Pending.Last().componentId));
        }

        private static ActionEmojDataManager Emoji => Baidu.VR.Singleton<ActionEmojDataManager>.Instance;

        [Theory]
        [InlineData(true, false, "emoji")]
        [InlineData(true, true, "head")]
        [InlineData(false, false, null)]
        public void HandlePlayerAction_PlaysTheEffectOnOthersOnly(bool other, bool noEmojiPos, string anchor)
        {
            ulong me = GlobalData.Instance.Me.NetworkId;
            ulong id = other ? me + 1000 : me;
            var avatar = new GameObject("UtilsMngr_Avatar").AddComponent<NetworkAvatar>();
            avatar.emojiPos = noEmojiPos ? null : new GameObject("emoji").transform;
            avatar.HeadAnchor = new GameObject("head").transform;
            Baidu.VR.Singleton2<NetworkSetting>.Instance.Players[id] = new NetworkPlayer { Avatar = avatar };
            int before = Emoji.Played.Count;
            try
            {
                Send("HandlePlayerAction", new Args1 { arg1 = $"action 12 {id}" });
            }
            finally
            {
                Baidu.VR.Singleton2<NetworkSetting>.Instance.Players.Remove(id);
            }
            if (anchor == null)
            {
                Assert.Equal(before, Emoji.Played.Count);
                return;
            }
            Assert.Equal(12, Emoji.Played.Last().data.id);
            Assert.Equal(anchor, Emoji.Played.Last().anchor.name);
        }

        [Fact]
        public void MainUiState_EmojiPanelAndAlbumRead()
        {
            Baidu.Meta.MCK.MainUI.StatusBar.SetPhotoRedDot(3);
            Send("ShowEmojiPanel", null);
            Send("SetPhotoAlbumIconAllRead", null);
            Send("SetAvatarActionBtnsState", null);
            Assert.Equal("ShowEmojiPanel", Baidu.Meta.MCK.MainUI.StatusBar.Instance.Events.Last());
            Assert.Equal(0, Baidu.Meta.MCK.MainUI.StatusBar.PhotoRedDot);
        }

        [Fact]
        public void Reports_UploadTheirFields()
        {
            var uploads = Report.Instance.Uploads;
            int before = uploads.Count;
            Send("ReportEmoji", "smile");
            Send("ReportTakePhoto", null);
            Send("ReportRecordVideoComplete", 1700000000L);
            Send("ReportMaterialShare", new Args4 { arg1 = "photo", arg2 = "r1", arg3 = "img", arg4 = "code9" });
            Assert.True(AppFixture.RunUntil(() => uploads.Count >= before + 4, 10));
            var got = uploads.Skip(before).ToList();
            Assert.Equal(4, got.Count);
            Assert.Equal(("emoji", "smile"), ((string)got[0]["event"], (string)got[0]["emoji"]));
            Assert.Equal("1", got[1]["002001"]);
            Assert.StartsWith("{\"01\":\"1\",\"02\":\"", (string)got[1]["002002"]);
            Assert.EndsWith("\",\"03\":\"\"}", (string)got[1]["002002"]);
            Assert.StartsWith("{\"01\":\"2\",\"02\":\"1700000000\",\"03\":\"", (string)got[2]["002002"]);
            Assert.Equal(("share", "photo", "r1", "img", "code9"), ((string)got[3]["event"], (string)got[3]["type"], (string)got[3]["res_id"], (string)got[3]["res_type"], (string)got[3]["share_code"]));
        }

        [Fact]
        public void CameraResetPlayerJoystick_RebindsTheMoveJoystickAfterAPause()
        {
            var player = Baidu.VR.Singleton2<Baidu.VR.Player>.Instance;
            var controller = player.GetComponent<PlayerJoystickController>() ?? player.gameObject.AddComponent<PlayerJoystickController>();
            var window = Baidu.Meta.MCK.MainUI.MainUI.Instance.PhoneOperationWindow;
            if (window.childCount == 0)
            {
                new GameObject("Joystick").transform.SetParent(window, false);
            }
            var joystick = window.GetChild(0).GetComponent<FixedJoystick>() ?? window.GetChild(0).gameObject.AddComponent<FixedJoystick>();
            controller.moveJoystick = null;

            Send("CameraResetPlayerJoystick", null);
            EngineLoop.RunFrame();
            Assert.Null(controller.moveJoystick);
            Assert.True(AppFixture.RunUntil(() => controller.moveJoystick != null, 20));
            Assert.Same(joystick, controller.moveJoystick);

            int inits = ClientManager.JoystickInits;
            Send("InitCompatibilityPlayerJoystickController", null);
            Assert.Equal(inits + 1, ClientManager.JoystickInits);
        }

        [Fact]
        public void ShareImageToPlatform_SharesAndTipsWhenTheAppIsMissing()
        {
            Send("ShareImageToPlatform", new Args3 { arg1 = "wechat", arg2 = "photo.png", arg3 = false });
            Assert.Equal("wechat photo.png", ShareTool.SharedImages.Last());
            Assert.Equal("未安装此应用", Tips.Shown.Last());
        }

        [Fact]
        public void BeginnerGuide_HidesTheMainUiParts_AndShowsABubbleUnderTheStatusBar()
        {
            var panel = new GameObject("MainUIPanel");
            foreach (string part in new[] { "StatusBar", "PhoneOperationWindow", "MiniMap" })
            {
                new GameObject(part).transform.SetParent(panel.transform, false);
            }
            var panels = Baidu.Meta.MCK.MainUI.UIManager.Instance;
            var was = panels.GetPanel("MainUIPanel");
            panels.AddPanel("MainUIPanel", panel);
            try
            {
                Send("BeginnerGuideShowMainUI", false);
                Assert.False(panel.transform.Find("StatusBar").gameObject.activeSelf);
                Assert.False(panel.transform.Find("PhoneOperationWindow").gameObject.activeSelf);
                Assert.False(panel.transform.Find("MiniMap").gameObject.activeSelf);
                Send("BeginnerGuideShowMainUI", true);
                Assert.True(panel.transform.Find("MiniMap").gameObject.activeSelf);

                var tip = new GameObject("GuideTip");
                tip.SetActive(false);
                Send("BeginnerGuideShowBubleTip", tip);
                Assert.Same(panel.transform.Find("StatusBar"), tip.transform.parent);
                Assert.True(tip.activeSelf);
                Assert.True(AppFixture.RunUntil(() => tip == null, 300));
            }
            finally
            {
                panels.AddPanel("MainUIPanel", was);
                Object.Destroy(panel);
            }
        }

        [Fact]
        public void Xiaodu_StartsClosesAndOpensTheVoiceCheck()
        {
            var voice = Baidu.VR.Singleton2<VoiceCheck>.Instance;
            Send("StartXiaoduVoiceCheck", null);
            Assert.True(voice.Listening);
            Send("CloseXiaoduVoiceCheck", null);
            Assert.False(voice.Listening);
            Send("OpenVoiceCheckWindow", null);
            Assert.True(voice.WindowOpened);
        }

        [Fact]
        public void SetAvatarNameText_WritesTheFirstRolesName_OnlyWhenThereIsOne()
        {
            var saved = DllMain.roles;
            var text = new GameObject("Name").AddComponent<Text>();
            text.text = "old";
            try
            {
                DllMain.roles = new Baidu.Meta.MCK.MetaCore.Message.Role[0];
                Send("SetAvatarNameText", text);
                Assert.Equal("old", text.text);
                DllMain.roles = new[] { new Baidu.Meta.MCK.MetaCore.Message.Role { name = "Ada" }, new Baidu.Meta.MCK.MetaCore.Message.Role { name = "Bob" } };
                Send("SetAvatarNameText", text);
                Assert.Equal("Ada", text.text);
            }
            finally
            {
                DllMain.roles = saved;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SetAvatarParamFirstCreate_SetsTheUploadFlag(bool first)
        {
            Send("SetAvatarParamFirstCreate", first);
            Assert.Equal(first, Hotfix.Standard.Singleton<Hotfix.DataUpload.DataUploadMngr>.Inst.AvatarParam.IsFirstCreate);
        }
    }

    /// <summary>The scene behaviours of the slice and the texts.</summary>
    [Collection("App")]
    public class UtilsMngrSceneTests
    {
        private readonly AppFixture app;

        public UtilsMngrSceneTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>Creates a scene object hosting the hot-update behaviour by class name, as the app's scenes do.</summary>
        private static GameObject Host(string className, Action<XRBehaviourUnity> before = null)
        {
            GameObject go = Object.Instantiate(Resources.Load<GameObject>(className));
            go.name = className;
            var host = go.AddComponent<XRBehaviourUnity>();
            before?.Invoke(host);
            host.scriptClassName = "Hotfix.Standard." + className;
            return go;
        }

        [Fact]
        public void FlyingSaucer_FirstLogin_FliesToTheEndThenHides()
        {
            string key = GlobalData.Instance.Me.HashId + " isFirstLogin";
            PlayerPrefs.SetInt(key, 0);
            GameObject ufo = Host("FlyingSaucer", h => h.ExtralDatas[2].parama.localPosition = new Vector3(0, 0, 30));
            var host = ufo.GetComponent<XRBehaviourUnity>();
            Transform saucer = host.ExtralDatas[3].parama;
            EngineLoop.RunFrames(3);
            Assert.Equal(1, PlayerPrefs.GetInt(key));
            Assert.True(ufo.activeSelf);
            Assert.True(AppFixture.RunUntil(() => !ufo.activeSelf, 900));
            Assert.Equal(new Vector3(0, 0, 30), saucer.localPosition);
            Object.Destroy(ufo);
        }

        [Fact]
        public void FlyingSaucer_SeenBefore_HidesAtOnce()
        {
            string key = GlobalData.Instance.Me.HashId + " isFirstLogin";
            PlayerPrefs.SetInt(key, 1);
            GameObject ufo = Host("FlyingSaucer");
            EngineLoop.RunFrames(3);
            Assert.False(ufo.activeSelf);
            Object.Destroy(ufo);
        }

        [Theory]
        [InlineData(4, 0f, 1.3f)]
        [InlineData(100, 1.82f, 1.82f)]
        [InlineData(101, 1.5f, 1.7f)]
        [InlineData(7, 0f, 1.7f)]
        public void FriendMutual_SizesTheAvatarsCollider(int staticId, float avatarHeight, float height)
        {
            GameObject avatar = Object.Instantiate(Resources.Load<GameObject>("OtherAvatar"));
            var model = avatar.AddComponent<AvatarModelBase>();
            model.StaticId = staticId;
            model.avatarHeight = avatarHeight;
            var body = new GameObject("Body");
            body.transform.SetParent(avatar.transform, false);
            var collider = body.AddComponent<CapsuleCollider>();
            avatar.AddComponent<TeleportEventListener>();
            avatar.AddComponent<XRBehaviourUnity>().scriptClassName = "Hotfix.Standard.FriendMutualComponent";
            EngineLoop.RunFrames(3);
            Assert.Equal(height, collider.height, 3);
            if (staticId != 7)
            {
                Assert.Equal(height / 2, collider.center.y, 3);
            }
            Object.Destroy(avatar);
        }

        [Fact]
        public void FriendMutual_GazeAndClickAskTheFriendManager()
        {
            GameObject avatar = Object.Instantiate(Resources.Load<GameObject>("OtherAvatar"));
            avatar.name = "UtilsMngr_Other";
            avatar.AddComponent<AvatarModelBase>().StaticId = 4;
            new GameObject("Body").AddComponent<CapsuleCollider>().transform.SetParent(avatar.transform, false);
            var listener = avatar.AddComponent<TeleportEventListener>();
            avatar.AddComponent<XRBehaviourUnity>().scriptClassName = "Hotfix.Standard.FriendMutualComponent";
            EngineLoop.RunFrames(2);
            var calls = Baidu.VR.Singleton2<FriendModelManager>.Instance.Calls;
            int before = calls.Count;
            listener.onHoverEnter(default);
            listener.onTriggerClick(default);
            listener.onHoverExit(default);
            Assert.Equal(new[] { "ToOthersRequest UtilsMngr_Other False", "ToOthersTrigger UtilsMngr_Other", "ToOthersRequest UtilsMngr_Other True" }, calls.Skip(before));
            Object.Destroy(avatar);
        }

        [Theory]
        [InlineData(HeadTopShowType.Firend, 0.63f, 1.51f, 1f)]
        [InlineData(HeadTopShowType.Name, 0f, 0f, 2f)]
        public void HeadTopManager_FromTheStart_PlacesAndTurnsALabel_AndHidesItOutOfRange(HeadTopShowType type, float dx, float dy, float scale)
        {
            GameObject manager = GameObject.Find("NameManager(Clone)");
            Assert.NotNull(manager);
            var canvas = manager.transform.Find("Namecanvas").GetComponent<Canvas>();
            Assert.Equal(RenderMode.WorldSpace, canvas.renderMode);
            var heads = (HeadTopManager)manager.GetComponent<XRBehaviourUnity>().DllClass;

            Transform camera = Baidu.VR.Singleton<Baidu.VR.Player>.Instance.hmdTransform;
            Vector3 cameraWas = camera.position;
            Quaternion turnWas = camera.rotation;
            camera.position = Vector3.zero;
            camera.rotation = Quaternion.identity;
            var target = new GameObject("UtilsMngr_Friend").transform;
            target.position = new Vector3(0, 0, 5);
            var label = new GameObject("UtilsMngr_Label");
            try
            {
                heads.SetInitValue(15, Vector3.one * 2);
                heads.Show(target, label, type);
                EngineLoop.RunFrame();
                Assert.True(label.activeSelf);
                Assert.Equal(new Vector3(dx, dy, 5f), label.transform.position);
                Assert.Equal(Vector3.one * scale, label.transform.localScale);
                Vector3 facing = label.transform.rotation * Vector3.forward;
                Assert.Equal((label.transform.position - camera.position).normalized.z, facing.z, 3);

                target.position = new Vector3(0, 0, 20);
                EngineLoop.RunFrame();
                Assert.False(label.activeSelf);

                target.position = new Vector3(0, 0, -5);
                label.SetActive(true);
                EngineLoop.RunFrame();
                Assert.False(label.activeSelf);

                target.position = new Vector3(0, 0, 5);
                EngineLoop.RunFrame();
                Assert.True(label.activeSelf);
                heads.Close(label, HeadTopShowType.Name);
                Assert.False(label.activeSelf);
            }
            finally
            {
                heads.CloseAll();
                camera.position = cameraWas;
                camera.rotation = turnWas;
                Object.Destroy(target.gameObject);
                Object.Destroy(label);
            }
        }

        [Fact]
        public void HeadTopManager_ALabelWhoseTargetIsDestroyed_IsDroppedWithoutFault()
        {
            var heads = (HeadTopManager)GameObject.Find("NameManager(Clone)").GetComponent<XRBehaviourUnity>().DllClass;
            var target = new GameObject("UtilsMngr_Gone").transform;
            var label = new GameObject("UtilsMngr_Orphan");
            using var exceptions = new UtilsMngrTests.Exceptions();
            heads.Show(target, label, HeadTopShowType.Firend);
            Object.Destroy(target.gameObject);
            EngineLoop.RunFrames(2);
            label.transform.position = new Vector3(50, 50, 50);
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(50, 50, 50), label.transform.position);
            Assert.Empty(exceptions.Logged);
            Object.Destroy(label);
        }

        [Fact]
        public void HeadTopManager_AnEffectSitsAboveItsTarget_GoesBackToThePool_AndCloseAllHidesIt()
        {
            var heads = (HeadTopManager)GameObject.Find("NameManager(Clone)").GetComponent<XRBehaviourUnity>().DllClass;
            var target = new GameObject("UtilsMngr_Head").transform;
            var pooled = new GameObject("UtilsMngr_Effect1");
            heads.Show(target, pooled, HeadTopShowType.Effect);
            Assert.Same(target, pooled.transform.parent);
            Assert.Equal(new Vector3(0, 0.4f, 0), pooled.transform.localPosition);
            Assert.True(AppFixture.RunUntil(() => PoolManager.Released.Contains(pooled), 300));
            Assert.Null(pooled.transform.parent);

            var shown = new GameObject("UtilsMngr_Effect2");
            heads.Show(target, shown, HeadTopShowType.Effect);
            pooled.SetActive(true);
            heads.CloseAll();
            Assert.False(shown.activeSelf);
            Assert.True(pooled.activeSelf);
            Object.Destroy(target.gameObject);
            Object.Destroy(pooled);
        }

        // On VR the bracelet (MainUIServiceAdaptor.TrySetCallBack) is told the height of a customised avatar
        [Fact]
        public void FriendMutual_OnVR_TellsTheBraceletTheAvatarsHeight()
        {
            GameObject avatar = Object.Instantiate(Resources.Load<GameObject>("OtherAvatar"));
            var model = avatar.AddComponent<AvatarModelBase>();
            model.StaticId = 100;
            model.avatarHeight = 1.82f;
            new GameObject("Body").AddComponent<CapsuleCollider>().transform.SetParent(avatar.transform, false);
            var arm = new GameObject("Arm").transform;
            arm.SetParent(avatar.transform, false);
            var bracelet = new GameObject("Bracelet").transform;
            bracelet.SetParent(arm, false);
            avatar.AddComponent<TeleportEventListener>();
            var told = new List<float>();
            var adaptor = (Hotfix.Custom.Adaptor.MainUIServiceAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.MetaCore.Adaptor.AdaptorMgr>.Inst.Get<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor>();
            int was = DllMain.curPlatform;
            DllMain.curPlatform = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR;
            try
            {
                avatar.AddComponent<XRBehaviourUnity>().scriptClassName = "Hotfix.Standard.FriendMutualComponent";
                CoroutineZion.Instance.StartCoroutine(adaptor.TrySetCallBack(bracelet, told.Add));
                Assert.True(AppFixture.RunUntil(() => told.Count > 0, 20));
            }
            finally
            {
                DllMain.curPlatform = was;
                Object.Destroy(avatar);
            }
            Assert.Equal(new[] { 1.82f }, told);
        }

        // The debug window's "create NPC" told the server's limit (code 1290) in the local text
        [Theory]
        [InlineData(1290, true)]
        [InlineData(7, false)]
        public void CreatNpc_AtTheServersLimit_TipsTheLocalText(int code, bool tipped)
        {
            var me = GlobalData.Instance.Me;
            var avatarWas = me.Avatar;
            me.Avatar = new GameObject("UtilsMngr_Me").AddComponent<NetworkAvatar>();
            try
            {
                Hotfix.Standard.Singleton<Hotfix.Standard.UI.LocalNpcDebug>.Inst.CreatNpc();
                var call = NetworkManager.Instance.Sent.Last(c => c.Name == "SendInteractionRequest");
                Assert.Equal("#server_command create_local_npc 1", call.Args[1]);
                int tips = Tips.Shown.Count;
                call.Reply((NetworkErrorCode)code, "");
                Assert.Equal(tipped, Tips.Shown.Count == tips + 1 && Tips.Shown.Last() == "创建NPC数量已达到上限");
            }
            finally
            {
                me.Avatar = avatarWas;
            }
        }

        [Theory]
        [InlineData("LocalNpcCreatMaxNumErr", null, "创建NPC数量已达到上限")]
        [InlineData("NoSuchText", "confirm", "确定")]
        [InlineData("NoSuchText", null, "")]
        public void FormatErrorString_GivesTheTextOrTheFallbacksText(string name, string fallback, string text)
        {
            Assert.Equal(text, HotfixLang.Instance.FormatErrorString(name, fallback));
        }

        [Fact]
        public void Initialize_PlaysTheIntro_ThroughPrivacyAndWelcome_ThenMarksItDone()
        {
            GameObject privacy = null;
            if (AppFixture.RunUntil(() => (privacy = AppFixture.Window("UI/PrivacyProtection.prefab")) != null, 200))
            {
                privacy.GetComponent<Baidu.Meta.MCK.UI.PrivacyProtection>().onAgreeClick.Invoke();
                AppFixture.RunUntil(() => false, 120);
                Assert.NotEqual(1, PlayerPrefs.GetInt("Initalize"));
            }
            ILoginService.Service.EventCenter.Send(Baidu.Meta.MCK.Login.EventType.WelecomeSpeechEnd);
            Assert.True(AppFixture.RunUntil(() => PlayerPrefs.GetInt("Initalize") == 1, 200));
        }

        [Fact]
        public void Loading_OpensTheSceneSwitchScreenForTheCurrentSpace()
        {
            var service = (LoadingService)ILoadingService.Service;
            var space = GlobalData.Instance.CurSpace;
            GlobalData.Instance.CurSpace = new Space { id = 4242 };
            GameObject loading = Host("Loading");
            try
            {
                EngineLoop.RunFrame();
                Assert.True(service.IsLoading);
                Assert.Equal(LoadingMode.SceneSwitch, service.Mode);
                Assert.Equal(4242UL, Assert.IsType<OpenExtra_SceneSwitch>(service.Extra).SpaceId);
            }
            finally
            {
                GlobalData.Instance.CurSpace = space;
                service.Close();
                Object.Destroy(loading);
            }
        }
    }
}
