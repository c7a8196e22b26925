// Stand-in of the app's asset services: the hot-update assembly's types, the app's resource folders and their downloader.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Baidu.APPFramework.Core;
using Baidu.APPFramework.Protocol;

namespace Baidu.APPFramework.Protocol
{
    /// <summary>The hot-update assembly as the app loaded it.</summary>
    [ServiceReference("APPFramework", "InternalAssetsManager")]
    public interface IInternalAssetsManager : IService
    {
        Type GetHotfixType(string fullName);
    }

    [ServiceReference("APPFramework", "AssetsManager")]
    public interface IAssetsManager : IService
    {
        IAssets GetAssets();
    }

    /// <summary>One resource folder of the app.</summary>
    public interface IAssets
    {
        string ResourceDir { get; }
    }

    /// <summary>Brings a resource folder up to date.</summary>
    public interface IAssetsDownloader
    {
        bool NeedUpdate { get; }
        long UpdateSize { get; }
        long TotalSize { get; }
        float Progress { get; }
        bool Busy { get; }
        bool isDone { get; }
        string ErrorMessage { get; }
        IEnumerator CheckUpdate();
        void StartUpdate();
        void StopUpdate();
        void StopUpdateAsync(Action onStopped);
    }
}

namespace Baidu.APPFramework
{
    public static class AssetsFactory
    {
        public static IAssets CreateAssets(string resourceDir) => new Assets { ResourceDir = resourceDir };
        public static IAssetsDownloader CreateAssetsDownloader(IAssets assets) => new AssetsDownloader(assets.ResourceDir);
    }

    /// <summary>
    /// The app's resource server, as whoever plays it (a test) sets it: per resource folder, the bytes that the local
    /// copy lacks, the folder's total bytes and the error the server answers with. A folder it does not hold is up to
    /// date. An error fails the check of a folder that lacks nothing, else the download.
    /// </summary>
    public static class AssetsServer
    {
        public static readonly ConcurrentDictionary<string, (long UpdateSize, long TotalSize, string Error)> Folders = new ConcurrentDictionary<string, (long, long, string)>();

        /// <summary>The bytes that one frame brings.</summary>
        internal const long BytesPerFrame = 100;
    }

    internal sealed class Assets : IAssets
    {
        public string ResourceDir { get; set; }
    }

    // Asks the resource server what the folder lacks, then brings it over the frames that follow (a yield instruction
    // that waits until done). Once every byte is in, one more frame puts the folder in place (busy), which leaves it up to date.
    internal sealed class AssetsDownloader : UnityEngine.CustomYieldInstruction, IAssetsDownloader
    {
        readonly string dir;
        long brought;
        bool running;

        public AssetsDownloader(string dir)
        {
            this.dir = dir ?? "";
        }

        public bool NeedUpdate => UpdateSize > 0;
        public long UpdateSize { get; private set; }
        public long TotalSize { get; private set; }
        public float Progress => UpdateSize > 0 ? (float)brought / UpdateSize : 1;
        public bool Busy => running && brought >= UpdateSize;
        public bool isDone => !running;
        public string ErrorMessage { get; private set; }
        public override bool keepWaiting => running;

        public IEnumerator CheckUpdate()
        {
            yield return null;
            AssetsServer.Folders.TryGetValue(dir, out var folder);
            UpdateSize = folder.UpdateSize;
            TotalSize = folder.TotalSize;
            ErrorMessage = UpdateSize > 0 ? null : folder.Error;
        }

        public void StartUpdate()
        {
            running = true;
            UnityEngine.EngineLoop.Frame += Step;
        }

        void Step()
        {
            AssetsServer.Folders.TryGetValue(dir, out var folder);
            if (!string.IsNullOrEmpty(folder.Error))
            {
                ErrorMessage = folder.Error;
                StopUpdate();
            }
            else if (brought >= UpdateSize)
            {
                AssetsServer.Folders[dir] = (0, folder.TotalSize, null);
                StopUpdate();
            }
            else
            {
                brought = Math.Min(UpdateSize, brought + AssetsServer.BytesPerFrame);
            }
        }

        public void StopUpdate()
        {
            running = false;
            UnityEngine.EngineLoop.Frame -= Step;
        }

        public void StopUpdateAsync(Action onStopped)
        {
            StopUpdate();
            UnityEngine.EngineLoop.Post(() => onStopped?.Invoke());
        }
    }

    // Finds hot-update classes by reflection over the assembly named "Hotfix".
    internal sealed class InternalAssetsManager : IInternalAssetsManager
    {
        public Type GetHotfixType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            // The layer loaded beside this app (its load context), as the app loads it.
            Assembly hotfix = AssemblyLoadContext.GetLoadContext(typeof(InternalAssetsManager).Assembly).Assemblies.FirstOrDefault(a => a.GetName().Name == "Hotfix");
            if (hotfix == null)
            {
                try
                {
                    hotfix = Assembly.Load("Hotfix");
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return hotfix.GetType(fullName);
        }
    }

    [ServiceProvider("APPFramework", "InternalAssetsManager")]
    public class InternalAssetsManagerFetcher : CachedServiceFetcher<IInternalAssetsManager>
    {
        protected override IInternalAssetsManager CreateService() => new InternalAssetsManager();
    }

    internal sealed class AssetsManager : IAssetsManager
    {
        readonly IAssets assets = new Assets { ResourceDir = "AppRes" };
        public IAssets GetAssets() => assets;
    }

    [ServiceProvider("APPFramework", "AssetsManager")]
    public class AssetsManagerFetcher : CachedServiceFetcher<IAssetsManager>
    {
        protected override IAssetsManager CreateService() => new AssetsManager();
    }
}
