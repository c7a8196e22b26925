// Stand-in of the app's photo module (Baidu.Meta.MCK.CameraShoot): photo files, their thumbnails and the photo album requests.
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.RestApi.Protocol;
using UnityEngine;
using UnityEngine.Networking;

namespace Baidu.Meta.MCK.CameraShoot
{
    /// <summary>A photo: the material it stands for and, once mapped, its local file.</summary>
    public class PhotoFileCache
    {
        public UserMaterialDetail Detail;
        public UserMaterial Material;
        public MaterialType Type;
        public byte[] Data;
        public string LocalPath;
        public bool Mapped;

        public PhotoFileCache(UserMaterialDetail detail) { Detail = detail; }
        public PhotoFileCache(UserMaterial material) { Material = material; }
        internal PhotoFileCache() { }

        public void LocalFileMapping(bool map) => Mapped = map;
    }

    /// <summary>Photo requests. Thumbnails are downloaded for real; uploads and album queries are recorded.</summary>
    public static class PhotoDefine
    {
        public static readonly List<string> Calls = new List<string>();
        public static readonly List<Action<int, object>> PendingMaterialLists = new List<Action<int, object>>();

        public static PhotoFileCache CreatePhotoFileCache(MaterialType type, byte[] data, string localPath)
            => new PhotoFileCache { Type = type, Data = data, LocalPath = localPath };

        public static void UploadFile(MaterialType type, byte[] data, string localPath)
            => Calls.Add($"UploadFile {type} {data?.Length} {localPath}");

        public static void GetMaterialList(MaterialType type, int count, int page, Action<int, object> callback)
        {
            Calls.Add($"GetMaterialList {type} {count} {page}");
            PendingMaterialLists.Add(callback);
        }

        public static IEnumerator DownLoadThumbMaterial(string url, PhotoFileCache cache, Action<Texture2D> callback)
        {
            if (string.IsNullOrEmpty(url))
            {
                callback?.Invoke(null);
                yield break;
            }
            var request = UnityWebRequestTexture.GetTexture(url);
            yield return request.SendWebRequest();
            callback?.Invoke(request.error == null && !request.isHttpError ? DownloadHandlerTexture.GetContent(request) : null);
        }

        public static IEnumerator DownloadThumbASTC(string url, PhotoFileCache cache, Action<Texture2D> callback)
            => DownLoadThumbMaterial(url, cache, callback);
    }

    /// <summary>Runs added coroutines one after another, on a hidden object of the frame loop.</summary>
    public class CoroutineTaskQueue
    {
        public static CoroutineTaskQueue Instance { get; } = new CoroutineTaskQueue();
        private readonly Queue<IEnumerator> tasks = new Queue<IEnumerator>();
        private Runner runner;
        private bool running;

        private class Runner : MonoBehaviour
        {
        }

        public void Add(IEnumerator task)
        {
            tasks.Enqueue(task);
            if (runner == null)
            {
                var go = new GameObject("CoroutineTaskQueue");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
                running = false;
            }
            if (!running) runner.StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            running = true;
            while (tasks.Count > 0) yield return tasks.Dequeue();
            running = false;
        }
    }
}
