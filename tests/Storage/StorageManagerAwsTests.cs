using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Baidu.APPFramework;
using Baidu.StorageAws.Protocol;
using Xunit;

namespace Tests.Storage
{
    /// <summary>
    /// Every job of the storage module, reached as the app reaches it (ServiceManager.Get), against
    /// the S3 replacement at S3_ENDPOINT. One class, so the shared service is used by one test at a time.
    /// </summary>
    public class StorageManagerAwsTests
    {
        private const string Bucket = "storage";
        private static readonly string Endpoint = Environment.GetEnvironmentVariable("S3_ENDPOINT") is { Length: > 0 } e ? e : "http://127.0.0.1:4569";
        private readonly IStorageManagerAws storage = ServiceManager.Get<IStorageManagerAws>();
        private readonly IAmazonS3 direct = Client("S3RVER");

        private static IAmazonS3 Client(string accessKey) =>
            new AmazonS3Client(new BasicAWSCredentials(accessKey, accessKey), new AmazonS3Config { ServiceURL = Endpoint, ForcePathStyle = true });

        private static string NewKey() => Guid.NewGuid().ToString("N") + ".bin";

        /// <summary>Runs a call that reports through one callback and waits for it.</summary>
        private static async Task<T> Result<T>(Action<Action<T>> call)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(r => done.TrySetResult(r));
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        /// <summary>Runs an upload and gives (success text, fail text, progress seen).</summary>
        private static async Task<(string ok, string fail, List<float> progress)> Upload(Action<Action<float>, Action<string>, Action<string>> call)
        {
            var progress = new List<float>();
            var done = new TaskCompletionSource<(string, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(p => { lock (progress) progress.Add(p); }, s => done.TrySetResult((s, null)), f => done.TrySetResult((null, f)));
            var (ok, fail) = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
            return (ok, fail, progress);
        }

        [Fact]
        public async Task UploadByFilePath_StoresContentTypeAndMetadata_AndProgressReachesOne()
        {
            storage.Init(Client("S3RVER"));
            var key = NewKey();
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[3000]);
            var (ok, fail, progress) = await Upload((p, s, f) => storage.UploadObjectByFilePath(Bucket, key, path, "image/png", "owner", "alice", p, s, f));

            Assert.Equal(("", null), (ok, fail));
            Assert.Equal(1f, progress.Last());
            var head = await direct.GetObjectMetadataAsync(Bucket, key);
            Assert.Equal("image/png", head.Headers.ContentType);
            Assert.Equal("alice", head.Metadata["owner"]);
            Assert.Equal(3000, head.ContentLength);
        }

        [Fact]
        public async Task UploadByStream_StoresTheStreamsBytes()
        {
            storage.Init(Client("S3RVER"));
            var key = NewKey();
            var (ok, fail, _) = await Upload((p, s, f) => storage.UploadObjectByStream(Bucket, key, new MemoryStream(Encoding.UTF8.GetBytes("streamed")), null, null, null, p, s, f));

            Assert.Equal(("", null), (ok, fail));
            using var stored = await direct.GetObjectAsync(Bucket, key);
            Assert.Equal("streamed", new StreamReader(stored.ResponseStream).ReadToEnd());
        }

        [Fact]
        public async Task Get_GivesTheBytesAndMetadataAsUploaded()
        {
            storage.Init(Client("S3RVER"));
            var key = NewKey();
            var put = new PutObjectRequest { BucketName = Bucket, Key = key, ContentBody = "payload" };
            put.Metadata.Add("kind", "photo");
            await direct.PutObjectAsync(put);

            using var response = await Result<GetObjectResponse>(done => storage.GetObject(Bucket, key, done));
            Assert.Equal("payload", new StreamReader(response.ResponseStream).ReadToEnd());
            Assert.Equal("photo", response.Metadata["kind"]);
        }

        [Fact]
        public async Task List_GivesEveryKeyAcrossPagesOfMaxKeys()
        {
            storage.Init(Client("S3RVER"));
            var bucket = "list-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            await direct.PutBucketAsync(bucket);
            var keys = Enumerable.Range(0, 5).Select(i => $"k{i}").ToList();
            foreach (var key in keys) await direct.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = key });

            var listed = await Result<List<S3Object>>(done => storage.ListObject(bucket, 2, done));
            Assert.Equal(keys, listed.Select(o => o.Key).OrderBy(k => k));
        }

        [Fact]
        public async Task Delete_RemovesTheKey()
        {
            storage.Init(Client("S3RVER"));
            var key = NewKey();
            await direct.PutObjectAsync(new PutObjectRequest { BucketName = Bucket, Key = key, ContentBody = "x" });

            Assert.NotNull(await Result<DeleteObjectResponse>(done => storage.DeleteObject(Bucket, key, done)));
            var listed = await direct.ListObjectsV2Async(new ListObjectsV2Request { BucketName = Bucket, Prefix = key });
            Assert.Empty(listed.S3Objects ?? new List<S3Object>());
        }

        // The error paths: a refused client, a missing key, a missing bucket.

        [Fact]
        public async Task Upload_WithAnAccessKeyTheServerRefuses_GivesOnFailWithTheServersMessage()
        {
            storage.Init(Client("NOT-KNOWN"));
            var path = Path.GetTempFileName();
            var (ok, fail, _) = await Upload((p, s, f) => storage.UploadObjectByFilePath(Bucket, NewKey(), path, "text/plain", null, null, p, s, f));

            Assert.Null(ok);
            Assert.Contains("Access Key Id", fail);
        }

        [Fact]
        public async Task Delete_ThatTheServerRefuses_GivesNull()
        {
            storage.Init(Client("NOT-KNOWN"));
            Assert.Null(await Result<DeleteObjectResponse>(done => storage.DeleteObject(Bucket, NewKey(), done)));
        }

        [Fact]
        public async Task Get_OfAKeyThatDoesNotExist_GivesNull()
        {
            storage.Init(Client("S3RVER"));
            Assert.Null(await Result<GetObjectResponse>(done => storage.GetObject(Bucket, NewKey(), done)));
        }

        [Fact]
        public async Task List_OfABucketThatDoesNotExist_GivesNull()
        {
            storage.Init(Client("S3RVER"));
            Assert.Null(await Result<List<S3Object>>(done => storage.ListObject("no-such-bucket", 2, done)));
        }
    }
}
