// Stand-in of the app's cloud control service (Baidu.Meta.MCK.CloudController.Protocol): remote switches by key, answered by whoever plays the server.
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Core;

namespace Baidu.Meta.MCK.CloudController.Protocol
{
    [ServiceReference("MCK.CloudController", "CloudControllerManager")]
    public interface ICloudControllerManager : Baidu.APPFramework.Protocol.IService
    {
        void GetCloudControl(string key, Action<string> callback);
        void Subscribe(string key, Action<string> callback);
    }

    /// <summary>
    /// Requests are recorded; Push delivers a value for a key to the one-time requests waiting for
    /// it and to every subscriber.
    /// </summary>
    public class CloudControllerManager : ICloudControllerManager
    {
        public readonly List<string> Requests = new List<string>();
        private readonly Dictionary<string, List<Action<string>>> once = new Dictionary<string, List<Action<string>>>();
        private readonly Dictionary<string, List<Action<string>>> subscribers = new Dictionary<string, List<Action<string>>>();

        private static void Add(Dictionary<string, List<Action<string>>> d, string key, Action<string> a)
        {
            if (!d.TryGetValue(key, out var l)) d[key] = l = new List<Action<string>>();
            l.Add(a);
        }

        public void GetCloudControl(string key, Action<string> callback)
        {
            Requests.Add(key);
            Add(once, key, callback);
        }

        public void Subscribe(string key, Action<string> callback)
        {
            Requests.Add(key);
            UnityEngine.Debug.Log($"[app] cloud control subscribe: {key}");
            Add(subscribers, key, callback);
        }

        public void Push(string key, string message)
        {
            if (once.TryGetValue(key, out var l))
            {
                once.Remove(key);
                foreach (var a in l) a?.Invoke(message);
            }
            if (subscribers.TryGetValue(key, out var s))
                foreach (var a in s.ToArray()) a?.Invoke(message);
        }
    }

    [ServiceProvider("MCK.CloudController", "CloudControllerManager")]
    public class CloudControllerManagerFetcher : CachedServiceFetcher<ICloudControllerManager>
    {
        protected override ICloudControllerManager CreateService() => new CloudControllerManager();
    }
}
