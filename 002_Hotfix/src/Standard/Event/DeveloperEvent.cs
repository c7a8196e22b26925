/*
 * Bridges seven dispatcher message types to platform services: data-analysis reporting, raw HTTP
 * calls, opening web pages, text-to-speech, speech recognition, the gift center page, and a reply
 * carrying the current space parameters. One lazily created instance owns the handlers, which
 * RegisterListener adds and UnRegisterListener removes. Handlers that produce results pass them to
 * the message's response callback with 0 on success and -1 on failure. Web and gift-center
 * requests go either to the Flutter side as a JSON message or to the in-app web view, depending on
 * the platform and the Flutter flag.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.AIChat.Protocol;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.VR;
using Baidu.VR.Zion;
using com.ootii.Messages;
using UnityEngine;
using Internal = Baidu.VR.Zion.Internal;
using Global = Baidu.VR.Zion.Global;

namespace Hotfix.Standard.Event
{
    public class DeveloperEvent
    {
        /// <summary>
        /// Kept once created, so the same delegate targets can be removed later.
        /// </summary>
        private static DeveloperEvent instance;

        public static void RegisterListener()
        {
            if (instance == null)
                instance = new DeveloperEvent();

            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            // Does nothing when RegisterListener was never called.
            instance?.RemoveListener();
        }

        private void AddListener()
        {
            MessageDispatcher.AddListener(Internal.Message.Type.GotoGiftCenter.ToString(), OnGotoGiftCenter, true);
            MessageDispatcher.AddListener(Internal.Message.Type.PullSpaceInfo.ToString(), OnPullSpaceInfo, true);
            MessageDispatcher.AddListener(Global.Message.Type.ASR.ToString(), OnASR, true);
            MessageDispatcher.AddListener(Global.Message.Type.TTS.ToString(), OnTTS, true);
            MessageDispatcher.AddListener(Global.Message.Type.OpenWeb.ToString(), OnOpenWeb, true);
            MessageDispatcher.AddListener(Internal.Message.Type.HTTP.ToString(), OnHTTP, true);
            MessageDispatcher.AddListener(Internal.Message.Type.DataAnalysisUpload.ToString(), OnDataAnalysisUpload, true);

        }

        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener(Internal.Message.Type.GotoGiftCenter.ToString(), OnGotoGiftCenter, true);
            MessageDispatcher.RemoveListener(Internal.Message.Type.PullSpaceInfo.ToString(), OnPullSpaceInfo, true);
            MessageDispatcher.RemoveListener(Global.Message.Type.ASR.ToString(), OnASR, true);
            MessageDispatcher.RemoveListener(Global.Message.Type.TTS.ToString(), OnTTS, true);
            MessageDispatcher.RemoveListener(Global.Message.Type.OpenWeb.ToString(), OnOpenWeb, true);
            MessageDispatcher.RemoveListener(Internal.Message.Type.HTTP.ToString(), OnHTTP, true);
            MessageDispatcher.RemoveListener(Internal.Message.Type.DataAnalysisUpload.ToString(), OnDataAnalysisUpload, true);
        }

        private void OnDataAnalysisUpload(IMessage rMessage)
        {
            // The incoming message type is copied field by field into the report type that
            // _DataAnalysisUpload takes, so a field added to one type has to be copied here as
            // well.
            Internal.Message.DataAnalysisUpload msg1 = (Internal.Message.DataAnalysisUpload)rMessage.Data;
            DataAnalysisUpload msg = new DataAnalysisUpload();
            msg.table = msg1.table;
            msg.delay = msg1.delay;
            msg.hasTimeStamp = msg1.hasTimeStamp;
            msg.hasSpaceId = msg1.hasSpaceId;
            msg.hasSpaceName = msg1.hasSpaceName;
            msg.hasUUID = msg1.hasUUID;
            msg.immediately = msg1.immediately;
            App.Instance.StartCoroutine(Singleton2<Report>.Instance._DataAnalysisUpload(msg));
        }

        private void OnHTTP(IMessage rMessage)
        {
            Internal.Message.HTTP msg = (Internal.Message.HTTP)rMessage.Data;
            // The header dictionary stays empty; this message gives the caller no way to supply
            // headers.
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            LoggerUtils.Log("[Zion] http url:" + msg.url);
            App.Instance.StartCoroutine(RestApiManager._http(msg.url, msg.method, msg.param,
            requestHeaders,
            (responseCode,headers,message)=>{
                LoggerUtils.Log("[Zion] http Response:" + message);
                // Success always reports 0 with the raw body, whatever the HTTP response code was.
                msg.response?.Invoke(0, message);
            },
            (responseCode, error)=>{
                LoggerUtils.LogError("[Zion] http Response Error:" + error);
                msg.response?.Invoke(-1, error);
            }));
        }

        private void OnOpenWeb(IMessage rMessage)
        {
            global::Baidu.VR.Zion.Global.Message.OpenWeb msg = (global::Baidu.VR.Zion.Global.Message.OpenWeb)rMessage.Data;
            // Mobile platforms go to Flutter or the in-app web view, desktop opens the system
            // browser, and any other platform does nothing.
            if(DllMain.curPlatform == PlatformPath.IOS || DllMain.curPlatform == PlatformPath.ANDROID)
            {
                bool flutter = Singleton<GlobalData>.Instance.Flutter;
                if(flutter)
                {
                    // bool.ToString gives True or False, so ToLower turns the values into JSON
                    // literals; the URL is inserted between quotes as given.
                    string jsonObj = "{\"mtd\":\"entryWeb\",\"args\":{\"url\":\"" + msg.url + "\",\"hor\":" + msg.hor.ToString().ToLower()+ ",\"lite\":" + msg.lite.ToString().ToLower() + "}}";
                    MessageDispatcher.SendMessageData(Internal.Message.Type.ReceiveJsonFromFlutter.ToString(), jsonObj);
                }
                else
                {
                    // Auth cookies are only set for domains that IsPortalDomain accepts, and they
                    // are set before LoadUrl so they exist when the page is requested.
                    if(!String.IsNullOrEmpty(msg.domain) && IsPortalDomain(msg.domain))
                    {
                        string VrAccountId = "vr-account-id=" + Singleton<GlobalData>.Instance.vr_account_id;
                        string VrToken = "X-baiduvr-auth-token=" + Singleton<GlobalData>.Instance.vr_token;
                        string bduss="BDUSS=" + global::Baidu.Meta.MCK.MetaEntrance.Login.bduss;
                        Singleton2<UniWebViewHandler>.Instance.SetCookie(msg.domain, VrAccountId);
                        Singleton2<UniWebViewHandler>.Instance.SetCookie(msg.domain, VrToken);
                        Singleton2<UniWebViewHandler>.Instance.SetCookie(msg.domain, bduss);
                    }
                    Singleton2<UniWebViewHandler>.Instance.LoadUrl(msg.url);
                    LoggerUtils.Log("[Zion] OnOpenWeb UniWebViewHandler");
                }
            }
            else if(DllMain.curPlatform == PlatformPath.WINDOWS || DllMain.curPlatform == PlatformPath.OSX)
            {
                Application.OpenURL(msg.url);
            }
        }

        private static bool IsPortalDomain(string domain)
        {
            string host = domain.Trim();
            Uri uri;
            if (host.Contains("://") && Uri.TryCreate(host, UriKind.Absolute, out uri))
            {
                host = uri.Host;
            }
            else
            {
                int cut = host.IndexOfAny(new[] { '/', ':' });
                if (cut >= 0)
                    host = host.Substring(0, cut);
            }
            // Leading dots are removed, so .portal.example counts as the domain itself.
            host = host.TrimStart('.').ToLowerInvariant();
            return host == "portal.example" || host.EndsWith(".portal.example");
        }

        private void OnTTS(IMessage rMessage)
        {
            global::Baidu.VR.Zion.Global.Message.TTS msg = (global::Baidu.VR.Zion.Global.Message.TTS)rMessage.Data;
            // Each request gets a new session, which its own result handler stops after the first
            // result.
            ITtsSession session = ServiceManager.Get<IAIChatService>().NewTtsSession();
            session.OnResult += (AIResult<TtsResult> result) => {
                session.Stop();
                if (result.Error != null) {
                    msg.response?.Invoke(-1, null);
                } else {
                    msg.response?.Invoke(0, result.Data.Data);
                }
            };
            // The handler is attached before Start and Tts, so it is already in place for the
            // first result.
            session.Start();
            session.Tts(msg.text, TtsPronouncer.BaiduTTSTakeHerZhongXiao25, 5, 5, 5, TtsFormat.PCM16K);
        }

        private void OnASR(IMessage rMessage)
        {
            global::Baidu.VR.Zion.Global.Message.ASR msg = (global::Baidu.VR.Zion.Global.Message.ASR)rMessage.Data;
            // Invalid Base64 throws here, before any session exists, and no response is sent.
            byte[] audio = Convert.FromBase64String(msg.audio);
            IAsrStandardSession session = ServiceManager.Get<IAIChatService>().NewAsrStandardSession();
            session.OnResult += (AIResult<AsrResult> result) => {
                session.Stop();
                if (result.Error != null) {
                    msg.response?.Invoke(-1, null);
                } else {
                    // On success the recognised result is passed on; on error the data argument is
                    // null.
                    msg.response?.Invoke(0, result.Data.Result);
                }
            };
            session.Start();
            session.Asr(audio, audio.Length);
        }

        private void OnGotoGiftCenter(IMessage rMessage)
        {
            // Unlike OnOpenWeb, this checks the Flutter flag first. With Flutter the request is
            // forwarded on every platform, and without it only iOS and Android open the page.
            bool flutter = Singleton<GlobalData>.Instance.Flutter;
            if(flutter)
            {
                string jsonObj = "{\"mtd\":\"entryGiftCenter\"}";
                MessageDispatcher.SendMessageData(Internal.Message.Type.ReceiveJsonFromFlutter.ToString(), jsonObj);
            }
            else
            {
                if(DllMain.curPlatform == PlatformPath.IOS || DllMain.curPlatform == PlatformPath.ANDROID)
                {
                    string VrAccountId = "vr-account-id=" + Singleton<GlobalData>.Instance.vr_account_id;
                    string VrToken = "X-baiduvr-auth-token=" + Singleton<GlobalData>.Instance.vr_token;
                    // Only the account id and token cookies are set here, on the fixed business
                    // domain, before the gift center URL loads.
                    Singleton2<UniWebViewHandler>.Instance.SetCookie(HttpProtocol.CUSTOM_BUSINESS_DOMAIN, VrAccountId);
                    Singleton2<UniWebViewHandler>.Instance.SetCookie(HttpProtocol.CUSTOM_BUSINESS_DOMAIN, VrToken);
                    Singleton2<UniWebViewHandler>.Instance.LoadUrl(HttpProtocol.GIFT_CENTER_URL);
                    LoggerUtils.Log("[Zion] OnGotoGiftCenter UniWebViewHandler");
                }
            }
        }

        private void OnPullSpaceInfo(IMessage rMessage)
        {
            // The incoming message data is ignored; the reply goes out as a separate PushSpaceInfo
            // message carrying the current space init parameters.
            var spaceInitParams = Singleton2<NetworkManager>.Instance.CurrentSpaceInitParams;
            MessageDispatcher.SendMessageData("PushSpaceInfo", spaceInitParams);
        }
    }
}
