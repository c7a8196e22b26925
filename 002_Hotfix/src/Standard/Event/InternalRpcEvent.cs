/*
 * Routes "InternalRpc" messages from the MessageDispatcher to handlers chosen by the request's
 * type string, and answers most of them by sending a JSON RpcCallback through
 * GlobalData.SendCoreEvent under "RpcCallback". Each reply carries the request's id and type so
 * the caller can match it to its request. A single static instance holds two dictionaries keyed by
 * projectId: running download coroutines and active asset downloaders. StartDownload fills both,
 * StopDownload and RemoveCache stop and clear them, and StartDownload removes its own entries when
 * it ends. HTTP calls, update checks, downloads and cache deletion run as coroutines on the
 * CoroutineZion singleton, so their replies arrive after the handler has returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.APPFramework;
using Baidu.APPFramework.Protocol;
using Baidu.Meta.MCK.Environment.Protocol;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Newtonsoft.Json;
using UnityEngine;

namespace Hotfix.Standard.Event
{
    public class InternalRpcEvent
    {
        /// <summary>
        /// Shared instance. RegisterListener creates it on first use and reuses it afterwards, and
        /// UnRegisterListener does nothing until it exists.
        /// </summary>
        private static InternalRpcEvent instance;
        /// <summary>
        /// Download coroutines by projectId. An entry lives from StartDownloadHandler until
        /// StartDownload finishes or a StopDownload or RemoveCache request stops it. While an entry
        /// exists, a repeat StartDownload for the same project is refused instead of starting a
        /// second download.
        /// </summary>
        private Dictionary<long, IEnumerator> spaceDownloadingList = new Dictionary<long, IEnumerator>();

        /// <summary>
        /// Downloaders by projectId, present only while the file transfer itself runs (after
        /// CheckUpdate has reported an update). This lets StopDownload and RemoveCache halt the
        /// transfer, not only the coroutine that watches it.
        /// </summary>
        private Dictionary<long, IAssetsDownloader> downLoadingList = new Dictionary<long, IAssetsDownloader>();

        /// <summary>
        /// Keeps one instance, so the delegate passed to RemoveListener later belongs to the same
        /// object that AddListener registered.
        /// </summary>
        public static void RegisterListener()
        {
            if (instance == null)
                instance = new InternalRpcEvent();
            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            instance?.RemoveListener();
        }

        private void AddListener()
        {
            MessageDispatcher.AddListener("InternalRpc".ToString(), OnInternalRpc, true);
        }

        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener("InternalRpc".ToString(), OnInternalRpc, true);
        }


        /// <summary>
        /// Null or empty data is dropped without any reply. Type matching is an exact,
        /// case-sensitive string comparison, and any unmatched type goes to DefaultRpcHandler.
        /// </summary>
        private void OnInternalRpc(IMessage rMessage)
        {
            string data = (string)rMessage.Data;
            if (string.IsNullOrEmpty(data)) return;
            RpcCall request = JsonConvert.DeserializeObject<RpcCall>(data);
            if (request.type == "GetRiskJson".ToString())
            {
                GetRiskJson(request);
            }
            else if (request.type == "GetEnvironment".ToString())
            {
                GetEnvironment(request);
            }
            else if (request.type == "SetEnvironment".ToString())
            {
                SetEnvironment(request);
            }
            else if (request.type == "Http".ToString())
            {
                HttpRequest(request);
            }
            else if (request.type == "StartDownload".ToString())
            {
                StartDownloadHandler(request);
            }
            else if (request.type == "StopDownload".ToString())
            {
                StopDownloadHandler(request);
            }
            else if (request.type == "CheckUpdate".ToString())
            {
                CheckUpdateHandler(request);
            }
            else if (request.type == "RemoveCache".ToString())
            {
                RemoveCacheHandler(request);
            }
            else if (request.type == "CheckUserName".ToString())
            {
                CheckUserNameHandler(request);
            }
            else
            {
                DefaultRpcHandler(request);
            }

        }

        /// <summary>
        /// Replies at once with errorCode 0 and the result of MetaEntrance.GetRiskJson(false) as
        /// the param.
        /// </summary>
        private void GetRiskJson(RpcCall data)
        {
            RpcCallback response = new RpcCallback()
            {
                id = data.id,
                type = data.type,
                errorCode = 0,
                param =
                    MetaEntrance.GetRiskJson(
                        false)
            };
            GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(response));
        }

        /// <summary>
        /// The environment file is read whenever it exists, but its text is returned only in the
        /// Dev, Local and AutoTest environments. Any other environment gets errorCode 1 and an
        /// empty param. In Dev with no file present, the reply is errorCode 0 with an empty param.
        /// </summary>
        private void GetEnvironment(RpcCall data)
        {
            string value = "";
            var environmentPath = Singleton2<MetaEntrance>.Instance.GetEnvironmentPath();
            Debug.Log("[Zion] OnInternalRpc GetEnvironment path:" + environmentPath);
            if (System.IO.File.Exists(environmentPath))
            {
                value = System.IO.File.ReadAllText(environmentPath);
            }

            int errorCode = 1;
            string param = "";
            if (Singleton2<MetaEntrance>.Instance.Environment == RunEnvironment.Dev ||
                Singleton2<MetaEntrance>.Instance.Environment == RunEnvironment.Local ||
                Singleton2<MetaEntrance>.Instance.Environment == RunEnvironment.AutoTest)
            {
                errorCode = 0;
                param = value;
            }
            RpcCallback response = new RpcCallback()
            {
                id = data.id,
                type = data.type,
                errorCode = errorCode,
                param = param
            };
            GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(response));
        }

        /// <summary>
        /// Overwrites the environment file with the raw param text. No RpcCallback is sent, so the
        /// caller gets no reply for this id.
        /// </summary>
        private void SetEnvironment(RpcCall data)
        {
            var path = Singleton2<MetaEntrance>.Instance.GetEnvironmentPath();
            Debug.Log("[Zion] OnInternalRpc SetEnvironment path:" + path + " param:" + data.param);
            System.IO.File.WriteAllText(path, data.param);
        }

        /// <summary>
        /// data.param must be a JSON object with the keys url, method, param, vrCookie and
        /// needSignature. A missing key falls back to an empty string or false.
        /// </summary>
        private void HttpRequest(RpcCall data)
        {
            Debug.Log("[Zion] OnInternalRpc Http param:" + data.param);
            JsonData jsonData = JsonMapper.ToObject(data.param);
            string url = jsonData.GetValue("url", string.Empty);
            string method = jsonData.GetValue("method", string.Empty);
            string param = jsonData.GetValue("param", string.Empty);
            bool vrCookie = jsonData.GetValue("vrCookie", false);
            bool needSignature = jsonData.GetValue("needSignature", false);
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            // The signature is computed from url and method only and is sent as the
            // X-Bce-Signature header.
            if (needSignature)
            {
                string signature = RestApiManager.GetSignature(url, method);
                requestHeaders["X-Bce-Signature"] = signature;
            }
            // Both callbacks wrap their text as {"message": ...}. Success always reports errorCode
            // 0 and failure errorCode 1, whatever the HTTP status, and responseCode is not passed
            // on to the caller.
            Singleton2<CoroutineZion>.Instance.StartCoroutine(RestApiManager._http(url, method, param, requestHeaders,
                (long responseCode, Dictionary<string, string> headers, string message) =>
                {
                    JsonData result = new JsonData();
                    result["message"] = message;
                    RpcCallback response = new RpcCallback()
                    {
                        id = data.id,
                        type = data.type,
                        errorCode = 0,
                        param = result.ToJson()
                    };
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(response));
                }, (long responseCode, string error) =>
                {
                    JsonData result = new JsonData();
                    result["message"] = error;
                    RpcCallback response = new RpcCallback()
                    {
                        id = data.id,
                        type = data.type,
                        errorCode = 1,
                        param = result.ToJson()
                    };
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(response));
                }, 0, vrCookie));
        }

        /// <summary>
        /// A missing projectId reads as 0, so all such requests share one slot in the dictionaries.
        /// </summary>
        private void StartDownloadHandler(RpcCall data)
        {
            Debug.Log("[Zion] OnInternalRpc StartDownload param:" + data.param);
            JsonData jd = JsonMapper.ToObject(data.param);
            long projectId = jd.GetValue("projectId", 0L);

            if (spaceDownloadingList.ContainsKey(projectId))
            {
                // A duplicate request still gets errorCode 0. The refusal is shown only by status
                // 4 inside param.
                JsonData response = new JsonData();
                response["status"] = 4;
                response["message"] = "Space is downloading";
                RpcCallback callback = new RpcCallback()
                {
                    id = data.id,
                    type = data.type,
                    errorCode = 0,
                    param = response.ToJson()
                };
                GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                return;
            }

            // The IEnumerator is stored before it starts because StartCoroutine runs the body up
            // to its first yield at once. The stored object must also be the same one
            // StopCoroutine later receives.
            var coroutine = StartDownload(data);
            spaceDownloadingList[projectId] = coroutine;
            Singleton2<CoroutineZion>.Instance.StartCoroutine(coroutine);
        }

        /// <summary>
        /// Stops the transfer and the coroutine independently. With a downloader present,
        /// CancelLoad is sent only after StopUpdateAsync completes and the entry is removed.
        /// Without one, CancelLoad is sent immediately. The stop request itself receives no
        /// RpcCallback.
        /// </summary>
        private void StopDownloadHandler(RpcCall data)
        {
            Debug.Log("[Zion] OnInternalRpc StopDownload param:" + data.param);
            JsonData jd = JsonMapper.ToObject(data.param);
            long projectId = jd.GetValue("projectId", 0L);

            // 停止资源下载器
            if (downLoadingList.ContainsKey(projectId))
            {
                downLoadingList[projectId].StopUpdateAsync(() =>
                {
                    downLoadingList.Remove(projectId);
                    GlobalData.SendCoreEvent("CancelLoad");
                });
            }
            else
            {
                GlobalData.SendCoreEvent("CancelLoad");
            }

            // 停止空间下载协程
            if (spaceDownloadingList.ContainsKey(projectId))
            {
                Singleton2<CoroutineZion>.Instance.StopCoroutine(spaceDownloadingList[projectId]);
                spaceDownloadingList.Remove(projectId);
            }
        }

        /// <summary>
        /// Tracked in neither dictionary, so StopDownload and RemoveCache cannot cancel an update
        /// check.
        /// </summary>
        private void CheckUpdateHandler(RpcCall data)
        {
            Debug.Log("[Zion] OnInternalRpc CheckUpdate param:" + data.param);
            Singleton2<CoroutineZion>.Instance.StartCoroutine(CheckUpdate(data));
        }

        /// <summary>
        /// Unlike StopDownload, this uses the synchronous StopUpdate and sends no CancelLoad. Any
        /// download is halted before deletion is scheduled.
        /// </summary>
        private void RemoveCacheHandler(RpcCall data)
        {
            Debug.Log("[Zion] OnInternalRpc RemoveCache param:" + data.param);
            JsonData jd = JsonMapper.ToObject(data.param);
            long projectId = jd.GetValue("projectId", 0L);
            string resourceDir = jd.GetValue("resourceDir", string.Empty);
            if (downLoadingList.ContainsKey(projectId))
            {
                downLoadingList[projectId].StopUpdate();
                downLoadingList.Remove(projectId);
            }

            if (spaceDownloadingList.ContainsKey(projectId))
            {
                Singleton2<CoroutineZion>.Instance.StopCoroutine(spaceDownloadingList[projectId]);
                spaceDownloadingList.Remove(projectId);
            }

            // resourceDir is resolved under the persistent data folder. The check below rejects
            // anything that normalises to a location outside it, such as a value containing "..".
            // A rejected path only logs a warning, and no reply is sent in either case.
            var rootPath = PathUtils.GetPersistentDataPath(resourceDir);
            Debug.Log("[Zion] OnInternalRpc RemoveCache path:" + rootPath);
            if (!IsUnderPersistentDataPath(rootPath))
            {
                Debug.LogWarning("[Zion] OnInternalRpc RemoveCache path outside persistent data folder:" + rootPath);
                return;
            }
            Singleton2<CoroutineZion>.Instance.StartCoroutine(DelayRemoveCache(rootPath));
        }

        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments collapse before the comparison. The
        /// base is given exactly one trailing separator, so a sibling folder such as "files2" does
        /// not match a base of "files", and the base folder itself, passed without a trailing
        /// separator, does not match either. The comparison is ordinal and case-sensitive. An
        /// ArgumentException yields false, while other exceptions from GetFullPath propagate to the
        /// caller.
        /// </summary>
        private static bool IsUnderPersistentDataPath(string path)
        {
            try
            {
                string basePath = System.IO.Path.GetFullPath(PathUtils.GetPersistentDataPath(string.Empty))
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;
                string fullPath = System.IO.Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike Http, the NetworkErrorCode is passed through as an int and the message is sent
        /// as-is, not wrapped in JSON.
        /// </summary>
        private void CheckUserNameHandler(RpcCall data)
        {
            Debug.Log("[Zion] OnInternalRpc CheckUserName param:" + data.param);
            JsonData jd = JsonMapper.ToObject(data.param);
            string name = jd.GetValue("name", string.Empty);
            Singleton2<NetworkManager>.Instance.CheckUserName(name, (NetworkErrorCode errorCode, string message) =>
            {
                RpcCallback callback = new RpcCallback()
                {
                    id = data.id,
                    type = data.type,
                    errorCode = (int)errorCode,
                    param = message
                };
                GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
            });
        }

        /// <summary>
        /// Reached for any unrecognised type. It replies with errorCode 1 and a plain-text param.
        /// </summary>
        private void DefaultRpcHandler(RpcCall data)
        {
            RpcCallback callback = new RpcCallback()
            {
                id = data.id,
                type = data.type,
                errorCode = 1,
                param = "Rpc Type Not Found"
            };
            GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
        }
        
        /// <summary>
        /// 增加延迟时间，如出现卡顿，那么重试次数可以再多点
        /// </summary>
        private IEnumerator DelayRemoveCache(string path)
        {
            yield return new WaitForSeconds(0.1f); // 初始延迟
            
            int maxAttempts = 50;  // 增加最大尝试次数
            int attempt = 0;
            float delay = 0.3f;   // 添加重试间隔

            // Each attempt deletes the directory recursively and then checks whether it is gone; a
            // missing directory ends the loop on the first pass. Exceptions are logged and
            // retried. The worst case is 0.1 + 50 × 0.3 = 15.1 seconds before the final error log.
            while (attempt < maxAttempts)
            {
                try
                {
                    if (System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.Delete(path, true);
                    }

                    if (!System.IO.Directory.Exists(path))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"【InternalRPC】删除目录的第 {attempt + 1} 次尝试失败，错误信息: {e.Message}");
                }
                
                yield return new WaitForSeconds(delay);  // 添加重试间隔
                attempt++;
            }

            if (System.IO.Directory.Exists(path))
            {
                Debug.LogError("【InternalRPC】达到最大尝试次数，目录仍未被删除");
            }
        }

        /// <summary>
        /// Builds a new assets object and downloader from resourceDir and waits for CheckUpdate.
        /// The reply reports needUpdate, updateSize and totalSize with errorCode 0 even if the
        /// check failed, because ErrorMessage is not read here.
        /// </summary>
        private IEnumerator CheckUpdate(RpcCall data)
        {
            JsonData jd = JsonMapper.ToObject(data.param);
            string resourceDir = jd.GetValue("resourceDir", string.Empty);
            IAssets newAssets = AssetsFactory.CreateAssets(resourceDir);
            IAssetsDownloader assetsDownloader = AssetsFactory.CreateAssetsDownloader(newAssets);
            yield return assetsDownloader.CheckUpdate();
            JsonData response = new JsonData();
            response["needUpdate"] = assetsDownloader.NeedUpdate;
            response["updateSize"] = assetsDownloader.UpdateSize;
            response["totalSize"] = assetsDownloader.TotalSize;
            RpcCallback callback = new RpcCallback()
            {
                id = data.id,
                type = data.type,
                errorCode = 0,
                param = response.ToJson()
            };
            GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
        }

        /// <summary>
        /// Sends several callbacks under one id. reserve is true on every callback except the last,
        /// where it is set to false. Payload types are 0 for no download needed, 1 for before
        /// download with sizes, 2 for per-frame progress, 3 for finished and 4 for error. errorCode
        /// stays 0 throughout, so failures appear only as type 4.
        /// </summary>
        private IEnumerator StartDownload(RpcCall data)
        {

            JsonData jd = JsonMapper.ToObject(data.param);
            long projectId = jd.GetValue("projectId", 0L);
            string resourceDir = jd.GetValue("resourceDir", string.Empty);
            IAssets newAssets = AssetsFactory.CreateAssets(resourceDir);
            IAssetsDownloader assetsDownloader = AssetsFactory.CreateAssetsDownloader(newAssets);
            // While this check runs, only the coroutine is registered, so a StopDownload at this
            // point just stops the coroutine.
            yield return assetsDownloader.CheckUpdate();
            
            RpcCallback callback = new RpcCallback()
            {
                id = data.id,
                type = data.type,
                errorCode = 0,
                reserve = true
            };
            JsonData response = new JsonData();
            if (assetsDownloader.NeedUpdate)
            {
                response["type"] = 1;
                response["message"] = "BeforeDownload";
                response["updateSize"] = assetsDownloader.UpdateSize;
                response["totalSize"] = assetsDownloader.TotalSize;
                callback.param = response.ToJson();
                GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                // Registered just before StartUpdate, so a stop request can now halt the transfer
                // itself.
                downLoadingList[projectId] = assetsDownloader;
                assetsDownloader.StartUpdate();
                response["type"] = 2; // start
                response["message"] = "Downloading";
                // Sends one progress callback per frame. The same response object is reused, so
                // type 2 payloads also carry the updateSize and totalSize set for type 1.
                while (!assetsDownloader.isDone)
                {
                    response["process"] = assetsDownloader.Progress;
                    response["downloadBusy"] = assetsDownloader.Busy;
                    callback.param = response.ToJson();
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                    yield return null;
                }

                yield return assetsDownloader;
                // Unregistered before the final callback, so a StopDownload arriving afterwards
                // finds no downloader and sends CancelLoad at once.
                downLoadingList.Remove(projectId);
                if (string.IsNullOrEmpty(assetsDownloader.ErrorMessage))
                {
                    response["type"] = 3; // finish
                    response["message"] = "Downloaded";
                    callback.reserve = false;
                    callback.param = response.ToJson();
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                }
                else
                {
                    response["type"] = 4; // error
                    response["message"] = assetsDownloader.ErrorMessage;
                    callback.reserve = false;
                    callback.param = response.ToJson();
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                }
            }
            else
            {
                // No update needed and no error recorded means the resources are already current,
                // which is reported as type 0.
                if (string.IsNullOrEmpty(assetsDownloader.ErrorMessage))
                {
                    response["type"] = 0; // dont need download
                    response["message"] = "Dont Need Download";
                    callback.reserve = false;
                    callback.param = response.ToJson();
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                }
                else
                {
                    response["type"] = 4; // error
                    response["message"] = assetsDownloader.ErrorMessage;
                    callback.reserve = false;
                    callback.param = response.ToJson();
                    GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                }
            }
            // Reached only when the coroutine runs to its end. A stopped coroutine never gets
            // here, which is why the stop paths remove the entry themselves.
            spaceDownloadingList.Remove(projectId);
        }


        private IEnumerator CheckIfDownloadStopped(RpcCall data)
        {
            JsonData jd = JsonMapper.ToObject(data.param);
            long projectId = jd.GetValue("projectId", 0L);
            string resourceDir = jd.GetValue("resourceDir", string.Empty);
            IAssets newAssets = AssetsFactory.CreateAssets(resourceDir);
            IAssetsDownloader assetsDownloader = AssetsFactory.CreateAssetsDownloader(newAssets);

            RpcCallback callback = new RpcCallback()
            {
                id = data.id,
                type = data.type,
                errorCode = 0,
                reserve = true
            };
            JsonData response = new JsonData();
            response["type"] = 2; // start
            response["message"] = "Downloading";
            while (!assetsDownloader.isDone)
            {
                response["process"] = assetsDownloader.Progress;
                callback.param = response.ToJson();
                GlobalData.SendCoreEvent("RpcCallback".ToString(), JsonMapper.ToJson(callback));
                yield return null;
            }

            GlobalData.SendCoreEvent("CancelLoad");
        }
    }
}
