using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Type = System.Type;
using UIManager = Baidu.Meta.MCK.UI.UIManager;
using StatusBar = Baidu.Meta.MCK.MainUI.StatusBar;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Custom.Adaptor;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.App.MainLogicShellKit;
using Object = UnityEngine.Object;
using Tips = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>The windows and managers of Standard/UI (ui-root.md), reached as the app and the layer reach them.</summary>
    [Collection("App")]
    public class UiRootTests
    {
        private readonly AppFixture app;

        public UiRootTests(AppFixture app)
        {
            this.app = app;
        }

        internal static MainUIServiceAdaptor MainUI => (MainUIServiceAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Get<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor>();

        internal static object Field(object owner, string name) =>
            (owner as Type ?? owner.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner is Type ? null : owner);

        internal static void SetField(object owner, string name, object value) =>
            (owner as Type ?? owner.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner is Type ? null : owner, value);

        internal static Button ButtonIn(XRBehaviourHost host, int slot) => host.Slot(slot).GetComponent<Button>();

        [Fact]
        public void Pop_TwoButtonDialogShowsItsTexts_LeftRunsTheCallback_AndClosesIt()
        {
            var adaptor = (AvatarCustomizationLogicAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Get<Baidu.Meta.MCK.AvatarCustomizationLogic.Adaptor.IAvatarCustomizationLogicAdaptor>();
            int confirmed = 0;
            adaptor.ShowPopTip("删除", "确定删除吗", () => confirmed++);
            GameObject pop = null;
            Assert.True(AppFixture.RunUntil(() => (pop = AppFixture.Window("UI/2ButtonPop.prefab")) != null, 10));
            var host = pop.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>();
            Assert.Equal(new[] { "删除", "确定删除吗", "确认", "取消" }, Enumerable.Range(0, 4).Select(i => host.ExtralDatas[i].parama.GetComponent<Text>().text));
            host.DllClass.OnUIEventListener("BtnLeft", pop);
            Assert.Equal(1, confirmed);
            Assert.Null(AppFixture.Window("UI/2ButtonPop.prefab"));

            // A one-button dialog runs its callback on its only button; the two-button one's cancel only closes.
            adaptor.ShowPopTipOneBtn("提示", "一个按钮", () => confirmed += 10);
            Assert.True(AppFixture.RunUntil(() => (pop = AppFixture.Window("UI/1ButtonPop.prefab")) != null, 10));
            pop.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass.OnUIEventListener("Btn", pop);
            adaptor.ShowPopTip("再次", "取消", () => confirmed += 100);
            EngineLoop.RunFrame();
            pop = AppFixture.Window("UI/2ButtonPop.prefab");
            pop.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass.OnUIEventListener("BtnRight", pop);
            Assert.Equal(11, confirmed);
            Assert.Null(AppFixture.Window("UI/1ButtonPop.prefab"));
            Assert.Null(AppFixture.Window("UI/2ButtonPop.prefab"));
        }

        [Fact]
        public void TipsQueue_ShowsTheFirstAtOnce_ThenOneEveryHalfSecond()
        {
            int before = Tips.Shown.Count;
            AppFixture.RunUntil(() => false, 30); // the queue's timer finds it empty: idle
            for (int i = 0; i < 3; i++)
            {
                Hotfix.Standard.Utils.ShowPropTips("道具", null, "#" + i);
            }
            Assert.Equal(new[] { "道具#0" }, Tips.Shown.Skip(before));
            Assert.True(AppFixture.RunUntil(() => Tips.Shown.Count - before == 2, 26));
            int frames = 0;
            while (Tips.Shown.Count - before < 3 && frames++ < 30)
            {
                EngineLoop.RunFrame();
            }
            Assert.InRange(frames, 24, 26); // 0.5 s apart
            Assert.Equal(new[] { "道具#0", "道具#1", "道具#2" }, Tips.Shown.Skip(before));
        }

        [Fact]
        public void FullScreenWaiting_ClosesItselfThreeSecondsAfterEachShowing()
        {
            var waiting = Layer.Host("Hotfix.Standard.UI.FullScreenWaiting", "UI/FullScreenWaiting/FullScreenWaiting.prefab");
            try
            {
                for (int showing = 0; showing < 2; showing++)
                {
                    UIManager.Instance.Open(waiting.Go);
                    EngineLoop.RunFrames(140);
                    Assert.True(waiting.Go.activeSelf);
                    EngineLoop.RunFrames(12);
                    Assert.False(waiting.Go.activeSelf);
                }
            }
            finally
            {
                Object.Destroy(waiting.Go);
            }
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(2, 2)]
        [InlineData(7, 3)]
        public void ViolationNotice_ShowsTheTextOfTheCount_AndConfirmClosesIt(int count, int text)
        {
            int was = NetworkManager.Instance.forbidCnt;
            NetworkManager.Instance.forbidCnt = count;
            try
            {
                MainUI.ShowViolationNoticeWindow(null);
                GameObject notice = null;
                Assert.True(AppFixture.RunUntil(() => (notice = AppFixture.Window("UI/ViolationNoticeWindow.prefab")) != null, 10));
                var host = notice.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>();
                Assert.Equal(new[] { 1, 2, 3 }.Select(i => i == text), Enumerable.Range(1, 3).Select(i => host.ExtralDatas[i].parama.gameObject.activeSelf));
                host.ExtralDatas[0].parama.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(notice == null);
            }
            finally
            {
                NetworkManager.Instance.forbidCnt = was;
            }
        }

        [Fact]
        public void VoiceAssistant_OpensOnTheHostMessage_AndItsCloseReportsTheTimes()
        {
            var voice = Layer.Host("Hotfix.Standard.UI.VoiceInteractionWindow", "UI/VoiceInteractionWindow.prefab");
            bool working = ShortcutKeysManager.IsWorking;
            ShortcutKeysManager.SetIsWorking(true);
            try
            {
                Assert.True(voice.Go.GetComponent<VoiceInterationWindow>().FirstTipsShown > 0);
                var window = new GameObject("voice assistant");
                MessageDispatcher.SendMessageData("openWindow", window);
                Assert.Contains(window, UIManager.Instance.Opened);
                Assert.Equal(ShortcutKeysManager.KeyType.VoiceAI, Field(typeof(ShortcutKeysManager), "_currType"));

                int uploads = Report.Instance.Uploads.Count;
                Assert.False(voice.Unity.DllClass.OnUIEventListener("closeWindow", window));
                EngineLoop.RunFrame();
                var upload = Report.Instance.Uploads.Skip(uploads).Single();
                Assert.Equal("1", upload["001001"]);
                Assert.NotNull(upload["001002"]);
                Assert.DoesNotContain(window, UIManager.Instance.Opened);
                Assert.Equal(ShortcutKeysManager.KeyType.None, Field(typeof(ShortcutKeysManager), "_currType"));
                Object.Destroy(window);
            }
            finally
            {
                ShortcutKeysManager.SetIsWorking(working);
                Object.Destroy(voice.Go);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void VoiceAssistant_AsksForTheMicrophone_OnlyWhenContinued(bool proceed)
        {
            var voice = Layer.Host("Hotfix.Standard.UI.VoiceInteractionWindow", "UI/VoiceInteractionWindow.prefab");
            var device = Baidu.VR.Singleton2<Baidu.APPFramework.Native.DeviceInterface>.Instance;
            int asked = device.Requested.Count;
            var open = UIManager.Instance.Opened.ToList();
            try
            {
                voice.Unity.DllClass.OnUIEventListener("openCheckPemission", voice.Go);
                GameObject window = null;
                Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/ServiceRetaining.prefab")) != null && !open.Contains(window), 10));
                var remind = window.GetComponent<CommonRemindWindow>();
                Assert.Equal("继续", remind.confirmBtnTxt.text);
                (proceed ? remind.onConfirmClick : remind.onCancelClick).Invoke();
                Assert.DoesNotContain(window, UIManager.Instance.Opened);
                Assert.Equal(proceed ? new[] { Baidu.APPFramework.Native.PermissionType.MICROPHONE } : new Baidu.APPFramework.Native.PermissionType[0], device.Requested.Skip(asked));
                Object.Destroy(window);
            }
            finally
            {
                Object.Destroy(voice.Go);
            }
        }

        [Fact]
        public void UserDefinedButtons_WaitForTheCorners_GoToTheirCornerAtTheirIndex_AndGoOnLeavingTheSpace()
        {
            var bar = Hotfix.Standard.Singleton<UserDefinedBarMngr>.Inst;
            var corners = Enumerable.Range(0, 6).Select(i => new GameObject("corner " + i)).ToArray();
            new GameObject("first").transform.SetParent(corners[3].transform);
            var button = new GameObject("diy");
            var unsupported = new GameObject("left top");
            var brand = new GameObject("brand");
            var kept = new[] { "_ini", "_leftTop", "_leftMiddle", "_leftBottom", "_rightTop", "_rightMiddle", "_rightBottom" }.ToDictionary(f => f, f => Field(bar, f));
            SetField(bar, "_ini", false);
            try
            {
                MessageDispatcher.SendMessageData("Type_MainUIDIY", new Args2 { arg1 = "{\"Type\":\"DeveloperDIY_Button\",\"Index\":0,\"UserDefinedUI\":" + (int)UserDefinedUI.UserDefinedUI_RightTop + "}", arg2 = button });
                bar.AddObj(new UserDefinedBtnData { type = UserDefinedUI.UserDefinedUI_LeftTop, obj = unsupported });
                var untyped = new GameObject("no place given");
                MessageDispatcher.SendMessageData("Type_MainUIDIY", new Args2 { arg1 = "{\"Type\":\"DeveloperDIY_Button\",\"Index\":0}", arg2 = untyped });
                Assert.Null(button.transform.parent);
                MainUI.UserDefinedBarMngr_Init(corners[0], corners[1], corners[2], corners[3], corners[4], corners[5]);
                Assert.Same(corners[3].transform, button.transform.parent);
                Assert.Same(corners[2].transform, untyped.transform.parent);
                Assert.Equal(0, button.transform.GetSiblingIndex());
                Assert.Null(unsupported.transform.parent);

                Hotfix.Standard.Singleton<Hotfix.Standard.DeveloperInterface>.Inst.TopNameBrandDIY(new Message { Data = new Args1 { arg1 = brand } });
                GlobalData.SendCoreEvent("LeaveSpace");
                EngineLoop.RunFrames(2);
                Assert.True(button == null);
                Assert.True(brand == null);
                Assert.True(unsupported != null);
            }
            finally
            {
                foreach (var f in kept) SetField(bar, f.Key, f.Value);
                foreach (var o in corners.Append(unsupported))
                {
                    Object.Destroy(o);
                }
            }
        }

        /// <summary>Keeps the shortcut keys working with no shortcut window tracked for the span of a test; puts the app's state back.</summary>
        internal sealed class ShortcutsFree : IDisposable
        {
            private readonly bool working = ShortcutKeysManager.IsWorking;
            private readonly object type = Field(typeof(ShortcutKeysManager), "_currType");

            public ShortcutsFree()
            {
                ShortcutKeysManager.SetIsWorking(true);
                SetField(typeof(ShortcutKeysManager), "_currType", ShortcutKeysManager.KeyType.None);
            }

            public void Dispose()
            {
                SetField(typeof(ShortcutKeysManager), "_currType", type);
                ShortcutKeysManager.SetIsWorking(working);
            }
        }

        // A key opens its panel through the status bar when nothing is open (a window opened and closed before counts no more), and closes the panel it opened
        [Theory]
        [InlineData("Bag", "OpenBackpack", "ShortcutKey_Bag")]
        [InlineData("Radio", "Open_RadioFeature", "ShortcutKey_Radio")]
        [InlineData("Album", "Open_Photo", "ShortcutKey_Album")]
        [InlineData("Profile", "OpenIntegratedPanel", "ShortcutKey_Profile")]
        [InlineData("Setting", "OnSettingsBtnClicked", "ShortcutKey_Setting")]
        [InlineData("VoiceAI", "WakeUpXiaodu", null)]
        public void ShortcutKey_OpensItsPanel_AndTheSameKeyClosesIt(string key, string opened, string closeMessage)
        {
            using var free = new ShortcutsFree();
            UIManager.Instance.OpenWindow("UI/CouponInputWindow.prefab", UIManager.Instance.Close);
            EngineLoop.RunFrame();
            var bar = StatusBar.Instance;
            int events = bar.Events.Count;
            MainUI.ShortKeySwitchOnOff(key);
            Assert.Equal(new[] { opened }, bar.Events.Skip(events));
            MainUI.ShowShortKeyWindow(key); // the panel tells it opened
            if (closeMessage != null)
            {
                using var close = new Heard(closeMessage);
                MainUI.ShortKeySwitchOnOff(key);
                Assert.Single(close.Messages);
            }
            Assert.Single(bar.Events.Skip(events));
        }

        // The map and the microphone; other open UI blocks keys, an open map is adopted so that M closes it
        [Fact]
        public void ShortcutKey_MapShowsAndHides_MicrophoneToggles_AndOpenUiBlocks()
        {
            using var free = new ShortcutsFree();
            using var show = new Heard(ShortcutKeysManager.KEY_MAP_SHOW);
            using var hide = new Heard(ShortcutKeysManager.KEY_MAP_HIDE);
            MainUI.ShortKeySwitchOnOff("Map");
            MainUI.ShowShortKeyWindow("Map");
            MainUI.ShortKeySwitchOnOff("Map");
            Assert.Equal((1, 1), (show.Messages.Count, hide.Messages.Count));

            bool mic = StatusBar.Instance.micEnabled;
            MainUI.ShortKeySwitchOnOff("Microphone");
            Assert.Equal(!mic, StatusBar.Instance.micEnabled);
            MainUI.ShortKeySwitchOnOff("Microphone");

            var map = new GameObject("TinyMapPanel").AddComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>().gameObject;
            map.transform.SetParent(UIManager.Instance.panelTrans);
            var other = new GameObject("Other").AddComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>().gameObject;
            try
            {
                UIManager.Instance.OpenPanel("UI/TinyMapPanel.prefab", map);
                UIManager.Instance.OpenPanel("UI/Other.prefab", other);
                int events = StatusBar.Instance.Events.Count;
                MainUI.ShortKeySwitchOnOff("Bag");
                Assert.Equal(events, StatusBar.Instance.Events.Count);
                MainUI.ShortKeySwitchOnOff("Map");
                Assert.Equal(2, hide.Messages.Count);
            }
            finally
            {
                UIManager.Instance.Close(map);
                UIManager.Instance.Close(other);
                Object.Destroy(map);
                Object.Destroy(other);
            }
        }

        // Panels closing tell it by "HidingWindow".
        [Fact]
        public void Enter_OpensChat_EscClosesIt_AndInOnesOwnSpaceGoMySpaceConfirmReturnsToTheStart()
        {
            using var free = new ShortcutsFree();
            using var chat = new Heard(ShortcutKeysManager.KEY_CHAT);
            int events = StatusBar.Instance.Events.Count;
            MainUI.ShortKeyOnConfirm();
            Assert.Equal(new[] { "Open_FriendChat" }, StatusBar.Instance.Events.Skip(events));
            MainUI.ShortKeyOnEscTriggered();
            Assert.Single(chat.Messages);
            MessageDispatcher.SendMessageData("HidingWindow", "Chat");
            MainUI.ShortKeyOnEscTriggered();
            Assert.Single(chat.Messages);

            var space = GlobalData.Instance.CurSpace;
            GlobalData.Instance.CurSpace = new Space { id = space.id, isPersonal = true };
            try
            {
                var sent = NetworkManager.Instance.Sent;
                int calls = sent.Count;
                MainUI.ShowShortKeyWindow("GoMySpace");
                MainUI.ShortKeyOnConfirm();
                Assert.Equal("已经在自己的空间了", Tips.Shown.Last());
                Assert.Equal("#get_space_start_pos", sent.Skip(calls).Single().Args[1]);
                Assert.Equal(ShortcutKeysManager.KeyType.None, Field(typeof(ShortcutKeysManager), "_currType"));
            }
            finally
            {
                GlobalData.Instance.CurSpace = space;
            }
        }

        [Fact]
        public void PersonalSpaceInfo_ShowsTheIdOwnerAndName_CopiesTheId_AndCloses()
        {
            var network = NetworkManager.Instance;
            ulong copy = network.CurSpaceCopyId;
            var vars = network.CurrentSpace.Pool.AllVars;
            network.CurSpaceCopyId = 4242;
            vars["space.personal_copy.usr_info"] = new VarObj("{\"host\":\"山中那座小屋的主人\",\"usrid\":\"77\"}", false, false, false);
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/get") ? (200, "{\"code\":0,\"data\":{\"project_id\":5,\"name\":\"我的小屋\",\"space_info\":[]}}") : saved(path, body);
            try
            {
                UiRootZoneDownloadTests.StartManager(app);
                MainUI.ShowPersonalSpaceInfoWindow();
                GameObject window = null;
                Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/PersonalSpaceInfoWindow.prefab")) != null, 10));
                var host = new XRBehaviourHost(window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                Assert.Equal("4242", host.Slot(2).GetComponent<Text>().text);
                Assert.Equal(("山中那座小屋的主人", 32), (host.Slot(8).GetComponent<Text>().text, host.Slot(8).GetComponent<Text>().fontSize));
                Assert.True(AppFixture.RunUntil(() => host.Slot(0).GetComponent<Text>().text == "我的小屋", 200));

                ButtonIn(host, 3).onClick.Invoke();
                Assert.Equal(("4242", "已复制空间ID"), (GUIUtility.systemCopyBuffer, Tips.Shown.Last()));
                ButtonIn(host, 10).onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(window == null);
            }
            finally
            {
                network.CurSpaceCopyId = copy;
                vars.Remove("space.personal_copy.usr_info");
                app.Server.Reply = saved;
            }
        }

        // The scene's objects announce themselves; the manager adds their behaviour or mounts the board's display
        [Fact]
        public void InteractiveObjects_GetTheirBehaviour_AndBoardsTheirDisplay()
        {
            var chair = new GameObject("chair");
            var camChair = new GameObject("camera chair");
            var board = new GameObject("board");
            var recommended = new GameObject("recommendation board");
            try
            {
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_Chair40.ToString(), chair);
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_Chair40SwitchCamera.ToString(), camChair);
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_HotEventsBoard.ToString(), board);
                Assert.IsType<Chair40>(chair.GetComponent<Chair40>());
                Assert.IsType<Chair40SwitchCamera>(camChair.GetComponent<Chair40>());
                Assert.True(AppFixture.RunUntil(() => board.transform.childCount == 1, 5));
                var display = board.transform.GetChild(0);
                Assert.Equal(("UI/HotEventsDisplayBoard.prefab", new Vector3(0, 0, -0.02f)), (display.name, display.localPosition));
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_PopularRecommendationBoard.ToString(), recommended);
                Assert.True(AppFixture.RunUntil(() => recommended.transform.childCount == 1, 5));
                Assert.Equal("UI/PopularRecommendationDisplayBoard.prefab", recommended.transform.GetChild(0).name);
            }
            finally
            {
                Object.Destroy(recommended);
                Object.Destroy(chair);
                Object.Destroy(camChair);
                Object.Destroy(board);
            }
        }

        // The panel's button sits the player on the seat; moving the stick stands them up; a camera seat switches back to third person
        [Fact]
        public void Chair_SitsThePlayer_AndMovingStandsThemUp()
        {
            var self = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model;
            var avatar = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = new GameObject("Self").AddComponent<Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel>();
            var seat = new GameObject("seat");
            try
            {
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_Chair40SwitchCamera.ToString(), seat);
                var chair = seat.GetComponent<Chair40>();
                using var first = new Heard(Baidu.Meta.MCK.MetaCore.MessageKey.SwitchFakeFirstPersonCamera.ToString());
                GlobalData.Instance.Me.IsOnVehicle = true; // sitting down from a vehicle switches to the first-person camera
                chair.DoAction(true);
                GlobalData.Instance.Me.IsOnVehicle = false;
                Assert.Single(first.Messages);
                Assert.Same(seat.transform, avatar.SitPoint);
                EngineLoop.RunFrames(10);
                Assert.True(avatar.CheckDoingSit());
                using var third = new Heard(Baidu.Meta.MCK.MetaCore.MessageKey.SwitchThirdPersonCamera.ToString());
                Input.Held.Add(KeyCode.W);
                EngineLoop.RunFrames(6);
                Input.Held.Remove(KeyCode.W);
                Assert.Equal(Baidu.Meta.MCK.AvatarLogic.PlayerAnimationState.PLAYER_STAND, avatar.State);
                Assert.False(chair.IsOn);
                Assert.Single(third.Messages);
            }
            finally
            {
                GlobalData.Instance.Me.IsOnVehicle = false;
                Input.Held.Remove(KeyCode.W);
                Object.Destroy(seat);
                Object.Destroy(avatar.gameObject);
                Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = self;
            }
        }

        // The seat registers itself with the manager (Init), whose reset on leaving the space stands the player up
        [Fact]
        public void LeavingTheSpace_StandsUpFromTheSeatInUse()
        {
            var self = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model;
            var avatar = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = new GameObject("Self").AddComponent<Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel>();
            var seat = new GameObject("seat");
            var manager = Hotfix.Standard.Singleton<InteractiveMngr>.Inst;
            try
            {
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_Chair40.ToString(), seat);
                var chair = seat.GetComponent<Chair40>();
                chair.DoAction(true);
                Hotfix.Standard.Utils.Send(Baidu.Meta.MCK.Friend.LogicMsg.LeaveSpace.ToString());
                Assert.Equal((false, Baidu.Meta.MCK.AvatarLogic.PlayerAnimationState.PLAYER_STAND), (chair.IsOn, avatar.State));
                Assert.Null(manager.CurInteractiveObj);
            }
            finally
            {
                manager.CurInteractiveObj = null;
                Object.Destroy(seat);
                Object.Destroy(avatar.gameObject);
                Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = self;
            }
        }

        // The window posts the code; the reply's code decides the outcome
        [Theory]
        [InlineData("0", "Coupon_InputSuccess", false)]
        [InlineData("-58", "Coupon_RepeatTimeExceed", true)]
        [InlineData("-59", "Coupon_Used", true)]
        [InlineData("-61", "Coupon_InputLater", true)] // a wrong code locks the input for a 5 s countdown
        [InlineData("5", "Coupon_OtherError", true)]
        [InlineData(null, "Coupon_OtherError", true)] // the server fails
        public void Coupon_PostsTheCode_AndShowsTheOutcomeOfTheReply(string code, string text, bool stays)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/ticket/exchange") ? (code == null ? 500 : 200, "{\"code\":" + code + "}") : saved(path, body);
            using var awsd = new Heard("ConferenceDisableAWSD");
            var window = Layer.Host("Hotfix.Standard.UI.CouponInputWindow", "UI/CouponInputWindow.prefab");
            try
            {
                UIManager.Instance.Open(window.Go);
                var input = window.Slot(0).GetComponent<InputField>();
                var confirm = ButtonIn(window, 2);
                Assert.False(confirm.interactable);
                input.text = "VIP-2024";
                Assert.True(confirm.interactable);
                int tips = Tips.Shown.Count;
                confirm.onClick.Invoke();
                Assert.True(AppFixture.RunUntil(() => !window.Go.activeSelf || window.Slot(4).gameObject.activeSelf, 200));
                Assert.Equal("{\"coupon_id\":\"VIP-2024\"}", app.Server.Last("/xirang/api/v2/vr/client/ticket/exchange").Body);
                Assert.Equal(stays, window.Go.activeSelf);
                Assert.Equal(Hotfix.Standard.Utils.GetText(text), stays ? window.Slot(4).GetComponent<Text>().text : Tips.Shown.Last());
                if (code == "-61")
                {
                    EngineLoop.RunFrame();
                    Assert.False(input.interactable);
                    Assert.True(AppFixture.RunUntil(() => input.interactable, 300));
                }
                Assert.NotEmpty(awsd.Messages);
            }
            finally
            {
                app.Server.Reply = saved;
                Object.Destroy(window.Go);
            }
        }

        [Fact]
        public void InviteCode_ConfirmSendsTheCodeToBind_AndBackLogsOutAndQuits()
        {
            var panel = Layer.Host("Hotfix.Standard.UI.InviteCodePanel", "UI/InviteCodePanel.prefab");
            var quit = typeof(Application).GetField("QuitRequested", BindingFlags.Static | BindingFlags.NonPublic);
            var login = (Baidu.Meta.MCK.Login.LoginService)Baidu.Meta.MCK.Login.ILoginService.Service;
            bool loggedIn = login.IsLogin;
            try
            {
                Assert.Same(panel.Go, Baidu.Meta.MCK.MainUI.UIManager.Instance.GetPanel("InviteCodePanel"));
                var input = panel.Slot(0).GetComponent<InputField>();
                input.text = "XR1234";
                Assert.True(panel.Slot(2).GetComponent<Button>().interactable);
                using var bind = new Heard(Baidu.Meta.MCK.Config.Define.MetaMsg.NetMsg.InviteCodeBind.ToString());
                panel.Unity.DllClass.OnUIEventListener("InviteCode_Confirm", panel.Go);
                Assert.Equal("XR1234", ((Baidu.Meta.MCK.MetaCore.Message.InviteCodeBind)bind.Messages.Single().Data).code);

                int calls = login.Calls.Count;
                panel.Unity.DllClass.OnUIEventListener("InviteCode_Back", panel.Go);
                Assert.Equal(new[] { "Logout" }, login.Calls.Skip(calls));
                Assert.True((bool)quit.GetValue(null));
            }
            finally
            {
                quit.SetValue(null, false);
                login.IsLogin = loggedIn;
                Object.Destroy(panel.Go);
            }
        }

        /// <summary>A placeholder hosting the named layer behaviour, with the host's OtherData or a label text set as the prefab sets them.</summary>
        private static XRBehaviourHost HostWith(string className, string asset, string otherData = null, string text = null)
        {
            GameObject go = Object.Instantiate(Resources.Load<GameObject>(asset));
            go.name = asset;
            if (text != null) go.AddComponent<Text>().text = text;
            var host = go.AddComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>();
            host.OtherData = otherData;
            host.scriptClassName = className;
            EngineLoop.RunFrame();
            return new XRBehaviourHost(host);
        }

        [Fact]
        public void MultiSpaceTransfer_ListsTheNpcsSpaces_FirstChosen_ConfirmTransfers_CancelCloses()
        {
            var npc = Layer.Host("Hotfix.Standard.NPC.TransMultiNpc", "TransMultiNpc");
            var player = new GameObject("player") { tag = "SelfPlayer" };
            try
            {
                npc.Go.GetComponent<NetworkObject>().ReceiveClientFunctions(new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction>
                {
                    new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Name = "hall", TriggerType = "trans_copy", Desc = "大厅|主会场|FFCC00" },
                    new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Name = "gallery", TriggerType = "trans_copy", Desc = "展厅" },
                    new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Name = "lab", TriggerType = "trans_copy", Desc = "实验室", TriggerParam = "lab&trans_platform_available|1,1,1,0,1" },
                });
                npc.Unity.DllClass.OnTriggerEnter(player.AddComponent<Collider>());
                GameObject window = null;
                Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/TransMultiSpaceWindow.prefab")) != null, 10));
                var host = new XRBehaviourHost(window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                var rows = host.Slot(2).GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>(true).Where(h => h.DllClass is TransMultiSpaceItem).Select(h => new XRBehaviourHost(h)).ToList();
                Assert.Equal(new[] { "<color=#FFCC00>大厅</color>", "展厅", "实验室" }, rows.Select(r => r.Slot(1).GetComponent<Text>().text));
                Assert.Equal("主会场", rows[0].Slot(2).GetComponent<Text>().text);
                Assert.True(rows[0].Slot(3).gameObject.activeSelf);

                ButtonIn(rows[1], 0).onClick.Invoke();
                Assert.Equal((false, true), (rows[0].Slot(3).gameObject.activeSelf, rows[1].Slot(3).gameObject.activeSelf));
                int sent = NetworkManager.Instance.Sent.Count;
                ButtonIn(host, 3).onClick.Invoke();
                Assert.Equal("#trans_copy gallery", NetworkManager.Instance.Sent.Skip(sent).Single().Args[1]);

                // A space this client may not enter is refused with a notice.
                ButtonIn(rows[2], 0).onClick.Invoke();
                ButtonIn(host, 3).onClick.Invoke();
                GameObject refused = null;
                Assert.True(AppFixture.RunUntil(() => (refused = UIManager.Instance.Opened.LastOrDefault(w => w != null && w.name.StartsWith("UI/ServiceRetaining.prefab") && w.GetComponent<CommonRemindWindow>().content?.text?.StartsWith("当前客户端不支持该项目") == true)) != null, 10));
                Assert.Equal(sent + 1, NetworkManager.Instance.Sent.Count);
                refused.GetComponent<CommonRemindWindow>().confirmBtn.onClick.Invoke();
                ButtonIn(host, 4).onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(window == null);
            }
            finally
            {
                Object.Destroy(player);
                Object.Destroy(npc.Go);
            }
        }

        // The popup loads the URL into its own player after 0.1 s; its close runs the caller's close callback
        [Fact]
        public void VideoPopup_PlaysTheUrl_AndItsCloseRunsTheCallback()
        {
            int opened = 0, closed = 0;
            Hotfix.Standard.Utils.OpenVideo("http://127.0.0.1/v.mp4", null, () => opened++, () => closed++);
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/Video/PlayVideoWindow.prefab")) != null, 10));
            var host = new XRBehaviourHost(window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
            EngineLoop.RunFrames(6);
            Assert.Equal((1, "http://127.0.0.1/v.mp4"), (opened, host.Slot(1).GetComponent<MediaPlayerCtrlX>().url));
            host.Unity.DllClass.OnUIEventListener("btnPlay", window);
            Assert.True(host.Slot(5).gameObject.activeSelf);
            host.Unity.DllClass.OnUIEventListener("close", window);
            Assert.Equal(1, closed);
            Assert.False(window.activeSelf);
        }

        // A button that opens the panel its prefab names; a label shown in the app's language
        [Fact]
        public void PanelButton_OpensItsNamedPanel_AndALabelIsLocalised()
        {
            var button = HostWith("Hotfix.Standard.UI.UIOpenPanelHelper", "ShopButton", otherData: "UI/UiRootShop.prefab");
            Localization.Texts["UiRoot_Label"] = "商店";
            var label = HostWith("Hotfix.Standard.UI.LocalizationHelper", "ShopLabel", text: "UiRoot_Label");
            try
            {
                EngineLoop.RunFrames(20);
                button.Unity.DllClass.OnUIEventListener("click", button.Go);
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/UiRootShop.prefab") != null, 5));
                Assert.Equal("商店", label.Go.GetComponent<Text>().text);
            }
            finally
            {
                Localization.Texts.Remove("UiRoot_Label");
                UIManager.Instance.Close(AppFixture.Window("UI/UiRootShop.prefab"));
                Object.Destroy(button.Go);
                Object.Destroy(label.Go);
            }
        }

        // Text and at least one picked picture enable the commit; a picture can be deleted
        [Fact]
        public void ViolationReport_NeedsTextAndAPicture_ThenCommitsWithThanks()
        {
            string png = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uiroot-report.png");
            System.IO.File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
            var report = Layer.Host("Hotfix.Standard.UI.ViolationReportWindow", "UI/ViolationReportWindow.prefab");
            try
            {
                UIManager.Instance.Open(report.Go);
                var commit = ButtonIn(report, 2);
                report.Slot(0).GetComponent<InputField>().text = "他在骂人";
                Assert.Equal(("4/200", false), (report.Slot(6).GetComponent<Text>().text, commit.interactable));
                NativeGallery.Picked = new[] { png, png };
                ButtonIn(report, 5).onClick.Invoke();
                Assert.Equal(("2/9", true), (report.Slot(7).GetComponent<Text>().text, commit.interactable));
                report.Slot(4).GetChild(0).Find("Delete").GetComponent<Button>().onClick.Invoke();
                Assert.Equal("1/9", report.Slot(7).GetComponent<Text>().text);
                commit.onClick.Invoke();
                Assert.False(report.Go.activeSelf);
                Assert.StartsWith("举报已提交", Tips.Shown.Last());
            }
            finally
            {
                NativeGallery.Picked = null;
                Object.Destroy(report.Go);
            }
        }

        // The host list hands each choice its data and selection
        [Fact]
        public void AvatarChoices_ShowTheirPartSkinColourAndSelection()
        {
            var part = Layer.Host("Hotfix.Standard.UI.PartsItem", "PartsItem");
            var skin = Layer.Host("Hotfix.Standard.UI.SkinItem", "SkinItem");
            var list = Layer.Host("Hotfix.Standard.UI.PartsList", "PartsList");
            try
            {
                var partItem = (ItemBase)part.Unity.DllClass;
                partItem.data = new Baidu.Meta.MCK.Config.Define.Avatar.CharacterPartData { partName = "发型" };
                partItem.selected = true;
                Assert.Equal(("发型", true, false), (part.Slot(0).GetComponent<Text>().text, part.Slot(0).gameObject.activeSelf, part.Slot(1).gameObject.activeSelf));

                var skinItem = (ItemBase)skin.Unity.DllClass;
                skinItem.data = new Baidu.Meta.MCK.Config.Define.Avatar.SkinColor { r = 1, g = 0.5f, b = 0.25f };
                skinItem.selected = false;
                Assert.Equal((new Color(1, 0.5f, 0.25f), false), (skin.Slot(1).GetComponent<Image>().color, skin.Slot(1).gameObject.activeSelf));
                skin.Unity.DllClass.OnUIEventListener("HoverEnter", skin.Go);
                Assert.True(skin.Slot(2).gameObject.activeSelf);

                var parts = new TwoParts();
                ((PartsList)list.Unity.DllClass).SetData(parts);
                var render = list.Go.GetComponent<Baidu.Meta.MCK.Config.Protocol.ListDataRender>();
                Assert.Equal((parts, "Item(Clone)", true), (render.Data, render.SelectedItem.name, render.SelectedItem.activeSelf));
            }
            finally
            {
                Object.Destroy(part.Go);
                Object.Destroy(skin.Go);
                Object.Destroy(list.Go);
            }
        }

        private class TwoParts : Baidu.Meta.MCK.Config.Protocol.ZData
        {
            public override List<Baidu.Meta.MCK.Config.Protocol.ZData> GetList() =>
                new List<Baidu.Meta.MCK.Config.Protocol.ZData> { new Baidu.Meta.MCK.Config.Define.Avatar.CharacterPartData(), new Baidu.Meta.MCK.Config.Define.Avatar.CharacterPartData() };
        }

        // The notice's agreement and privacy links open the web view, whose close closes it
        [Theory]
        [InlineData(2, "/agreement/user")]
        [InlineData(3, "/agreement/privacy")]
        public void PermissionNotice_OpensTheAgreementPages(int button, string page)
        {
            var notice = Layer.Host("Hotfix.Standard.UI.PermissionWindow", "UI/PermissionWindow.prefab");
            var open = UIManager.Instance.Opened.ToList();
            try
            {
                Assert.Equal("permission_content", notice.Slot(0).GetComponent<TMPro.TextMeshProUGUI>().text);
                ButtonIn(notice, button).onClick.Invoke();
                GameObject view = null;
                Assert.True(AppFixture.RunUntil(() => (view = AppFixture.Window("UI/ProtocolWebView.prefab")) != null && !open.Contains(view), 10));
                var web = view.GetComponent<Baidu.Vuplex.CommonWebView>();
                Assert.Equal(app.Server.Url + page, web.url);
                web.closeClickEvent();
                EngineLoop.RunFrame();
                Assert.True(view == null);
            }
            finally
            {
                Object.Destroy(notice.Go);
            }
        }

        // The layer's canvas (built by Zion at start) puts a UI on the layer of its mode; going back reopens the previous panel; on VR it follows the head
        [Fact]
        public void Canvas_PutsUiOnItsLayer_GoesBackToThePreviousPanel_AndFollowsTheHeadOnVr()
        {
            var canvas = Hotfix.Standard.Zion.Instance.uiCanvas;
            var uis = new[] { "first panel", "second panel", "window" }.Select(n => new GameObject(n).AddComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>()).ToArray();
            uis[0].uiMode = uis[1].uiMode = Baidu.Meta.MCK.UI.Protocol.UIMode.PANEL;
            uis[2].uiMode = Baidu.Meta.MCK.UI.Protocol.UIMode.WINDOW;
            int platform = DllMain.curPlatform;
            var head = Baidu.APPFramework.InputSDK.Player.Instance.hmdTransform;
            var (at, turned, canvasAt) = (head.position, head.rotation, canvas.transform.position);
            try
            {
                canvas.Open(uis[0]);
                canvas.Open(uis[1]);
                canvas.Open(uis[2]);
                Assert.Equal((canvas.panelTrans, canvas.panelTrans, canvas.windowTrans), (uis[0].transform.parent, uis[1].transform.parent, uis[2].transform.parent));
                uis[0].gameObject.SetActive(false);
                canvas.Close(uis[1]);
                Assert.Equal((true, false), (uis[0].gameObject.activeSelf, uis[1].gameObject.activeSelf));

                head.position = new Vector3(10, 1.5f, 0);
                head.rotation = Quaternion.Euler(60, 0, 0); // looking down: the canvas still stands 3 m ahead at head height
                DllMain.curPlatform = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR;
                EngineLoop.RunFrames(51);
                Assert.True(Vector3.Distance(new Vector3(10, 1.5f, 3), canvas.transform.position) < 1e-4f);
            }
            finally
            {
                DllMain.curPlatform = platform;
                (head.position, head.rotation, canvas.transform.position) = (at, turned, canvasAt);
                foreach (var ui in uis) Object.Destroy(ui.gameObject);
            }
        }

        // The board's interaction opens the detail of its activities; next turns the page; goto walks to the activity's place
        [Fact]
        public void ActivityDetail_ShowsTheBoardsActivities_TurnsPages_AndGoesToThePlace()
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/activity_list/list") ? (200, "{\"code\":0,\"data\":["
                + "{\"activity_name\":\"灯会\",\"activity_desc\":\"看灯\",\"position_name\":\"广场\",\"thumbnail_url\":\"http://img/lamp.png\"},"
                + "{\"activity_name\":\"音乐节\",\"activity_desc\":\"听歌\",\"associated_place\":\"1,5,0,8\",\"thumbnail_url\":\"http://img/music.png\"}]}") : saved(path, body);
            int asked = app.Server.Requests.Count(r => r.Query == "?type_desc=hot_events"); // other tests' boards asked before
            var spot = new GameObject("BoardSpot");
            Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_HotEventsBoard.ToString(), spot); // the manager places the board's display
            Assert.True(AppFixture.RunUntil(() => spot.transform.childCount == 1, 5));
            var board = new XRBehaviourHost(spot.transform.GetChild(0).GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
            var map = Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.NavMap.TinyMapManager>.Inst;
            try
            {
                Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Count(r => r.Query == "?type_desc=hot_events") > asked, 100));
                EngineLoop.RunFrames(5);
                ((BaseInteractiveObj)board.Unity.DllClass).DoAction(true);
                GameObject panel = null;
                Assert.True(AppFixture.RunUntil(() => (panel = AppFixture.Window("mobile/UI/ActivityBoardDetailPanel.prefab")) != null, 10));
                var detail = new XRBehaviourHost(panel.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                string Text(int slot) => detail.Slot(slot).GetComponent<Text>().text;
                Assert.True(AppFixture.RunUntil(() => Text(3) == "灯会", 5));
                Assert.Equal(("热门活动", "地点:广场", "活动介绍:看灯", "1/2", false), (Text(2), Text(5), Text(7), Text(6), detail.Slot(10).gameObject.activeSelf));

                // The first page's picture, still loading when the page turns, never shows on the second page
                string early = "none";
                EngineLoop.Post(() => early = detail.Slot(1).GetComponent<Image>().sprite?.name);
                ButtonIn(detail, 9).onClick.Invoke();
                Assert.Equal(("音乐节", "", "2/2", true), (Text(3), Text(5), Text(6), detail.Slot(10).gameObject.activeSelf));
                EngineLoop.RunFrames(26);
                Assert.Equal((null, "http://img/music.png"), (early, detail.Slot(1).GetComponent<Image>().sprite.name));
                int went = map.Destinations.Count;
                ButtonIn(detail, 10).onClick.Invoke();
                Assert.Equal(new Vector3(5, 0, 8), map.Destinations.Skip(went).Single());
                EngineLoop.RunFrame();
                Assert.True(panel == null);
            }
            finally
            {
                app.Server.Reply = saved;
                Object.Destroy(spot);
            }
        }

        // The wall's interaction opens the preview of the frame's style (and reports it); the editor button swaps it for the editor; close closes it
        [Fact]
        public void PhotoWall_PreviewsTheFramesStyle_OpensTheEditor_AndCloses()
        {
            var walls = Hotfix.Standard.Singleton<Hotfix.Standard.UI.Interactive.WallFrameMgr>.Inst;
            var styles = Hotfix.Standard.Zion.Instance.MainConfig.GetConfig<Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameConfig>().config;
            var style = new Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameStyle { id = 907, name = "木框", pic_num = 1, ui_path = "UI/PhotoFrameStyleSingle.prefab", scale_display = 1 };
            var first = new Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameStyle { id = 906, name = "铁框", pic_num = 1, ui_path = "UI/PhotoFrameStyleSingle.prefab", scale_display = 1 };
            styles.Add(first);
            styles.Add(style);
            var wall = new GameObject("photo wall");
            int frames = walls.PersonalPhotoFrameList.Count;
            try
            {
                walls.SetSpaceFramePhotoInfo("{\"id\":1,\"style\":907,\"pic\":[]}");
                Hotfix.Standard.Utils.Send(InteractiveObj.InteractiveObj_WallFrame.ToString(), wall);
                int uploads = Report.Instance.Uploads.Count;
                wall.GetComponent<WallFrame>().DoAction(true);
                GameObject preview = null;
                Assert.True(AppFixture.RunUntil(() => (preview = AppFixture.Window("UI/PhotoFrameModelPanel.prefab")) != null, 10));
                var host = new XRBehaviourHost(preview.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                Assert.Equal("木框", host.Slot(3).GetComponent<Text>().text);
                EngineLoop.RunFrame();
                var report = Report.Instance.Uploads.Skip(uploads).First();
                Assert.Equal(("1", true), (report["action"], ((string)report["data"]).Contains("\"style\":907")));
                Assert.True(AppFixture.RunUntil(() => host.Slot(6).childCount == 1, 5)); // the style's own layout, under the preview

                using var sync = new Heard("NewSyncObject");
                ButtonIn(host, 5).onClick.Invoke();
                GameObject editor = null;
                Assert.True(AppFixture.RunUntil(() => (editor = AppFixture.Window("UI/PhotoFrameEditorPanel.prefab")) != null, 10));
                Assert.False(preview.activeSelf);
                var edit = new XRBehaviourHost(editor.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                Assert.Equal("木框", edit.Slot(3).GetComponent<Text>().text);

                // Saving waits for the album and the collection, then sends the frame's style and pictures as the game server's command
                ButtonIn(edit, 9).onClick.Invoke();
                Assert.Equal("请稍等，数据加载中", Tips.Shown.Last());
                Baidu.Meta.MCK.CameraShoot.PhotoDefine.PendingMaterialLists.Last()(0, new Baidu.Meta.MCK.RestApi.Protocol.UserMaterialListResponse { data = new Baidu.Meta.MCK.RestApi.Protocol.UserMaterialList() });
                var collection = (Baidu.Meta.MCK.MetaCore.Message.SyncObject)sync.Messages.Single().Data;
                Assert.Equal("#explore_coll_get_all 0", collection.cmd);
                collection.response(NetworkErrorCode.ERROR_PROHIBITED, "");
                EngineLoop.RunFrame();
                uploads = Report.Instance.Uploads.Count;
                ButtonIn(edit, 9).onClick.Invoke();
                ((Baidu.Meta.MCK.MetaCore.Message.SyncObject)sync.Messages.Last().Data).response(NetworkErrorCode.ERROR_PROHIBITED, "");
                EngineLoop.RunFrame();
                Assert.Equal(("保存失败", uploads), (Tips.Shown.Last(), Report.Instance.Uploads.Count));
                ButtonIn(edit, 9).onClick.Invoke();
                var save = (Baidu.Meta.MCK.MetaCore.Message.SyncObject)sync.Messages.Last().Data;
                Assert.StartsWith("#personal_copy_pic_frame_set 1 {\"style\":\"907\",\"pic\":[{\"index\":1", save.cmd);
                save.response(NetworkErrorCode.SUCCESS, "");
                EngineLoop.RunFrame();
                Assert.Equal(("保存成功", "2"), (Tips.Shown.Last(), Report.Instance.Uploads.Skip(uploads).Single()["action"]));

                // Next goes on from the frame's own style (the list's second), round to the first
                ButtonIn(edit, 5).onClick.Invoke();
                Assert.Equal("铁框", edit.Slot(3).GetComponent<Text>().text);

                // The help button shows the frame-editing tips, whose confirm closes them
                ButtonIn(edit, 15).onClick.Invoke();
                GameObject help = null;
                Assert.True(AppFixture.RunUntil(() => (help = UIManager.Instance.Opened.LastOrDefault(w => w != null && w.name.StartsWith("UI/ServiceRetaining.prefab"))) != null && help.GetComponent<CommonRemindWindow>().titleText != null, 10));
                help.GetComponent<CommonRemindWindow>().confirmBtn.onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(help == null);

                UIManager.Instance.Close(editor);
                Object.Destroy(editor);
                UIManager.Instance.Open(preview);
                ButtonIn(host, 4).onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(preview == null);
            }
            finally
            {
                styles.Remove(style);
                styles.Remove(first);
                walls.PersonalPhotoFrameList.RemoveRange(frames, walls.PersonalPhotoFrameList.Count - frames);
                Object.Destroy(wall);
            }
        }

        // The local-NPC debug window, as its check shows it: buttons send the NPC commands, the profiler shows FPS and device, hide and quit
        [Fact]
        public void LocalNpcDebugWindow_SendsTheNpcCommands_ShowsTheProfiler_AndHides()
        {
            var window = Layer.Host("Hotfix.Standard.UI.LocalNpcDebugWindow", "UI/LocalNpcDebugWindow.prefab");
            var me = GlobalData.Instance.Me;
            var avatar = me.Avatar;
            me.Avatar = new GameObject("me").AddComponent<NetworkAvatar>();
            var sent = NetworkManager.Instance.Sent;
            try
            {
                ((LocalNpcDebugWindow)window.Unity.DllClass).Show();
                Assert.Contains(window.Go, UIManager.Instance.Opened);
                int calls = sent.Count;
                foreach (int button in new[] { 5, 6, 7 }) ButtonIn(window, button).onClick.Invoke();
                Assert.Equal(new object[] { "#server_command create_local_npc 1", "#server_command del_local_npc 10", "#server_command del_local_npc" }, sent.Skip(calls).Select(c => c.Args[1]));
                int tips = Tips.Shown.Count;
                sent[calls].Reply((NetworkErrorCode)1290, "");
                Assert.Equal(tips + 1, Tips.Shown.Count); // too many NPCs

                ButtonIn(window, 2).onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.Equal((true, "50"), (window.Slot(1).gameObject.activeSelf, window.Slot(12).GetComponent<Text>().text));
                ButtonIn(window, 8).onClick.Invoke();
                Assert.True(LocalNpcDebug.Inst.IsNpcDebugPanelHidden);
                Assert.DoesNotContain(window.Go, UIManager.Instance.Opened);
                ButtonIn(window, 9).onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.False(LocalNpcDebug.Inst.IsNpcDebugPanelHidden);
                Assert.True(window.Go == null);
            }
            finally
            {
                Object.Destroy(me.Avatar.gameObject);
                me.Avatar = avatar;
                if (window.Go != null) Object.Destroy(window.Go);
            }
        }
    }

    /// <summary>The zone-download manager and its panel, rows and banner, with two projects served by the local listener.</summary>
    [Collection("App")]
    public class UiRootZoneDownloadTests : IDisposable
    {
        private const string Projects = "{\"code\":0,\"data\":[{\"project_id\":9101,\"name\":\"湖畔\",\"total_size\":2048000,\"resource_dir\":\"lake\",\"space_info\":[{\"id\":9201}],\"exitPositionInfo\":{\"start_x\":3,\"start_y\":0,\"start_z\":4}},{\"project_id\":9102,\"name\":\"山顶\",\"total_size\":1024,\"resource_dir\":\"peak\",\"space_info\":[{\"id\":9202}]}]}";
        private static bool started;
        private static bool createdHere;
        private static (string Name, long Size, string Dir, Vector3 Exit, DownLoadStatus Status, bool IsNew) startLake;
        private readonly AppFixture app;
        private readonly Func<string, string, (int, string)> saved;

        private static ZoneDownload_UIManager Manager => Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst;

        public UiRootZoneDownloadTests(AppFixture app)
        {
            this.app = app;
            saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/list") ? (200, Projects)
                : path.EndsWith("/project/get") ? (200, "{\"code\":0,\"data\":" + Baidu.VR.LitJson.JsonMapper.ToObject(Projects)["data"][app.Server.Requests.Last().Query.Contains("9202") ? 1 : 0].ToJson() + "}")
                : saved(path, body);
            StartManager(app);
        }

        /// <summary>The main UI's first look at the downloads creates the manager, which loads the served list and the stored projects (once).</summary>
        internal static void StartManager(AppFixture app)
        {
            if (started)
            {
                return;
            }
            started = true;
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/list") ? (200, Projects) : saved(path, body);
            try
            {
                var store = (IDictionary)typeof(Baidu.VR.Singleton2<>).Assembly.GetType("Baidu.VR.SingletonStore").GetField("instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                createdHere = !store.Contains(typeof(ZoneDownload_UIManager));
                if (createdHere)
                {
                    PlayerPrefs.SetString("SpaceList", "{\"list\":[9101]}");
                    PlayerPrefs.SetString("SpaceItem_9101", "{\"status\":4,\"isNew\":true,\"curSize\":2000}");
                    _ = UiRootTests.MainUI.IsDownloading;
                }
                else
                {
                    SpaceManager.GetNetProjectList(null);
                    AppFixture.RunUntil(() => SpaceManager.projItems.ContainsKey(9101), 200);
                    SpaceManager.GetProjectInfo(9201L); // as the manager adds the current space's project
                }
                Assert.True(AppFixture.RunUntil(() => Manager.isInitSuccess && Manager.GetProjectData(9101) != null, 300));
                var lake = Manager.GetProjectData(9101);
                startLake = (lake.name, lake.totalSize, lake.resourceDir, lake.exitPosition, lake.status, lake.isNew);
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        private void Restore() => app.Server.Reply = saved;

        /// <summary>Downloads (and the stored state StartManager loads) mark these projects new; other tests' new count starts from none.</summary>
        public void Dispose() => Manager.projs.ForEach(p => p.isNew = false);

        [Fact]
        public void Start_LoadsTheProjectList_AndKeepsTheStoredProjectsWithTheirState()
        {
            try
            {
                Assert.Equal(("湖畔", 2000L, "lake", new Vector3(3, 0, 4), DownLoadStatus.SUCCESS), (startLake.Name, startLake.Size, startLake.Dir, startLake.Exit, startLake.Status));
                Assert.Equal(new[] { 9201L }, Manager.GetProjectData(9101).spaceIdList);
                Assert.Equal("山顶", SpaceManager.projItems[9102].name);
                if (createdHere)
                {
                    Assert.True(startLake.IsNew);
                    Assert.Equal("?client_type=4", app.Server.Last("/xirang/api/v2/vr/client/project/list").Query);
                }
            }
            finally
            {
                Restore();
            }
        }
    
        [Fact]
        public void DownloadList_OpensOverTheManagersProjects_AndItsCloseClosesIt()
        {
            try
            {
                UiRootTests.MainUI.OpenDownloadPanel();
                GameObject panel = null;
                Assert.True(AppFixture.RunUntil(() => (panel = AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab")) != null, 20));
                EngineLoop.RunFrames(2);
                var host = new XRBehaviourHost(panel.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                Assert.Same(Manager.projs, ((DynamicInfinityListRenderer)host.Slot(1).GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass).GetDataProvider());
                Assert.False(host.Slot(0).gameObject.activeSelf); // the "nothing downloaded" notice
                host.Slot(4).GetComponent<Button>().onClick.Invoke();
                Assert.Null(AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab"));

                // Going to a zone closes the list too.
                UiRootTests.MainUI.OpenDownloadPanel();
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab") != null, 20));
                Hotfix.Standard.Utils.Send(DownLoadMsg.BTN_GOTO.ToString(), null);
                Assert.Null(AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab"));
            }
            finally
            {
                Restore();
            }
        }
    
        private static GameObject NewTopPin(List<GameObject> before)
        {
            GameObject pin = null;
            Assert.True(AppFixture.RunUntil(() => (pin = UIManager.Instance.Opened.LastOrDefault(w => w != null && w.activeSelf && w.name.StartsWith("UI/ZoneDownload/Download_TopPin.prefab") && !before.Contains(w))) != null, 30));
            return pin;
        }

        private static Hotfix.Standard.UI.DownloadTopPin PinOf(GameObject pin) => (DownloadTopPin)pin.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass;

        [Fact]
        public void Walking_ToAnUndownloadedArea_OffersIt_TheBannerDownloadsIt_ThenGoesThere()
        {
            var calls = NetworkManager.Instance.Sent;
            try
            {
                // Auto-walking asks the area's project and whether its resources need an update (here: up to date, nothing offered).
                int asked = app.Server.Requests.Count;
                Baidu.Meta.MCK.NavMap.NavigationBase.area = new Baidu.Meta.MCK.NavMap.NavigationArea { name = "山顶", transCopyId = 9202 };
                ((NavigationBaseAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Get<Baidu.Meta.MCK.NavMap.Adaptor.INavigationBaseAdaptor>()).OnStartAutoWalk(Vector3.zero);
                Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Skip(asked).Any(r => r.Query == "?space_id=9202&client_type=4"), 200));

                // An update to offer (as CheckDownload raises it) shows the pre-download banner; its "download" downloads on Wi-Fi.
                var open = UIManager.Instance.Opened.ToList();
                Hotfix.Standard.Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), new ProjectData { projectId = 9102, name = "山顶", totalSize = 1, status = DownLoadStatus.ASK });
                GameObject ask = NewTopPin(open);
                var host = new XRBehaviourHost(ask.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>());
                Assert.Equal(Hotfix.Standard.Utils.GetText("ZoneDownload_PreDownload", "山顶"), host.Slot(1).GetComponent<Text>().text);
                Assert.True(host.Slot(6).gameObject.activeSelf);
                using var success = new Heard(DownLoadMsg.DOWNLOAD_SUCCESS_ID.ToString());
                open = UIManager.Instance.Opened.ToList();
                host.Slot(8).GetComponent<Button>().onClick.Invoke();
                Assert.True(AppFixture.RunUntil(() => success.Messages.Count > 0, 100));
                Assert.Equal(9102L, success.Messages[0].Data);
                var peak = Manager.GetProjectData(9102);
                Assert.Equal((DownLoadStatus.SUCCESS, true), (peak.status, peak.isNew));
                Assert.Contains("\"status\":4", PlayerPrefs.GetString("SpaceItem_9102"));
                GameObject done = NewTopPin(open);
                Assert.Equal(Hotfix.Standard.Utils.GetText("ZoneDownload_DownloadSuccess", "山顶"), new XRBehaviourHost(done.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>()).Slot(1).GetComponent<Text>().text);

                // "go" in the big world asks where the player may be transferred, then transfers to the project's allowed space.
                int sent = calls.Count;
                PinOf(done).OnUIEventListener("go", done);
                var ask2 = calls.Skip(sent).Single(c => c.Args[1] as string == "#get_condition_trans_config");
                Assert.False(peak.isNew);
                ask2.Reply(NetworkErrorCode.SUCCESS, "[9202]");
                Assert.Contains(calls.Skip(sent), c => c.Args[1] as string == "#condition_transfer 9202");
            }
            finally
            {
                Baidu.Meta.MCK.NavMap.NavigationBase.area = null;
                foreach (var pin in UIManager.Instance.Opened.Where(w => w != null && w.name.StartsWith("UI/ZoneDownload/Download_TopPin.prefab")).ToList())
                {
                    UIManager.Instance.Close(pin);
                }
                Restore();
            }
        }

        // A banner closes itself about ten seconds after it showed, unless its zone is still downloading
        [Theory]
        [InlineData(DownLoadStatus.FAIL, false)]
        [InlineData(DownLoadStatus.DOWNLOAD, true)]
        public void Banner_ClosesItselfAfterTenSeconds_UnlessItsZoneIsDownloading(DownLoadStatus status, bool stays)
        {
            try
            {
                var open = UIManager.Instance.Opened.ToList();
                Hotfix.Standard.Utils.Send(DownLoadMsg.DOWNLOAD_FAIL.ToString(), new ProjectData { projectId = 9199, name = "旧城", status = status });
                GameObject pin = NewTopPin(open);
                EngineLoop.RunFrames(500);
                Assert.True(pin.activeSelf);
                EngineLoop.RunFrames(100);
                Assert.Equal(stays, pin != null && pin.activeSelf);
            }
            finally
            {
                Restore();
            }
        }

        // One zone downloads at a time; a second one waits, then starts when the first is done
        [Fact]
        public void Downloads_TakeOneSlot_TheNextWaitsAndFollows()
        {
            try
            {
                using var waiting = new Heard(DownLoadMsg.DOWNLOAD_WAIT.ToString());
                using var done = new Heard(DownLoadMsg.DOWNLOAD_SUCCESS_ID.ToString());
                Manager.Download(9101L);
                Manager.Download(9102L);
                var (lake, peak) = (Manager.GetProjectData(9101), Manager.GetProjectData(9102));
                Assert.Equal((DownLoadStatus.DOWNLOAD, DownLoadStatus.WAIT), (lake.status, peak.status));
                Assert.Same(peak, waiting.Messages.Single().Data);
                Assert.True(AppFixture.RunUntil(() => done.Messages.Count == 2, 100));
                Assert.Equal(new object[] { 9101L, 9102L }, done.Messages.Select(m => m.Data));
                Assert.Equal((DownLoadStatus.SUCCESS, DownLoadStatus.SUCCESS), (lake.status, peak.status));
            }
            finally
            {
                Restore();
            }
        }

        // A download whose resource download stops answering is offered again after seven seconds; the retry is watched too
        [Fact]
        public void AStalledDownload_OffersARetry_WhichIsWatchedAgain()
        {
            Baidu.APPFramework.AssetsServer.Folders["lake"] = (100000, 2048000, null);
            var lake = Manager.GetProjectData(9101);
            try
            {
                Manager.Download(9101L);
                for (int stall = 0; stall < 2; stall++)
                {
                    Assert.True(AppFixture.RunUntil(() => lake.status == DownLoadStatus.DOWNLOAD && lake.curSize > 0, 20));
                    Hotfix.Core.InternalRpc.Send(Hotfix.Core.InternalRpc.Type.StopDownload, "{\"projectId\":9101}");
                    CommonRemindWindow ask = null;
                    Assert.True(AppFixture.RunUntil(() => (ask = UIManager.Instance.Opened.LastOrDefault(w => w != null && w.activeSelf && w.GetComponent<CommonRemindWindow>()?.titleText?.text == "下载进度停滞")?.GetComponent<CommonRemindWindow>()) != null, 400));
                    Assert.Equal(DownLoadStatus.FAIL, lake.status);
                    (stall == 0 ? ask.confirmBtn : ask.cancelBtn).onClick.Invoke();
                }
            }
            finally
            {
                Baidu.APPFramework.AssetsServer.Folders.TryRemove("lake", out _);
                Manager.CanGoOnDownLoad = true;
                Restore();
            }
        }

        // Going to a zone from a personal space asks the transfer panel; from a copy it is refused
        [Theory]
        [InlineData(true, "不能前往此副本")]
        [InlineData(false, "副本内不支持导航")]
        public void GoTo_FromAPersonalSpaceOrACopy(bool personal, string tip)
        {
            var space = GlobalData.Instance.CurSpace;
            GlobalData.Instance.CurSpace = new Space { id = 777, isPersonal = personal };
            try
            {
                Hotfix.Standard.Utils.Send(DownLoadMsg.BTN_GOTO.ToString(), Manager.GetProjectData(9101));
                Assert.Equal(tip, Tips.Shown.Last());
            }
            finally
            {
                GlobalData.Instance.CurSpace = space;
                Restore();
            }
        }

        // Entering a space pauses the running download and starts it again
        [Fact]
        public void EnteringASpace_PausesTheRunningDownload_AndStartsItAgain()
        {
            try
            {
                using var paused = new Heard(DownLoadMsg.BTN_TASK_PAUSE.ToString());
                using var done = new Heard(DownLoadMsg.DOWNLOAD_SUCCESS_ID.ToString());
                Manager.Download(9101L);
                GlobalData.SendCoreEvent("EnterSpace");
                var lake = Manager.GetProjectData(9101);
                Assert.Same(lake, paused.Messages.Single().Data);
                Assert.Equal(DownLoadStatus.DOWNLOAD, lake.status);
                Assert.True(AppFixture.RunUntil(() => done.Messages.Count > 0 && lake.status == DownLoadStatus.SUCCESS, 100));
            }
            finally
            {
                Manager.CanGoOnDownLoad = true;
                Restore();
            }
        }

        [Fact]
        public void StopAll_PausesTheRunningDownload_AndCallsBackWhenTheAppCancelled()
        {
            try
            {
                using var status = new Heard("DownloadingStatus");
                Localization.Texts["ZoneDownload_Setting1"] = "{0}个下载中";
                var tip = Layer.Host("Hotfix.Standard.UI.VRSettingTipInfo", "VRSettingTipInfo");
                Assert.Equal("", tip.Go.GetComponent<Text>().text);
                Manager.Download(9101L);
                Assert.Equal("1个下载中", tip.Go.GetComponent<Text>().text);
                Object.Destroy(tip.Go);
                var lake = Manager.GetProjectData(9101);
                Assert.Equal(DownLoadStatus.DOWNLOAD, lake.status);
                Assert.True(UiRootTests.MainUI.IsDownloading);
                var last = (Args2)status.Messages.Last().Data;
                Assert.Equal(true, last.arg2);
                int stopped = 0;
                Manager.StopAllDownload(() => stopped++);
                Assert.Equal(DownLoadStatus.PAUSE, lake.status);
                Assert.False(Manager.CanGoOnDownLoad);
                EngineLoop.RunFrames(10);
                Assert.Equal(0, stopped);
                GlobalData.SendCoreEvent("CancelLoad", null, true); // the app's loader has stopped
                Assert.Equal(1, stopped);
                Assert.False(UiRootTests.MainUI.IsDownloading);
            }
            finally
            {
                Localization.Texts.Remove("ZoneDownload_Setting1");
                Manager.CanGoOnDownLoad = true;
                Manager.SaveLocalProjectStatus(Manager.GetProjectData(9101), DownLoadStatus.SUCCESS);
                Restore();
            }
        }

        // A space's project comes from the cache unless its size is not known yet (then from the server)
        [Theory]
        [InlineData(2000L, false)]
        [InlineData(0L, true)]
        public void ClearNew_ClearsAndSavesTheFlag_AndTheProjectOfASpaceComesFromTheCacheWhenItsSizeIsKnown(long size, bool fetched)
        {
            var lake = Manager.GetProjectData(9101);
            long sizeWas = lake.totalSize;
            try
            {
                lake.isNew = true;
                int before = UiRootTests.MainUI.GetNewCount;
                Manager.ClearNew(9101);
                Assert.Equal(before - 1, UiRootTests.MainUI.GetNewCount);
                Assert.Contains("\"isNew\":false", PlayerPrefs.GetString("SpaceItem_9101"));

                lake.totalSize = size;
                ProjectData got = null;
                int asked = app.Server.Requests.Count;
                SpaceManager.GetProjectInfo(9201L, (error, data) => got = data);
                Assert.True(AppFixture.RunUntil(() => got != null, 200));
                Assert.Equal(("湖畔", fetched), (got.name, app.Server.Requests.Skip(asked).Any(r => r.Query == "?space_id=9201&client_type=4")));

                // A failed request answers with no project.
                app.Server.Reply = (path, body) => (500, "down");
                int error = 0;
                got = lake;
                SpaceManager.GetNetProjectInfo(9201L, (e, data) => (error, got) = (e, data));
                Assert.True(AppFixture.RunUntil(() => error != 0, 200));
                Assert.Null(got);
            }
            finally
            {
                lake.totalSize = sizeWas;
                Restore();
            }
        }

        [Fact]
        public void TransferBadge_FollowsItsSpacesProject_AndShowsTheWaitingIcon()
        {
            var badge = Layer.Host("Hotfix.Standard.UI.SpaceDownloadStatus", "UI/ZoneDownload/DownloadQuad.prefab");
            try
            {
                var status = (SpaceDownloadStatus)badge.Unity.DllClass;
                status.IniSpaceInfo(new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction> { new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Param = "9202 1" } });
                Assert.True(AppFixture.RunUntil(() => status.CurDownloadData != null, 200));
                Assert.Equal(9102L, status.CurDownloadData.projectId);
                Hotfix.Standard.Utils.Send(DownLoadMsg.BTN_TASK_PAUSE.ToString(), new ProjectData { projectId = 9102, status = DownLoadStatus.WAIT });
                Assert.True(badge.Go.activeSelf);
                Assert.True(badge.Slot(1).gameObject.activeSelf);
                Hotfix.Standard.Utils.Send(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), new ProjectData { projectId = 9102, status = DownLoadStatus.SUCCESS });
                Assert.False(badge.Go.activeSelf);
            }
            finally
            {
                Object.Destroy(badge.Go);
                Restore();
            }
        }
    }
}
