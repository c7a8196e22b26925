using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Baidu.APPFramework;
using Baidu.APPFramework.Native;
using Baidu.Meta.MCK.BeginnerGuide;
using Baidu.Meta.MCK.CloudController.Protocol;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.DeveloperTool;
using Baidu.VR.Zion.Global.Message;
using SyncObject = Baidu.Meta.MCK.MetaCore.Message.SyncObject;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Standard;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The start-up steps, the scene picker, the meeting-hall stage, the debug
    /// console and the developer interface, each built as the start or the app
    /// builds it, answered as the server or the user would answer.
    /// </summary>
    [Collection("App")]
    public class StartStepsTests
    {
        private readonly AppFixture app;

        public StartStepsTests(AppFixture app)
        {
            this.app = app;
        }

        private static CloudControllerManager Cloud => (CloudControllerManager)ServiceManager.Get<ICloudControllerManager>();
        private static DeviceInterface Device => Baidu.VR.Singleton2<DeviceInterface>.Instance;

        /// <summary>The windows open now, to tell a window the step opened from those already open.</summary>
        private static HashSet<GameObject> Snapshot() => new HashSet<GameObject>(UIManager.Instance.Opened);

        /// <summary>Turns frames until a window of that path, not open before, is open; returns it.</summary>
        private static GameObject NewWindow(string path, HashSet<GameObject> before)
        {
            GameObject found = null;
            AppFixture.RunUntil(() => (found = UIManager.Instance.Opened.LastOrDefault(w => w != null && w.activeSelf && !before.Contains(w) && w.name.StartsWith(path, StringComparison.Ordinal))) != null, 60);
            Assert.NotNull(found);
            return found;
        }

        /// <summary>A step class that the layer keeps internal, built as the start builds it.</summary>
        private static CheckMainProcess NewStep(string name, params object[] args) =>
            (CheckMainProcess)Activator.CreateInstance(typeof(CheckMainProcess).Assembly.GetType("Hotfix.Standard." + name), args);

        /// <summary>Answers the paths ending with pathEnd with (status, body) while the action runs; the other paths as before.</summary>
        private void WithReply(string pathEnd, int status, string body, Action action)
        {
            var before = app.Server.Reply;
            app.Server.Reply = (path, b) => path.EndsWith(pathEnd, StringComparison.Ordinal) ? (status, body) : before(path, b);
            try
            {
                action();
            }
            finally
            {
                app.Server.Reply = before;
            }
        }

        private static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

        private static int Uploads() => Baidu.VR.Singleton2<Report>.Instance.Records.Count(r => r.StartsWith("upload", StringComparison.Ordinal));

        // ---- Smart programs, web-domain whitelist: cloud-control switches ----

        [Fact]
        public void SmartProgramSwitch_FromTheCloudControlPush()
        {
            var step = new CheckAllowSmartProgram();
            Assert.Contains(GlobalConfig.keyAllowSmartProgram, Cloud.Requests);
            Assert.False(step.IsDone());

            Cloud.Push(GlobalConfig.keyAllowSmartProgram, "{\"allowSmartProgram\":true}");

            Assert.True(step.IsDone());
            Assert.True(GlobalData.Instance.AllowSmartProgram);
        }

        [Theory]
        [InlineData("")]
        [InlineData("not json")]
        [InlineData("{\"allowSmartProgram\":\"yes\"}")]
        public void SmartProgramSwitch_AnUnreadablePushTurnsItOffAndFinishes(string message)
        {
            GlobalData.Instance.AllowSmartProgram = true;
            var step = new CheckAllowSmartProgram();

            Cloud.Push(GlobalConfig.keyAllowSmartProgram, message);

            Assert.True(step.IsDone());
            Assert.False(GlobalData.Instance.AllowSmartProgram);
        }

        [Fact]
        public void WhiteDomains_FromTheCloudControlPush()
        {
            var step = new CheckPlayerWhiteDomains();
            Assert.False(step.IsDone());

            Cloud.Push(GlobalConfig.keyCloudWhiteDomains, "{\"whiteDomains\":[\"baidu.com\",\"example.org\",7]}");

            Assert.True(step.IsDone());
            Assert.Equal(new[] { "baidu.com", "example.org", "7" }, GlobalData.Instance.PlayerWhiteDomains);
        }

        [Theory]
        [InlineData("")]
        [InlineData("{oops")]
        [InlineData("{\"whiteDomains\":\"baidu.com\"}")]
        [InlineData("{\"other\":[]}")]
        public void WhiteDomains_AnUnreadablePushKeepsTheListAndFinishes(string message)
        {
            GlobalData.Instance.PlayerWhiteDomains = new[] { "kept.com" };
            var step = new CheckPlayerWhiteDomains();

            Cloud.Push(GlobalConfig.keyCloudWhiteDomains, message);

            Assert.True(step.IsDone());
            Assert.Equal(new[] { "kept.com" }, GlobalData.Instance.PlayerWhiteDomains);
        }

        // ---- Space config, meeting entrances: per space entered ----

        [Fact]
        public void EnterSpace_FetchesTheSpaceConfigThenSubscribesToItsEntrances()
        {
            const string config = "{\"code\":0,\"data\":{\"trans\":{\"cloudControl\":\"meetingEntrance77\"},\"micphone\":{\"enable\":false},\"radio\":{\"enable\":true}}}";
            WithReply("/project/space_config", 200, config, () =>
            {
                ulong before = GlobalData.Instance.CurSpace.id;
                GlobalData.Instance.CurSpace.id = 77;
                try
                {
                    GlobalData.SendCoreEvent("EnterSpace");
                    Assert.True(AppFixture.RunUntil(() => Cloud.Requests.Contains("meetingEntrance77"), 120));
                }
                finally
                {
                    GlobalData.Instance.CurSpace.id = before;
                }
            });

            Assert.Equal("?space_id=77", app.Server.Last("/project/space_config").Query);
            Assert.Same(CheckSpaceConfig.curInfo, GlobalData.Instance.CurSpaceConfig);
            Assert.Equal("meetingEntrance77", CheckSpaceConfig.curInfo.trans.cloudControl);
            Assert.Equal((false, true), (CheckSpaceConfig.curInfo.micphone.enable, CheckSpaceConfig.curInfo.radio.enable));

            int updates = 0;
            MessageHandler onUpdate = m => updates++;
            MessageDispatcher.AddListener("UpdateEntrance", onUpdate, true);
            try
            {
                Cloud.Push("meetingEntrance77", "{\"TransferData\":[{\"state\":1,\"trans\":{\"title\":\"会议厅\",\"tips\":\"去开会\"}}]}");
                EngineLoop.RunFrames(2);
            }
            finally
            {
                MessageDispatcher.RemoveListener("UpdateEntrance", onUpdate, true);
            }
            Assert.Equal(1, updates);
            Entrance entrance = Assert.Single(GlobalData.Instance.EntranceList);
            Assert.Equal((1, "会议厅", "去开会", 72f), (entrance.state, entrance.title, entrance.tips, entrance.iconWidth));
        }

        [Theory]
        [InlineData(500, "{\"code\":0,\"data\":{\"trans\":{\"cloudControl\":\"x\"}}}")]
        [InlineData(200, "{\"code\":3,\"data\":{\"trans\":{\"cloudControl\":\"x\"}}}")]
        [InlineData(200, "not json")]
        public void SpaceConfig_AFailedReplyFinishesWithAnEmptyConfig(int status, string body)
        {
            CheckSpaceConfig step = null;
            WithReply("/project/space_config", status, body, () =>
            {
                step = new CheckSpaceConfig("78");
                Assert.True(AppFixture.RunUntil(() => step.IsDone(), 120));
            });

            Assert.Same(CheckSpaceConfig.curInfo, GlobalData.Instance.CurSpaceConfig);
            Assert.Equal(string.Empty, CheckSpaceConfig.curInfo.trans.cloudControl);
        }

        [Theory]
        // "state" missing in the second entry: the first stays, parsing stops.
        [InlineData("{\"TransferData\":[{\"state\":1},{\"trans\":{}},{\"state\":3}]}", new[] { 1 })]
        // An icon without a position drops its entry and stops parsing.
        [InlineData("{\"TransferData\":[{\"state\":2,\"trans\":{\"icon\":{}}},{\"state\":3}]}", new int[0])]
        [InlineData("", new int[0])]
        [InlineData("{\"Other\":1}", new int[0])]
        public void Entrances_AMalformedPushKeepsWhatParsedAndStillFinishes(string message, int[] states)
        {
            GlobalData.Instance.EntranceList.Add(new Entrance { state = 9 });
            var step = new CheckEntrance("meetingMalformed");

            Cloud.Push("meetingMalformed", message);

            Assert.True(step.IsDone());
            Assert.Equal(states, GlobalData.Instance.EntranceList.Select(e => e.state));
        }

        [Fact]
        public void Entrances_PositionAndDirectionOnlyFromThreeNumbers()
        {
            var step = new CheckEntrance("meetingIcons");

            Cloud.Push("meetingIcons", "{\"TransferData\":[{\"state\":1,\"trans\":{\"icon\":{\"normal\":\"n.png\"},\"position\":[1,2,3],\"lookat\":[1,2],\"radius\":4.5}}]}");

            Entrance e = Assert.Single(GlobalData.Instance.EntranceList);
            Assert.Equal(("n.png", true, new Vector3(1, 2, 3), false, Vector3.zero, 4.5f), (e.iconNormal, e.posIsSet, e.pos, e.dirIsSet, e.dir, e.radius));
        }

        // ---- Whitelist ----

        [Fact]
        public void Whitelist_GetsTheConfigAndAddsTheUidsThatParse()
        {
            var list = new List<long> { 5 };
            CheckWhitelist step = null;
            WithReply("/config/get", 200, "{\"data\":{\"whitelist\":[11,\"12\",\"bad\"]}}", () =>
            {
                step = new CheckWhitelist(list);
                Assert.True(AppFixture.RunUntil(() => step.IsDone(), 120));
            });

            Assert.Equal("?config_name=htyhtest", app.Server.Last("/config/get").Query);
            Assert.Equal(new long[] { 5, 11, 12 }, list);
        }

        [Theory]
        [InlineData(500, "{\"data\":{\"whitelist\":[11]}}")]
        [InlineData(200, "{\"data\":{}}")]
        [InlineData(200, "{\"nodata\":1}")]
        [InlineData(200, "not json")]
        public void Whitelist_AFailedOrIncompleteReplyFinishesWithNothingAdded(int status, string body)
        {
            var list = new List<long>();
            CheckWhitelist step = null;
            WithReply("/config/get", status, body, () =>
            {
                step = new CheckWhitelist(list);
                Assert.True(AppFixture.RunUntil(() => step.IsDone(), 120));
            });
            Assert.Empty(list);
        }

        // ---- Bulletin board: the replies (the POST is StartUpTests') ----

        private const string BoardPath = "/announcement/query";

        [Fact]
        public void BulletinBoard_ANoticeIsAcknowledgedOnceAndShownOncePerDevice()
        {
            string reply = "{\"code\":0,\"data\":[{\"title\":\"维护\",\"content\":\"今晚维护\",\"push_rate\":1,\"auto_id\":9101,\"type\":2}]}";
            WithReply(BoardPath, 200, reply, () =>
            {
                DllMain.beginTimeStamp = 0;
                var before = Snapshot();
                var step = new CheckBulletinBoard();
                GameObject notice = NewWindow("UI/ServiceRetaining.prefab", before);
                var window = notice.GetComponent<CommonRemindWindow>();
                Assert.Equal(("维护", "今晚维护", "我知道了"), (window.titleText.text, window.content.text, window.confirmBtnTxt.text));
                Assert.NotEqual(0, DllMain.beginTimeStamp);
                Assert.False(step.IsDone());

                window.onConfirmClick.Invoke();
                Assert.True(step.IsDone());
                Assert.DoesNotContain(notice, UIManager.Instance.Opened);

                // Seen on this device: the next start skips it and finishes at once.
                before = Snapshot();
                var again = new CheckBulletinBoard();
                Assert.True(AppFixture.RunUntil(() => again.IsDone(), 120));
                Assert.DoesNotContain(UIManager.Instance.Opened, w => !before.Contains(w));
            });
        }

        [Fact]
        public void BulletinBoard_ABlockingNoticeShowsTheNoticePanelAndNeverFinishes()
        {
            string reply = "{\"code\":0,\"data\":[{\"title\":\"停服\",\"content\":\"停服公告\",\"push_rate\":2,\"type\":1}]}";
            WithReply(BoardPath, 200, reply, () =>
            {
                var before = Snapshot();
                var step = new CheckBulletinBoard();
                GameObject panel = NewWindow("Assets/Prefabs/Common/UI/UINoticePanel.prefab", before);
                Assert.Equal(("停服", "停服公告"), (panel.GetComponent<UINoticePanel>().Title, panel.GetComponent<UINoticePanel>().Content));
                EngineLoop.RunFrames(10);
                Assert.False(step.IsDone());
                UIManager.Instance.Close(panel);
            });
        }

        [Theory]
        [InlineData(200, "{\"code\":0,\"data\":[]}")]
        [InlineData(200, "{\"code\":5}")]
        [InlineData(200, "<html>")]
        [InlineData(500, "server error")]
        public void BulletinBoard_NoNoticeOrAFailedReplyFinishesWithAReport(int status, string body)
        {
            WithReply(BoardPath, status, body, () =>
            {
                int uploads = Uploads();
                var before = Snapshot();
                var step = new CheckBulletinBoard();
                Assert.True(AppFixture.RunUntil(() => step.IsDone(), 120));
                EngineLoop.RunFrames(2);
                Assert.Equal(uploads + 1, Uploads());
                Assert.DoesNotContain(UIManager.Instance.Opened, w => !before.Contains(w));
            });
        }

        // ---- Privacy agreement, permission refused ----

        [Fact]
        public void Privacy_AgreeFinishesAndClosesTheWindow()
        {
            var before = Snapshot();
            var step = new CheckProtocol();
            GameObject privacy = NewWindow("UI/PrivacyProtection.prefab", before);

            privacy.GetComponent<PrivacyProtection>().onAgreeClick.Invoke();

            Assert.True(step.IsDone());
            Assert.DoesNotContain(privacy, UIManager.Instance.Opened);
        }

        [Fact]
        public void Privacy_DisagreeAsksToStay_AgreeingReturnsToThePrivacyWindow_RefusingQuits()
        {
            var before = Snapshot();
            var step = new CheckProtocol();
            GameObject privacy = NewWindow("UI/PrivacyProtection.prefab", before);

            privacy.GetComponent<PrivacyProtection>().onDisagreeClick.Invoke();
            GameObject retain = NewWindow("UI/ServiceRetaining.prefab", before);
            retain.GetComponent<CommonRemindWindow>().onConfirmClick.Invoke();
            Assert.DoesNotContain(retain, UIManager.Instance.Opened);
            Assert.Contains(privacy, UIManager.Instance.Opened);
            Assert.False(step.IsDone());

            privacy.GetComponent<PrivacyProtection>().onDisagreeClick.Invoke();
            before.Add(retain);
            retain = NewWindow("UI/ServiceRetaining.prefab", before);
            retain.GetComponent<CommonRemindWindow>().onCancelClick.Invoke();
            Assert.True((bool)typeof(Application).GetField("QuitRequested", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            Assert.False(step.IsDone());

            typeof(Application).GetField("QuitRequested", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            UIManager.Instance.Close(retain);
            UIManager.Instance.Close(privacy);
        }

        [Fact]
        public void Permission_CancelFinishesWithoutAsking()
        {
            var before = Snapshot();
            var step = new CheckRequestPemission();
            GameObject window = NewWindow("UI/ServiceRetaining.prefab", before);
            int asked = Device.Requested.Count;

            window.GetComponent<CommonRemindWindow>().onCancelClick.Invoke();

            Assert.True(step.IsDone());
            Assert.Equal(asked, Device.Requested.Count);
            Assert.DoesNotContain(window, UIManager.Instance.Opened);
        }

        // ---- Guides ----

        [Fact]
        public void Guide1Skipped_Guide2FinishesAtOnce()
        {
            var before = Snapshot();
            var guide1 = new CheckGuide1Complete();
            GameObject window = NewWindow("UI/BeginnerGuideWindow1.prefab", before);

            window.GetComponent<BeginnerGuideWindow>().onSkipGuideClick();

            Assert.True(guide1.IsDone());
            Assert.DoesNotContain(window, UIManager.Instance.Opened);
            Assert.Equal(2, PlayerPrefs.GetInt("Course"));
            var guide2 = new CheckGuide2Complete();
            Assert.True(guide2.IsDone());
            Assert.Equal(1, PlayerPrefs.GetInt("Course"));
        }

        [Theory]
        [InlineData("confirm")]
        [InlineData("audio end")]
        public void Guide1_ConfirmOrTheEndOfTheSpeechFinishes(string how)
        {
            var before = Snapshot();
            var guide1 = new CheckGuide1Complete();
            GameObject window = NewWindow("UI/BeginnerGuideWindow1.prefab", before);

            if (how == "confirm")
            {
                window.GetComponent<BeginnerGuideWindow>().onConfirmClick();
            }
            else
            {
                window.GetComponent<baidu.VR.SpeechAsistant.AudioPlay>().AudioStop();
            }

            Assert.True(guide1.IsDone());
            Assert.DoesNotContain(window, UIManager.Instance.Opened);
            Assert.Equal(0, PlayerPrefs.GetInt("Course"));
        }

        [Fact]
        public void Guide2_OnPcShowsThePcGuideUntilItCompletes()
        {
            PlayerPrefs.SetInt("Course", 0);
            var before = Snapshot();
            var guide2 = new CheckGuide2Complete();
            GameObject window = NewWindow("UI/BeginnerGuideWindow2.prefab", before);
            Assert.False(guide2.IsDone());

            window.GetComponent<BeginnerGuidePC>().onComplete();

            Assert.True(guide2.IsDone());
            Assert.Equal(1, PlayerPrefs.GetInt("Course"));
            Assert.DoesNotContain(window, UIManager.Instance.Opened);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(true, false)]
        [InlineData(false, false)]
        public void XiaoduGuide_AgreeAsksForTheMicrophoneAndStartsTheAssistantIfGranted(bool agree, bool granted)
        {
            var voice = Baidu.VR.Singleton2<VoiceCheck>.Instance;
            var grantedList = (ICollection<PermissionType>)Device.GetType().GetProperty("Granted").GetValue(Device);
            bool wasGranted = grantedList.Contains(PermissionType.RECORD_AUDIO);
            if (granted) grantedList.Add(PermissionType.RECORD_AUDIO); else grantedList.Remove(PermissionType.RECORD_AUDIO);
            typeof(VoiceCheck).GetProperty("Listening").SetValue(voice, false);
            int asked = Device.Requested.Count(p => p == PermissionType.RECORD_AUDIO);
            try
            {
                var before = Snapshot();
                var step = new CheckGuideXiaoduComplete();
                GameObject window = NewWindow("UI/XiaoduGuideWindow.prefab", before);
                var script = window.GetComponent<BeginnerGuideXiaodu>();

                (agree ? script.OnAgreeOpenSysPermissions : script.OnNotAgreeOpenSysPermissions)();

                Assert.True(step.IsDone());
                Assert.Equal(1, PlayerPrefs.GetInt("Course"));
                Assert.DoesNotContain(window, UIManager.Instance.Opened);
                Assert.Equal(asked + (agree ? 1 : 0), Device.Requested.Count(p => p == PermissionType.RECORD_AUDIO));
                Assert.Equal(agree && granted, voice.Listening);
                // Agreeing without the permission starts the assistant when the device reports the grant.
                MessageDispatcher.SendMessageData("NewPermissionResult", new PermissionResultData { permissionType = PermissionType.RECORD_AUDIO, success = true });
                Assert.Equal(agree, voice.Listening);
            }
            finally
            {
                if (wasGranted) grantedList.Add(PermissionType.RECORD_AUDIO); else grantedList.Remove(PermissionType.RECORD_AUDIO);
            }
        }

        // ---- PC wait panel ----

        private static (CheckMainProcess step, WaitPanel panel) OpenWaitPanel()
        {
            var before = Snapshot();
            var step = NewStep("CheckWaitPanel");
            GameObject go = NewWindow("WaitPanel", before);
            return (step, go.GetComponent<WaitPanel>());
        }

        [Fact]
        public void WaitPanel_ContinueAfterTheNoticeCheckReportsPlayBeginAndFinishes()
        {
            PlayerPrefs.SetInt("NOTICE_OPEN", 1);
            WithReply("/notice", 200, "{\"data\":[]}", () =>
            {
                var (step, panel) = OpenWaitPanel();
                Assert.False(string.IsNullOrEmpty(panel.version.text));
                Assert.True(AppFixture.RunUntil(() => app.Server.Last("/notice").Path != null, 120));
                EngineLoop.RunFrames(2);
                int uploads = Uploads();

                panel.continueBtn.onClick.Invoke();
                EngineLoop.RunFrames(1);

                Assert.True(step.IsDone());
                Assert.Equal(uploads + 1, Uploads());
                Assert.False(panel.continueBtn.gameObject.activeSelf);
                UIManager.Instance.Close(panel.gameObject);
            });
        }

        [Fact]
        public void WaitPanel_ContinueWaitsForTheNoticeCheck()
        {
            WithReply("/notice", 200, "{\"nodata\":1}", () =>
            {
                var (step, panel) = OpenWaitPanel();
                panel.continueBtn.onClick.Invoke();
                Assert.False(step.IsDone());
                // A reply with no data field ends the check all the same.
                EngineLoop.RunFrames(10);
                panel.continueBtn.onClick.Invoke();
                Assert.True(step.IsDone());
                UIManager.Instance.Close(panel.gameObject);
            });
        }

        [Theory]
        // Not opened before on this device: the notices open themselves.
        [InlineData(0, 1, 200, true)]
        // Opened before, but an active notice pushes every time.
        [InlineData(1, 2, 200, true)]
        [InlineData(1, 1, 200, false)]
        // The notice check failed: Continue is free at once.
        [InlineData(0, 2, 500, false)]
        public void WaitPanel_NoticesOpenByThePushRuleThenContinueIsFree(int noticeOpen, int pushRate, int status, bool opens)
        {
            PlayerPrefs.SetInt("NOTICE_OPEN", noticeOpen);
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string notices = "{\"data\":[{\"begin_time\":" + (now - 60000) + ",\"end_time\":" + (now + 60000) + ",\"push_rate\":" + pushRate + "}]}";
            WithReply("/notice", status, notices, () =>
            {
                var before = Snapshot();
                var (step, panel) = OpenWaitPanel();
                before.Add(panel.gameObject);
                bool opened = AppFixture.RunUntil(() => UIManager.Instance.Opened.Any(w => !before.Contains(w) && w.name.StartsWith("Assets/Prefabs/Mobile/UI/NoticeWindow.prefab", StringComparison.Ordinal)), 60);
                Assert.Equal(opens, opened);
                EngineLoop.RunFrames(2);

                panel.continueBtn.onClick.Invoke();
                Assert.True(step.IsDone());
                foreach (var w in UIManager.Instance.Opened.Where(w => !before.Contains(w)).ToArray()) UIManager.Instance.Close(w);
                UIManager.Instance.Close(panel.gameObject);
            });
        }

        [Fact]
        public void WaitPanel_LogOutConfirmedLogsOutAndSilencesTheAudio()
        {
            var login = (LoginService)ILoginService.Service;
            bool wasLoggedIn = login.IsLogin;
            var audio = Baidu.VR.Singleton2<Baidu.VR.Zion.Global.AudioManager>.Instance;
            float bg = audio.VolumeBG, effect = audio.VolumeEffect;
            var (step, panel) = OpenWaitPanel();
            var before = Snapshot();

            panel.logOutBtn.onClick.Invoke();
            GameObject confirm = NewWindow("UI/ServiceRetaining.prefab", before);
            confirm.GetComponent<CommonRemindWindow>().onConfirmClick.Invoke();

            Assert.Equal("Logout", login.Calls.Last());
            Assert.Equal((0f, 0f), (audio.VolumeBG, audio.VolumeEffect));
            Assert.DoesNotContain(confirm, UIManager.Instance.Opened);
            login.IsLogin = wasLoggedIn;
            audio.UpdateVolumeBG(bg);
            audio.UpdateVolumeEffect(effect);
            UIManager.Instance.Close(panel.gameObject);
        }

        // ---- Debug console ----

        private static (CheckDebugWindow step, XRBehaviour window, GameObject go) OpenDebugWindow()
        {
            var before = Snapshot();
            var step = new CheckDebugWindow();
            GameObject go = NewWindow("UI/DebugWindow.prefab", before);
            return (step, go.GetComponent<XRBehaviourUnity>().DllClass, go);
        }

        private static void Confirm(XRBehaviour window, string command)
        {
            ((InputField)Field(window, "inputField")).text = command;
            window.OnUIEventListener("Confirm", null);
        }

        [Fact]
        public void DebugConsole_AGmCommandSetsTheEnvironment_OtherTextGoesToTheServer_CloseFinishes()
        {
            string ip = DllMain.ip;
            var (step, window, go) = OpenDebugWindow();
            var sent = new List<SyncObject>();
            MessageHandler onSync = m => sent.Add((SyncObject)m.Data);
            MessageDispatcher.AddListener("NewSyncObject", onSync, true);
            int enables = 0;
            MessageHandler onEnable = m => enables++;
            MessageDispatcher.AddListener("ConferenceEnableAWSD", onEnable, true);
            try
            {
                Confirm(window, "#gm ip 10.1.2.3");
                Assert.Equal("10.1.2.3", DllMain.ip);
                Assert.Contains("\"ip\":\"10.1.2.3\"", ((Text)Field(window, "text")).text);
                EngineLoop.RunFrames(10);
                Assert.Contains("\"ip\":\"10.1.2.3\"", System.IO.File.ReadAllText(Baidu.VR.Singleton2<Baidu.Meta.MCK.MetaEntrance.MetaEntrance>.Instance.GetEnvironmentPath()));
                Assert.Empty(sent);

                Field(window, "dstobj");
                window.GetType().GetField("dstobj").SetValue(window, 42UL);
                Confirm(window, "add_item 6000000088 1");
                SyncObject sync = Assert.Single(sent);
                Assert.Equal(("#server_gm add_item 6000000088 1", 42UL), (sync.cmd, sync.instanceIds.Single()));
                sync.response(0, "ok");
                Assert.Equal("OK ok", ((InputField)Field(window, "inputField")).text);
                Assert.Equal(0UL, window.GetType().GetField("dstobj").GetValue(window));

                Assert.False(step.IsDone());
                window.OnUIEventListener("Close", null);
                Assert.True(step.IsDone());
                Assert.DoesNotContain(go, UIManager.Instance.Opened);
                EngineLoop.RunFrames(1);
                Assert.True(enables > 0);
            }
            finally
            {
                MessageDispatcher.RemoveListener("NewSyncObject", onSync, true);
                MessageDispatcher.RemoveListener("ConferenceEnableAWSD", onEnable, true);
                DllMain.ip = ip;
            }
        }

        [Theory]
        [InlineData("#gm trans 1.5 2 -3", true)]
        [InlineData("#gm trans 1 2", false)]
        [InlineData("#gm  trans 1 2 3", false)]
        [InlineData("#gm trans a b c", false)]
        public void DebugConsole_TransTeleportsOnlyWithThreeNumbers(string command, bool moves)
        {
            var player = Baidu.VR.Singleton2<Baidu.APPFramework.InputSDK.Player>.Instance;
            Vector3 start = new Vector3(7, 8, 9);
            player.trackingOriginTransform.position = start;
            var (step, window, go) = OpenDebugWindow();
            var sent = new List<object>();
            MessageHandler onSync = m => sent.Add(m.Data);
            MessageDispatcher.AddListener("NewSyncObject", onSync, true);
            try
            {
                Confirm(window, command);
                Assert.Equal(moves ? new Vector3(1.5f, 2, -3) : start, player.trackingOriginTransform.position);
                Assert.Empty(sent);
            }
            finally
            {
                MessageDispatcher.RemoveListener("NewSyncObject", onSync, true);
                window.OnUIEventListener("Close", null);
            }
        }

        [Theory]
        [InlineData("#gm version 12", "version", 12)]
        [InlineData("#gm port 8123", "port", 8123)]
        [InlineData("#gm log true", "log", true)]
        [InlineData("#gm appId app-7", "appId", "app-7")]
        [InlineData("#gm appSecretId s-9", "appSecretId", "s-9")]
        public void DebugConsole_EachEnvironmentCommandSetsItsValue(string command, string field, object value)
        {
            var dllField = typeof(DllMain).GetField(field);
            object old = dllField.GetValue(null);
            var (step, window, go) = OpenDebugWindow();
            try
            {
                Confirm(window, command);
                Assert.Equal(value, dllField.GetValue(null));
            }
            finally
            {
                window.OnUIEventListener("Close", null);
                dllField.SetValue(null, old);
            }
        }

        [Fact]
        public void DebugPanel_ShowsTheEnvironmentVersionAndPlayerPosition()
        {
            var player = Baidu.VR.Singleton2<Baidu.APPFramework.InputSDK.Player>.Instance;
            var (step, window, go) = OpenDebugWindow();
            try
            {
                player.transform.position = new Vector3(1.5f, 0, -3.25f);
                EngineLoop.RunFrames(3);
                Assert.Equal("(1.50 , 0.00 , -3.25)", ((Text)Field(window, "text_playerPos")).text);
                Assert.StartsWith("Ver: ", ((Text)Field(window, "versionInfo")).text);
                Assert.Contains("\"port\":" + DllMain.port, ((Text)Field(window, "text")).text);
            }
            finally
            {
                window.OnUIEventListener("Close", null);
            }
        }

        // ---- Scene picker ----

        [Fact]
        public void ScenePicker_APlayerEnteringListsTheSpacesAndEntersTheChosenOne()
        {
            WorldInfo world = GlobalData.Instance.CurWorld;
            GlobalData.Instance.CurWorld = new WorldInfo { spaces = new[] { new Space { id = 501, name = "广场" }, new Space { id = 502, name = "会议厅" } } };
            var point = new GameObject("ChooseScenePoint");
            point.AddComponent<XRBehaviourUnity>().scriptClassName = "Hotfix.Standard.ChooseScenePoint";
            var player = new GameObject("player");
            player.AddComponent<Baidu.VR.Player>();
            var collider = new GameObject("feet").AddComponent<CapsuleCollider>();
            collider.transform.SetParent(player.transform);
            try
            {
                EngineLoop.RunFrames(1);
                Assert.Equal(new Vector3(3.8f, 54.42f, 423f), point.transform.position);
                var before = Snapshot();
                point.GetComponent<XRBehaviourUnity>().DllClass.OnTriggerEnter(collider);
                GameObject picker = NewWindow("UI/ChooseScene.prefab", before);
                var choose = picker.GetComponent<ChooseScene>();
                Assert.Equal(new[] { (0, "广场"), (1, "会议厅") }, choose.Items);
                point.GetComponent<XRBehaviourUnity>().DllClass.OnTriggerEnter(collider);
                EngineLoop.RunFrames(3);
                Assert.Single(UIManager.Instance.Opened, w => !before.Contains(w));

                choose.Choose(1);

                Assert.Equal(502UL, NetworkManager.Instance.Sent.Last(c => c.Name == "ApplyEnterWorldSpace").Args[0]);
                Assert.DoesNotContain(picker, UIManager.Instance.Opened);
            }
            finally
            {
                GlobalData.Instance.CurWorld = world;
                UnityEngine.Object.Destroy(point);
                UnityEngine.Object.Destroy(player);
            }
        }

        // ---- Developer interface ----

        private static Args2 Diy(string type, object arg2, string extra = "") =>
            new Args2 { arg1 = "{\"Type\":\"" + type + "\"" + extra + "}", arg2 = arg2 };

        [Fact]
        public void DeveloperDiy_ShowTipsShowsTheText()
        {
            MessageDispatcher.SendMessageData("Type_MainUIDIY", Diy("DeveloperDIY_ShowTips", "dev_tip_key"));
            EngineLoop.RunFrames(2);
            Assert.Contains(Hotfix.Standard.Utils.GetText("dev_tip_key"), Baidu.Meta.MCK.UI.Utils.Shown);
        }

        [Theory]
        [InlineData(true, "InEditorMode")]
        [InlineData(false, "ExitEditorMode")]
        public void DeveloperDiy_EditorModeSendsItsMessage(bool on, string message)
        {
            int got = 0;
            MessageHandler h = m => got++;
            MessageDispatcher.AddListener(message, h, true);
            bool closed = Hotfix.Standard.NPC.NPCUIManager.Inst.IsNeedCloseDialogPanel;
            try
            {
                MessageDispatcher.SendMessageData("Type_MainUIDIY", Diy("DeveloperDIY_IsEdiotrMode", on));
                EngineLoop.RunFrames(2);
            }
            finally
            {
                MessageDispatcher.RemoveListener(message, h, true);
                Hotfix.Standard.NPC.NPCUIManager.Inst.IsNeedCloseDialogPanel = closed; // the NPC panel would stay hidden for later tests
            }
            Assert.Equal(1, got);
        }
        [Fact]
        public void DeveloperDiy_AButtonGoesToTheUserDefinedBar()
        {
            var bar = Hotfix.Standard.Singleton<Hotfix.Standard.UI.UserDefinedBarMngr>.Inst;
            var button = new GameObject("diy button");
            try
            {
                MessageDispatcher.SendMessageData("Type_MainUIDIY", Diy("DeveloperDIY_Button", button, ",\"Index\":0,\"UserDefinedUI\":" + (int)Hotfix.Standard.UI.UserDefinedUI.UserDefinedUI_RightTop));
                EngineLoop.RunFrames(2);
                if ((bool)Field(bar, "_ini"))
                {
                    Assert.NotNull(button.transform.parent);
                }
                else
                {
                    var queued = ((IEnumerable<Hotfix.Standard.UI.UserDefinedBtnData>)Field(bar, "DataQue")).Last();
                    Assert.Equal((button, Hotfix.Standard.UI.UserDefinedUI.UserDefinedUI_RightTop, 0), (queued.obj, queued.type, queued.index));
                }
            }
            finally
            {
                UnityEngine.Object.Destroy(button);
            }
        }

        [Fact]
        public void DeveloperTopNameBrand_AddsTheObjectToTheTopNameList()
        {
            var brand = new GameObject("brand");
            try
            {
                Hotfix.Standard.Singleton<DeveloperInterface>.Inst.TopNameBrandDIY(new Message { Data = new Args1 { arg1 = brand } });
                Assert.Contains(brand, Hotfix.Standard.Singleton<Hotfix.Standard.UI.UserDefinedTopNameMgr>.Inst.ObjList);
            }
            finally
            {
                Hotfix.Standard.Singleton<Hotfix.Standard.UI.UserDefinedTopNameMgr>.Inst.ObjList.Remove(brand);
                UnityEngine.Object.Destroy(brand);
            }
        }

        [Fact]
        public void DeveloperHotkey2_OpensTheNetworkErrorWindow_WhoseRetryRestarts()
        {
            Hotfix.Standard.Singleton<DeveloperInterface>.Inst.Test();
            var before = Snapshot();
            for (int frame = 0; frame < 2; frame++)
            {
                // The poller looks every 0.033 s, so over two frames it sees the key once.
                Input.Down.Add(KeyCode.Alpha2);
                EngineLoop.RunFrame();
            }
            GameObject window = NewWindow("UI/ServiceRetaining.prefab", before);

            window.GetComponent<CommonRemindWindow>().onConfirmClick.Invoke();
            Assert.Equal((true, true), Baidu.APPFramework.Utility.App.Restarts.Last());
            Assert.DoesNotContain(window, UIManager.Instance.Opened);
        }

        // ---- Meeting-hall transfer stage ----

        private static XRBehaviour Transfer() =>
            (XRBehaviour)Field(Hotfix.Standard.BigWorld.Scene.SceneMeetingTransfer.Get(), "transfer");

        private static GameObject StartHallLoading()
        {
            var stage = new GameObject("ConferenceHallLoading");
            stage.AddComponent<XRBehaviourUnity>().scriptClassName = "Hotfix.Standard.ConferenceHallLoading";
            Assert.True(AppFixture.RunUntil(() => Transfer() != null, 30));
            return stage;
        }

        private static UnityEngine.Playables.PlayableDirector Director(XRBehaviour timeline) =>
            (UnityEngine.Playables.PlayableDirector)Field(timeline, "director");

        [Fact]
        public void HallLoading_EnterPlaysTheEnterShotUntilTheSceneHasLoaded()
        {
            DllMain.isExitWigwam = false;
            GameObject stage = StartHallLoading();
            XRBehaviour timeline = Transfer();
            Assert.True((bool)Field(timeline, "isTransferring"));
            Assert.Equal(0d, Director(timeline).initialTime);

            GlobalData.SendCoreEvent("SceneLoading", new SceneLoading { status = SceneLoadingStatus.LoadSceneAsync });
            EngineLoop.RunFrames(2);
            Assert.Same(timeline, Transfer());

            GlobalData.SendCoreEvent("SceneLoading", new SceneLoading { status = SceneLoadingStatus.Finish });
            EngineLoop.RunFrames(2);
            Assert.Null(Transfer());
            Assert.True(timeline.gameObject == null);
            UnityEngine.Object.Destroy(stage);
        }

        [Fact]
        public void HallLoading_ExitPlaysTheExitShotOnceBackInTheBigWorld()
        {
            WorldInfo world = GlobalData.Instance.CurWorld;
            ulong space = GlobalData.Instance.CurSpace.id;
            GlobalData.Instance.CurWorld = new WorldInfo { bigWorldSpaceId = 900 };
            GlobalData.Instance.CurSpace.id = 31;
            DllMain.isExitWigwam = true;
            try
            {
                GameObject stage = StartHallLoading();
                XRBehaviour timeline = Transfer();
                Assert.Equal(1d, Director(timeline).initialTime);

                GlobalData.SendCoreEvent("SceneLoading", new SceneLoading { status = SceneLoadingStatus.Finish });
                EngineLoop.RunFrames(2);
                Assert.False(DllMain.isExitWigwam);
                GlobalData.Instance.CurSpace.id = 900;
                EngineLoop.RunFrames(60);

                Assert.Equal(4.5d, Director(timeline).initialTime);
                Assert.True(AppFixture.RunUntil(() => timeline.gameObject == null, 60));
                Assert.Null(Transfer());
                UnityEngine.Object.Destroy(stage);
            }
            finally
            {
                GlobalData.Instance.CurWorld = world;
                GlobalData.Instance.CurSpace.id = space;
                DllMain.isExitWigwam = false;
            }
        }
    }
}
