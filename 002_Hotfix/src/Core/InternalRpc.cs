/*
 * Sends typed requests to the native side as JSON through MessageDispatcher and routes the replies
 * back to their callbacks. Send numbers each request from a static counter, stores the callback
 * under that number and dispatches the message. A reply reaches ProcRpcCallback and then
 * OnRpcCallback, which finds the callback by id and removes it unless the reply asks to keep it.
 * CheckUserName and Http only build the param JSON and wrap the callback. The counter and callback
 * map are static and shared by every caller.
 */
using System.Collections.Generic;
using Baidu.Meta.Utils;
using Baidu.VR.LitJson;
using System;
using Baidu.APPFramework.Utility;
using com.ootii.Messages;
using Baidu.VR.Zion.Internal.Message;

namespace Hotfix.Core
{
    /// <summary>
    /// Request/reply bridge to the native app. Each request gets an increasing id, and a reply
    /// carrying that id calls back the stored callback. Not static only so that
    /// Hotfix.Standard.Core.InternalRpc can name this same class.
    /// </summary>
    public class InternalRpc
    {
        public static string messageSender = "InternalRpc";
        public static string messageListener = "RpcCallback";

        public enum Type
        {
            GetRiskJson,
            GetEnvironment,
            SetEnvironment,
            Http,
            StartDownload,    // 开始下载
            StopDownload,     // 停止下载
            CheckUpdate,      // 检查热更包
            RemoveCache,
            CheckUserName,    // 检查用户名
            Unknow
        }

        /// <summary>
        /// Send pre-increments this, so the first request carries 1 and id 0 is never issued; a
        /// reply whose id falls back to 0 matches no callback.
        /// </summary>
        private static int id = 0;
        private static Dictionary<int, Action<int, string>> mapCallback = new Dictionary<int, Action<int, string>>();


        public static void CheckUserName(string name, Action<int, string> callback)
        {
            JsonData data = new JsonData();
            data["name"] = name;

            InternalRpc.Send(InternalRpc.Type.CheckUserName, data.ToJson(), (errorCode, response) =>
            {
                callback?.Invoke(errorCode, response);
            });
        }

        /// <summary>
        /// Every request goes over the internal channel to the native side, so forceinternal is
        /// always met.
        /// </summary>
        public static void Http(string url, string method, 
            string param, Action<int, string> callback, 
            bool vrCookie = true, bool needSignature = false, bool forceinternal = false)
        {
            JsonData data = new JsonData();
            data["url"] = url;
            data["method"] = method;
            data["param"] = param;
            data["vrCookie"] = vrCookie;
            data["needSignature"] = needSignature;
            
            InternalRpc.Send(InternalRpc.Type.Http, data.ToJson(), (errorCode, response) =>
            {
                // When the response is JSON with a string "message" field, that field alone is
                // passed on; otherwise the raw response is passed on.
                string message;
                try
                {
                    var responseData = JsonMapper.ToObject(response);
                    message = (string)responseData["message"];
                }
                catch (Exception)
                {
                    message = response;
                }
                callback?.Invoke(errorCode, message);
            });
        }

        public static bool Send(Type type, string param, Action<int, string> callback = null)
        {
            bool isSend = false;
            // Type.Http is 3, so for Http this passes only if RpcType's value 3 is also named
            // Http; an undefined value prints as "3" and fails, so both enums must keep the same
            // order. messageSender must also still hold "InternalRpc".
            if ("InternalRpc".ToString() == InternalRpc.messageSender && ((RpcType)type).ToString() == type.ToString())
            {
                isSend = true;

                JsonData data = new JsonData();
                data["id"] = ++id;
                data["type"] = type.ToString();
                data["param"] = param;
                // Tells the native side whether a reply is wanted for this id.
                data["callback"] = (callback != null);

                if (callback != null)
                {
                    // This is an indexer write, so a reused id replaces the old callback instead
                    // of throwing.
                    mapCallback[id] = callback;
                }

                MessageDispatcher.SendMessageData(messageSender, data.ToJson(), 0.1f);
            }
            else
            {
                // On this path the callback runs at once with -1 and an empty string, before the
                // error is logged, and Send returns false.
                callback?.Invoke(-1, string.Empty);
                LoggerUtils.LogError(System.String.Concat("Send Error type:", type.ToString(), " param:", param), "InternalRpc");
            }

            return isSend;
        }

        public static void OnRpcCallback(string message)
        {
            if (string.IsNullOrEmpty(message) || "RpcCallback".ToString() != InternalRpc.messageListener)
                return;

            JsonData data = JsonMapper.ToObject(message);
            int id = data.GetValue("id", 0);
            int errorCode = data.GetValue("errorCode", 0);
            string param = data.GetValue("param", string.Empty);
            // With reserve set, the callback stays registered so later replies with the same id
            // reach it again.
            bool reserve = data.GetValue("reserve", false);

            if (mapCallback.ContainsKey(id))
            {
                // Unknown ids, including replies to requests sent without a callback, are dropped
                // without logging.
                mapCallback[id]?.Invoke(errorCode, param);
                if (!reserve)
                    mapCallback.Remove(id);
            }
        }

        public static void ProcRpcCallback(string type, object data)
        {
            // Messages of other types are ignored; for the listener type, data must be a string or
            // the cast throws.
            if(type == InternalRpc.messageListener)
            {
                OnRpcCallback((string)data);
            }
        }
    }
}
