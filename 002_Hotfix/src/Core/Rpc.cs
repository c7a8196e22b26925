/*
 * Sends typed requests as JSON through the ootii MessageDispatcher and routes replies back to the
 * matching callbacks by request id. Send posts a string payload under messageSender, while Send2
 * wraps the JSON and an extra object in Args2 and posts it under messageSender2. Both take their
 * ids from one shared counter and keep callbacks in separate maps. ProcRpcCallback sorts incoming
 * messages by listener name and passes them to OnRpcCallback or OnRpcCallback2, which look up the
 * id and invoke the stored callback.
 */
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Core
{
    public static partial class Rpc
    {
        /// <summary>
        /// These names are used to post requests and to recognize replies, and ProcRpcCallback
        /// compares the incoming type against the two listener names.
        /// </summary>
        public static string messageSender = "Rpc";
        public static string messageSender2 = "Rpc2";
        public static string messageListener = "RpcCallback";
        public static string messageListener2 = "RpcCallback2";

        /// <summary>
        /// Send and Send2 share this counter and increment it before use, so the first request gets
        /// id 1 and both maps draw ids from one sequence; a reply that has no id reads as 0 and
        /// matches nothing.
        /// </summary>
        static int id = 0;
        static Dictionary<int, Action<int, string>> mapCallback = new();
        static Dictionary<int, Action<int, string, object>> mapCallback2 = new();

        /// <summary>
        /// Members are sent by name through ToString, not by number, so renaming a member changes
        /// the string the receiver sees.
        /// </summary>
        public enum Type
        {
            ShowRiskTips = 0,
            GetRiskJson,
            ReportData,
            Http,
            DisplayMainUIParts,
            CopyShareLink,
            OpenSmartProgram,
            OpenXirangStore,
            OpenCommonRemindWindow,
            OpenCommonWebviewWindow,
            OpenCommonTipsWindow,
            OpenCustomTipsWindow,
            PlayAudio,
            ConferenceHallKick,
            ConferenceHallApplyPrivilege,
            ConferenceHallDisablePrivilege,
            ConferenceHallEnablePrivilege,
            ConferenceHallGetMeetingDesc,
            ConferenceHallGetPeopleDesc,
            ConferenceHallQuerrySelf,
            OperateStatusBar,
            GetAvatarImage,
            GetPropNum,
            Unknow,
        }

        public static bool Send(Type type, string param, Action<int, string> callback)
        {
            bool result = true;
            JsonData data = new JsonData();
            data["id"] = ++id;
            data["type"] = type.ToString();
            data["param"] = param;
            // This flag tells the receiver whether a reply is expected; with a null callback
            // nothing is registered, and any reply that arrives is dropped.
            data["callback"] = callback != null;
            if (callback != null)
            {
                mapCallback[id] = callback;
            }
            MessageDispatcher.SendMessageData(messageSender, data.ToJson(), 0.1f);
            // result is never changed, so callers always get true; it says nothing about delivery.
            return result;
        }

        public static bool Send2(Type type, JsonData param, object obj, Action<int, string, object> callback)
        {
            bool result = true;
            JsonData data = new JsonData();
            data["id"] = ++id;
            data["type"] = type.ToString();
            data["param"] = param;
            data["callback"] = callback != null;
            if (callback != null)
            {
                mapCallback2[id] = callback;
            }

            // Args2 carries the JSON text in arg1 and obj in arg2, so the object travels beside
            // the JSON rather than inside it.
            Baidu.VR.Zion.Global.Message.Args2 args = new Baidu.VR.Zion.Global.Message.Args2()
            {
                arg1 = data.ToJson(),
                arg2 = obj
            };
            MessageDispatcher.SendMessageData(messageSender2, args, 0.1f);
            return result;
        }


        public static void OnRpcCallback(string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            JsonData jsData = JsonMapper.ToObject(message);
            int id = jsData.GetValue("id", 0);
            int errorCode = jsData.GetValue("errorCode", 0);
            string param = jsData.GetValue("param", string.Empty);
            // When reserve is true the callback stays registered, so one request can receive
            // several replies; otherwise the entry is removed after its first reply.
            bool reserve = jsData.GetValue("reserve", false);
            // Unknown or already removed ids are ignored without any error.
            if (mapCallback.ContainsKey(id))
            {
                mapCallback[id]?.Invoke(errorCode, param);
                if (!reserve)
                    mapCallback.Remove(id);
            }
        }

        public static void OnRpcCallback2(Baidu.VR.Zion.Global.Message.Args2 args)
        {
            string message = (string)args.arg1;
            if (string.IsNullOrEmpty(message)) return;
            JsonData jsData = JsonMapper.ToObject(message);
            int id = jsData.GetValue("id", 0);
            int errorCode = jsData.GetValue("errorCode", 0);
            string param = jsData.GetValue("param", string.Empty);
            bool reserve = jsData.GetValue("reserve", false);
            if (mapCallback2.ContainsKey(id))
            {
                // The reply's arg2 is handed to the callback, and this is how the window methods
                // receive a GameObject.
                mapCallback2[id]?.Invoke(errorCode, param, args.arg2);
                if (!reserve)
                    mapCallback2.Remove(id);
            }
        }

        public static void ProcRpcCallback(string type, object data)
        {
            // Messages under any other name are ignored, and a data value of the wrong type makes
            // the cast throw InvalidCastException.
            if (type == messageListener)
            {
                OnRpcCallback((string)data);
            }
            else if (type == messageListener2)
            {
                OnRpcCallback2((Baidu.VR.Zion.Global.Message.Args2)data);
            }
        }
    }
}
