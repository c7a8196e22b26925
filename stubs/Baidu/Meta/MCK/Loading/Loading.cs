// Stand-in of the app's loading-screen module (Baidu.Meta.MCK.Loading and its UI and adaptor parts).
using System;
using System.Collections.Generic;
using Baidu.APPFramework;
using Baidu.APPFramework.Core;
using UnityEngine;

namespace Baidu.Meta.MCK.Loading
{
    public enum LoadingMode
    {
        SceneSwitch,
    }

    public class OpenExtra
    {
    }

    public class OpenExtra_SceneSwitch : OpenExtra
    {
        public ulong SpaceId;
        public OpenExtra_SceneSwitch(ulong spaceId) { SpaceId = spaceId; }
    }

    [ServiceReference("MCK.Loading", "LoadingService")]
    public interface ILoadingService : Baidu.APPFramework.Protocol.IService
    {
        static ILoadingService Service => ServiceManager.Get<ILoadingService>();
        bool IsLoading { get; }
        void Open(LoadingMode mode, int from, int to, OpenExtra extra = null);
        void Close();
    }

    /// <summary>The loading screen: Open shows it until Close.</summary>
    public class LoadingService : ILoadingService
    {
        public bool IsLoading { get; private set; }
        public LoadingMode Mode { get; private set; }
        public OpenExtra Extra { get; private set; }

        public void Open(LoadingMode mode, int from, int to, OpenExtra extra = null)
        {
            IsLoading = true;
            Mode = mode;
            Extra = extra;
        }

        public void Close() => IsLoading = false;
    }

    [ServiceProvider("MCK.Loading", "LoadingService")]
    public class LoadingServiceFetcher : CachedServiceFetcher<ILoadingService>
    {
        protected override ILoadingService CreateService() => new LoadingService();
    }
}

namespace Baidu.Meta.MCK.Loading.UI
{
    public class LoadingPanel : MonoBehaviour
    {
        public UnityEngine.UI.Text destination;
    }
}

namespace Baidu.Meta.MCK.Loading.Adaptor
{
    using Baidu.Meta.MCK.Config.Protocol;
    using Baidu.Meta.MCK.Loading.UI;

    /// <summary>What the loading module asks of the hot-update layer.</summary>
    public interface ILoadingServiceAdaptor : Baidu.Meta.MCK.MetaCore.Adaptor.IAdaptor
    {
        void OnOpenLoadingPanel(LoadingPanel loadingProgress);
        void OnCloseLoadingPanel();
        bool CheckRefreshLoadingPanel(LoadingPanel loadingProgress);
        T GetConfig<T>() where T : ZData;
        bool BanLerp { get; }
        bool BanAutoClose { get; }
    }
}
