using System;
using System.Linq;
using System.Reflection;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.VR.Standard.UI;
using com.ootii.Messages;
using Hotfix;
using Hotfix.DeveloperTool;
using Hotfix.DeveloperTool.Core;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using DllMain = Hotfix.DllMain;
using Object = UnityEngine.Object;
using static Tests.App.MainLogicShellKit;

namespace Tests.App
{
    /// <summary>
    /// The welcome speech window, the joystick adaptor, the window and overlay stacks of the UI canvas,
    /// the developer-tool helpers, the inter-layer messages and the tips (jobs 114–136 of
    /// custom-adaptors-storage.md).
    /// </summary>
    [Collection("App")]
    public class CustomAdaptorsUiTests
    {
        private readonly AppFixture app;

        public CustomAdaptorsUiTests(AppFixture app)
        {
            this.app = app;
        }

        // ---- The joystick adaptor that MainLogic binds on entering a space ----

        [Fact]
        public void InAnInternalSpaceTheControllerFollowsThePlayersFacingAndTheJoystick_InSoftModeItDoesNot()
        {
            var player = Baidu.VR.Player.Instance;
            Space space = GlobalData.Instance.CurSpace;
            GlobalData.Instance.CurSpace = new Space { isInternal = true };
            using (new LoadingState())
            {
                Baidu.Meta.MCK.Loading.ILoadingService.Service.Close();
                GlobalData.SendCoreEvent("EnterSpace");
                EngineLoop.RunFrames(2);
            }
            GlobalData.Instance.CurSpace = space;
            var ctrl = player.GetComponent<PlayerJoystickController>();
            var adaptor = ctrl.GetComponent<PlayerJoystickControllerAdaptor>();
            Assert.Equal(PlayerJoystickControllerAdaptor.MoveMode.Hard, adaptor.CurMoveMode);

            player.transform.forward = new Vector3(1, 0, 0);
            EngineLoop.RunFrame();
            Assert.Equal(player.transform.forward, ctrl.TargetRotForward);
            ctrl.TargetRotForward = Vector3.back;
            MessageDispatcher.SendMessage("UserJoyStickMove");
            player.transform.forward = Vector3.back;
            EngineLoop.RunFrame();
            Assert.Equal(Vector3.back, ctrl.TargetRotForward);
            Vector3 facing = player.transform.forward;

            adaptor.CurMoveMode = PlayerJoystickControllerAdaptor.MoveMode.Soft;
            Assert.True(ctrl.CanRefreshRot);
            player.transform.forward = Vector3.left;
            EngineLoop.RunFrame();
            Assert.Equal(facing, ctrl.TargetRotForward);
            player.transform.rotation = Quaternion.identity;
        }

        // ---- The window and overlay stacks of the UI canvas ----

        private static UICanvas Canvas => Hotfix.Standard.Zion.Instance.uiCanvas;

        private static BaseUI NewUI(string name, UIMode mode, bool hasModel = false)
        {
            var ui = new GameObject(name).AddComponent<BaseUI>();
            ui.uiMode = mode;
            ui.hasModel = hasModel;
            return ui;
        }

        [Fact]
        public void OnlyTheTopWindowShows_HidingItBringsBackTheOneBelow_TheBackdropFollowsTheTopsModel()
        {
            var a = NewUI("a", UIMode.WINDOW, true);
            var b = NewUI("b", UIMode.WINDOW);
            Image backdrop = Canvas.windowTrans.GetComponent<Image>();
            Canvas.Open(a);
            Canvas.Open(b);
            Canvas.Open(b);
            Assert.Equal((false, true, 2, false), (a.gameObject.activeSelf, b.gameObject.activeSelf, Canvas.GetUIWindowCount(), backdrop.enabled));
            Assert.Same(Canvas.windowTrans, b.transform.parent);

            Canvas.Close(b);
            Assert.Equal((true, false, 1, true), (a.gameObject.activeSelf, b.gameObject.activeSelf, Canvas.GetUIWindowCount(), backdrop.enabled));

            Canvas.Open(b);
            Canvas.Close(a);
            Assert.Equal((false, 2), (a.gameObject.activeSelf, Canvas.GetUIWindowCount()));
            Object.DestroyImmediate(b.gameObject);
            Canvas.Open(NewUI("c", UIMode.WINDOW));
            Assert.Equal(2, Canvas.GetUIWindowCount());
            Canvas.CloseAllUI();
            Assert.Equal((0, false), (Canvas.GetUIWindowCount(), backdrop.enabled));
            Object.Destroy(a.gameObject);
        }

        [Fact]
        public void HidingAPopWindowPopsItsPopEntry_TheOneBelowIsRefreshedFromTheStack()
        {
            var below = Layer.Host("Hotfix.Standard.UI.OneButonPop");
            var top = Layer.Host("Hotfix.Standard.UI.TwoButonPop");
            below.Go.GetComponent<BaseUI>().uiMode = top.Go.GetComponent<BaseUI>().uiMode = UIMode.WINDOW;
            PopUIManager.Inst.Push(new PopObj { Title = "below" });
            PopUIManager.Inst.Push(new PopObj { Title = "top" });
            Canvas.Open(below.Go.GetComponent<BaseUI>());
            Canvas.Open(top.Go.GetComponent<BaseUI>());
            Canvas.Close(top.Go.GetComponent<BaseUI>());
            Assert.Equal("below", PopUIManager.Inst.GetTop().Title);
            Assert.Equal("below", ((PopWindowBase)below.Unity.DllClass).PopInfo.Title);
            Canvas.CloseAllUI();
            Object.Destroy(below.Go);
            Object.Destroy(top.Go);
        }

        [Fact]
        public void OnlyTheTopOverlayShows_HidingItBringsBackTheOneBelow()
        {
            var a = NewUI("a", UIMode.SUSPENSION);
            var b = NewUI("b", UIMode.SUSPENSION);
            Canvas.Open(a);
            Canvas.Open(b);
            Canvas.Open(b);
            Assert.Equal((false, true, 2), (a.gameObject.activeSelf, b.gameObject.activeSelf, Canvas.GetUISuspensionCount()));
            Canvas.Close(a);
            Assert.Equal((false, 2), (a.gameObject.activeSelf, Canvas.GetUISuspensionCount()));
            Canvas.Close(b);
            Assert.Equal((true, 1), (a.gameObject.activeSelf, Canvas.GetUISuspensionCount()));
            Object.DestroyImmediate(a.gameObject);
            Canvas.Open(b);
            Assert.Equal(1, Canvas.GetUISuspensionCount());
            Canvas.CloseAllUI();
            Assert.Equal((0, false), (Canvas.GetUISuspensionCount(), b.gameObject.activeSelf));
            Object.Destroy(b.gameObject);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AWindowOrOverlayOpensByPathThenCallsBack(bool window)
        {
            var root = new GameObject("root").transform;
            GameObject opened = null;
            BaseUI handed = null;
            if (window)
            {
                var windows = new WindowManager(root);
                windows.OpenWindow("UI/ByPath.prefab", go => opened = go);
                windows.OpenWindow(NewUI("direct", UIMode.WINDOW), ui => handed = ui);
                Assert.True(AppFixture.RunUntil(() => opened != null, 10));
                Assert.Equal(2, windows.WindowCount);
            }
            else
            {
                var overlays = new SuspensionManagr(root);
                overlays.OpenWindow("UI/ByPath.prefab", go => opened = go);
                overlays.OpenWindow(NewUI("direct", UIMode.SUSPENSION), ui => handed = ui);
                Assert.True(AppFixture.RunUntil(() => opened != null, 10));
                Assert.Equal(2, overlays.Count);
            }
            Assert.Equal("direct", handed.name);
            Assert.Same(root, opened.transform.parent);
            Assert.True(opened.activeSelf);
            Assert.False(handed.gameObject.activeSelf);
            Object.Destroy(root.gameObject);
            Object.Destroy(handed.gameObject);
        }

        // ---- The developer-tool helpers, kept as the library calls they are ----

        [Fact]
        public void TheDeveloperToolBehaviourIsFoundByClassNameAndType_AndSetsThePlayersPose()
        {
            var go = new GameObject("developer");
            foreach (string name in new[] { "Hotfix.DeveloperTool.StandardXRBehaviour", "Hotfix.DeveloperTool.StandardXRBehaviour" })
            {
                go.AddComponent<Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition.XRBehaviourUnity>().scriptClassName = name;
            }
            EngineLoop.RunFrame();
            var hosts = go.GetComponents<Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition.XRBehaviourUnity>();
            Assert.Same(hosts[0].DllClass, go.GetComponent<StandardXRBehaviour>("Hotfix.DeveloperTool.StandardXRBehaviour"));
            Assert.Same(hosts[0].DllClass, XRGameObjectExtral.GetComponent<StandardXRBehaviour>(go.transform));
            Assert.Equal(hosts.Select(h => h.DllClass), go.transform.GetComponents<StandardXRBehaviour>("other name"));
            Assert.Equal(2, XRGameObjectExtral.GetComponents<StandardXRBehaviour>(go).Length);
            Assert.Empty(new GameObject("none").GetComponents<StandardXRBehaviour>("Hotfix.DeveloperTool.StandardXRBehaviour"));

            var setting = PlayerSetting.Instance;
            var saved = (setting.position, setting.rotation, PlayerSetting.NeedHand);
            var behaviour = go.GetComponent<StandardXRBehaviour>("Hotfix.DeveloperTool.StandardXRBehaviour");
            behaviour.SetPlayerPosition(1, 2, 3);
            behaviour.SetPlayerRotation(0, 90, 0);
            Assert.Equal((new Vector3(1, 2, 3), new Vector3(0, 90, 0)), (setting.position, setting.rotation));
            behaviour.SetPlayerFeetAndLookDir(Vector3.up, Vector3.left);
            Assert.Equal((Vector3.up, Vector3.left), (setting.position, setting.rotation));
            behaviour.inputMode(!saved.NeedHand);
            Assert.Equal(!saved.NeedHand, PlayerSetting.NeedHand);
            PlayerSetting.inputMode(saved.NeedHand);
            setting.position = saved.position;
            setting.rotation = saved.rotation;
            Object.Destroy(go);
        }

        [Fact]
        public void TheDeveloperToolPoolReusesReleasedObjects()
        {
            var type = typeof(StandardXRBehaviour).Assembly.GetType("Hotfix.DeveloperTool.Core.GameObjectPool", true);
            var template = new GameObject("template");
            int gets = 0, releases = 0;
            object pool = Activator.CreateInstance(type, template, (UnityEngine.Events.UnityAction<GameObject>)(g => gets++), (UnityEngine.Events.UnityAction<GameObject>)(g => releases++));
            GameObject Get() => (GameObject)type.GetMethod("Get").Invoke(pool, new object[] { false });
            void Release(GameObject g) => type.GetMethod("Release").Invoke(pool, new object[] { g });
            int Count(string name) => (int)type.GetProperty(name).GetValue(pool);

            GameObject first = Get();
            Release(first);
            Assert.False(first.activeSelf);
            Assert.Same(first, Get());
            Assert.True(first.activeSelf);
            GameObject second = Get();
            Assert.NotSame(first, second);
            Release(second);
            Assert.Equal((2, 1, 1, 3, 2), (Count("countAll"), Count("countActive"), Count("countInactive"), gets, releases));
            new[] { template, first, second }.ToList().ForEach(Object.Destroy);
        }

        // ---- The inter-layer messages that DllMain's start listens to ----

        [Fact]
        public void InterLayerMessagesCloseTheRedDotAndHideFriendAndChat_AndTheFriendPanelIsPumpedEachFrame()
        {
            var statusBar = Baidu.Meta.MCK.MainUI.StatusBar.Instance;
            MessageDispatcher.SendMessage("CloseRedDot");
            Assert.Equal("CloseRedDot", statusBar.Events.Last());

            CustomAdaptorsKit.WithShortcuts(() =>
            {
                foreach (var (message, key) in new[] { ("HidingWindowFriend", ShortcutKeysManager.KeyType.Friend), ("HidingWindowChat", ShortcutKeysManager.KeyType.Chat) })
                {
                    ShortcutKeysManager.ShowingWindow(key);
                    MessageDispatcher.SendMessage(message);
                    Assert.Equal(ShortcutKeysManager.KeyType.None, CustomAdaptorsKit.CurrentKey());
                }
            });

            var saved = Baidu.Meta.MCK.MainUI.StatusBar._friendPanel;
            Baidu.Meta.MCK.MainUI.StatusBar._friendPanel = new GameObject("friends");
            using var pumped = new Heard("FriendNotificationUpdate");
            EngineLoop.RunFrames(3);
            Assert.InRange(pumped.Messages.Count, 2, 4);
            Assert.All(pumped.Messages, m => Assert.Same(Baidu.Meta.MCK.MainUI.StatusBar._friendPanel, m.Data));
            Object.Destroy(Baidu.Meta.MCK.MainUI.StatusBar._friendPanel);
            Baidu.Meta.MCK.MainUI.StatusBar._friendPanel = saved;
        }

        [Fact]
        public void AfterTheHostUnloadsTheLayer_TheInterLayerMessagesAreNoLongerHeard()
        {
            var program = new FirstRunTests.NewProgram();
            dynamic statusBar = program.Static("Baidu.Meta.MCK.MainUI.StatusBar", "Instance");
            program.Call("com.ootii.Messages.MessageDispatcher", "SendMessage", "CloseRedDot", 0f);
            int heard = statusBar.Events.Count;
            Assert.True(heard > 0);
            program.Call("Hotfix.DllMain", "DllUnLoaded");
            program.Call("com.ootii.Messages.MessageDispatcher", "SendMessage", "CloseRedDot", 0f);
            Assert.Equal(heard, (int)statusBar.Events.Count);
        }

        // ---- Tips on the bracelet (VR) or as UI, some timed by Timer ----

        private static Baidu.Meta.MCK.MainUI.Bracelet.BraceletUI Bracelet => UIManager.Instance.braceletUI;

        private static GameObject NextMessage(int before)
        {
            Assert.True(AppFixture.RunUntil(() => Bracelet.Messages.Count > before, 10));
            return Bracelet.Messages.Last();
        }

        [Fact]
        public void FriendRequestAndReplyTipsGoToTheBraceletOnVrOnly()
        {
            var friend = new Baidu.Meta.MCK.MetaCore.Friend();
            var answer = new Baidu.Meta.MCK.Friend.FriendApplyAnswer();
            int before = Bracelet.Messages.Count;
            TipsManager.Instance.ShowFriendApplyTips(friend);
            TipsManager.Instance.ShowFriendApplyResponseTips(answer);
            EngineLoop.RunFrames(3);
            Assert.Equal(before, Bracelet.Messages.Count);

            CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () => CustomAdaptorsKit.OnAppThreadContext(() =>
            {
                TipsManager.Instance.ShowFriendApplyTips(friend);
                GameObject request = NextMessage(before);
                Assert.StartsWith("UI/BraceletAgreePanel.prefab", request.name);
                Assert.Same(friend, request.GetComponent<Baidu.Meta.MCK.Friend.VRFriendRequestPanel>().friend);
                TipsManager.Instance.ShowFriendApplyResponseTips(answer);
                Assert.True(AppFixture.RunUntil(() => Bracelet.Messages.Count > before + 1, 60));
                GameObject reply = Bracelet.Messages.Last();
                Assert.StartsWith("UI/BraceletVerifyPanel.prefab", reply.name);
                Assert.Same(answer, reply.GetComponent<Baidu.Meta.MCK.Friend.VRFriendApplyResultPanel>().apply);
                Object.Destroy(request);
                Object.Destroy(reply);
            }));
        }

        [Fact]
        public void TheMarqueeShowsTitleAndMessageOnTheBracelet_OnVrOnly()
        {
            var mainUI = CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor, Hotfix.Custom.Adaptor.MainUIServiceAdaptor>();
            int before = Bracelet.Messages.Count;
            mainUI.ShowMarqueeTips("News", "Hello", 5);
            EngineLoop.RunFrames(3);
            Assert.Equal(before, Bracelet.Messages.Count);
            CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () => mainUI.ShowMarqueeTips("News", "Hello", 5));
            var marquee = NextMessage(before).GetComponent<Hotfix.Standard.UI.Bracelet.VR_MarqueePupWindow>();
            Assert.Equal(("News:Hello", 5f), (marquee.message, (float)marquee.duration));
        }

        [Fact]
        public void ADeveloperVrTipGoesToTheBraceletAndIsDestroyedAfterItsTime()
        {
            var tip = new GameObject("devTip");
            int before = Bracelet.Messages.Count;
            CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () => CustomAdaptorsKit.OnAppThreadContext(() =>
            {
                MessageDispatcher.SendMessageData("Type_MainUIDIY", new Baidu.VR.Zion.Global.Message.Args2 { arg1 = "{\"Type\":\"DeveloperDIY_VRTip\",\"Time\":1}", arg2 = tip });
                Assert.Same(tip, NextMessage(before));
            }));
            System.Threading.Thread.Sleep(1300);
            EngineLoop.RunFrame();
            Assert.True(tip == null);
        }

        [Theory]
        [InlineData(LoggerUtils.RuntimePlatform.Win)]
        [InlineData(LoggerUtils.RuntimePlatform.VR)]
        public void CustomTipsOpenAsUiOffVr_OnTheBraceletOnVr(int platform)
        {
            GameObject shown = null;
            int before = Bracelet.Messages.Count;
            CustomAdaptorsKit.OnPlatform(platform, () =>
            {
                TipsManager.Instance.ShowCustomTips("UI/CustomTip.prefab", false, go => shown = go);
                Assert.True(AppFixture.RunUntil(() => shown != null, 10));
            });
            Assert.Equal(platform == LoggerUtils.RuntimePlatform.VR, Bracelet.Messages.Contains(shown));
            Assert.Equal(platform != LoggerUtils.RuntimePlatform.VR, UIManager.Instance.Opened.Contains(shown));
            UIManager.Instance.Close(shown);
            Object.Destroy(shown);
        }
    }
}
