// The app's part for the storage module: resolves IStorageManagerAws through the service framework,
// hands it a client built from the settings, runs one operation and prints what its callback received.
//   dotnet run --project 001_BaiduStorageAws/example -- upload BUCKET KEY PATH [CONTENT-TYPE [META-NAME META-VALUE]]
//   ... -- upload-stream BUCKET KEY [CONTENT-TYPE [META-NAME META-VALUE]]   (the object is standard input)
//   ... -- get BUCKET KEY OUT-PATH | list BUCKET PAGE-SIZE | delete BUCKET KEY
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Baidu.APPFramework;
using Baidu.StorageAws.Protocol;

static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;
static string Arg(string[] a, int i) => i < a.Length ? a[i] : null;

var storage = ServiceManager.Get<IStorageManagerAws>();
storage.Init(new AmazonS3Client(new BasicAWSCredentials(Setting("S3_ACCESS_KEY", "S3RVER"), Setting("S3_SECRET_KEY", "S3RVER")),
    new AmazonS3Config { ServiceURL = Setting("S3_ENDPOINT", "http://127.0.0.1:4569"), ForcePathStyle = true }));
var done = new TaskCompletionSource<int>();
Action<float> progress = p => Console.WriteLine($"progress {p}");
Action<string> success = s => { Console.WriteLine($"success \"{s}\""); done.TrySetResult(0); };
Action<string> fail = s => { Console.WriteLine($"fail {s}"); done.TrySetResult(1); };
switch (Arg(args, 0))
{
    case "upload":
        storage.UploadObjectByFilePath(args[1], args[2], args[3], Arg(args, 4), Arg(args, 5), Arg(args, 6), progress, success, fail);
        break;
    case "upload-stream":
        var input = new MemoryStream();
        Console.OpenStandardInput().CopyTo(input);
        input.Position = 0;
        storage.UploadObjectByStream(args[1], args[2], input, Arg(args, 3), Arg(args, 4), Arg(args, 5), progress, success, fail);
        break;
    case "get":
        storage.GetObject(args[1], args[2], response =>
        {
            if (response == null) { Console.WriteLine("not found"); done.TrySetResult(1); return; }
            using (var file = File.Create(args[3])) response.ResponseStream.CopyTo(file);
            Console.WriteLine($"length {response.ContentLength} type {response.Headers.ContentType}");
            foreach (var key in response.Metadata.Keys) Console.WriteLine($"metadata {key} = {response.Metadata[key]}");
            done.TrySetResult(0);
        });
        break;
    case "list":
        storage.ListObject(args[1], int.Parse(args[2]), objects =>
        {
            if (objects == null) { Console.WriteLine("list failed"); done.TrySetResult(1); return; }
            foreach (var o in objects) Console.WriteLine($"{o.Key} {o.Size}");
            done.TrySetResult(0);
        });
        break;
    case "delete":
        storage.DeleteObject(args[1], args[2], response =>
        {
            Console.WriteLine(response == null ? "delete failed" : $"deleted {args[2]} ({(int)response.HttpStatusCode})");
            done.TrySetResult(response == null ? 1 : 0);
        });
        break;
    default:
        Console.Error.WriteLine("usage: upload BUCKET KEY PATH [TYPE [NAME VALUE]] | upload-stream BUCKET KEY [TYPE [NAME VALUE]] | get BUCKET KEY OUT | list BUCKET PAGE-SIZE | delete BUCKET KEY");
        return 2;
}
var status = await done.Task;
storage.Dispose();
return status;
