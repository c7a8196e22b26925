// Stand-in of the app's SCSceneLoader module: the scene component manager service (component downloads and placements, recorded), its HTTP proxy and scene events.
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Core;
using Baidu.Meta.MCK.SCSceneLoader.Protocol;
using UnityEngine;

namespace Baidu.Meta.MCK.SCSceneLoader.Protocol
{
    public class SCTransform
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;

        public SCTransform(Vector3 position, Vector3 rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }
    }

    /// <summary>The HTTP function the scene component manager sends its requests through.</summary>
    public delegate void SCHttpDelegate(string url, string method, string param, Action<int, string> callback);

    /// <summary>The scene component manager: downloads and places scene components.</summary>
    [ServiceReference("SCSceneLoader", "SCSceneManager")]
    public interface ISCSceneManagerService : Baidu.APPFramework.Protocol.IService
    {
        void SetHttpDelegate(SCHttpDelegate http);
        void CheckComponentDownload(string componentId, Action<bool> callback);
        void DownloadComponent(string componentId, Action<int, float> callback);
        void AddComponent(string componentId, SCTransform transform, Action<int, object> callback);
        string GetComponentObjectID(string instanceId);
    }
}

namespace Baidu.Meta.MCK.SCSceneLoader
{
    public enum SceneEvents { GotoGiftCenter, OnLoadingPanelEnd }

    /// <summary>Records every request; callbacks are kept in <see cref="Pending"/> for a test to answer.</summary>
    public class SCSceneManagerService : ISCSceneManagerService
    {
        public SCHttpDelegate Http { get; private set; }
        public HashSet<string> Downloaded { get; } = new HashSet<string>();
        public Dictionary<string, string> ObjectIds { get; } = new Dictionary<string, string>();
        public List<(string name, string componentId, Delegate callback)> Pending { get; } = new List<(string, string, Delegate)>();

        public void SetHttpDelegate(SCHttpDelegate http) => Http = http;
        public void CheckComponentDownload(string componentId, Action<bool> callback) => callback?.Invoke(Downloaded.Contains(componentId));
        public void DownloadComponent(string componentId, Action<int, float> callback) => Pending.Add((nameof(DownloadComponent), componentId, callback));
        public void AddComponent(string componentId, SCTransform transform, Action<int, object> callback) => Pending.Add((nameof(AddComponent), componentId, callback));
        public string GetComponentObjectID(string instanceId) => ObjectIds.TryGetValue(instanceId, out var id) ? id : "";
    }

    [ServiceProvider("SCSceneLoader", "SCSceneManager")]
    public class SCSceneManagerFetcher : CachedServiceFetcher<ISCSceneManagerService>
    {
        protected override ISCSceneManagerService CreateService() => new SCSceneManagerService();
    }

    /// <summary>Holds the fetcher as a nested name, as the app's loader class does.</summary>
    public static class SCSceneLoader
    {
        public class SCSceneManagerFetcher : Baidu.Meta.MCK.SCSceneLoader.SCSceneManagerFetcher { }
    }

    /// <summary>The HTTP proxy the scene component manager uses: requests go to the app's HTTP client.</summary>
    public class SCHttpProxy
    {
        public static SCHttpProxy Instance { get; } = new SCHttpProxy();
        public List<string> Requests { get; } = new List<string>();

        public void Http(string url, string method, string param, Action<int, string> callback)
        {
            Requests.Add(method + " " + url);
            Baidu.Meta.MCK.RestApi.Protocol.HttpClient.Request(url, method, param, null, (code, text) => callback?.Invoke(code, text));
        }
    }

    /// <summary>The scene component instance on an object.</summary>
    public class SCComponentObject : MonoBehaviour
    {
        public string InstanceID = "";
    }
}
