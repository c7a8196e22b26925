using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.APPFramework;
using Baidu.Meta.MCK.RestApi.Protocol;
using Hotfix.Core;
using Hotfix.Standard.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Catch = Tests.App.UtilsMngrTests.Catch;
using CoreEvent = Baidu.Meta.MCK.MetaCore.Message.CoreEvent;

namespace Tests.App
{
    /// <summary>
    /// The space downloads of InternalRpcEvent (jobs B31–B33) against the app's resource server, played here through
    /// AssetsServer, and the signed HTTP request of job B29.
    /// </summary>
    [Collection("App")]
    public class CoreEventsDownloadTests
    {
        private readonly AppFixture app;

        public CoreEventsDownloadTests(AppFixture app)
        {
            this.app = app;
        }

        private static int TypeOf((int Code, string Param) reply) => (int)JObject.Parse(reply.Param)["type"];

        // B31, B33: the space list checks a space (the project server names its folder, the resource server says it
        // lacks 400 of 1000 bytes), then downloads it: sizes before, progress each frame, done; a check then needs nothing
        [Fact]
        public void StartDownloadTask_BringsWhatTheResourceServerLacks_OverFrames()
        {
            var saved = app.Server.Reply;
            string savedList = PlayerPrefs.GetString("SpaceList");
            app.Server.Reply = (path, body) => path.EndsWith("/project/get")
                ? (200, "{\"code\":0,\"data\":{\"project_id\":931,\"resource_dir\":\"space931\",\"space_info\":[{\"id\":9310}]}}")
                : saved(path, body);
            AssetsServer.Folders["space931"] = (400, 1000, null);
            try
            {
                var checks = new List<(long, bool, long, long)>();
                SpaceManager.CheckUpdate(9310, (project, need, update, total) => checks.Add((project, need, update, total)));
                Assert.True(AppFixture.RunUntil(() => checks.Count == 1, 300));
                Assert.Equal((931L, true, 400L, 1000L), checks[0]);

                SpaceManager.AddLocalProject(931, null);
                var seen = new List<(int Type, long CurSize, bool Busy)>();
                SpaceManager.StartDownloadTask(931, (type, data) => seen.Add((type, data.curSize, data.downloadBusy)));
                Assert.True(AppFixture.RunUntil(() => seen.Any(s => s.Type == 3), 300));
                Assert.Equal(new[] { (1, 0L, false), (2, 600L, false), (2, 700L, false), (2, 800L, false), (2, 900L, false), (2, 1000L, true), (3, 1000L, true) }, seen);
                Assert.Contains("\"curSize\":1000", PlayerPrefs.GetString("SpaceItem_931"));

                SpaceManager.CheckUpdate(9310, (project, need, update, total) => checks.Add((project, need, update, total)));
                Assert.True(AppFixture.RunUntil(() => checks.Count == 2, 300));
                Assert.Equal((931L, false, 0L, 1000L), checks[1]);
            }
            finally
            {
                app.Server.Reply = saved;
                AssetsServer.Folders.TryRemove("space931", out _);
                SpaceManager.projItems.Remove(931);
                SpaceManager.spaceItems.Remove(9310);
                SpaceManager.localProjects.Remove(931);
                PlayerPrefs.SetString("SpaceItem_931", "");
                PlayerPrefs.SetString("SpaceList", savedList);
            }
        }

        // B31, B32: a second start of a project still downloading is refused; a stop cancels the load and ends its
        // replies, after which a start is taken again
        [Fact]
        public void StartDownload_OfAProjectStillDownloading_IsRefused_UntilItIsStopped()
        {
            const string start = "{\"projectId\":932,\"resourceDir\":\"space932\"}";
            AssetsServer.Folders["space932"] = (100000, 100000, null);
            using var events = new Catch("NewCoreEvent");
            try
            {
                var first = new List<(int, string)>();
                InternalRpc.Send(InternalRpc.Type.StartDownload, start, (code, text) => first.Add((code, text)));
                Assert.True(AppFixture.RunUntil(() => first.Count >= 3, 300));
                Assert.Equal((0, "{\"status\":4,\"message\":\"Space is downloading\"}"), CoreEventsListenersTests.Ask(InternalRpc.Type.StartDownload, start));

                InternalRpc.Send(InternalRpc.Type.StopDownload, "{\"projectId\":932}");
                Assert.True(AppFixture.RunUntil(() => events.Data.Cast<CoreEvent>().Any(e => e.type == "CancelLoad"), 30));
                int count = first.Count;
                EngineLoop.RunFrames(5);
                Assert.Equal(count, first.Count);
                var again = new List<(int, string)>();
                InternalRpc.Send(InternalRpc.Type.StartDownload, start, (code, text) => again.Add((code, text)));
                Assert.True(AppFixture.RunUntil(() => again.Count > 0, 300));
                Assert.Equal(1, TypeOf(again[0]));
            }
            finally
            {
                InternalRpc.Send(InternalRpc.Type.StopDownload, "{\"projectId\":932}");
                EngineLoop.RunFrames(8);
                AssetsServer.Folders.TryRemove("space932", out _);
            }
        }

        // B31: the resource server's error ends the download (type 4), or the check when nothing is to be downloaded
        [Theory]
        [InlineData(400, new[] { 1, 2, 4 })]
        [InlineData(0, new[] { 4 })]
        public void StartDownload_EndsInTheResourceServersError(long updateSize, int[] types)
        {
            AssetsServer.Folders["space933"] = (updateSize, 1000, "server busy");
            try
            {
                var replies = new List<(int Code, string Param)>();
                InternalRpc.Send(InternalRpc.Type.StartDownload, "{\"projectId\":933,\"resourceDir\":\"space933\"}", (code, text) => replies.Add((code, text)));
                Assert.True(AppFixture.RunUntil(() => replies.Any(r => TypeOf(r) == 4), 300));
                Assert.Equal(types, replies.Select(TypeOf).ToArray());
                Assert.Equal("server busy", (string)JObject.Parse(replies.Last().Param)["message"]);
            }
            finally
            {
                AssetsServer.Folders.TryRemove("space933", out _);
            }
        }

        // B29: a request asking for a signature carries X-Bce-Signature, computed from its URL and method
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Http_CarriesTheSignatureHeader_OnlyWhenAsked(bool needSignature)
        {
            string url = app.Server.Url + "/internal/signed/" + needSignature;
            (int, string)? got = null;
            InternalRpc.Http(url, "POST", "p=1", (code, text) => got = (code, text), true, needSignature);
            Assert.True(AppFixture.RunUntil(() => got != null, 300));
            var headers = app.Server.Headers.Last(h => h.Path.EndsWith("/internal/signed/" + needSignature, StringComparison.Ordinal)).Headers;
            Assert.Equal(needSignature ? RestApiManager.GetSignature(url, "POST") : null, headers["X-Bce-Signature"]);
        }
    }
}
