using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using UIManager = Baidu.Meta.MCK.UI.UIManager;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Core;
using UnityEngine;
using Xunit;
using Tips = Baidu.Meta.MCK.UI.Utils;
using Catch = Tests.App.UtilsMngrTests.Catch;

namespace Tests.App
{
    /// <summary>
    /// The Rpc requests of the developer layer (Rpc.* wrappers, Rpc.Send) that RpcHandler, subscribed by DllMain's
    /// start, answers through the Zion core event that DllMain routes back to Rpc (jobs A1–A23).
    /// </summary>
    [Collection("App")]
    public class CoreEventsRpcTests
    {
        private readonly AppFixture app;

        public CoreEventsRpcTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The replies that one Rpc callback received.</summary>
        private sealed class Replies
        {
            public List<(int Code, string Param)> Got { get; } = new List<(int, string)>();
            public void Take(int code, string param) => Got.Add((code, param));
            public bool Wait(int count = 1) => AppFixture.RunUntil(() => Got.Count >= count, 300);
        }

        /// <summary>Waits for a window of the path that was not open before (the app may hold one of the same prefab).</summary>
        internal static GameObject NewWindow(string path, List<GameObject> before)
        {
            GameObject window = null;
            AppFixture.RunUntil(() => (window = UIManager.Instance.Opened.Except(before).LastOrDefault(w => w != null && w.activeSelf && w.name.StartsWith(path, StringComparison.Ordinal))) != null, 40);
            return window;
        }

        private static string RiskKey => Baidu.VR.Cryptography.MD5.Sum(GlobalData.Instance.Me.NetworkId + "_" + DllMain.curSpaceId);

        // A1–A3: the request goes out, the handler finds no such type and the reply reaches the callback once
        [Fact]
        public void UnknownType_IsAnsweredRpcTypeNotFound_ThroughTheCallback()
        {
            var replies = new Replies();
            using var requests = new Catch("Rpc");
            Rpc.Send(Rpc.Type.Unknow, "{}", replies.Take);
            Assert.True(replies.Wait());
            Assert.Equal((1, "Rpc Type Not Found"), replies.Got.Single());
            Assert.Contains("\"type\":\"Unknow\"", (string)requests.Data.Single());
            Assert.Contains("\"callback\":true", (string)requests.Data.Single());
        }

        // A4, A5: the consent window stores the choice per role and space; the risk JSON is given only after consent
        [Theory]
        [InlineData("confirmBtn", "agree", 1)]
        [InlineData("cancelBtn", "disagree", 0)]
        public void RiskTips_StoresTheChoice_AndGetRiskJsonFollowsIt(string button, string answer, int stored)
        {
            var replies = new Replies();
            try
            {
                var before = UIManager.Instance.Opened.ToList();
                Rpc.Send(Rpc.Type.ShowRiskTips, "", replies.Take);
                GameObject window = NewWindow("UI/ServiceRetaining.prefab", before);
                var remind = window.GetComponent<CommonRemindWindow>();
                Assert.Equal(RemindWindowType.TextWithTwoButtons, remind.Type);
                ((UnityEngine.UI.Button)typeof(CommonRemindWindow).GetField(button).GetValue(remind)).onClick.Invoke();
                Assert.True(replies.Wait());
                Assert.Equal((0, answer), replies.Got.Single());
                Assert.DoesNotContain(window, UIManager.Instance.Opened);
                Assert.Equal(stored, PlayerPrefs.GetInt(RiskKey, -5));

                var risk = new Replies();
                Rpc.Send(Rpc.Type.GetRiskJson, "", risk.Take);
                Assert.True(risk.Wait());
                Assert.Equal(stored == 1 ? (0, Baidu.Meta.MCK.MetaEntrance.MetaEntrance.GetRiskJson(false)) : (-1, ""), risk.Got.Single());
            }
            finally
            {
                PlayerPrefs.SetInt(RiskKey, 0);
            }
        }

        // A5: without a player nothing is given; on the fifth floor no consent is asked
        [Theory]
        [InlineData(false, -1)]
        [InlineData(true, 0)]
        public void GetRiskJson_NeedsAPlayer_AndNoConsentOnTheFifthFloor(bool player, int code)
        {
            var me = GlobalData.Instance.Me;
            string space = GlobalData.Instance.CurSpace.name;
            GlobalData.Instance.Me = player ? me : null;
            GlobalData.Instance.CurSpace.name = "Hall_Five_Floor";
            try
            {
                var replies = new Replies();
                Rpc.Send(Rpc.Type.GetRiskJson, "", replies.Take);
                Assert.True(replies.Wait());
                Assert.Equal((code, player ? Baidu.Meta.MCK.MetaEntrance.MetaEntrance.GetRiskJson(false) : ""), replies.Got.Single());
            }
            finally
            {
                GlobalData.Instance.Me = me;
                GlobalData.Instance.CurSpace.name = space;
            }
        }

        // A6
        [Fact]
        public void ReportData_UploadsTheTableWithTimeSpaceAndUuid()
        {
            var uploads = DataAnalysis.Get().Uploads;
            int before = uploads.Count;
            Rpc.ReportData(new Dictionary<string, string> { ["k1"] = "v1" }, 7);
            Assert.True(AppFixture.RunUntil(() => uploads.Count > before, 30));
            var table = uploads.Last();
            Assert.Equal("v1", table["k1"]);
            Assert.Equal(7, table["source"]);
            Assert.Equal(DataAnalysis.Get().UUID, table["999996"]);
            Assert.True(table.ContainsKey("999999") && table.ContainsKey("999998") && table.ContainsKey("999997"));

            Rpc.ReportData(new Dictionary<string, string> { ["k2"] = "v2" });
            Assert.True(AppFixture.RunUntil(() => uploads.Count > before + 1, 30));
            Assert.Equal(1094142, uploads.Last()["source"]);
        }

        // A7
        [Fact]
        public void Http_GoesThroughInternalRpc_ToTheServer_AndAnswersItsBody()
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/rpc/echo") ? (200, "echo:" + body) : saved(path, body);
            try
            {
                var replies = new Replies();
                Rpc.Http(app.Server.Url + "/rpc/echo", "POST", "{\"a\":1}", replies.Take);
                Assert.True(replies.Wait());
                Assert.Equal((0, "echo:{\"a\":1}"), replies.Got.Single());
                Assert.Equal("POST", app.Server.Last("/rpc/echo").Method);
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        // A8
        [Fact]
        public void DisplayMainUIParts_WaitsForTheMainUIPanel_ThenShowsTheParts()
        {
            bool opened = DllMain.mainUIPanelOpened;
            try
            {
                DllMain.mainUIPanelOpened = false;
                string before = MainUI.Instance.DisplayedParts;
                Rpc.DisplayMainUIParts(MiniMap: false);
                AppFixture.RunUntil(() => false, 20);
                Assert.Equal(before, MainUI.Instance.DisplayedParts);
                MessageDispatcher.SendMessageData("MainUIPanelOpened", null);
                Assert.Contains("\"MiniMap\":false", MainUI.Instance.DisplayedParts);

                DllMain.mainUIPanelOpened = true;
                Rpc.DisplayMainUIParts(Task: false);
                Assert.True(AppFixture.RunUntil(() => MainUI.Instance.DisplayedParts.Contains("\"Task\":false"), 30));
            }
            finally
            {
                DllMain.mainUIPanelOpened = opened;
            }
        }

        // A9
        [Fact]
        public void CopyShareLink_AnswersTheLinkOfTheNewKey()
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/sharekey/getKey") ? (200, "{\"code\":0,\"data\":{\"space_key\":\"k-9\"}}") : saved(path, body);
            try
            {
                var replies = new Replies();
                Rpc.CopyShareLink("qq", 12, replies.Take, false, 3);
                Assert.True(replies.Wait());
                Assert.Equal((0, HotfixHttpProtocolLink("k-9")), replies.Got.Single());
                string body = app.Server.Last("/sharekey/getKey").Body;
                Assert.Contains("\"copy_id\":\"12\"", body);
                Assert.Contains("\"expired_peroid\":3", body);
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        private static string HotfixHttpProtocolLink(string key) => Hotfix.Standard.HotfixHttpProtocol.SpaceShareLink + "?shareKey=" + key;

        // A10, A11: the main UI's store button opens the smart program on Android, the web store through Flutter on iOS, nothing elsewhere
        [Theory]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Andorid, "{\"mtd\":\"openSwan\",\"args\":{\"url\":\"xirang://swan/YOUR_SMART_PROGRAM_KEY\"}}")]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.IOS, DllMain.flutterGotoWebNftStore)]
        [InlineData(Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win, null)]
        public void OpenXirangStore_OpensTheStoreOfThePlatform(int platform, string flutter)
        {
            int was = DllMain.curPlatform;
            using var posted = new Catch("PostMsgToFlutter");
            DllMain.curPlatform = platform;
            try
            {
                ((Hotfix.Custom.Adaptor.MainUIServiceAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.MetaCore.Adaptor.AdaptorMgr>.Inst.Get<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor>()).OpenXirangStore();
                AppFixture.RunUntil(() => false, 40);
            }
            finally
            {
                DllMain.curPlatform = was;
            }
            Assert.Equal(flutter == null ? new object[0] : new object[] { flutter }, posted.Data.ToArray());
        }

        // A12–A16: the conference-hall calls and the head image go to their URLs, with the answer forwarded
        [Theory]
        [InlineData(Rpc.Type.ConferenceHallKick, "/npc_meeting/privilege/kick", "POST")]
        [InlineData(Rpc.Type.ConferenceHallApplyPrivilege, "/npc_meeting/privilege/apply", "POST")]
        [InlineData(Rpc.Type.ConferenceHallEnablePrivilege, "/npc_meeting/privilege/enable", "POST")]
        [InlineData(Rpc.Type.ConferenceHallDisablePrivilege, "/npc_meeting/privilege/disable", "POST")]
        [InlineData(Rpc.Type.ConferenceHallGetMeetingDesc, "/npc_meeting/detail", "GET")]
        [InlineData(Rpc.Type.ConferenceHallGetPeopleDesc, "/npc_meeting/members", "GET")]
        [InlineData(Rpc.Type.ConferenceHallQuerrySelf, "/npc_meeting/member/query", "GET")]
        [InlineData(Rpc.Type.GetAvatarImage, "/avatar/query", "GET")]
        public void ConferenceHallCalls_GoToTheirUrls_AndForwardTheAnswer(Rpc.Type type, string path, string method)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (p, body) => p.EndsWith(path) ? (200, "{\"code\":0,\"for\":\"" + path + "\"}") : saved(p, body);
            try
            {
                int before = app.Server.Requests.Count(r => r.Path.EndsWith(path));
                var replies = new Replies();
                Rpc.Send(type, "{\"zionId\":42,\"meet\":1}", replies.Take);
                Assert.True(replies.Wait());
                Assert.Equal((0, "{\"code\":0,\"for\":\"" + path + "\"}"), replies.Got.Single());
                var request = app.Server.Requests.Where(r => r.Path.EndsWith(path)).Skip(before).Single();
                Assert.Equal(method, request.Method);
                if (method == "POST")
                {
                    Assert.Equal("{\"zionId\":42,\"meet\":1}", request.Body);
                }
                if (type == Rpc.Type.GetAvatarImage)
                {
                    Assert.Equal("?user_id=42", request.Query);
                }
                if (type == Rpc.Type.ConferenceHallGetPeopleDesc)
                {
                    Assert.StartsWith("?per_page=5000", request.Query);
                }
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        // A18, A19
        [Fact]
        public void TipsAndSound_ShowTheTip_AndAnswerWhenTheSoundEnds()
        {
            Rpc.OpenCommonTipsWindow("rpc tip");
            Assert.True(AppFixture.RunUntil(() => Tips.Shown.LastOrDefault() == "rpc tip", 30));

            bool done = false;
            Rpc.PlayAudio("ding", () => done = true);
            Assert.True(AppFixture.RunUntil(() => done, 60));
            Assert.Equal("ding", AudioEffectPlayer.Instance.Played.Last());
        }

        // A20: the debug key sends the prop id as a string
        [Fact]
        public void GetPropNum_AnswersTheCountInTheBackpack()
        {
            var item = new PackItemZData { staticId = 6000000088, count = 4 };
            var list = Baidu.Meta.MCK.BackPack.BackpackDataManager.Instance.GetDataList(9901);
            list.Add(item);
            try
            {
                var replies = new Replies();
                Rpc.Send(Rpc.Type.GetPropNum, "{\"type\":\"GetPropNum\",\"propId\":\"6000000088\"}", replies.Take);
                Assert.True(replies.Wait());
                Assert.Equal((0, "{\"num\":4}"), replies.Got.Single());
            }
            finally
            {
                list.Remove(item);
            }
        }

        // A21: Rpc2 hands back the window, then the button pressed; the window closes
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenCommonRemindWindow_HandsBackTheWindow_ThenThePressedButton(bool confirm)
        {
            GameObject opened = null;
            string pressed = null;
            Rpc.OpenCommonRemindWindow("T", "C", go => opened = go, () => pressed = "confirm", () => pressed = "cancel", confirmTxt: "ok", cancelTxt: "no");
            Assert.True(AppFixture.RunUntil(() => opened != null, 40));
            Assert.Contains(opened, UIManager.Instance.Opened);
            var remind = opened.GetComponent<CommonRemindWindow>();
            Assert.Equal((RemindWindowType)2, remind.Type);
            Assert.Equal(RemindWindowColor.Blue, remind.Color);
            (confirm ? remind.confirmBtn : remind.cancelBtn).onClick.Invoke();
            Assert.True(AppFixture.RunUntil(() => pressed != null, 40));
            Assert.Equal(confirm ? "confirm" : "cancel", pressed);
            Assert.True(opened == null);
        }

        // A21 through "RpcAny" (count and arguments), as the app's other layers send it
        [Fact]
        public void RpcAny_OpensTheRemindWindowOfItsFirstArgument()
        {
            string json = "{\"id\":0,\"type\":\"OpenCommonRemindWindow\",\"param\":\"{\\\"title\\\":\\\"any\\\"}\",\"callback\":false}";
            var before = UIManager.Instance.Opened.ToList();
            MessageDispatcher.SendMessageData("RpcAny", new Args2 { arg1 = 2, arg2 = new Args2 { arg1 = json } });
            GameObject window = NewWindow("UI/ServiceRetaining.prefab", before);
            window.GetComponent<CommonRemindWindow>().cancelBtn.onClick.Invoke();
            Assert.DoesNotContain(window, UIManager.Instance.Opened);
        }

        // A22
        [Fact]
        public void OpenCommonWebviewWindow_LoadsTheUrl_AndAnswersCloseOnItsCloseButton()
        {
            GameObject opened = null;
            bool closed = false;
            Rpc.OpenCommonWebviewWindow("https://page.example/a", go => opened = go, () => closed = true);
            Assert.True(AppFixture.RunUntil(() => opened != null, 40));
            var web = opened.GetComponent<Baidu.Vuplex.CommonWebView>();
            Assert.Equal("https://page.example/a", web.url);
            Assert.Same(opened, AppFixture.Window("UI/ProtocolWebView.prefab"));
            web.closeClickEvent();
            Assert.True(AppFixture.RunUntil(() => closed, 40));
            Assert.Null(AppFixture.Window("UI/ProtocolWebView.prefab"));
        }

        // A23
        [Fact]
        public void OpenCustomTipsWindow_ShowsThePrefab_AndHandsItBack()
        {
            GameObject shown = null;
            Rpc.OpenCustomTipsWindow("UI/RpcCustomTip.prefab", false, go => shown = go);
            Assert.True(AppFixture.RunUntil(() => shown != null, 40));
            Assert.Same(shown, AppFixture.Window("UI/RpcCustomTip.prefab"));
            UIManager.Instance.Close(shown);
            UnityEngine.Object.Destroy(shown);
        }
    }
}
