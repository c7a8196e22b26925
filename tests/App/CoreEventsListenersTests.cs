using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Baidu.APPFramework;
using Baidu.Meta.MCK.AIChat.Protocol;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Core;
using UnityEngine;
using Xunit;
using Catch = Tests.App.UtilsMngrTests.Catch;
using CoreEvent = Baidu.Meta.MCK.MetaCore.Message.CoreEvent;
using Global = Baidu.VR.Zion.Global.Message;
using Internal = Baidu.VR.Zion.Internal.Message;
using Messages = Baidu.Meta.MCK.MetaCore.Message;

namespace Tests.App
{
    /// <summary>
    /// The InternalRpc requests answered by InternalRpcEvent (jobs B24–B34) and the event listeners that DllMain's start
    /// registers, each reached by the message the app sends, answering through the app's stand-ins.
    /// </summary>
    [Collection("App")]
    public class CoreEventsListenersTests
    {
        private readonly AppFixture app;

        public CoreEventsListenersTests(AppFixture app)
        {
            this.app = app;
        }

        private static NetworkManager Network => NetworkManager.Instance;

        /// <summary>The last call of that name sent to the game server after the given count of calls.</summary>
        private static NetworkCall SentAfter(int before, string name) => Network.Sent.Skip(before).Last(c => c.Name == name);

        /// <summary>Waits for one InternalRpc reply; gives (code, param).</summary>
        internal static (int, string) Ask(InternalRpc.Type type, string param)
        {
            (int, string)? got = null;
            InternalRpc.Send(type, param, (code, text) => got = (code, text));
            Assert.True(AppFixture.RunUntil(() => got != null, 300));
            return got.Value;
        }

        private static List<string> CoreEvents(Catch events) => events.Data.Cast<CoreEvent>().Select(e => e.type + "=" + e.data).ToList();

        // B24, B25: a type the app does not know is refused at once; one the server does not handle is answered "not found"
        [Fact]
        public void InternalRpc_RefusesUnknownTypes_AndTheServerAnswersTypesItLacks()
        {
            Assert.Equal((-1, ""), Ask(InternalRpc.Type.Unknow, "{}"));

            using var events = new Catch("NewCoreEvent");
            MessageDispatcher.SendMessageData("InternalRpc", "{\"id\":987654,\"type\":\"Nope\",\"param\":\"\",\"callback\":true}");
            var reply = events.Data.Cast<CoreEvent>().Single(e => e.type == "RpcCallback");
            Assert.Contains("\"errorCode\":1", (string)reply.data);
            Assert.Contains("Rpc Type Not Found", (string)reply.data);
        }

        // B26
        [Fact]
        public void GetRiskJson_AnswersTheAppsRiskJson()
        {
            Assert.Equal((0, MetaEntrance.GetRiskJson(false)), Ask(InternalRpc.Type.GetRiskJson, ""));
        }

        // B27, B28: the debug window's SetEnvironment writes the file; GetEnvironment reads it only in the debug environments
        [Theory]
        [InlineData(Baidu.Meta.MCK.Environment.Protocol.RunEnvironment.Dev, 0, "{\"env\":7}")]
        [InlineData(Baidu.Meta.MCK.Environment.Protocol.RunEnvironment.TEST, 1, "")]
        public void SetEnvironment_WritesTheFile_GetEnvironmentReadsItInDebugEnvironments(Baidu.Meta.MCK.Environment.Protocol.RunEnvironment environment, int code, string read)
        {
            var entrance = Baidu.VR.Singleton2<MetaEntrance>.Instance;
            string path = entrance.GetEnvironmentPath();
            string kept = File.Exists(path) ? File.ReadAllText(path) : null;
            var was = entrance.environment;
            entrance.environment = environment;
            try
            {
                InternalRpc.Send(InternalRpc.Type.SetEnvironment, "{\"env\":7}");
                Assert.True(AppFixture.RunUntil(() => File.Exists(path) && File.ReadAllText(path) == "{\"env\":7}", 30));
                Assert.Equal((code, read), Ask(InternalRpc.Type.GetEnvironment, ""));
            }
            finally
            {
                entrance.environment = was;
                if (kept == null) File.Delete(path); else File.WriteAllText(path, kept);
            }
        }

        // B29: the body comes back on success, the error text with code 1 on a failed status
        [Theory]
        [InlineData(200, 0)]
        [InlineData(503, 1)]
        public void Http_AnswersTheBody_OrTheError(int status, int code)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/internal/http") ? (status, "said:" + body) : saved(path, body);
            try
            {
                (int, string)? got = null;
                InternalRpc.Http(app.Server.Url + "/internal/http", "POST", "p=1", (c, text) => got = (c, text), true, true);
                Assert.True(AppFixture.RunUntil(() => got != null, 300));
                Assert.Equal((code, "said:p=1"), got.Value);
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        // B30: the avatar naming adaptor's check, answered by the game server
        [Fact]
        public void CheckUserName_AsksTheServer_AndAnswersItsCode()
        {
            int before = Network.Sent.Count;
            (int, string)? got = null;
            InternalRpc.CheckUserName("Ann", (c, text) => got = (c, text));
            Assert.True(AppFixture.RunUntil(() => Network.Sent.Skip(before).Any(c => c.Name == "CheckUserName"), 30));
            var call = SentAfter(before, "CheckUserName");
            Assert.Equal("Ann", call.Args[0]);
            call.Reply(NetworkErrorCode.ERROR_PROHIBITED, "taken");
            Assert.True(AppFixture.RunUntil(() => got != null, 30));
            Assert.Equal((1, "taken"), got.Value);
        }

        // B31–B33: an up-to-date folder needs no download; the check answers its sizes; a stop cancels the load
        [Fact]
        public void Downloads_OfAnUpToDateFolder_NeedNothing_AndStopCancelsTheLoad()
        {
            Assert.Equal((0, "{\"type\":0,\"message\":\"Dont Need Download\"}"), Ask(InternalRpc.Type.StartDownload, "{\"projectId\":31,\"resourceDir\":\"p31\"}"));
            Assert.Equal((0, "{\"needUpdate\":false,\"updateSize\":0,\"totalSize\":0}"), Ask(InternalRpc.Type.CheckUpdate, "{\"resourceDir\":\"p31\"}"));

            using var events = new Catch("NewCoreEvent");
            InternalRpc.Send(InternalRpc.Type.StopDownload, "{\"projectId\":31}");
            Assert.True(AppFixture.RunUntil(() => events.Data.Cast<CoreEvent>().Any(e => e.type == "CancelLoad"), 30));
        }

        // B34: the cache folder is deleted only inside the persistent data folder
        [Theory]
        [InlineData("cache-34", true)]
        [InlineData("../outside-34", false)]
        public void RemoveCache_DeletesOnlyUnderThePersistentDataFolder(string dir, bool deleted)
        {
            string path = Path.GetFullPath(Path.Combine(Application.persistentDataPath, dir));
            Directory.CreateDirectory(Path.Combine(path, "a"));
            try
            {
                InternalRpc.Send(InternalRpc.Type.RemoveCache, "{\"projectId\":34,\"resourceDir\":\"" + dir + "\"}");
                AppFixture.RunUntil(() => !Directory.Exists(path), 40);
                Assert.Equal(deleted, !Directory.Exists(path));
            }
            finally
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
        }

        // Coins, "new" flags, user lookup and intimacy go to the game server and its answer back to the sender
        [Fact]
        public void PlayerRequests_GoToTheServer_AndItsAnswerReachesTheSender()
        {
            int before = Network.Sent.Count;
            var answers = new List<string>();
            MessageDispatcher.SendMessageData("UpdateXirangCoin", null);
            MessageDispatcher.SendMessageData("PackItemDelNew", new Messages.PackItemDelNew { id = 5, response = (c, m) => answers.Add("one " + c + " " + m) });
            MessageDispatcher.SendMessageData("PackItemsDelNew", new Messages.PackItemsDelNew { ids = { 6, 7 }, response = (c, m) => answers.Add("many " + c + " " + m) });
            MessageDispatcher.SendMessageData("QueryUserInfo", new Messages.QueryUserInfo { id = 8, fuzzyName = "Bo", response = (c, o) => answers.Add("query " + c + " " + ((FriendList)o).friends.Length) });
            MessageDispatcher.SendMessageData("IntimacyDo", new Messages.IntimacyDo { id = 9, actName = "hug", response = (c, m) => answers.Add("hug " + c + " " + m) });
            Assert.Equal(new[] { "GetCion", "PackItemDelNew", "PackItemsDelNew", "QueryUserInfo", "IntimacyDo" }, Network.Sent.Skip(before).Select(c => c.Name));
            var sent = Network.Sent.Skip(before).ToList();
            Assert.Equal((ulong)5, sent[1].Args[0]);
            Assert.Equal(new List<ulong> { 6, 7 }, sent[2].Args[0]);
            Assert.Equal(new object[] { (ulong)8, "Bo" }, sent[3].Args);
            Assert.Equal(new object[] { (ulong)9, "hug" }, sent[4].Args);
            sent[1].Reply(NetworkErrorCode.OK, "a");
            sent[2].Reply(NetworkErrorCode.OK, "b");
            sent[3].Reply(NetworkErrorCode.OK, new FriendList { friends = new Friend[2] });
            sent[4].Reply(NetworkErrorCode.ERROR_PROHIBITED, "no");
            Assert.Equal(new[] { "one OK a", "many OK b", "query OK 2", "hug ERROR_PROHIBITED no" }, answers);
        }

        [Fact]
        public void MoveAndPose_AreSentToTheServer()
        {
            int before = Network.Sent.Count;
            MessageDispatcher.SendMessageData("MovePlayer", new Messages.MovePlayer { playerId = 3, from = Vector3.zero, position = new Vector3(1, 0, 2), rotation = Vector3.up, IsRelativeMove = true });
            MessageDispatcher.SendMessageData("SyncPlayerPose", new Messages.SyncPlayerPose { playerId = 3, partId = 2, position = Vector3.one, direction = Vector3.forward });
            var walk = (PlayerWalkData)SentAfter(before, "SendPlayerWalk").Args[0];
            Assert.Equal((3UL, new Vector3(1, 0, 2), Vector3.zero, Vector3.up, true), (walk.PlayerId, walk.EndPos, walk.StartPos, walk.Direction, walk.IsRelativeMove));
            Assert.Equal(new object[] { 3UL, 2, Vector3.one, Vector3.forward }, SentAfter(before, "SendPoseChange").Args);
        }

        // The player riding a deleted NPC is set free; riding another one it stays
        [Fact]
        public void DeleteNpcFromServer_FreesThePlayerRidingIt()
        {
            Transform player = Baidu.VR.Singleton2<Baidu.VR.Player>.Instance.transform;
            Transform kept = player.parent;
            var npc = new GameObject("npc-42").transform;
            var other = new GameObject("npc-other").transform;
            try
            {
                MessageDispatcher.SendMessageData("NpcLoadComplete", npc);
                player.SetParent(npc);
                MessageDispatcher.SendMessageData("DeleteNpcFromServer", other);
                Assert.Same(npc, player.parent);
                MessageDispatcher.SendMessageData("DeleteNpcFromServer", npc);
                Assert.Null(player.parent);
            }
            finally
            {
                player.SetParent(kept);
                UnityEngine.Object.Destroy(npc.gameObject);
                UnityEngine.Object.Destroy(other.gameObject);
            }
        }

        // The role list fills the app's role cache and the expiry flag, then tells the core
        [Theory]
        [InlineData(NetworkErrorCode.OK, "GetRoleListSuccessed")]
        [InlineData(NetworkErrorCode.Timeout, "GetRoleListFailed")]
        public void GetRoleList_FillsTheRoles_OrTellsTheFailure(NetworkErrorCode code, string told)
        {
            bool expire = Network.bExpire;
            int before = Network.Sent.Count;
            using var events = new Catch("NewCoreEvent");
            MessageDispatcher.SendMessageData("GetRoleList", null);
            SentAfter(before, "GetRoleList").Reply(code, "{\"list\":[{\"name\":\"R1\",\"gender\":1,\"staticid\":11,\"expire\":true}]}");
            Network.bExpire = expire;
            var e = events.Data.Cast<CoreEvent>().Last(x => x.type.StartsWith("GetRoleList"));
            Assert.Equal(told, e.type);
            if (code == NetworkErrorCode.OK)
            {
                var roles = (Messages.Role[])e.data;
                Assert.Equal(("R1", 11UL, true), (roles[0].name, roles[0].staticid, roles[0].expire));
                Assert.True(GlobalData.Instance.Role.ContainsKey("R1"));
            }
        }

        // Name check, creation and change of a role answer the core with the server's code
        [Fact]
        public void RoleCalls_AnswerTheCoreWithTheServersCode()
        {
            int before = Network.Sent.Count;
            using var events = new Catch("NewCoreEvent");
            MessageDispatcher.SendMessageData("CheckUserName", "Cy");
            MessageDispatcher.SendMessageData("CreateRole", new Messages.Role { name = "Cy", staticid = 4, gender = 1, faces = "f" });
            var change = new Messages.ChangeRole { has_gender = true };
            change.role.name = "Cy";
            change.role.gender = 2;
            MessageDispatcher.SendMessageData("ChangeRole", change);
            SentAfter(before, "CheckUserName").Reply(NetworkErrorCode.OK, "free");
            var create = SentAfter(before, "CreateRole");
            Assert.Equal(new object[] { "Cy", 4UL, 1, 0, "f", null, null }, create.Args);
            create.Reply(NetworkErrorCode.OK, "{\"x\":1}");
            var changed = SentAfter(before, "ChangeRole");
            Assert.Equal(new object[] { "Cy", false, 0UL, true, 2 }, changed.Args.Take(5));
            changed.Reply(NetworkErrorCode.Timeout, "late");
            Assert.Equal(new[] { "CheckUserName=OK|free", "CreateRole=OK|{\"x\":1}", "ChangeRole=Timeout" }, CoreEvents(events).Where(t => t.StartsWith("C")));
        }

        // Networked objects are created, destroyed and interacted with through the server
        [Fact]
        public void NetworkObjects_AreCreatedDestroyedAndSynced()
        {
            int before = Network.Sent.Count;
            Baidu.VR.Zion.NetworkObject created = null;
            MessageDispatcher.SendMessageData(Global.Type.CreateObject.ToString(), new Global.CreateObject { staticid = 47, position = Vector3.one, response = (c, m, o) => created = o });
            var go = new GameObject("net-47");
            go.AddComponent<global::NetworkObject>();
            var zion = go.AddComponent<Baidu.VR.Zion.NetworkObject>();
            SentAfter(before, "CreateNetworkObject").Reply(NetworkErrorCode.OK, "", go.GetComponent<global::NetworkObject>());
            Assert.Same(zion, created);

            NetworkErrorCode? failed = null;
            MessageDispatcher.SendMessageData(Global.Type.CreateObject.ToString(), new Global.CreateObject { staticid = 47, response = (c, m, o) => failed = o == null ? c : NetworkErrorCode.OK });
            SentAfter(before, "CreateNetworkObject").Reply(NetworkErrorCode.Timeout, "late", null);
            Assert.Equal(NetworkErrorCode.Timeout, failed);

            MessageDispatcher.SendMessageData(Global.Type.DestroyObject.ToString(), new Global.DestroyObject { instanceId = 48, objectType = 2 });
            Assert.Equal(new object[] { 48UL, 2 }, SentAfter(before, "DeleteNetworkObject").Args);
            UnityEngine.Object.Destroy(go);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SyncObject_SendsTheCommand_AndRecordsAProhibitedOneAsARisk(bool newMessage)
        {
            int before = Network.Sent.Count;
            var risks = Report.Instance.Records.Count;
            string answer = null;
            if (newMessage)
                MessageDispatcher.SendMessageData("NewSyncObject", new Messages.SyncObject { id = 49, cmd = "open", response = (c, m) => answer = c + " " + m });
            else
                MessageDispatcher.SendMessageData(Global.Type.SyncObject.ToString(), new Global.SyncObject { id = 49, cmd = "open", objectType = 1, response = (c, m) => answer = c + " " + m });
            var call = SentAfter(before, "SendInteractionRequest");
            Assert.Equal(new object[] { 49UL, "open", newMessage ? 0 : 1 }, call.Args);
            call.Reply(NetworkErrorCode.ERROR_PROHIBITED, "banned");
            Assert.Equal("ERROR_PROHIBITED banned", answer);
            Assert.Equal("risk open banned", Report.Instance.Records.Skip(risks).Single());
        }

        /// <summary>Sends a message whose data answers through response(code, data); waits for the answer.</summary>
        private (int Code, object Data) Answer(string path, string reply, Func<Action<int, object>, (string Type, object Data)> message, int status = 200)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (p, body) => p.EndsWith(path) ? (status, reply) : saved(p, body);
            try
            {
                (int, object)? got = null;
                var (type, data) = message((c, d) => got = (c, d));
                MessageDispatcher.SendMessageData(type, data);
                Assert.True(AppFixture.RunUntil(() => got != null, 300));
                return got.Value;
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        // The activity list of the space (and area)
        [Theory]
        [InlineData(200, "{\"code\":0,\"data\":{\"activities\":[]}}", 0)]
        [InlineData(500, "down", -1)]
        public void GetActivityList_AsksBySpaceAndArea_AndAnswersTheData(int status, string reply, int code)
        {
            var got = Answer("/activity/list", reply, r => ("GetActivityList", new Messages.GetActivityList { useSpaceId = true, spaceId = 50, useAreaId = true, areaId = 2, response = r }), status);
            Assert.Equal((code, code == 0), (got.Code, got.Data is not string));
            Assert.Equal("?space_id=50&area_id=2", app.Server.Last("/activity/list").Query);
        }

        // The indoor route comes back as map-space points from start to end
        [Fact]
        public void GetMapNaviData_PostsTheIndoorRoute_AndAnswersMapPoints()
        {
            string route = "{\"result\":{\"error\":0},\"routes\":[{\"legs\":[{\"steps\":[{\"spath\":[0,0,0,0,0,0,0,10,20]}]}]}]}";
            var end = new Vector3(100, 0, 300);
            var got = Answer("/map/navi", route, r => ("GetMapNaviData", new Messages.GetMapNaviData { startPos = new Vector3(0, 0, 200), endPos = end, response = r }));
            Assert.Equal(0, got.Code);
            var path = (List<Vector3>)got.Data;
            Assert.Equal(2, path.Count);
            Assert.True(Vector3.Distance(end, path[1]) < 1f, path[1].ToString());
            Assert.Contains("\"qt\":\"indoor_nav\"", app.Server.Last("/map/navi").Body);

            got = Answer("/map/navi", "{\"result\":{\"error\":2}}", r => ("GetMapNaviData", new Messages.GetMapNaviData { endPos = end, response = r }));
            Assert.Equal((2, 0), (got.Code, ((List<Vector3>)got.Data).Count));
        }

        // radio_config comes parsed, other configs as text
        [Theory]
        [InlineData("radio_config", true)]
        [InlineData("other_config", false)]
        public void GetConfig_AnswersRadioConfigParsed_OthersAsText(string name, bool parsed)
        {
            string reply = "{\"code\":0,\"data\":{}}";
            var got = Answer("/config/get", reply, r => ("GetConfig", new Messages.GetConfig { config_name = name, response = r }));
            Assert.Equal(0, got.Code);
            Assert.Equal(parsed, got.Data is not string);
            Assert.Equal("?config_name=" + name, app.Server.Last("/config/get").Query);
        }

        // With Flutter the gift centre and web pages go to Flutter; without, mobile opens the in-app web view, desktop the browser
        [Theory]
        [InlineData(true, Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Andorid)]
        [InlineData(false, Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.IOS)]
        [InlineData(false, Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win)]
        public void GiftCenterAndWeb_OpenWhereThePlatformShowsPages(bool flutter, int platform)
        {
            var web = Baidu.VR.Singleton2<UniWebViewHandler>.Instance;
            var opened = (List<string>)typeof(Application).GetField("OpenedUrls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            int urls = web.LoadedUrls.Count, cookies = web.Cookies.Count, browser = opened.Count;
            bool wasFlutter = GlobalData.Instance.Flutter;
            int wasPlatform = DllMain.curPlatform;
            using var toFlutter = new Catch(Internal.Type.ReceiveJsonFromFlutter.ToString());
            GlobalData.Instance.Flutter = flutter;
            DllMain.curPlatform = platform;
            try
            {
                MessageDispatcher.SendMessageData(Internal.Type.GotoGiftCenter.ToString(), null);
                MessageDispatcher.SendMessageData(Global.Type.OpenWeb.ToString(), new Global.OpenWeb { url = "https://a.portal.example/p", domain = "a.portal.example" });
            }
            finally
            {
                GlobalData.Instance.Flutter = wasFlutter;
                DllMain.curPlatform = wasPlatform;
            }
            if (flutter)
            {
                Assert.Equal(new object[] { "{\"mtd\":\"entryGiftCenter\"}", "{\"mtd\":\"entryWeb\",\"args\":{\"url\":\"https://a.portal.example/p\",\"hor\":false,\"lite\":false}}" }, toFlutter.Data);
            }
            else if (platform == Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.IOS)
            {
                Assert.Equal(new[] { HttpProtocolGiftCenter, "https://a.portal.example/p" }, web.LoadedUrls.Skip(urls));
                Assert.Equal(5, web.Cookies.Count - cookies);
            }
            else
            {
                Assert.Equal(urls, web.LoadedUrls.Count);
                Assert.Equal("https://a.portal.example/p", opened.Skip(browser).Single());
            }
        }

        // On mobile without Flutter the sign-in cookies go only to the portal's domain and its subdomains
        [Theory]
        [InlineData("a.portal.example:443/x", 3)]
        [InlineData("https://PORTAL.example/p", 3)]
        [InlineData("evilportal.example", 0)]
        [InlineData("", 0)]
        public void OpenWeb_SetsTheSignInCookiesOnlyForThePortal(string domain, int cookies)
        {
            var web = Baidu.VR.Singleton2<UniWebViewHandler>.Instance;
            int before = web.Cookies.Count;
            int wasPlatform = DllMain.curPlatform;
            DllMain.curPlatform = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Andorid;
            try
            {
                MessageDispatcher.SendMessageData(Global.Type.OpenWeb.ToString(), new Global.OpenWeb { url = "https://page.example/57", domain = domain });
            }
            finally
            {
                DllMain.curPlatform = wasPlatform;
            }
            Assert.Equal(cookies, web.Cookies.Count - before);
            Assert.Equal("https://page.example/57", web.LoadedUrls.Last());
        }

        private static string HttpProtocolGiftCenter => Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol.GIFT_CENTER_URL;

        // Space info, plain HTTP and the analytics upload
        [Fact]
        public void SpaceInfoHttpAndAnalytics_AnswerTheirSenders()
        {
            using var pushed = new Catch("PushSpaceInfo");
            string init = Network.CurrentSpaceInitParams;
            Network.CurrentSpaceInitParams = "{\"space\":54}";
            MessageDispatcher.SendMessageData(Internal.Type.PullSpaceInfo.ToString(), null);
            Network.CurrentSpaceInitParams = init;
            Assert.Equal("{\"space\":54}", pushed.Data.Single());

            var got = Answer("/plain/58", "plain", r => (Internal.Type.HTTP.ToString(), new Internal.HTTP { url = app.Server.Url + "/plain/58", method = "GET", response = (c, t) => r(c, t) }));
            Assert.Equal((0, (object)"plain"), got);

            int uploads = Report.Instance.Uploads.Count;
            var table = new System.Collections.Hashtable { ["k"] = "59" };
            MessageDispatcher.SendMessageData(Internal.Type.DataAnalysisUpload.ToString(), new Internal.DataAnalysisUpload { table = table });
            Assert.True(AppFixture.RunUntil(() => Report.Instance.Uploads.Count > uploads, 10));
            Assert.Same(table, Report.Instance.Uploads.Last());
        }

        // Speech goes to a new AI session each time and its result to the sender
        [Fact]
        public void SpeechToTextAndBack_AnswerTheSessionsResult()
        {
            var sessions = ((AIChatService)ServiceManager.Get<IAIChatService>()).Sessions;
            int before = sessions.Count;
            (int, string)? text = null;
            (int, byte[])? audio = null;
            MessageDispatcher.SendMessageData(Global.Type.ASR.ToString(), new Global.ASR { audio = Convert.ToBase64String(new byte[] { 1, 2, 3 }), response = (c, t) => text = (c, t) });
            MessageDispatcher.SendMessageData(Global.Type.TTS.ToString(), new Global.TTS { text = "hi", response = (c, a) => audio = (c, a) });
            var asr = (AsrStandardSession)sessions[before];
            var tts = (TtsSession)sessions[before + 1];
            Assert.Equal(new[] { "Start", "Asr 3" }, asr.Calls);
            Assert.Equal("Tts hi " + (int)TtsPronouncer.BaiduTTSTakeHerZhongXiao25 + " 5 5 5 " + TtsFormat.PCM16K + " False", tts.Calls[1]);
            asr.Deliver(new AIResult<AsrResult> { Data = new AsrResult { Result = "said" } });
            tts.Deliver(new AIResult<TtsResult> { Error = new AIError { Code = "x" } });
            Assert.Equal((0, "said"), text);
            Assert.Equal((-1, (byte[])null), audio);
            Assert.False(asr.Started || tts.Started);
        }
    }
}
