/*
 * Builds the JSON payload for each kind of request and hands it to Send or Send2. Requests that
 * need a Unity object back, such as windows, go through Send2 and turn reply messages like open,
 * confirm, cancel, close or show into separate Action callbacks. The others use Send, either with
 * a string reply or with no callback at all. Most payloads call SetJsonType(JsonType.Object)
 * first, so they serialize as a JSON object even when no keys are set.
 */
using System;
using UnityEngine;

using Baidu.VR.LitJson;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;

namespace Hotfix.Core
{
    public static partial class Rpc
    {
        public static void Http(string url, string method, string param, Action<int, string> callback, bool vrCookie = false)
        {
            JsonData data = new JsonData();
            data["url"] = url;
            data["method"] = method;
            data["param"] = param;
            data["vrCookie"] = vrCookie;
            // The wrapper lambda is never null, so a callback entry is always registered even when
            // callback is null, and that entry stays in the map until a reply arrives.
            Send(Type.Http, data.ToJson(), (errorCode, response) =>
            {
                callback?.Invoke(errorCode, response);
            });
        }

        public static void DisplayMainUIParts(
            bool PhoneOperationTools = true,
            bool MiniMap = true,
            bool RightBottomTools = true,
            bool RightTopTools = true,
            bool BackToBirthPlaceBtn = true,
            bool LeftTopTools = true,
            bool ToMeeting = true,
            bool ZoneDownload = true,
            bool Task = true,
            bool Store = true)
        {
            JsonData data = new JsonData();
            data["PhoneOperationTools"] = PhoneOperationTools;
            data["MiniMap"] = MiniMap;
            // The key names differ from the parameter names: RightBottomTools goes out as RBottom
            // and BackToBirthPlaceBtn as LBottom, so the receiver must match these keys.
            data["RBottom"] = RightBottomTools;
            data["RTop"] = RightTopTools;
            data["LBottom"] = BackToBirthPlaceBtn;
            data["LTop"] = LeftTopTools;
            data["ToMeeting"] = ToMeeting;
            data["ZoneDownload"] = ZoneDownload;
            data["Task"] = Task;
            data["Store"] = Store;
            // No callback is passed, so the request goes out with callback false and no entry is
            // registered.
            Send(Type.DisplayMainUIParts, data.ToJson(), null);
        }

        public static void CopyShareLink(string tn, long zoneId, Action<int, string> callback, bool copyToClipboard = true, int expired_peroid = 0)
        {
            JsonData data = new JsonData();
            data["tn"] = tn;
            data["zoneId"] = zoneId;
            data["copyToClipboard"] = copyToClipboard;
            data["expired_peroid"] = expired_peroid;

            // The caller's callback is passed straight through, so if it is null no entry is
            // registered.
            Send(Type.CopyShareLink, data.ToJson(), callback);
        }

        public static void OpenSmartProgram(string key)
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["key"] = key;

            Send(Type.OpenSmartProgram, data.ToJson(), null);
        }

        public static void OpenXirangStore()
        {
            JsonData data = new JsonData();
            // With no keys set, the payload serializes as an empty JSON object, {}.
            data.SetJsonType(JsonType.Object);

            Send(Type.OpenXirangStore, data.ToJson(), null);
        }

        public enum RemindWindowType
        {
            NoneChoosen = 0,
            OneChoosen = 1,
            TwoChoosen = 2,
            TwoChoosenWithCheckBox = 3
        }
        public static void OpenCommonRemindWindow(string title, string content, Action<GameObject> onOpen = null, Action onConfirm = null, Action onCancel = null, RemindWindowType type = RemindWindowType.TwoChoosen,
            string confirmTxt = "",
            string cancelTxt = "")
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["title"] = title;
            data["content"] = content;
            // The enum is sent as its integer value; for example, TwoChoosenWithCheckBox becomes
            // 3.
            data["type"] = (int)type;
            data["confirmTxt"] = confirmTxt;
            data["cancelTxt"] = cancelTxt;
            // One callback handles several replies, so the later ones, confirm or cancel after
            // open, only reach it if the earlier replies set reserve. errorCode is not examined.
            Send2(Type.OpenCommonRemindWindow, data.ToJson(), null, (errorCode, message, obj) =>
            {
                // obj is cast to GameObject, so an open reply that carries an object of another
                // type throws.
                if (message == "open") onOpen?.Invoke((GameObject)obj);
                else if (message == "confirm") onConfirm?.Invoke();
                else if (message == "cancel") onCancel?.Invoke();
            });
        }

        public static void OpenCommonWebviewWindow(string url, Action<GameObject> onOpen = null, Action onClose = null)
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["url"] = url;
            Send2(Type.OpenCommonWebviewWindow, data.ToJson(), null, (errorCode, message, obj) =>
            {
                // Only open and close are recognized; any other message is ignored.
                if (message == "open") onOpen?.Invoke((GameObject)obj);
                else if (message == "close") onClose?.Invoke();
            });
        }

        public static void OpenCommonTipsWindow(string text)
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["text"] = text;
            Send(Type.OpenCommonTipsWindow, data.ToJson(), null);
        }

        public static void OpenCustomTipsWindow(string prefab, bool autoDestroy = false, Action<GameObject> onShow = null)
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["prefab"] = prefab;
            data["autoDestroy"] = autoDestroy;

            // Only a show reply is acted on; any other message is ignored.
            Send2(Type.OpenCustomTipsWindow, data.ToJson(), null, (errorCode, message, obj) =>
            {
                if (message == "show") onShow?.Invoke((GameObject)obj);
            });
        }

        public static void PlayAudio(string audio, Action onComplete = null)
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["audio"] = audio;

            // This goes through Send, so the reply carries no object, and only a message equal to
            // complete fires onComplete.
            Send(Type.PlayAudio, data.ToJson(), (errorCode, message) =>
            {
                if (message == "complete") onComplete?.Invoke();
            });
        }
    }
}
