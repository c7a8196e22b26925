// Stand-in of the app's MetaEntrance module: the entrance of the metaverse (run environment, developer settings), sign-in state, the REST sign-in, the web view and the agreement addresses.
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.RestApi.Protocol;
using UnityEngine;
using RunEnvironment = Baidu.Meta.MCK.Environment.Protocol.RunEnvironment;

namespace Baidu.Meta.MCK.MetaEntrance
{
    public class MetaEntrance
    {
        public static MetaEntrance Instance => Baidu.VR.Singleton2<MetaEntrance>.Instance;

        public RunEnvironment environment { get; set; }
        public RunEnvironment Environment { get => environment; set => environment = value; }
        public string develop_project_name { get; set; } = "";
        public string choose_develop_id { get; set; } = "";
        public string DirectConnectIP { get; set; } = "";
        public ushort DirectConnectPort { get; set; }
        public bool debugAutoLogin { get; set; }
        public string errorTipsReal { get; set; } = "";
        public int DirectLogins { get; private set; }

        /// <summary>The file that holds the chosen environment, in the temporary folder.</summary>
        public string GetEnvironmentPath() => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mck-environment.json");
        public void LoginDirect() => DirectLogins++;

        public static Transform GetHmdTrans() => Camera.main != null ? Camera.main.transform : null;

        /// <summary>The risk-control description of the device, as JSON.</summary>
        public static string GetRiskJson(bool encode) => "{\"device\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}";
    }

    /// <summary>The sign-in state of the app: values stored, steps recorded in <see cref="Steps"/> and raised as login events.</summary>
    public static class Login
    {
        public static string bduss = "";
        public static bool isWebViewLogin;
        public static List<string> Steps { get; } = new List<string>();

        private static Baidu.Meta.MCK.Login.LoginEventCenter Events => Baidu.Meta.MCK.Login.ILoginService.Service?.EventCenter;

        public static void CheckLoginGameServer() => Steps.Add(nameof(CheckLoginGameServer));
        public static void LoginGameServer() => Steps.Add(nameof(LoginGameServer));
        public static void OnLoginStatusChanged() => Steps.Add(nameof(OnLoginStatusChanged));

        public static void OnLogout()
        {
            Steps.Add(nameof(OnLogout));
            Events?.Send(Baidu.Meta.MCK.Login.EventType.LOGOUT_SUCCESSED);
        }

        public static void OnLoginFail(int code, string message)
        {
            Steps.Add(nameof(OnLoginFail) + " " + code + " " + message);
            Events?.Send(Baidu.Meta.MCK.Login.EventType.LoginFail, message);
        }

        public static void OnLoginSucceed(string accountId, string token)
        {
            Steps.Add(nameof(OnLoginSucceed) + " " + accountId);
        }
    }

    /// <summary>The REST sign-in: posts to the game server's login address.</summary>
    public static class LoginRestAPI
    {
        public static string LOGIN_URL => HttpProtocol.GAME_SERVER + "/login";

        public static void Login(bool anonymous, Action onSuccess, Action<string> onFail)
        {
            string body = "{\"anonymous\":" + (anonymous ? "true" : "false") + ",\"bduss\":\"" + global::Baidu.Meta.MCK.MetaEntrance.Login.bduss + "\"}";
            HttpClient.Post(LOGIN_URL, body, _ => onSuccess?.Invoke(), e => onFail?.Invoke(e));
        }
    }

    public static class WebView
    {
        public static List<string> Opened { get; } = new List<string>();
        public static int CookieClears { get; private set; }
        public static void ClearWebVewCookie() => CookieClears++;
        public static void OpenFlutterWeb(string url) => Opened.Add(url);
    }

    /// <summary>Names of the app's account actions, sent as message names.</summary>
    public static class METAAction
    {
        public const string Restart = "Restart";
        public const string GetAccountInfo = "GetAccountInfo";
        public const string InviteCodeBind = "InviteCodeBind";
        public const string InviteCodeBindFailed = "InviteCodeBindFailed";
        public const string InviteCodeBindSuccessed = "InviteCodeBindSuccessed";
        public const string DevelopCompanyChoosed = "DevelopCompanyChoosed";
        public const string LoginFailed = "LoginFailed";
    }

    public class MetaLogic
    {
        public static MetaLogic Instance { get; } = new MetaLogic();
        public static string USERAGREEMENT => HttpProtocol.GAME_SERVER + "/agreement/user";
        public static string PRIVACYGREEMENT => HttpProtocol.GAME_SERVER + "/agreement/privacy";
        public static string HOUSEKEEPERAGREEMENT_TEXT => HttpProtocol.GAME_SERVER + "/agreement/housekeeper";
        public static string HOUSEKEEPERPRIVACYAGREEMENT_TEXT => HttpProtocol.GAME_SERVER + "/agreement/housekeeper/privacy";
        public string debugBDUSS = "";
    }
}
