using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.Avatar.Create;
using Baidu.Meta.MCK.Avatar.Create.Adaptor;
using Baidu.Meta.MCK.Loading;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Custom.Adaptor;
using Hotfix.Standard;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using EventType = Baidu.Meta.MCK.Login.EventType;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>What the app and the server do in these tests, and the state they put back.</summary>
    internal sealed class AccountScene : IDisposable
    {
        public readonly LoginService Service = (LoginService)ILoginService.Service;
        public readonly List<CoreEvent> CoreEvents = new List<CoreEvent>();
        private readonly AppFixture app;
        private readonly int requests, sent, steps, avatarCalls, loginCalls, reports;
        private readonly (AccountInfo, bool, bool, bool, bool, string, string, string, bool, VerifyResult, bool, int, WorldInfo, Space, Role[], bool) saved;
        private readonly (RenderPipelineAsset Graphics, RenderPipelineAsset Quality, LoadingService Loading, bool IsLoading, LoadingMode Mode, OpenExtra Extra, object WaitInitMainUI, object AllGuideCompleted) shown;
        private readonly Func<string, string, (int, string)> reply;
        private static readonly Type MainLogic = typeof(DllMain).Assembly.GetType("Hotfix.Standard.MainLogic");

        public AccountScene(AppFixture app)
        {
            this.app = app;
            var g = GlobalData.Instance;
            saved = (g.AccountInfo, g.IsLogin, g.IsAnonymousLogin, g.MetaStack, g.CloudPhone, g.vr_account_id, g.vr_token, Login.bduss,
                Service.IsLogin, Service.VerifyResult, Login.isWebViewLogin, DllMain.curPlatform, g.CurWorld, g.CurSpace, DllMain.roles, DllMain.forceBalcony);
            var loading = (LoadingService)ILoadingService.Service;
            shown = (GraphicsSettings.defaultRenderPipeline, QualitySettings.renderPipeline, loading, loading.IsLoading, loading.Mode, loading.Extra,
                MainLogic.GetField("waitInitMainUI").GetValue(null), MainLogic.GetField("allGuideCompleted").GetValue(null));
            reply = app.Server.Reply;
            g.AccountInfo = new AccountInfo();
            requests = app.Server.Requests.Count;
            sent = NetworkManager.Instance.Sent.Count;
            steps = Login.Steps.Count;
            avatarCalls = IAvatarCreateService.Calls.Count;
            loginCalls = Service.Calls.Count;
            reports = Report.Instance.Records.Count;
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent);
        }

        private void OnCoreEvent(IMessage m) => CoreEvents.Add((CoreEvent)m.Data);

        public CoreEvent Event(string type) => CoreEvents.LastOrDefault(e => e.type == type);
        public IEnumerable<string> NewSteps => Login.Steps.Skip(steps);
        public IEnumerable<string> NewAvatarCalls => IAvatarCreateService.Calls.Skip(avatarCalls);
        public IEnumerable<string> NewReports => Report.Instance.Records.Skip(reports);
        public int NewLoginCalls => Service.Calls.Skip(loginCalls).Count(c => c == "Login");
        public int NewCalls(string name) => NetworkManager.Instance.Sent.Skip(sent).Count(c => c.Name == name);

        /// <summary>The first request to a path ending so, made since the scene began.</summary>
        public (string Method, string Path, string Query, string Body) Request(string pathEnd) =>
            app.Server.Requests.Skip(requests).FirstOrDefault(r => r.Path.EndsWith(pathEnd, StringComparison.Ordinal));

        /// <summary>Waits for a call over the game connection made since the scene began.</summary>
        public NetworkCall Call(string name, int skip = 0)
        {
            NetworkCall found = null;
            Assert.True(AppFixture.RunUntil(() => (found = NetworkManager.Instance.Sent.Skip(sent).Where(c => c.Name == name).Skip(skip).FirstOrDefault()) != null), name);
            return found;
        }

        public void Dispose()
        {
            EngineLoop.RunFrames(2);
            AppFixture.RunUntil(() => AppFixture.Window("UI/FullScreenWaiting/FullScreenWaiting.prefab") == null, 200);
            MessageDispatcher.RemoveListener("NewCoreEvent", OnCoreEvent);
            var g = GlobalData.Instance;
            (g.AccountInfo, g.IsLogin, g.IsAnonymousLogin, g.MetaStack, g.CloudPhone, g.vr_account_id, g.vr_token, Login.bduss,
                Service.IsLogin, Service.VerifyResult, Login.isWebViewLogin, DllMain.curPlatform, g.CurWorld, g.CurSpace, DllMain.roles, DllMain.forceBalcony) = saved;
            g.IsRestartFromAnonymous = false;
            (GraphicsSettings.defaultRenderPipeline, QualitySettings.renderPipeline) = (shown.Graphics, shown.Quality);
            if (shown.IsLoading && !shown.Loading.IsLoading)
            {
                shown.Loading.Open(shown.Mode, 0, 100, shown.Extra);
            }
            MainLogic.GetField("waitInitMainUI").SetValue(null, shown.WaitInitMainUI);
            MainLogic.GetField("allGuideCompleted").SetValue(null, shown.AllGuideCompleted);
            app.Server.Reply = reply;
        }
    }

    /// <summary>AppAccountMgr: the login service's events and the account messages, as AppAccountMgr.Init (DllMain.Main) listens to them.</summary>
    [Collection("App")]
    public class AccountTests
    {
        private readonly AppFixture app;

        public AccountTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void GuestLogin_PostsAnAnonymousRestLogin_ThenStoresTheAccountAndChecksTheGameServer()
        {
            using var scene = new AccountScene(app);
            int cookies = WebView.CookieClears;
            scene.Service.VerifyResult = new VerifyResult { vr_account_id = "guest-7", vr_token = "tok-7" };

            scene.Service.EventCenter.Send(EventType.AnonymousLogin);

            Assert.True(AppFixture.RunUntil(() => scene.NewSteps.Contains("CheckLoginGameServer")));
            Assert.Contains("\"anonymous\":true", scene.Request("/login").Body);
            Assert.StartsWith("游客", GlobalData.Instance.AccountInfo.name);
            Assert.True(GlobalData.Instance.IsAnonymousLogin);
            Assert.Equal(("guest-7", "tok-7"), (GlobalData.Instance.vr_account_id, GlobalData.Instance.vr_token));
            Assert.Equal(cookies + 1, WebView.CookieClears);
        }

        // A refused REST login comes back as the LoginFail event and ends as the core event LoginFailed.
        [Fact]
        public void GuestLogin_RefusedByTheServer_SendsLoginFailedWithTheReply()
        {
            using var scene = new AccountScene(app);
            app.Server.Reply = (path, body) => path.EndsWith("/login") ? (403, "account banned") : (200, "{\"code\":0,\"data\":{}}");

            scene.Service.EventCenter.Send(EventType.AnonymousLogin);

            Assert.True(AppFixture.RunUntil(() => scene.Event("LoginFailed") != null));
            Assert.Equal("account banned", scene.Event("LoginFailed").data);
            Assert.DoesNotContain("CheckLoginGameServer", scene.NewSteps);
            Assert.Equal("", GlobalData.Instance.vr_account_id);
        }

        [Fact]
        public void Logout_OnPC_ClearsLoginBdussAndCookies_ThenLogsOutOfTheApp()
        {
            using var scene = new AccountScene(app);
            int cookies = WebView.CookieClears;
            GlobalData.Instance.IsLogin = true;
            Login.bduss = "bd-old";

            scene.Service.EventCenter.Send(EventType.Logout);

            Assert.False(GlobalData.Instance.IsLogin);
            Assert.Equal("", Login.bduss);
            Assert.Equal(cookies + 1, WebView.CookieClears);
            Assert.Equal(new[] { "OnLogout" }, scene.NewSteps);
        }

        // Which platforms hand the logout to the app; a logged-in account loses its bduss too.
        [Theory]
        [InlineData(LoggerUtilsPlatform.VR, false, false, true, false, "")]
        [InlineData(LoggerUtilsPlatform.Android, false, false, false, false, "")]
        [InlineData(LoggerUtilsPlatform.Android, true, false, true, false, "")]
        [InlineData(LoggerUtilsPlatform.Win, false, true, true, true, "")]
        public void Logout_ByPlatform(int platform, bool metaStack, bool accountLoggedIn, bool logsOut, bool clearsCookies, string bdussAfter)
        {
            using var scene = new AccountScene(app);
            int cookies = WebView.CookieClears;
            DllMain.curPlatform = platform;
            GlobalData.Instance.MetaStack = metaStack;
            GlobalData.Instance.AccountInfo.isLogin = accountLoggedIn;
            Login.bduss = "bd-old";
            Login.isWebViewLogin = true;

            scene.Service.EventCenter.Send(EventType.Logout);

            Assert.Equal(logsOut, scene.NewSteps.Contains("OnLogout"));
            Assert.Equal(clearsCookies ? cookies + 1 : cookies, WebView.CookieClears);
            Assert.Equal(bdussAfter, Login.bduss);
            Assert.False(GlobalData.Instance.AccountInfo.isLogin);
            Assert.Equal(platform != LoggerUtilsPlatform.VR, Login.isWebViewLogin);
        }

        [Fact]
        public void LoginSucceed_CopiesTheVerifiedAccount_ThenChecksTheGameServerBeforeTellingTheStatus()
        {
            using var scene = new AccountScene(app);
            scene.Service.VerifyResult = new VerifyResult { bduss = "bd-9", displayName = "Ann", userAvatar = "ann.png", vr_account_id = "acc-9", vr_token = "tok-9" };

            scene.Service.EventCenter.Send(EventType.LoginSucceed);

            var account = GlobalData.Instance.AccountInfo;
            Assert.Equal((true, "Ann", "ann.png"), (account.isLogin, account.name, account.icon));
            Assert.Equal("bd-9", Login.bduss);
            Assert.Equal(("acc-9", "tok-9"), (GlobalData.Instance.vr_account_id, GlobalData.Instance.vr_token));
            Assert.Equal(new[] { "CheckLoginGameServer", "OnLoginStatusChanged" }, scene.NewSteps);
        }

        public static IEnumerable<object[]> LoginFailures => new[]
        {
            // event, data, MetaStack, step at the app's Login (or null), data of the LoginFailed core event
            new object[] { EventType.LoginFail, (401, "expired"), false, "OnLoginFail 401 expired", "expired" },
            new object[] { EventType.LoginFail, "no network", false, null, "no network" },
            new object[] { EventType.LoginFail, null, false, "OnLoginFail -1 ", "" },
            new object[] { EventType.LoginFail, 42, false, null, null },
            new object[] { EventType.LoginFail, "no network", true, null, "账号登录失败" },
            new object[] { EventType.WebviewLoginFail, null, false, "OnLoginFail -1 ", "" },
        };

        // What a failed login carries, by the data's type and MetaStack.
        [Theory]
        [MemberData(nameof(LoginFailures))]
        public void LoginFail_ByData(EventType type, object data, bool metaStack, string step, string failedEvent)
        {
            using var scene = new AccountScene(app);
            GlobalData.Instance.MetaStack = metaStack;
            GlobalData.Instance.IsLogin = true;

            scene.Service.EventCenter.Send(type, data);

            Assert.Equal(step == null ? new string[0] : new[] { step }, scene.NewSteps);
            Assert.Equal(failedEvent, scene.Event("LoginFailed")?.data);
            Assert.Equal(!metaStack, GlobalData.Instance.IsLogin);
        }

        [Fact]
        public void GetAccountInfo_LoggedIn_RebuildsTheAccount_BroadcastsIt_ThenPostsTheRestLoginWithTheBduss()
        {
            using var scene = new AccountScene(app);
            scene.Service.IsLogin = true;
            scene.Service.VerifyResult = new VerifyResult { bduss = "bd-4", displayName = "Bo", userAvatar = "bo.png" };

            MessageDispatcher.SendMessage(METAAction.GetAccountInfo);

            var account = GlobalData.Instance.AccountInfo;
            Assert.Equal((true, "Bo", "bo.png"), (account.isLogin, account.name, account.icon));
            Assert.Same(account, scene.Event("GetAccountInfo").data);
            Assert.True(AppFixture.RunUntil(() => scene.NewSteps.Contains("CheckLoginGameServer")));
            Assert.Equal("{\"anonymous\":false,\"bduss\":\"bd-4\"}", scene.Request("/login").Body);
        }

        // The login state rules of OnGetAccountInfo and whether the REST login follows.
        [Theory]
        // service logged in, verified bduss, cloud phone, guest, MetaStack, stored bduss → logged in, REST login posted
        [InlineData(true, "", false, false, false, "", false, false)]
        [InlineData(false, "", true, false, false, "bd-s", true, true)]
        [InlineData(false, "", false, true, true, "", true, true)]
        [InlineData(true, "", false, false, true, "", true, false)]
        [InlineData(false, "", false, false, false, "bd-s", true, true)]
        [InlineData(false, "", false, false, false, "", false, false)]
        public void GetAccountInfo_LoginRules(bool serviceLogin, string verifiedBduss, bool cloudPhone, bool guest, bool metaStack, string storedBduss, bool loggedIn, bool posts)
        {
            using var scene = new AccountScene(app);
            scene.Service.IsLogin = serviceLogin;
            scene.Service.VerifyResult = new VerifyResult { bduss = verifiedBduss, displayName = "X" };
            GlobalData.Instance.CloudPhone = cloudPhone;
            GlobalData.Instance.IsAnonymousLogin = guest;
            GlobalData.Instance.MetaStack = metaStack;
            Login.bduss = storedBduss;

            MessageDispatcher.SendMessage(METAAction.GetAccountInfo);
            EngineLoop.RunFrames(3);

            Assert.Equal(loggedIn, GlobalData.Instance.AccountInfo.isLogin);
            Assert.Equal(posts, scene.Request("/login").Body != null);
            if (metaStack && serviceLogin)
            {
                Assert.Equal(SystemInfo.deviceName, GlobalData.Instance.AccountInfo.name);
            }
        }

        [Fact]
        public void InviteCodeBind_PostsTheCode_AndOnCodeZeroLogsInToTheGameServer()
        {
            using var scene = new AccountScene(app);
            app.Server.Reply = (path, body) => (200, "{\"code\":0,\"message\":\"bound\"}");

            MessageDispatcher.SendMessageData(METAAction.InviteCodeBind, new InviteCodeBind { code = "ABC123" });

            Assert.True(AppFixture.RunUntil(() => scene.Event("InviteCodeBindSuccessed") != null));
            Assert.Equal(("POST", "{\"invite_code\":\"ABC123\"}"), (scene.Request("/invite/bind").Method, scene.Request("/invite/bind").Body));
            Assert.Equal("bound", scene.Event("InviteCodeBindSuccessed").data);
            Assert.Contains("LoginGameServer", scene.NewSteps);
        }

        // A refused code, a failed reply and a reply that is not JSON all end in InviteCodeBindFailed.
        [Theory]
        [InlineData(200, "{\"code\":40012,\"message\":\"code used\"}", "code used")]
        [InlineData(502, "bad gateway", "bad gateway")]
        [InlineData(200, "<html>", "JsonReaderException")]
        public void InviteCodeBind_Failures(int status, string reply, string failure)
        {
            using var scene = new AccountScene(app);
            app.Server.Reply = (path, body) => (status, reply);

            MessageDispatcher.SendMessageData(METAAction.InviteCodeBind, new InviteCodeBind { code = "ABC123" });

            Assert.True(AppFixture.RunUntil(() => scene.Event("InviteCodeBindFailed") != null));
            Assert.Contains(failure, (string)scene.Event("InviteCodeBindFailed").data);
            Assert.Null(scene.Event("InviteCodeBindSuccessed"));
            Assert.DoesNotContain("LoginGameServer", scene.NewSteps);
        }

        [Fact]
        public void DevelopCompanyChoosed_SetsTheDirectServer_ThenLogsInDirectly()
        {
            using var scene = new AccountScene(app);
            var entrance = MetaEntrance.Instance;
            var before = (entrance.DirectConnectIP, entrance.DirectConnectPort, entrance.choose_develop_id, entrance.DirectLogins);
            try
            {
                MessageDispatcher.SendMessageData(METAAction.DevelopCompanyChoosed,
                    new Baidu.VR.Zion.Global.Message.Args3 { arg1 = "10.0.0.8", arg2 = (ushort)9100, arg3 = "dev-3" });

                Assert.Equal(("10.0.0.8", (ushort)9100, "dev-3", before.DirectLogins + 1),
                    (entrance.DirectConnectIP, entrance.DirectConnectPort, entrance.choose_develop_id, entrance.DirectLogins));
            }
            finally
            {
                (entrance.DirectConnectIP, entrance.DirectConnectPort, entrance.choose_develop_id) = (before.DirectConnectIP, before.DirectConnectPort, before.choose_develop_id);
            }
        }
    }

    internal static class LoggerUtilsPlatform
    {
        public const int VR = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR;
        public const int Android = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Andorid;
        public const int Win = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win;
    }

    /// <summary>AvatarPiplineMngr through the adaptors the app calls, and the debounce of CalriTo.</summary>
    [Collection("App")]
    public class PipelineAndDebounceTests
    {
        private const string Waiting = "UI/FullScreenWaiting/FullScreenWaiting.prefab";
        private readonly AppFixture app;

        public PipelineAndDebounceTests(AppFixture app)
        {
            this.app = app;
        }

        private static AvatarPiplineMngr Pipelines => Hotfix.Standard.Singleton<AvatarPiplineMngr>.Inst;
        private static IAvatarCreateServiceAdaptor AvatarAdaptor => Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.MetaCore.Adaptor.AdaptorMgr>.Inst.Get<IAvatarCreateServiceAdaptor>();
        private static MainUIServiceAdaptor MainUIAdaptor => (MainUIServiceAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.MetaCore.Adaptor.AdaptorMgr>.Inst.Get<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor>();

        /// <summary>Runs a pipeline test from the scene pipeline given, and puts the pipelines back.</summary>
        private static void WithScenePipeline(RenderPipelineAsset scene, Action test)
        {
            var before = (GraphicsSettings.defaultRenderPipeline, QualitySettings.renderPipeline, Pipelines.LastScenePipline);
            try
            {
                GraphicsSettings.defaultRenderPipeline = scene;
                MainUIAdaptor.SaveLastPipline();
                test();
            }
            finally
            {
                AppFixture.RunUntil(() => AppFixture.Window(Waiting) == null, 200);
                (GraphicsSettings.defaultRenderPipeline, QualitySettings.renderPipeline, Pipelines.LastScenePipline) = before;
            }
        }

        [Fact]
        public void ChangePipline_ToAvatar_ShowsTheWaitingWindow_SwitchesBehindIt_AndClosesItTwoSecondsLater()
        {
            WithScenePipeline(null, () =>
            {
                bool called = false;
                AvatarAdaptor.ChangePipline(true, () => called = true);
                Assert.False(called);

                Assert.True(AppFixture.RunUntil(() => AppFixture.Window(Waiting) != null, 3));
                Assert.True(called);
                Assert.Same(GlobalData.Instance.Urp, GraphicsSettings.defaultRenderPipeline);
                Assert.Same(GlobalData.Instance.Urp, QualitySettings.renderPipeline);
                Assert.True(Pipelines.IsUrp);
                EngineLoop.RunFrames(90);
                Assert.NotNull(AppFixture.Window(Waiting));
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window(Waiting) == null, 20));
            });
        }

        // On the target already, the callback runs at once and no window opens.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChangePipline_AlreadyOnTheTarget_CallsBackAtOnce(bool avatar)
        {
            WithScenePipeline(null, () =>
            {
                GraphicsSettings.defaultRenderPipeline = avatar ? GlobalData.Instance.Urp : null;
                bool called = false;
                AvatarAdaptor.ChangePipline(avatar, () => called = true);

                Assert.True(called);
                EngineLoop.RunFrames(3);
                Assert.Null(AppFixture.Window(Waiting));
            });
        }

        // A second switch while the first close is pending keeps the window two seconds after the second.
        [Fact]
        public void ChangePipline_SwitchedBackWithinTwoSeconds_ClosesTwoSecondsAfterTheLastSwitch()
        {
            WithScenePipeline(null, () =>
            {
                AvatarAdaptor.ChangePipline(true, null);
                EngineLoop.RunFrames(50);
                AvatarAdaptor.ChangePipline(false, null);
                EngineLoop.RunFrames(60);

                Assert.NotNull(AppFixture.Window(Waiting));
                Assert.Null(GraphicsSettings.defaultRenderPipeline);
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window(Waiting) == null, 50));
            });
        }

        [Fact]
        public void SaveLastPipline_ThenLeavingTheAvatar_RestoresTheSavedScenePipeline()
        {
            var scenePipeline = ScriptableObject.CreateInstance<RenderPipelineAsset>();
            WithScenePipeline(scenePipeline, () =>
            {
                AvatarAdaptor.ChangePipline(true, null);
                Assert.True(AppFixture.RunUntil(() => GraphicsSettings.defaultRenderPipeline == GlobalData.Instance.Urp, 3));

                AvatarAdaptor.CreatePlayerAvatar_OnBack();

                Assert.True(AppFixture.RunUntil(() => GraphicsSettings.defaultRenderPipeline == scenePipeline, 3));
                Assert.Same(scenePipeline, QualitySettings.renderPipeline);
            });
        }

        /// <summary>A scene object hosting UIOpenPanelHelper that opens the given panel, as the app's scene holds one.</summary>
        private static XRBehaviourUnity PanelButton(string panel)
        {
            var go = new GameObject("OpenPanelButton");
            var host = go.AddComponent<XRBehaviourUnity>();
            host.OtherData = panel;
            host.scriptClassName = "Hotfix.Standard.UI.UIOpenPanelHelper";
            EngineLoop.RunFrame();
            return host;
        }

        [Fact]
        public void OpenPanelButton_ClickedTwiceWithinADebounce_OpensThePanelOnce()
        {
            const string panel = "UI/DebounceTestPanel.prefab";
            var button = PanelButton(panel);
            try
            {
                button.DllClass.OnUIEventListener("click", button.gameObject);
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window(panel) != null, 3));
                UIManager.Instance.Close(AppFixture.Window(panel));

                EngineLoop.RunFrames(5);
                button.DllClass.OnUIEventListener("click", button.gameObject);
                EngineLoop.RunFrames(3);
                Assert.Null(AppFixture.Window(panel));

                EngineLoop.RunFrames(20);
                button.DllClass.OnUIEventListener("click", button.gameObject);
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window(panel) != null, 3));
            }
            finally
            {
                UIManager.Instance.Close(AppFixture.Window(panel));
                Object.Destroy(button.gameObject);
            }
        }

        // The rules of CanTrigger: a repeat within 0.3 s is refused, another name passes, and each call restarts the window.
        [Theory]
        [InlineData(new[] { 0, 10 }, new[] { "a", "a" }, new[] { true, false })]
        [InlineData(new[] { 0, 20 }, new[] { "a", "a" }, new[] { true, true })]
        [InlineData(new[] { 0, 1 }, new[] { "a", "b" }, new[] { true, true })]
        [InlineData(new[] { 0, 10, 10 }, new[] { "a", "a", "a" }, new[] { true, false, false })]
        [InlineData(new[] { 0, 1, 1 }, new[] { "a", "b", "a" }, new[] { true, true, true })]
        public void CanTrigger_Rules(int[] framesBefore, string[] names, bool[] expected)
        {
            string prefix = Guid.NewGuid().ToString("N");
            var got = new List<bool>();
            for (int i = 0; i < names.Length; i++)
            {
                EngineLoop.RunFrames(framesBefore[i]);
                got.Add(Hotfix.Standard.Utils.CanTrigger(prefix + names[i]));
            }
            Assert.Equal(expected, got);
        }
    }

    /// <summary>Balcony, created by class name on a scene object as the app's first scene holds it.</summary>
    [Collection("App")]
    public class BalconyTests
    {
        private const string WorldJson = "{\"id\":7,\"bigWorldSpaceId\":100,\"spaces\":[{\"id\":100,\"name\":\"big world\"}]}";
        private readonly AppFixture app;

        public BalconyTests(AppFixture app)
        {
            this.app = app;
        }

        private static XRBehaviourUnity NewBalcony(bool force)
        {
            DllMain.forceBalcony = force;
            GameObject go = Object.Instantiate(Resources.Load<GameObject>("Balcony"));
            go.name = "Balcony";
            var host = go.AddComponent<XRBehaviourUnity>();
            host.scriptClassName = "Hotfix.Standard.Balcony";
            return host;
        }

        private static void Remove(XRBehaviourUnity host)
        {
            if (host != null)
            {
                Object.Destroy(host.gameObject);
                EngineLoop.RunFrame();
            }
        }

        /// <summary>The app tells the login wait step that the login went through.</summary>
        private static void LoginSucceeds(bool stayLoggedIn)
        {
            GlobalData.Instance.IsLogin = stayLoggedIn;
            GlobalData.SendCoreEvent("LoginSuccessed", null, true);
        }

        /// <summary>The app enters the big world: its current space, the EnterSpace core event, the loading screen closing.</summary>
        private static void EnterBigWorld()
        {
            GlobalData.Instance.CurSpace = GlobalData.Instance.CurWorld.spaces[0];
            GlobalData.SendCoreEvent("EnterSpace");
            ILoadingService.Service.Close();
        }

        [Fact]
        public void FirstEntry_WithoutRoles_LogsIn_CreatesTheAvatar_EntersTheWorld_ThenLeaves()
        {
            using var scene = new AccountScene(app);
            var host = NewBalcony(true);
            try
            {
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 1));
                Assert.False(DllMain.forceBalcony);
                LoginSucceeds(true);
                scene.Call("GetRoleList").Reply(NetworkErrorCode.OK, "{\"list\":[]}");
                GlobalData.Instance.IsLogin = false;

                scene.Call("GetWorldSpaceList").Reply(NetworkErrorCode.OK, WorldJson);
                Assert.Equal(0UL, scene.Call("ApplyEnterWorldSpace").Args[0]);
                Assert.Contains("CreateRole Balcony", scene.NewAvatarCalls);
                GraphicsSettings.defaultRenderPipeline = GlobalData.Instance.Urp;
                EngineLoop.RunFrames(5);
                Assert.True(host != null);

                EnterBigWorld();
                Assert.True(AppFixture.RunUntil(() => host == null, 5));
                Assert.True(AppFixture.RunUntil(() => GraphicsSettings.defaultRenderPipeline == Hotfix.Standard.Singleton<AvatarPiplineMngr>.Inst.LastScenePipline, 3));
            }
            finally
            {
                Remove(host);
            }
        }

        // With a role the world is entered at once.
        [Fact]
        public void FirstEntry_WithARole_EntersTheWorldWithoutCreatingOne()
        {
            using var scene = new AccountScene(app);
            var host = NewBalcony(true);
            try
            {
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 1));
                LoginSucceeds(true);
                scene.Call("GetRoleList").Reply(NetworkErrorCode.OK, "{\"list\":[{\"name\":\"Ann\",\"staticid\":3}]}");
                GlobalData.Instance.IsLogin = false;
                scene.Call("GetWorldSpaceList").Reply(NetworkErrorCode.OK, WorldJson);

                Assert.Equal(0UL, scene.Call("ApplyEnterWorldSpace").Args[0]);
                Assert.True(AppFixture.RunUntil(() => host == null, 3));
                Assert.DoesNotContain(scene.NewAvatarCalls, c => c.StartsWith("CreateRole"));
            }
            finally
            {
                Remove(host);
            }
        }

        // A role list that keeps failing ends the entry after five checks, one second apart.
        [Fact]
        public void FirstEntry_RoleListFailing_GivesUpAfterFiveChecks()
        {
            using var scene = new AccountScene(app);
            DllMain.roles = null;
            var host = NewBalcony(true);
            try
            {
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 1));
                LoginSucceeds(true);
                for (int i = 0; i < 5; i++)
                {
                    Assert.True(host != null);
                    scene.Call("GetRoleList", i).Reply(NetworkErrorCode.Timeout, "");
                    GlobalData.Instance.IsLogin = false;
                }
                Assert.True(AppFixture.RunUntil(() => host == null, 3));
                EngineLoop.RunFrames(60);
                Assert.Equal(5, scene.NewCalls("GetRoleList"));
                Assert.Equal(0, scene.NewCalls("ApplyEnterWorldSpace"));
            }
            finally
            {
                Remove(host);
            }
        }

        [Fact]
        public void LoginStep_Succeeded_ReportsTheQueueLoginAndClearsTheErrorTip()
        {
            using var scene = new AccountScene(app);
            MetaEntrance.Instance.errorTipsReal = "old error";
            var host = NewBalcony(true);
            try
            {
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 1));
                LoginSucceeds(true);

                Assert.Contains("login 01 0 ", scene.NewReports);
                Assert.Equal("", MetaEntrance.Instance.errorTipsReal);
                Assert.Contains("CloseUI False", scene.NewAvatarCalls);
                scene.Call("GetRoleList");
            }
            finally
            {
                GlobalData.Instance.IsLogin = false;
                Remove(host);
            }
        }

        // A refused login is reported with the app's error tip, and the login is asked for again.
        [Fact]
        public void LoginStep_Failed_ReportsTheErrorAndLogsInAgain()
        {
            using var scene = new AccountScene(app);
            var host = NewBalcony(true);
            try
            {
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 1));
                MetaEntrance.Instance.errorTipsReal = "password wrong";
                GlobalData.SendCoreEvent("LoginFailed", "password wrong", true);

                Assert.Contains("login 01 1 password wrong", scene.NewReports);
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 2, 3));
                LoginSucceeds(true);
                scene.Call("GetRoleList");
            }
            finally
            {
                MetaEntrance.Instance.errorTipsReal = "";
                GlobalData.Instance.IsLogin = false;
                Remove(host);
            }
        }

        [Fact]
        public void FirstEntry_OnVR_WithoutRoles_EntersTheWorld_RunsTheGuides_ThenSendsAllGuideComplete()
        {
            using var scene = new AccountScene(app);
            bool allGuidesDone = false;
            MessageHandler onDone = m => allGuidesDone = true;
            MessageDispatcher.AddListener("AllGuideComplete", onDone);
            DllMain.curPlatform = LoggerUtilsPlatform.VR;
            var host = NewBalcony(true);
            try
            {
                Assert.True(AppFixture.RunUntil(() => scene.NewLoginCalls == 1));
                LoginSucceeds(true);
                scene.Call("GetRoleList").Reply(NetworkErrorCode.OK, "{\"list\":[]}");
                GlobalData.Instance.IsLogin = false;
                scene.Call("GetWorldSpaceList").Reply(NetworkErrorCode.OK, WorldJson);
                scene.Call("ApplyEnterWorldSpace");
                EnterBigWorld();

                GameObject guide1 = null;
                Assert.True(AppFixture.RunUntil(() => (guide1 = AppFixture.Window("UI/BeginnerGuideWindow1.prefab")) != null, 5));
                guide1.GetComponent<Baidu.Meta.MCK.BeginnerGuide.BeginnerGuideWindow>().onSkipGuideClick();
                GameObject xiaodu = null;
                Assert.True(AppFixture.RunUntil(() => (xiaodu = AppFixture.Window("UI/XiaoduGuideWindow.prefab")) != null, 5));
                Assert.Null(AppFixture.Window("UI/BeginnerGuideWindow2.prefab"));
                Assert.False(allGuidesDone);
                xiaodu.GetComponent<Baidu.Meta.MCK.BeginnerGuide.BeginnerGuideXiaodu>().OnNotAgreeOpenSysPermissions();

                Assert.True(AppFixture.RunUntil(() => allGuidesDone && host == null, 5));
                Assert.Equal(1, PlayerPrefs.GetInt("Course", 0));
            }
            finally
            {
                MessageDispatcher.RemoveListener("AllGuideComplete", onDone);
                Remove(host);
                UIManager.Instance.Close(AppFixture.Window("UI/RequestPermissionPanelVR.prefab"));
            }
        }

        [Fact]
        public void DestroyBalconyWindow_SwitchesBackToTheScenePipeline_AndStopsTheEntry()
        {
            using var scene = new AccountScene(app);
            var pipelines = Hotfix.Standard.Singleton<AvatarPiplineMngr>.Inst;
            Baidu.Meta.MCK.MainUI.MainUI.Instance.CloseMainUIPanel();
            var host = NewBalcony(false);
            try
            {
                var worldList = scene.Call("GetWorldSpaceList");
                GraphicsSettings.defaultRenderPipeline = GlobalData.Instance.Urp;

                MessageDispatcher.SendMessage(Baidu.Meta.MCK.Friend.LogicMsg.DestroyBalconyWindow.ToString());

                Assert.True(AppFixture.RunUntil(() => host == null, 3));
                Assert.Equal(pipelines.LastScenePipline, GraphicsSettings.defaultRenderPipeline);
                worldList.Reply(NetworkErrorCode.OK, WorldJson);
                EngineLoop.RunFrames(3);
                Assert.False(Baidu.Meta.MCK.MainUI.MainUI.Instance.PanelOpen);
            }
            finally
            {
                Remove(host);
            }
        }

        // The avatar UI closes on the settings' message while the balcony lives, and no longer once it is gone.
        [Fact]
        public void SettingWindowCreateNameClose_ClosesTheAvatarUI_WhileTheBalconyLives()
        {
            using var scene = new AccountScene(app);
            var host = NewBalcony(false);
            try
            {
                EngineLoop.RunFrames(2);
                int before = scene.NewAvatarCalls.Count(c => c == "CloseUI True");
                MessageDispatcher.SendMessage("SettingWindowCreateNameClose");
                int alive = scene.NewAvatarCalls.Count(c => c == "CloseUI True") - before;
                Assert.True(alive >= 1);

                Remove(host);
                before = scene.NewAvatarCalls.Count(c => c == "CloseUI True");
                MessageDispatcher.SendMessage("SettingWindowCreateNameClose");
                Assert.Equal(alive - 1, scene.NewAvatarCalls.Count(c => c == "CloseUI True") - before);
            }
            finally
            {
                Remove(host);
            }
        }
    }
}
