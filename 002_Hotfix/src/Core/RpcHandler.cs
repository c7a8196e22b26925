/*
 * Handles JSON-encoded RPC requests that arrive as MessageDispatcher messages, and sends results
 * back as CoreEvent messages. AddListener has to run before requests arrive, and RemoveListener
 * undoes it. Each request is a JSON object: its "type" string picks a handler, and its "param"
 * usually holds a second JSON string with the arguments. Send and Send2 write errorCode and param
 * back into that same object and reply only when its "callback" flag is true. A DisplayMainUIParts
 * request that arrives before the main UI panel is open is kept in dataAsync and run later by
 * OnMainUIPanelOpened.
 */
namespace Hotfix.Core
{
    using System;
    using System.Collections;
    using Baidu.APPFramework.Native;
    using Baidu.APPFramework.Utility;
    using Baidu.Meta.MCK.UI;
    using Baidu.Meta.MCK.BackPack;
    using Baidu.Meta.MCK.MainUI;
    using Baidu.Meta.MCK.MetaCore;
    using Baidu.Meta.MCK.MetaEntrance;
    using Baidu.VR;
    using Baidu.VR.Cryptography;
    using Baidu.VR.LitJson;
    using Baidu.VR.Zion.Global.Message;
    using Baidu.Vuplex;
    using com.ootii.Messages;
    using Hotfix.Standard;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using Object = UnityEngine.Object;
    using Baidu.Meta.MCK.MetaCore.Message;
    using UIManager = Baidu.Meta.MCK.UI.UIManager;

    public static class RpcHandler
    {
        /// <summary>
        /// Names of the messages this class listens for and replies with. AddListener and
        /// RemoveListener read these fields when they run, so changing one in between leaves the
        /// registration on the old name.
        /// </summary>
        public static string messageListener = "Rpc";
        public static string messageListener2 = "Rpc2";
        public static string messageListenerAny = "RpcAny";
        public static string messageSender = "RpcCallback";
        public static string messageSender2 = "RpcCallback2";
        public static string messageMainUIPanelOpened = "MainUIPanelOpened";

        #region private var

        /// <summary>
        /// Holds at most one pending DisplayMainUIParts request. A second one that arrives before
        /// the panel opens replaces the first.
        /// </summary>
        private static JsonData dataAsync;

        #endregion

        #region http method

        /// <summary>
        /// Used only to choose the method string that OnConferenceHallAction passes to
        /// InternalRpc.Http.
        /// </summary>
        public enum HttpMethod
        {
            POST, GET
        }

        #endregion

        #region Init (专门放注册监听器相关的代码)

        /// <summary>
        /// Registers the four handlers. RemoveListener passes the same names, handlers and flag.
        /// </summary>
        public static void AddListener()
        {
            MessageDispatcher.AddListener(messageMainUIPanelOpened, OnMainUIPanelOpened, true);
            MessageDispatcher.AddListener(messageListener, OnRpcHandler, true);
            MessageDispatcher.AddListener(messageListener2, OnRpcHandler2, true);
            MessageDispatcher.AddListener(messageListenerAny, OnRpcHandlerAny, true);
        }

        public static void RemoveListener()
        {
            MessageDispatcher.RemoveListener(messageMainUIPanelOpened, OnMainUIPanelOpened, true);
            MessageDispatcher.RemoveListener(messageListener, OnRpcHandler, true);
            MessageDispatcher.RemoveListener(messageListener2, OnRpcHandler2, true);
            MessageDispatcher.RemoveListener(messageListenerAny, OnRpcHandlerAny, true);
        }

        #endregion

        #region callback

        /// <summary>
        /// Runs the request that OnRpcHandler stored, once the main UI panel has opened, and clears
        /// the slot after handling it. It returns at once if nothing is pending.
        /// </summary>
        public static void OnMainUIPanelOpened(IMessage rMessage)
        {
            if (dataAsync == null)
                return;
            var type = dataAsync.GetValue("type", string.Empty);
            if (type == Rpc.Type.DisplayMainUIParts.ToString())
            {
                OnDisplayMainUIParts(dataAsync);
                dataAsync = null;
            }
        }

        /// <summary>
        /// Reads rMessage.Data as a JSON string and compares its "type" with the names of the
        /// Rpc.Type members. If "type" is missing it becomes the empty string, which matches no
        /// branch, so the final else replies with errorCode 1.
        /// </summary>
        public static void OnRpcHandler(IMessage rMessage)
        {
            var rpc = (string)rMessage.Data;
            var data = JsonMapper.ToObject(rpc);
            var type = data.GetValue("type", string.Empty);
            if (type == Rpc.Type.ShowRiskTips.ToString())
            {
                OnShowRiskTips(data);
            }
            else if (type == Rpc.Type.GetRiskJson.ToString())
            {
                OnGetRiskJson(data);
            }
            else if (type == Rpc.Type.ReportData.ToString())
            {
                OnReportData(data);
            }
            else if (type == Rpc.Type.Http.ToString())
            {
                OnHttp(data);
            }
            else if (type == Rpc.Type.DisplayMainUIParts.ToString())
            {
                // If the panel is not open yet, the request is stored instead of dropped, and
                // OnMainUIPanelOpened runs it later.
                if (DllMain.mainUIPanelOpened)
                {
                    OnDisplayMainUIParts(data);
                }
                else
                {
                    dataAsync = data;
                }
            }
            else if (type == Rpc.Type.CopyShareLink.ToString())
            {
                OnCopyShareLink(data);
            }
            else if (type == Rpc.Type.OpenSmartProgram.ToString())
            {
                OnOpenSmartProgram(data);
            }
            else if (type == Rpc.Type.OpenXirangStore.ToString())
            {
                OnOpenXirangStore(data);
            }
            else if (type == Rpc.Type.ConferenceHallKick.ToString())
            {
                // The conference-hall branches all go through OnConferenceHallAction. They differ
                // in endpoint, HTTP method and the remaining two arguments.
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallKickUrl, "Kick", HttpMethod.POST, true);
            }
            else if (type == Rpc.Type.ConferenceHallApplyPrivilege.ToString())
            {
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallPrivilegeApplyUrl, "Apply", HttpMethod.POST, false);
            }
            else if (type == Rpc.Type.ConferenceHallEnablePrivilege.ToString())
            {
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallPrivilegeEnableUrl, "Enable", HttpMethod.POST, true);
            }
            else if (type == Rpc.Type.ConferenceHallDisablePrivilege.ToString())
            {
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallPrivilegeDisableUrl, "Disable", HttpMethod.POST, true);
            }
            else if (type == Rpc.Type.ConferenceHallGetMeetingDesc.ToString())
            {
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallMeetingDescUrl, "MeetingDescUrl", HttpMethod.GET, false);
            }
            else if (type == Rpc.Type.ConferenceHallGetPeopleDesc.ToString())
            {
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallMeetingMembersUrl, "MeetingMembersUrl", HttpMethod.GET, false);
            }
            else if (type == Rpc.Type.ConferenceHallQuerrySelf.ToString())
            {
                OnConferenceHallAction(data, HotfixHttpProtocol.ConferenceHallQuerrySelfUrl, "QuerrySelfUrl", HttpMethod.GET, true);
            }
            else if (type == Rpc.Type.GetAvatarImage.ToString())
            {                
                // param can arrive as a JSON-encoded string, so it is serialized, stripped of
                // backslashes and outer quotes, and parsed again. For example, the string value
                // {\"zionId\":5} becomes {"zionId":5}, giving userId 5.
                var param = data.GetValue("param");
                string temp = JsonMapper.ToJson(param).Replace("\\", "").Trim('"');
                int userId = JsonMapper.ToObject(temp).GetValue("zionId", 0);
                // If zionId is missing, userId is 0 and the request is sent with user_id=0.
                OnConferenceHallAction(data, string.Format("{0}?user_id={1}", HotfixHttpProtocol.GET_AVATAR_HEADS, userId), "GetAvatarIcon", HttpMethod.GET, true);
            }
            else if (type == Rpc.Type.OperateStatusBar.ToString())
            {
                // OperateStatusBar only logs the request at error level and sends no reply.
                LoggerUtils.LogError(JsonMapper.ToJson(data));
            }
            else if (type == Rpc.Type.OpenCommonTipsWindow.ToString())
            {
                OnOpenCommonTipsWindow(data);
            }
            else if (type == Rpc.Type.PlayAudio.ToString())
            {
                OnPlayAudio(data);
            }
            else if (type == Rpc.Type.GetPropNum.ToString())
            {
                OnGetPropNum(data);
            }
            else
            {
                // An unknown type is logged and answered with errorCode 1, if the caller asked for
                // a callback.
                LoggerUtils.LogError(JsonMapper.ToJson(data));
                Send(data, 1, "Rpc Type Not Found");
            }
        }

        /// <summary>
        /// The Rpc2 message data is an Args2 whose arg1 holds the JSON request. Only the three
        /// window-opening types are handled here, and any other type is ignored without a reply.
        /// </summary>
        public static void OnRpcHandler2(IMessage rMessage)
        {
            Args2 args = (Args2)rMessage.Data;
            var rpc = (string)args.arg1;
            object arg2 = args.arg2;
            var data = JsonMapper.ToObject(rpc);
            var type = data.GetValue("type", string.Empty);
            if (type == Rpc.Type.OpenCommonRemindWindow.ToString())
            {
                OnOpenCommonRemindWindow(data);
            }
            else if (type == Rpc.Type.OpenCommonWebviewWindow.ToString())
            {
                OnOpenCommonWebviewWindow(data);
            }
            else if (type == Rpc.Type.OpenCustomTipsWindow.ToString())
            {
                OpenCustomTipsWindow(data);
            }
        }

        /// <summary>
        /// Does the same routing as OnRpcHandler2, but the request string is taken out by
        /// ParseMessageAny.
        /// </summary>
        public static void OnRpcHandlerAny(IMessage rMessage)
        {
            ParseMessageAny(rMessage, out int paramCnt, out string rpc);
            var data = JsonMapper.ToObject(rpc);
            var type = data.GetValue("type", string.Empty);
            if (type == Rpc.Type.OpenCommonRemindWindow.ToString())
            {
                OnOpenCommonRemindWindow(data);
            }
            else if (type == Rpc.Type.OpenCommonWebviewWindow.ToString())
            {
                OnOpenCommonWebviewWindow(data);
            }
            else if (type == Rpc.Type.OpenCustomTipsWindow.ToString())
            {
                OpenCustomTipsWindow(data);
            }
        }

        /// <summary>
        /// The message data is an Args2. Its arg1 is an argument count, and its arg2 is the
        /// matching Args1 to Args8 container, whose first argument is the JSON request. For
        /// example, paramCnt 3 casts arg2 to Args3 and reads its arg1. A count outside 1 to 8
        /// yields an empty rpc string.
        /// </summary>
        private static void ParseMessageAny(IMessage rmsg, out int paramCnt, out string rpc)
        {
            var argsAny = (Args2)rmsg.Data;
            paramCnt = (int)argsAny.arg1;
            switch (paramCnt)
            {
                case 1:
                    rpc = (string)((Args1)argsAny.arg2).arg1;
                    break;
                case 2:
                    rpc = (string)((Args2)argsAny.arg2).arg1;
                    break;
                case 3:
                    rpc = (string)((Args3)argsAny.arg2).arg1;
                    break;
                case 4:
                    rpc = (string)((Args4)argsAny.arg2).arg1;
                    break;
                case 5:
                    rpc = (string)((Args5)argsAny.arg2).arg1;
                    break;
                case 6:
                    rpc = (string)((Args6)argsAny.arg2).arg1;
                    break;
                case 7:
                    rpc = (string)((Args7)argsAny.arg2).arg1;
                    break;
                case 8:
                    rpc = (string)((Args8)argsAny.arg2).arg1;
                    break;
                default:
                    rpc = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Loads the consent prompt prefab asynchronously, then creates and opens it. Each button
        /// closes and destroys the window, then replies "agree" or "disagree". When a local player
        /// exists, the choice is stored in PlayerPrefs as 1 or 0, under the MD5 of
        /// "networkId_spaceId" (for example, network id 42 in space 7 gives the key MD5 of "42_7").
        /// OnGetRiskJson reads that key later.
        /// </summary>
        private static void OnShowRiskTips(JsonData data)
        {
            string path = AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab");
            AsyncOperationHandle<GameObject> addressLoader = InternalAddressable.LoadAssetAsync<GameObject>(path);
            addressLoader.Completed += (obj) =>
            {
                GameObject go = GameObject.Instantiate(obj.Result);
                CommonRemindWindow remindWindow = go.GetComponent<CommonRemindWindow>();
                remindWindow.Init(Lang.Instance.FormatString("warm_prompt"),
                    "经您授权同意，希壤平台将会向开发者共享您的以下信息以便其为您提供相应服务："
                    + "\n设备信息、虚拟角色信息，以便开发者向您提供安全风控服务。"
                    + "\n关于开发者如何收集、使用您的个人信息，建议您参考开发者的相关服务协议及隐私政策。",
                    RemindWindowType.TextWithTwoButtons,
                    Lang.Instance.FormatString("disagree"),
                    Lang.Instance.FormatString("agree_continue"),
                RemindWindowColor.Blue);
                UIManager.Instance.Open(go);
                remindWindow.onConfirmClick.AddListener(() =>
                {
                    UIManager.Instance.Close(go);
                    Object.Destroy(go);
                    if(GlobalData.Instance.Me != null)
                    {
                        ulong id = GlobalData.Instance.Me.NetworkId;
                        PlayerPrefs.SetInt(MD5.Sum(id.ToString() + "_" + DllMain.curSpaceId.ToString()), 1);
                    }
                    Send(data, 0, "agree");
                });

                remindWindow.onCancelClick.AddListener(() =>
                {
                    UIManager.Instance.Close(go);
                    Object.Destroy(go);
                    if (GlobalData.Instance.Me != null)
                    {
                        ulong id = GlobalData.Instance.Me.NetworkId;
                        PlayerPrefs.SetInt(MD5.Sum(id.ToString() + "_" + DllMain.curSpaceId.ToString()), 0);
                    }
                    Send(data, 0, "disagree");
                });
            };
        }

        /// <summary>
        /// Replies -1 with an empty param when there is no local player. It also does so when the
        /// stored consent flag is 0 (never set, or declined) and curSpace does not contain
        /// "Five_Floor". Otherwise it passes on the error code and payload from InternalRpc.
        /// </summary>
        private static void OnGetRiskJson(JsonData data)
        {
            if (GlobalData.Instance.Me == null)
            {
                Send(data, -1, "");
            }
            else
            {
                ulong id = GlobalData.Instance.Me.NetworkId;
                int isFirst = PlayerPrefs.GetInt(MD5.Sum(id.ToString() + "_" + DllMain.curSpaceId.ToString()), 0);
                if (isFirst == 0 && DllMain.curSpace.IndexOf("Five_Floor") == -1)
                {
                    Send(data, -1, "");
                }
                else
                InternalRpc.Send(InternalRpc.Type.GetRiskJson, "", (errorCode, param) =>
                {
                    Send(data, errorCode, param);
                });
            }
        }

        /// <summary>
        /// Builds a string table from param.table and adds time, space id, space name and UUID
        /// under fixed keys. It then uploads the table under the given source, or 1094142 when
        /// source is missing. No reply is ever sent, and an empty param does nothing.
        /// </summary>
        private static void OnReportData(JsonData data)
        {
            Hashtable reportTable = new Hashtable();
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                int sourceId = jsonData.GetValue("source", -1);
                if (sourceId == -1)
                    sourceId = 1094142;
                if (jsonData.TryGetValue("table", out JsonData tableJsonData)
                    && tableJsonData.Count > 0)
                {
                    foreach (var key in tableJsonData.Keys)
                    {
                        // Each table value must be a JSON string for this cast. Hashtable.Add
                        // throws on a duplicate key, and the fixed keys 999999 to 999997 are added
                        // next outside any try, so table keys must not reuse them.
                        reportTable.Add(key, (string)tableJsonData[key]);
                    }
                }

                reportTable.Add("999999", CommonInfo.currentTime.ToString());
                reportTable.Add("999998", CommonInfo.currentSpaceId.ToString());
                reportTable.Add("999997", CommonInfo.currentSpace.name);
                // 添加UUID
                try
                {
                    // Failures while reading the UUID or uploading are caught and discarded, so
                    // the report is simply not sent.
                    reportTable.Add("999996", DataAnalysis.Get().UUID);
                }catch(Exception)
                {

                }
                try
                {
                    DataAnalysis.Get().UploadImmediatelyEx(reportTable, sourceId, true);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// param is itself a JSON string holding url, method, a body under its own "param", and
        /// vrCookie. The HTTP error code and response body go back through Send. An empty param
        /// sends no request and no reply.
        /// </summary>
        private static void OnHttp(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string url = jsonData.GetValue("url", string.Empty);
                string method = jsonData.GetValue("method", string.Empty);
                string message= jsonData.GetValue("param", string.Empty);
                bool vrCookie = jsonData.GetValue("vrCookie", false);
                InternalRpc.Http(url, method, message, (errorCode, response) =>
                {
                    Send(data, errorCode, response);
                }, vrCookie);
            }
        }

        /// <summary>
        /// The param string is passed on as is, without parsing.
        /// </summary>
        private static void OnDisplayMainUIParts(JsonData data)
        {
            MainUI.Instance.DisplayMainUIParts(data.GetValue("param", string.Empty));
        }

        /// <summary>
        /// Registers a share record over HTTP, replies with the share URL, and copies it to the
        /// clipboard unless copyToClipboard is false. zoneId 0 and an expired_peroid of 0 or less
        /// are left out of the body, so tn "abc" in space 7 sends channel_id "abc", space_id "7"
        /// and the appeal number. A non-zero error code, or a response without "data", gives no
        /// reply.
        /// </summary>
        private static void OnCopyShareLink(JsonData  data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string tn = jsonData.GetValue("tn", "");
                long zoneId = jsonData.GetValue("zoneId", (long)0);
                bool copyToClipboard = jsonData.GetValue("copyToClipboard", true);
                int expiredPeroid = jsonData.GetValue("expired_peroid", 0);
                ulong spaceId = DllMain.curSpaceId;
                long appealNo = 0;
                GlobalData.Instance.Me.GetNAppealNO(out appealNo);
                JsonData json = new JsonData();
                json["channel_id"] = tn;
                json["appeal_no"] = appealNo.ToString();
                json["space_id"] = spaceId.ToString();
                if (zoneId != 0)
                {
                    json["copy_id"] = zoneId.ToString();
                }
                if(expiredPeroid > 0)
                {
                    json["expired_peroid"] = expiredPeroid;
                }

                InternalRpc.Http(HotfixHttpProtocol.AddShareInfo(), "POST", json.ToJson(), (errorCode, message) =>
                {
                    if (errorCode == 0)
                    {
                        JsonData jsonData = JsonMapper.ToObject(message);
                        if (jsonData.TryGetValue("data", out JsonData dataJsonData))
                        {
                            string shareKey = dataJsonData.GetValue("space_key", "");
                            // For example, space_key "k1" yields SpaceShareLink followed by
                            // "?shareKey=k1". A missing space_key leaves the key empty.
                            string shareURL = string.Format("{0}?shareKey={1}", HotfixHttpProtocol.SpaceShareLink, shareKey);
                            if (copyToClipboard)
                                Singleton2<DeviceInterface>.Instance.CopyTextToClipboard(shareURL);
                            Send(data, 0, shareURL);
                        }
                    }
                }, true);
            }
        }

        private static void OnOpenSmartProgram(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string key = jsonData.GetValue("key", string.Empty);
                JsonData jsonData1 = new JsonData();
                jsonData1["mtd"] = "openSwan";
                JsonData jsonData2 = new JsonData();
                jsonData2["url"] = string.Format("xirang://swan/{0}", key);
                jsonData1["args"] = jsonData2;
                MessageDispatcher.SendMessageData("PostMsgToFlutter", jsonData1.ToJson());
            }
        }

        /// <summary>
        /// On Android it calls Rpc.OpenSmartProgram with a key chosen by the run environment. On
        /// iOS it posts a prepared Flutter message. On any other platform it does nothing.
        /// </summary>
        private static void OnOpenXirangStore(JsonData data)
        {
            if (DllMain.curPlatform == PlatformPath.ANDROID)
            {
                if (Singleton2<MetaEntrance>.Instance.environment == Baidu.Meta.MCK.Environment.Protocol.RunEnvironment.TestOne)
                    Rpc.OpenSmartProgram("YOUR_SMART_PROGRAM_KEY_DEV");
                else
                    Rpc.OpenSmartProgram("YOUR_SMART_PROGRAM_KEY");
            }
            else if (DllMain.curPlatform == PlatformPath.IOS)
            {
                MessageDispatcher.SendMessageData("PostMsgToFlutter",
                    DllMain.flutterGotoWebNftStore);
            }
        }

        /// <summary>
        /// The window type is the integer "type" field cast to RemindWindowType, or 0 when that
        /// field is missing. The texts default to empty strings.
        /// </summary>
        private static void OnOpenCommonRemindWindow(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string title = jsonData.GetValue("title", "");
                string content = jsonData.GetValue("content", "");
                string confirmTxt = jsonData.GetValue("confirmTxt", "");
                string cancelTxt = jsonData.GetValue("cancelTxt", "");
                RemindWindowType type = (RemindWindowType)jsonData.GetValue("type", 0);
                string path = AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab");
                AsyncOperationHandle<GameObject> addressLoader = InternalAddressable.LoadAssetAsync<GameObject>(path);
                addressLoader.Completed += (obj) =>
                {
                    GameObject go = GameObject.Instantiate(obj.Result);
                    CommonRemindWindow remindWindow = go.GetComponent<CommonRemindWindow>();
                    remindWindow.Init(title,
                        content,
                        type,
                        cancelTxt,
                        confirmTxt,
                        RemindWindowColor.Blue);
                    UIManager.Instance.Open(go);
                    // reserve is true only on the "open" reply, which also carries the window
                    // GameObject. Send2 serializes data at the moment of the call, so resetting
                    // reserve here makes the later confirm or cancel replies go out with reserve
                    // false and a null object.
                    data["reserve"] = true;
                    Send2(data, 0, "open", go);
                    data["reserve"] = false;
                    remindWindow.onConfirmClick.AddListener(() =>
                    {
                        // The reply goes out before the window is closed and destroyed. Send2
                        // overwrites errorCode and param on the same shared data each time.
                        Send2(data, 0, "confirm", null);
                        UIManager.Instance.Close(go);
                        Object.Destroy(go);
                    });

                    remindWindow.onCancelClick.AddListener(() =>
                    {
                        Send2(data, 0, "cancel", null);
                        UIManager.Instance.Close(go);
                        Object.Destroy(go);
                    });
                };
    
            }
        }

        /// <summary>
        /// InstantiateAsync creates the webview instance directly. It uses the same reserve pattern
        /// as the remind window, and the "close" reply is sent before the view is torn down.
        /// </summary>
        private static void OnOpenCommonWebviewWindow(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string url = jsonData.GetValue("url", "");
                string path = AssetsCenter.Instance.GetAssetsPath("UI/ProtocolWebView.prefab");
                AsyncOperationHandle<GameObject> addressLoader = InternalAddressable.InstantiateAsync(path, null, false, true);
                addressLoader.Completed += (obj) =>
                {
                    GameObject go = obj.Result;
                    CommonWebView webView = go.GetComponent<CommonWebView>();
                    webView.LoadUrl(url);
                    UIManager.Instance.Open(go);
                    data["reserve"] = true;
                    Send2(data, 0, "open", go);
                    data["reserve"] = false;
                    webView.closeClickEvent += () =>
                    {
                        Send2(data, 0, "close", null);
                        UIManager.Instance.Close(go);
                        Object.Destroy(go);
                    };
                };
            }
        }

        /// <summary>
        /// Shows a text tip and sends no reply.
        /// </summary>
        private static void OnOpenCommonTipsWindow(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string text = jsonData.GetValue("text", "");
                Baidu.Meta.MCK.UI.Utils.ShowTips(text);
            }
        }

        /// <summary>
        /// The "show" reply carries whatever object ShowCustomTips hands to its callback.
        /// autoDestroy defaults to false.
        /// </summary>
        private static void OpenCustomTipsWindow(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string prefab = jsonData.GetValue("prefab", "");
                bool autoDestroy = jsonData.GetValue("autoDestroy", false);

                TipsManager.Instance.ShowCustomTips(prefab, autoDestroy, (obj) =>
                {
                    Send2(data, 0, "show", obj);
                });
            }
        }
        
        /// <summary>
        /// Replies "complete" when the effect's completion callback runs.
        /// </summary>
        private static void OnPlayAudio(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                string audio = jsonData.GetValue("audio", "");
                AudioEffectPlayer.Instance.PlayEffect(audio, () => { Send(data, 0, "complete"); });
            }
        }

        /// <summary>
        /// propId is read as a long and cast to ulong, so a missing id becomes 0 and a negative one
        /// wraps to a large value. The reply param is a JSON string such as {"num":3}.
        /// </summary>
        private static void OnGetPropNum(JsonData data)
        {
            string param = data.GetValue("param", string.Empty);
            if (!string.IsNullOrEmpty(param))
            {
                JsonData jsonData = JsonMapper.ToObject(param);
                ulong id = (ulong)jsonData.GetValue("propId", (long)0);
                long num = (long)BackpackDataManager.Instance.GetItemNum(id);
                JsonData outputData = new JsonData();
                outputData["num"] = num;
                Send(data, 0, outputData.ToJson());
            }
        }

        /// <summary>
        /// Sets both role_id and zion_id on the request object to the player's appeal number, so
        /// they also appear in the reply that Send serializes. Only the request's "param" string
        /// goes out as the HTTP body. The last argument to InternalRpc.Http is the same flag that
        /// OnHttp fills from vrCookie.
        /// </summary>
        private static void OnConferenceHallAction(JsonData data, string url, string TAG = "OnConferenceHallAction", HttpMethod httpMethod = HttpMethod.POST, bool needRoleId = false)
        {
            var method = httpMethod == HttpMethod.POST ? "POST" : "GET";
            long appealNoLong = 0;
            bool result = GlobalData.Instance.Me.GetNAppealNO(out appealNoLong);
            data["role_id"] = data["zion_id"] = appealNoLong.ToString();

            InternalRpc.Http(url, method, data.GetValue("param", ""), (errorCode, message) =>
            {
                Send(data, errorCode, message);
            }, true);
        }

        /// <summary>
        /// Replies only when the request's "callback" is true. It overwrites errorCode and param on
        /// the caller's own JsonData and posts the whole object as JSON, with type RpcCallback, and
        /// passes 0.1f to SendMessageData. For example, {"type":"Http","callback":true} with
        /// errorCode 0 and "ok" goes out with errorCode 0 and param "ok" added.
        /// </summary>
        public static void Send(JsonData data, int errorCode, string param)
        {
            bool callback = data.GetValue("callback", false);
            if (!callback)
                return;
            data["errorCode"] = errorCode;
            data["param"] = param;
            CoreEvent msg = new CoreEvent();
            msg.type = messageSender;
            msg.data = data.ToJson();
            MessageDispatcher.SendMessageData(Baidu.VR.Zion.Global.Message.Type.CoreEvent.ToString(), msg, 0.1f);
        }

        /// <summary>
        /// Works like Send, but the CoreEvent data is an Args2 holding the JSON in arg1 and a Unity
        /// object in arg2, and the type is RpcCallback2.
        /// </summary>
        public static void Send2(JsonData data, int errorCode, string param, object obj)
        {
            bool callback = data.GetValue("callback", false);
            if (!callback)
                return;
            data["errorCode"] = errorCode;
            data["param"] = param;
            Args2 args2 = new Args2()
            {
                arg1 = data.ToJson(),
                arg2 = obj
            };
            CoreEvent msg = new CoreEvent();
            msg.type = messageSender2;
            msg.data = args2;
            MessageDispatcher.SendMessageData(Baidu.VR.Zion.Global.Message.Type.CoreEvent.ToString(), msg, 0.1f);
        }

        #endregion
    }
}
