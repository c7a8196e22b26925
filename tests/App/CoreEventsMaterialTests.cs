using System;
using System.Linq;
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;
using Xunit;
using Catch = Tests.App.UtilsMngrTests.Catch;

namespace Tests.App
{
    /// <summary>
    /// MaterialEvent's handlers, reached by the app's messages: the material server at the tests'
    /// listener, the uploads through the storage module into the S3 replacement at S3_ENDPOINT.
    /// </summary>
    [Collection("App")]
    public class CoreEventsMaterialTests
    {
        private const string Bucket = "sample-media-bucket";
        private const string Keys = "{\"code\":0,\"data\":{\"accessKeyId\":\"S3RVER\",\"secretAccessKey\":\"S3RVER\",\"sessionToken\":\"t\",\"bosPathPrefix\":\"sample-media-bucket/materials/dev7/*\"}}";
        private readonly AppFixture app;

        public CoreEventsMaterialTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The S3 replacement as the app's storage sees it, with the bucket the material uploads go to.</summary>
        private static IAmazonS3 Storage()
        {
            var s3 = new AmazonS3Client(new BasicAWSCredentials("S3RVER", "S3RVER"), new AmazonS3Config { ServiceURL = HttpProtocol.S3_ENDPOINT, ForcePathStyle = true });
            if (!s3.ListBucketsAsync().Result.Buckets.Any(b => b.BucketName == Bucket))
            {
                s3.PutBucketAsync(Bucket).Wait();
            }
            return s3;
        }

        private static string Stored(IAmazonS3 s3, string key)
        {
            using var got = s3.GetObjectAsync(Bucket, key).Result;
            return new System.IO.StreamReader(got.ResponseStream).ReadToEnd();
        }

        /// <summary>Sends the message made with the response callback while the listener answers the path; waits for the response.</summary>
        private (int Code, object Data) Answer(Func<string, (int, string)> reply, Func<Action<int, object>, (MetaCoreEvent, object)> message)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => reply(path) is var r && r.Item2 != null ? r : saved(path, body);
            try
            {
                (int, object)? got = null;
                var (type, data) = message((c, d) => got = (c, d));
                MessageDispatcher.SendMessageData(type.ToString(), data);
                Assert.True(AppFixture.RunUntil(() => { System.Threading.Thread.Sleep(got == null ? 2 : 0); return got != null; }, 2000));
                return got.Value;
            }
            finally
            {
                app.Server.Reply = saved;
            }
        }

        [Theory]
        [InlineData(200, "UploadPhotoSuccessed")]
        [InlineData(500, "UploadPhotoFailed")]
        public void UploadPhoto_PostsThePhotoOfTheRole_AndTellsTheResult(int status, string told)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/material/upload/photo") ? (status, "{}") : saved(path, body);
            using var events = new Catch("NewInternalCoreEvent");
            try
            {
                MessageDispatcher.SendMessageData(MetaCoreEvent.UploadPhoto.ToString(), new UploadPhoto { photo = "aW1n" });
                Assert.True(AppFixture.RunUntil(() => events.Data.Count > 0, 300));
            }
            finally
            {
                app.Server.Reply = saved;
            }
            Assert.Equal(told, ((CoreEvent)events.Data.Single()).type);
            Assert.Contains("\"img\":\"aW1n\"", app.Server.Last("/material/upload/photo").Body);
        }

        // The keys come from the key request, the file lands in the bucket, then the material server records it
        [Fact]
        public void MaterialUpload_PutsTheFileInStorage_ThenRecordsTheMaterial()
        {
            var s3 = Storage();
            float progress = 0;
            var got = Answer(path => path.EndsWith("/material/bostoken") ? (200, Keys) : path.EndsWith("/material/upload") ? (200, "{\"code\":0,\"data\":{\"material_id\":\"m61\"}}") : (0, null),
                r => (MetaCoreEvent.MaterialUpload, new MaterialUpload { type = MaterialType.IMAGE, bytes = Encoding.UTF8.GetBytes("png-61"), progress = p => progress = p, response = r }));
            Assert.Equal(0, got.Code);
            var material = (UserMaterialDetail)got.Data;
            Assert.Equal("https://bj.bcebos.com/v1/sample-media-bucket/materials/dev7/upload.png", material.list_img_url);
            Assert.Equal("png-61", Stored(s3, "materials/dev7/upload.png"));
            Assert.Equal(1f, progress);
            Assert.Contains("\"material_url\":\"https://bj.bcebos.com/v1/sample-media-bucket/materials/dev7/upload.png\"", app.Server.Last("/material/upload").Body);
        }

        // A record reply with an error code and no data, or one that is not JSON, still answers the sender
        [Theory]
        [InlineData("{\"code\":7}", 7)]
        [InlineData("not json", -1)]
        public void MaterialUpload_RecordFailure_AnswersTheCode(string record, int code)
        {
            Storage();
            var got = Answer(path => path.EndsWith("/material/bostoken") ? (200, Keys) : path.EndsWith("/material/upload") ? (200, record) : (0, null),
                r => (MetaCoreEvent.MaterialUpload, new MaterialUpload { type = MaterialType.IMAGE, bytes = Encoding.UTF8.GetBytes("png-7"), response = r }));
            Assert.Equal(code, got.Code);
        }

        // Without keys nothing is uploaded and the sender gets the failure
        [Theory]
        [InlineData("{\"code\":3}")]
        [InlineData("not json")]
        public void Uploads_WithoutKeys_AnswerMinusOne(string keys)
        {
            var got = Answer(path => path.EndsWith("/material/bostoken") || path.EndsWith("/material/bostoken/sceneconfig") ? (200, keys) : (0, null),
                r => (MetaCoreEvent.MaterialUpload, new MaterialUpload { type = MaterialType.VIDEO, bytes = new byte[1], response = r }));
            Assert.Equal((-1, (object)""), got);
            got = Answer(path => path.EndsWith("/material/bostoken/sceneconfig") ? (200, keys) : (0, null),
                r => (MetaCoreEvent.MessageNotify, new Args5 { arg1 = "sceneConfig", arg2 = "{}", arg3 = (Action<float>)(p => { }), arg4 = r, arg5 = 0L }));
            Assert.Equal((-1, (object)""), got);
        }

        [Fact]
        public void SceneConfig_IsPutInStorage_AndItsUrlAnswered()
        {
            var s3 = Storage();
            var got = Answer(path => path.EndsWith("/material/bostoken/sceneconfig") ? (200, Keys) : (0, null),
                r => (MetaCoreEvent.MessageNotify, new Args5 { arg1 = "sceneConfig", arg2 = "{\"scene\":62}", arg3 = (Action<float>)(p => { }), arg4 = r, arg5 = 62L }));
            Assert.Equal((0, (object)"https://bj.bcebos.com/v1/sample-media-bucket/materials/dev7/scene_config.json"), got);
            Assert.Equal("{\"scene\":62}", Stored(s3, "materials/dev7/scene_config.json"));
        }

        [Theory]
        [InlineData(5UL, true)]
        [InlineData(6UL, false)]
        public void CopyIdQueries_AnswerTheCurrentCopy_AndWhetherItIsMine(ulong mine, bool inMine)
        {
            var network = NetworkManager.Instance;
            var (current, my) = (network.CurSpaceCopyId, network.MySpaceCopyId);
            (network.CurSpaceCopyId, network.MySpaceCopyId) = (5, mine);
            ulong copy = 0;
            bool? isMine = null;
            MessageDispatcher.SendMessageData(MetaCoreEvent.MessageNotify.ToString(), new Args2 { arg1 = "GetCopyID", arg2 = (Action<ulong>)(c => copy = c) });
            MessageDispatcher.SendMessageData(MetaCoreEvent.MessageNotify.ToString(), new Args2 { arg1 = "GetIsInMySpace", arg2 = (Action<bool>)(b => isMine = b) });
            (network.CurSpaceCopyId, network.MySpaceCopyId) = (current, my);
            Assert.Equal((5UL, inMine), (copy, isMine.Value));
        }

        // Share and the two deletes post their ids and answer the server's code and message
        [Theory]
        [InlineData(MetaCoreEvent.MaterialShare, "/material/share", "\"role_ids\":[\"8\"],\"material_ids\":[\"m1\"]")]
        [InlineData(MetaCoreEvent.MaterialDelete, "/material/delete", "{\"material_id\":\"m1\"}")]
        [InlineData(MetaCoreEvent.ShareMaterialDelete, "/material/share/delete", "{\"material_id\":\"m1\"}")]
        public void ShareAndDelete_PostTheIds_AndAnswerTheServer(MetaCoreEvent type, string path, string sent)
        {
            var got = Answer(p => p.EndsWith(path) ? (200, "{\"code\":4,\"message\":\"busy\"}") : (0, null),
                r => (type, type == MetaCoreEvent.MaterialShare ? new MaterialShare { materialIds = { "m1" }, userIds = { 8 }, response = r } : new MaterialDelete { materialId = "m1", response = r }));
            Assert.Equal((4, (object)"busy"), got);
            Assert.Contains(sent, app.Server.Last(path).Body);
        }

        // The lists and the detail ask with their query and answer the parsed reply
        [Theory]
        [InlineData(MetaCoreEvent.GetMaterialList, "/material/list", "?material_type=2&per_page=10&from=20")]
        [InlineData(MetaCoreEvent.GetMaterialDetail, "/material/share/detail", "?material_id=m9")]
        [InlineData(MetaCoreEvent.GetMaterialShareList, "/material/share/list", "?material_type=&per_page=10&offset=20&auto_read=True")]
        [InlineData(MetaCoreEvent.GetDevelopMaterialList, "/develop/resource/list", "?project_name=proj")]
        public void ListsAndDetail_AskWithTheirQuery_AndAnswerTheParsedReply(MetaCoreEvent type, string path, string query)
        {
            var entrance = Baidu.VR.Singleton2<Baidu.Meta.MCK.MetaEntrance.MetaEntrance>.Instance;
            string project = entrance.develop_project_name;
            entrance.develop_project_name = "proj";
            (int Code, object Data) got;
            try
            {
                got = Answer(p => p.EndsWith(path) ? (200, "{\"code\":0,\"message\":\"\",\"data\":" + (type == MetaCoreEvent.GetDevelopMaterialList ? "[]" : "{}") + "}") : (0, null), r => (type, (object)(type switch
                {
                    MetaCoreEvent.GetMaterialList => new GetMaterialList { type = MaterialType.VIDEO, per_page = 10, from = 20, response = r },
                    MetaCoreEvent.GetMaterialDetail => new GetMaterialDetail { materialId = "m9", isShare = true, response = r },
                    MetaCoreEvent.GetMaterialShareList => new GetMaterialShareList { per_page = 10, offset = 20, auto_read = true, response = r },
                    _ => new GetDevelopMaterialList { response = r },
                })));
            }
            finally
            {
                entrance.develop_project_name = project;
            }
            Assert.Equal(0, got.Code);
            Assert.IsNotType<string>(got.Data);
            Assert.Equal(query, app.Server.Last(path).Query);
        }

        [Fact]
        public void DevelopMaterialList_OnAFailedReply_AnswersAnEmptyList()
        {
            var got = Answer(p => p.EndsWith("/develop/resource/list") ? (500, "down") : (0, null), r => (MetaCoreEvent.GetDevelopMaterialList, new GetDevelopMaterialList { response = r }));
            Assert.Equal(-1, got.Code);
            Assert.Empty(((DevelopMaterialListResponse)got.Data).data);
        }
    }
}
