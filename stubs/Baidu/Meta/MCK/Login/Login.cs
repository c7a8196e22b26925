// Stand-in of the app's login module (Baidu.Meta.MCK.Login): the login service, its events and the verified account.
using System;
using System.Collections.Generic;
using Baidu.APPFramework;
using Baidu.APPFramework.Core;

namespace Baidu.Meta.MCK.Login
{
    public enum EventType
    {
        LoginSucceed,
        LoginFail,
        AnonymousLogin,
        WebviewLoginSucceed,
        WebviewLoginFail,
        Logout,
        LogoutSucceed,
        LOGOUT_SUCCESSED,
        CloseLoginPage,
        LeaveSpace,
        Spaceinfo,
        WelecomeSpeechEnd,
    }

    /// <summary>The account the sign-in verified.</summary>
    public class VerifyResult
    {
        public string bduss;
        public string vr_account_id;
        public string vr_token;
        public string displayName;
        public string userAvatar;
    }

    /// <summary>Login events: listeners get every Send.</summary>
    public class LoginEventCenter
    {
        private Action<EventType, object> listeners;
        public void AddLisnter(Action<EventType, object> listener) => listeners += listener;
        public void RemoveListener(Action<EventType, object> listener) => listeners -= listener;
        public void Send(EventType type, object data = null) => listeners?.Invoke(type, data);
    }

    [ServiceReference("MCK.Login", "LoginService")]
    public interface ILoginService : Baidu.APPFramework.Protocol.IService
    {
        static ILoginService Service => ServiceManager.Get<ILoginService>();
        LoginEventCenter EventCenter { get; }
        VerifyResult VerifyResult { get; }
        bool IsLogin { get; }
        void Login();
        void Logout();
    }

    /// <summary>Signing in and out is recorded; whoever plays the server answers through EventCenter.</summary>
    public class LoginService : ILoginService
    {
        public readonly List<string> Calls = new List<string>();
        public LoginEventCenter EventCenter { get; } = new LoginEventCenter();
        public VerifyResult VerifyResult { get; set; } = new VerifyResult();
        public bool IsLogin { get; set; }
        public void Login() => Calls.Add("Login");
        public void Logout()
        {
            Calls.Add("Logout");
            IsLogin = false;
        }
    }

    [ServiceProvider("MCK.Login", "LoginService")]
    public class LoginServiceFetcher : CachedServiceFetcher<ILoginService>
    {
        protected override ILoginService CreateService() => new LoginService();
    }
}
