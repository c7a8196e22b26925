// Stand-in of the app's asset services: the hot-update assembly's types, the app's resource folders and their downloader.
using System;
using System.Collections;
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
        public static IAssetsDownloader CreateAssetsDownloader(IAssets assets) => new AssetsDownloader();
    }

    internal sealed class Assets : IAssets
    {
        public string ResourceDir { get; set; }
    }

    // No remote resources stand behind the app here: a folder is always up to date.
    internal sealed class AssetsDownloader : IAssetsDownloader
    {
        public bool NeedUpdate => false;
        public long UpdateSize => 0;
        public long TotalSize => 0;
        public float Progress { get; private set; }
        public bool Busy => false;
        public bool isDone => true;
        public string ErrorMessage => null;

        public IEnumerator CheckUpdate()
        {
            yield break;
        }

        public void StartUpdate() => Progress = 1;
        public void StopUpdate() { }
        public void StopUpdateAsync(Action onStopped) => onStopped?.Invoke();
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
