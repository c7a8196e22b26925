/*
 * Keeps the shared account state in GlobalData and the Login fields (bduss, isWebViewLogin) in
 * step with login-service events and dispatcher messages. Init registers the handlers and UnInit
 * removes them, then clears resources. OnGetAccountInfo recomputes the login flag from the
 * service, build type and anonymous mode, broadcasts the result and calls CheckLoginGameServer.
 * CheckLoginGameServer either requests a restart when leaving anonymous mode or runs the REST
 * login, whose token ends up in GlobalData before Login.CheckLoginGameServer runs. Invite-code
 * binding posts a request and reports its outcome through core events.
 */
using Baidu.Meta.MCK.Login;
using Baidu.VR;
using Baidu.Meta.MCK.MetaCore;
using com.ootii.Messages;
using UnityEngine;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore.Message;
using System.Collections.Generic;
using Baidu.Meta.MCK.RestApi.Protocol;
using System;
using Newtonsoft.Json;
using Baidu.VR.LitJson;
using Baidu.Meta.MCK.MetaEntrance;
using EventType = Baidu.Meta.MCK.Login.EventType;
using Args3 = Baidu.VR.Zion.Global.Message.Args3;

namespace Hotfix.Standard
{
    public class AppAccountMgr
    {
        /// <summary>
        /// Only registers the handlers listed in AddListener; UnInit removes the same set.
        /// </summary>
        public static void Init()
        {
            AddListener();
        }

        public static void UnInit()
        {
            // Listeners are removed before ClearAllResources, which only drops bduss when the
            // account is not marked logged in.
            RemoveListener();
            ClearAllResources();
        }

        /// <summary>
        /// Example: with MetaStack off this is true; with MetaStack on it is true only in the
        /// editor with debugAutoLogin. Otherwise CheckLoginGameServer reaches the REST login only
        /// for anonymous logins.
        /// </summary>
        public static bool AllowLoginRestAPI
        {
            get
            {
                if (!Singleton<GlobalData>.Instance.MetaStack) return true;
                if (DllMain.IsEditor && Singleton2<MetaEntrance>.Instance.debugAutoLogin) return true;
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless AccountInfo.isLogin is already set, so callers set that flag first,
        /// as AnonymousLogin does.
        /// </summary>
        private static void CheckLoginGameServer(bool anonymous)
        {
            if (!Singleton<GlobalData>.Instance.AccountInfo.isLogin) return;

            // Read before the assignment further down overwrites it. Example: previous true and
            // anonymous false means a guest became a named account, so a Restart event is sent
            // instead of a REST login.
            bool previousIsAnonymous = GlobalData.Instance.IsAnonymousLogin;
            // Cleared on every call that gets past the isLogin check, so only the guest-to-named
            // transition leaves it true.
            GlobalData.Instance.IsRestartFromAnonymous = false;
            if (previousIsAnonymous && !anonymous)
            {
                GlobalData.Instance.IsAnonymousLogin = false;
                GlobalData.Instance.IsRestartFromAnonymous = true;
                GlobalData.SendCoreEvent(METAAction.Restart.ToString(), "");
                return;
            }

            GlobalData.Instance.IsAnonymousLogin = anonymous;
            if (AllowLoginRestAPI || anonymous)
            {
                ILoginService.Service.VerifyResult.bduss = Login.bduss;
                // On success the account id and token from the service's VerifyResult are stored
                // in GlobalData before Login.CheckLoginGameServer runs. On failure the JSON string
                // is sent back as a LoginFail event, which OnLoginFail handles in its string
                // branch.
                LoginRestAPI.Login(
                    anonymous,
                    () =>
                    {
                        VerifyResult vr = ILoginService.Service.VerifyResult;
                        Singleton<GlobalData>.Instance.vr_account_id = vr.vr_account_id;
                        Singleton<GlobalData>.Instance.vr_token = vr.vr_token;
                        Login.CheckLoginGameServer();
                    },
                    (jstr) => ILoginService.Service.EventCenter.Send(
                                    EventType.LoginFail, 
                                    jstr
                                    )
                );
            }
        }

        #region UsefulMethods
        /// <summary>
        /// The dispatcher calls pass true as the third argument, and RemoveListener mirrors each
        /// with the same key and flag. DevelopCompanyChoosed is used directly as the key, while the
        /// others go through ToString.
        /// </summary>
        public static void AddListener()
        {
            ILoginService.Service.EventCenter.AddLisnter(OnLoginEvent);
            MessageDispatcher.AddListener(METAAction.GetAccountInfo.ToString(), OnGetAccountInfo, true);
            MessageDispatcher.AddListener(METAAction.InviteCodeBind.ToString(), OnInviteCodeBind, true);
            MessageDispatcher.AddListener(METAAction.DevelopCompanyChoosed, OnDevelopCompanyChoosed, true);
        }

        public static void RemoveListener()
        {
            ILoginService.Service.EventCenter.RemoveListener(OnLoginEvent);
            MessageDispatcher.RemoveListener(METAAction.GetAccountInfo.ToString(), OnGetAccountInfo, true);
            MessageDispatcher.RemoveListener(METAAction.InviteCodeBind.ToString(), OnInviteCodeBind, true);
            MessageDispatcher.RemoveListener(METAAction.DevelopCompanyChoosed, OnDevelopCompanyChoosed, true);
        }

        /// <summary>
        /// Event types with no case are ignored. Only LoginFail forwards the data object.
        /// LogoutSucceed goes straight to Login.OnLogout.
        /// </summary>
        public static void OnLoginEvent(EventType eventType, object data)
        {
            switch (eventType)
            {
                case EventType.AnonymousLogin:
                    AnonymousLogin();
                    break;
                case EventType.Logout:
                    Logout();
                    break;
                case EventType.WebviewLoginSucceed:
                    OnWebViewLoginSucceed();
                    break;
                case EventType.WebviewLoginFail:
                    OnWebViewLoginFail();
                    break;
                case EventType.LoginSucceed:
                    OnLoginSucceed();
                    break;
                case EventType.LoginFail:
                    OnLoginFail(data);
                    break;
                case EventType.LogoutSucceed:
                    Login.OnLogout();
                    break;
            }
        }

        /// <summary>
        /// bduss is emptied only when not logged in, so callers clear the login flags first. The
        /// webview flag is reset only on VR builds.
        /// </summary>
        public static void ClearAllResources()
        {
            if (!Singleton<GlobalData>.Instance.AccountInfo.isLogin)
            {
                Login.bduss = "";
            }
            if (DllMain.IsVR)
            {
                Login.isWebViewLogin = false;
            }
        }

        private static string PASS_QRCODE_LOGIN_URL
        {
            get
            {
                return HttpProtocol.VRFE_DOMAIN + "/app/login?redirect=zion%3A%2F%2Funity.login";
            }
        }
        #endregion

        #region 账号登录事件

        /// <summary>
        /// If the service is not logged in, isLogin can still become true through a cloud phone
        /// with a bduss, anonymous mode, editor debugAutoLogin, or a PC with a stored bduss. On
        /// builds that match none of these branches it stays false.
        /// </summary>
        private static void OnGetAccountInfo(IMessage rMessage)
        {
            // 1.UnityLogin:CheckStatus->GetAccountInfo
            // 2.注册一键登录:toggle.onValueChanged->CheckStatus->GetAccountInfo
            // 3.登录过期:
            Singleton<GlobalData>.Instance.AccountInfo.isLogin = ILoginService.Service.IsLogin;
            // Both branches below only run when the service itself reports a login.
            if (Singleton<GlobalData>.Instance.AccountInfo.isLogin)
            {
                //概念版登录数据处理
                if (!Singleton<GlobalData>.Instance.MetaStack)
                {
                    VerifyResult vr = ILoginService.Service.VerifyResult;
                    Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                    Singleton<GlobalData>.Instance.AccountInfo.name = vr.displayName;
                    Singleton<GlobalData>.Instance.AccountInfo.icon = vr.userAvatar;
                    Login.bduss = vr.bduss;
                    // A service login that yields no bduss is treated as logged out, and the name
                    // and icon are blanked.
                    if (string.IsNullOrEmpty(Login.bduss))
                    {
                        Singleton<GlobalData>.Instance.AccountInfo.isLogin = false;
                        Singleton<GlobalData>.Instance.AccountInfo.name = "";
                        Singleton<GlobalData>.Instance.AccountInfo.icon = "";
                        Login.bduss = "";
                    }
                    else
                    {
                        LoggerUtils.Log("[Zion] OnGetAccountInfo isLogin:true name:" + Singleton<GlobalData>.Instance.AccountInfo.name + ",icon:" + Singleton<GlobalData>.Instance.AccountInfo.icon);
                    }
                }
                else
                {
                    // In meta-stack builds the service's display data is not used; the device name
                    // stands in as the account name.
                    Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                    Singleton<GlobalData>.Instance.AccountInfo.name = SystemInfo.deviceName;
                    Singleton<GlobalData>.Instance.AccountInfo.icon = "";
                }
            }
            else
            {
                // A cloud phone keeps a session through a bduss it already holds, even when the
                // service says it is logged out.
                if (Singleton<GlobalData>.Instance.CloudPhone && !string.IsNullOrEmpty(Login.bduss))
                {
                    Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                }
                else if (Singleton<GlobalData>.Instance.IsAnonymousLogin)
                {
                    Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                }
                else
                {
                    if (DllMain.IsEditor)
                    {
                        // The editor login flag follows debugAutoLogin alone.
                        Singleton<GlobalData>.Instance.AccountInfo.isLogin = Singleton2<MetaEntrance>.Instance.debugAutoLogin;
                        Singleton<GlobalData>.Instance.AccountInfo.name = SystemInfo.deviceName;
                        Singleton<GlobalData>.Instance.AccountInfo.icon = "";
                        // Example: if Login.bduss and debugBDUSS are both empty, the device's
                        // unique identifier becomes the bduss; an existing bduss is never
                        // replaced.
                        Login.bduss = !string.IsNullOrEmpty(Login.bduss) ? Login.bduss : string.IsNullOrEmpty(MetaLogic.Instance.debugBDUSS) ? SystemInfo.deviceUniqueIdentifier : MetaLogic.Instance.debugBDUSS;
                    }
                    else if (DllMain.IsPC)
                    {
                        // On PC, a stored bduss alone decides the login state.
                        if (string.IsNullOrEmpty(Login.bduss))
                        {
                            Singleton<GlobalData>.Instance.AccountInfo.isLogin = false;
                            Singleton<GlobalData>.Instance.AccountInfo.name = "";
                            Singleton<GlobalData>.Instance.AccountInfo.icon = "";
                            Login.bduss = "";
                        }
                        else
                        {
                            Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                        }
                    }
                }
            }
            // Broadcast before the game-server check, so listeners get the account info even if
            // that check returns early or triggers a restart.
            GlobalData.SendCoreEvent(METAAction.GetAccountInfo.ToString(), Singleton<GlobalData>.Instance.AccountInfo); //通知其他模块重新加载账户数据
            CheckLoginGameServer(Singleton<GlobalData>.Instance.IsAnonymousLogin);
        }

        /// <summary>
        /// Clears cookies on PC. A guest name made from the current time is given only if no
        /// account is marked logged in. Because anonymous is true, CheckLoginGameServer then skips
        /// the restart branch and always calls the REST login.
        /// </summary>
        private static void AnonymousLogin()
        {
            LoggerUtils.Log("[Zion] OnAnonymousLogin");

            //匿名登录清理上一个账号的cookie防止虚拟资产串号
            if (DllMain.IsPC)
            {
                WebView.ClearWebVewCookie();
            }

            //匿名登录
            if (!Singleton<GlobalData>.Instance.AccountInfo.isLogin)
            {
                Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                Singleton<GlobalData>.Instance.AccountInfo.name = "游客" + Singleton<GlobalData>.Instance.GetCurrentTime().ToString();
            }

            CheckLoginGameServer(true);
        }

        private static void Logout()
        {
            // Both flags are cleared here, so ClearAllResources sees a logged-out state and
            // empties bduss.
            Singleton<GlobalData>.Instance.IsLogin = false;
            Singleton<GlobalData>.Instance.AccountInfo.isLogin = false;

            // Runs after both login flags are cleared so ClearAllResources sees a logged-out state.
            ClearAllResources();

            //重新开始元宇宙,注销和退出账号需要清理cookeie,
            //重启不需要。目前登出给外车用，导致登出的时候重启进入游客模式，需要删除cookie
            if (DllMain.IsEditor || DllMain.IsPC)
            {
                WebView.ClearWebVewCookie();  //注销和退出账号，清理Cookie
                Login.OnLogout();
            }
            else if (DllMain.IsVR)
            {
                Login.OnLogout();
            }
            else
            {
                // On builds that are not editor, PC or VR, Login.OnLogout runs only when MetaStack
                // is set.
                if (GlobalData.Instance.MetaStack) //Android
                {
                    Login.OnLogout();
                }
            }
        }

        /// <summary>
        /// 设置页：升级为主账号（绑定邀请码）
        /// </summary>
        /// <param name="rMessage"></param>
        private static void OnInviteCodeBind(IMessage rMessage)
        {
            InviteCodeBind data=rMessage.Data as InviteCodeBind;

            // The body is a JSON object with one invite_code field, sent with an empty header
            // dictionary.
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            JsonData requestData = new JsonData();
            requestData["invite_code"] = data.code;
            string requestString = requestData.ToJson();

            // The request runs as a coroutine on the App singleton. A response code of 0 sends
            // InviteCodeBindSuccessed and then calls Login.LoginGameServer. Any other code, a
            // parse exception or a transport error sends InviteCodeBindFailed with the server
            // message, exception text or error.
            SingletonDontDestroy<App>.Instance.StartCoroutine(
            RestApiManager._http(HttpProtocol.INVITE_CODE_BIND, "POST",requestString, requestHeaders,
             (long responseCode, Dictionary<string, string> headers, string message) =>
             {
                     LoggerUtils.Log(string.Concat("[Zion] InviteCodeBind Response:" + message));
                     try
                     {
                         BasicHttpResponse responseData = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                         if (responseData.code != 0)
                         {
                            GlobalData.SendCoreEvent(METAAction.InviteCodeBindFailed.ToString(), responseData.message);
                        }else
                        {
                            GlobalData.SendCoreEvent(METAAction.InviteCodeBindSuccessed.ToString(), responseData.message);
                            Login.LoginGameServer();
                        }
                     }
                     catch (Exception e)
                     {
                         LoggerUtils.LogError("[Zion] InviteCodeBind Response Exception:" + e.ToString());
                        GlobalData.SendCoreEvent(METAAction.InviteCodeBindFailed.ToString(), e.ToString());
                    }
             },
             (long responseCode, string error) =>
             {
                 LoggerUtils.LogError("[Zion] InviteCodeBind Response Error:" + error); //网络请求失败
                 GlobalData.SendCoreEvent(METAAction.InviteCodeBindFailed.ToString(), error);
             }
             , 0, true));
            }
            
        private static void OnDevelopCompanyChoosed(IMessage rMessage)
        {
            // arg1 to arg3 carry the IP, port and develop id. Unboxing arg2 with a ushort cast
            // requires a boxed ushort; a boxed int would throw InvalidCastException.
            Args3 args = rMessage.Data as Args3;
            Singleton2<MetaEntrance>.Instance.DirectConnectIP = (string)args.arg1;
            Singleton2<MetaEntrance>.Instance.DirectConnectPort = (ushort)args.arg2;
            Singleton2<MetaEntrance>.Instance.choose_develop_id = (string)args.arg3;
            // Called only after all three MetaEntrance fields are set.
            Singleton2<MetaEntrance>.Instance.LoginDirect();
        }
        #endregion

        #region WebView与AccountSDK回调
        /// <summary>
        /// Only records the flag; ClearAllResources resets it on VR.
        /// </summary>
        public static void OnWebViewLoginSucceed()
        {
            //WebView登录成功
            Login.isWebViewLogin = true;
        }
        public static void OnWebViewLoginFail()
        {
            //WebView登录失败
            Login.OnLoginFail(-1, "");
        }
        /// <summary>
        /// Without MetaStack, the account, bduss, id and token are filled from VerifyResult, then
        /// the game-server check runs and the status change is announced. With MetaStack, only the
        /// id and token go to Login.OnLoginSucceed.
        /// </summary>
        public static void OnLoginSucceed()
        {
            if (!Singleton<GlobalData>.Instance.MetaStack)
            {
                //V1.4.0 verify接口升级，现在返回其他数据
                VerifyResult vr = ILoginService.Service.VerifyResult;
                Singleton<GlobalData>.Instance.AccountInfo.isLogin = true;
                Singleton<GlobalData>.Instance.AccountInfo.name = vr.displayName;
                Singleton<GlobalData>.Instance.AccountInfo.icon = vr.userAvatar;
                Login.bduss = vr.bduss;
                Singleton<GlobalData>.Instance.vr_account_id = vr.vr_account_id;
                Singleton<GlobalData>.Instance.vr_token = vr.vr_token;

                LoggerUtils.Log("[Zion] OnLoginSucceed:name:" + vr.displayName + " , icon:" + Singleton<GlobalData>.Instance.AccountInfo.icon);

                Login.CheckLoginGameServer();
                Login.OnLoginStatusChanged();
            }
            else
            {
                VerifyResult vr = ILoginService.Service.VerifyResult;
                Login.OnLoginSucceed(vr.vr_account_id, vr.vr_token);
            }
        }
        public static void OnLoginFail(object data)
        {
            //使用BDUSS登录失败
            Debug.Log("AppAccountMgr::OnLoginFail");

            // Without MetaStack: a boxed (int, string) tuple is passed to Login.OnLoginFail, and a
            // string is broadcast as LoginFailed. A null value falls back to -1 and an empty
            // message. Any other type is ignored, because GetType must match exactly.
            if (!Singleton<GlobalData>.Instance.MetaStack)
            {
                //通知接收端改变相应的状态
                int errno = -1;
                string msg = "";
                if (data != null)
                {
                    Type tp = data.GetType();
                    if (tp == typeof((int, string)))
                    {
                        (int, string) t = ((int, string))data;
                        errno = t.Item1;
                        msg = t.Item2;
                        Login.OnLoginFail(errno, msg);
                    }
                    else if (tp == typeof(string))
                    {
                        GlobalData.SendCoreEvent(METAAction.LoginFailed.ToString(), data);
                    }
                }
                else
                {
                    Login.OnLoginFail(errno, msg);
                }
            }
            else
            {
                // In meta-stack builds the data is ignored and a fixed failure message is
                // broadcast.
                Singleton<GlobalData>.Instance.IsLogin = false;
                LoggerUtils.LogError("[Zion] OnLoginFail");
                GlobalData.SendCoreEvent(METAAction.LoginFailed.ToString(), "账号登录失败");
            }
        }
        #endregion
    }
}
