/*
 * Tracks connection state and drives the reconnect UI from network callbacks. OnReconnecting
 * requests a "reconnecting" window that loads asynchronously from Addressables, and both
 * OnReconnectSussess and OnDisconnected remove it. A disconnect or a failed login opens a
 * one-button error window whose button restarts through DllMain.ReStart. networkStatus is shared
 * between the callbacks and the load completion handler, so a window that finishes loading after
 * the state has moved on is not shown.
 */
using UnityEngine;
using Baidu.VR;
using System.Collections;
using Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Loading;
using Baidu.APPFramework.Utility;
using System;
using UnityEngine.AddressableAssets;



namespace Hotfix.Standard
{
    //实现重连
    public class ReconnectManager : Singleton<ReconnectManager>
    {
        private const float SILENT_RECONNECT_TIME = 3;
        private float autoReconnectTime = 0;

        private NetworkStatus networkStatus = NetworkStatus.None;
        public NetworkStatus NetworkStatus { get => networkStatus; }

        //正在重连弹窗
        private GameObject reconnectWindow = null;
        //静默链接中
        private Coroutine silentConnectCoro = null;
        private IEnumerator waitShowDisconncetedWindow = null;
        //主动退出
        public bool IsLoginOut { get; set; } = false;

        public void OnConnected()
        {
            LoggerUtils.Log("OnConnected msg", "network", LoggerUtils.Colour.orange);
            // A repeated connect notification only logs, and the status stays Connected.
            if (networkStatus == NetworkStatus.Connected)
                return;
            networkStatus = NetworkStatus.Connected;
        }

        public void OnReconnecting()
        {
            networkStatus = NetworkStatus.Reconnecting;

            StartSilentConnect();
        }

        public void OnLoginSuccess()
        {
            networkStatus = NetworkStatus.LoginSuccess;
        }

        public void OnReconnectSussess()
        {
            LoggerUtils.Log("OnReconnectSussess msg", "network", LoggerUtils.Colour.orange);
            networkStatus = NetworkStatus.ReconnectSussess;

            StopSilentConnect();
            HideReconnectingTips();
            Baidu.Meta.MCK.UI.Utils.ShowTips("重新连接到服务器");
        }

        public void OnDisconnected()
        {
            // A second disconnect while already Disconnected returns early, so the error window is
            // not opened twice.
            if (networkStatus == NetworkStatus.Disconnected)
                return;
            networkStatus = NetworkStatus.Disconnected;

            StopSilentConnect();
            HideReconnectingTips();
            ShowDisconncetedWindow();
        }

        public void OnLoginFailed()
        {
            ShowLoginFailedWindow();
        }

        private void StartSilentConnect()
        {
            // Any coroutine held in silentConnectCoro is stopped before the tips are requested.
            StopSilentConnect();

            ShowReconnectingTips();
        }

        private void StopSilentConnect()
        {
            if (silentConnectCoro != null)
            {
                CoroutineZion.Instance.StopCoroutine(silentConnectCoro);
                silentConnectCoro = null;
            }
        }

        private void ShowReconnectingTips()
        {
            // The completion handler runs later and rechecks networkStatus, so the prefab is not
            // instantiated if a success or a disconnect arrived first. It hides any open window
            // first, so only one reconnectWindow exists at a time.
            Addressables.LoadAssetAsync<GameObject>(AssetsCenter.Instance.GetAssetsPath("UI/ReconnectingWindow.prefab")).Completed += (obj) =>
            {
                if (networkStatus != NetworkStatus.Reconnecting)
                    return;
                HideReconnectingTips();
                reconnectWindow = UnityEngine.Object.Instantiate(obj.Result);
                UIManager.Instance.Open(reconnectWindow);
            };
        }

        /// <summary>
        /// Does nothing when no window is open. Otherwise it closes the window through UIManager,
        /// destroys it and clears the reference so later calls see null.
        /// </summary>
        private void HideReconnectingTips()
        {
            if (reconnectWindow != null)
            {
                UIManager.Instance.Close(reconnectWindow);
                UnityEngine.Object.Destroy(reconnectWindow);
                reconnectWindow = null;
            }
        }

        private void ShowDisconncetedWindow()
        {
            ShowDisconncetedWindowImpl();
        }

        /// <summary>
        /// Yields one frame at a time until ILoadingService stops reporting loading, then shows the
        /// error window and clears waitShowDisconncetedWindow.
        /// </summary>
        private IEnumerator WaitShowDisconncetedWindow()
        {
            while (ILoadingService.Service.IsLoading)
                yield return null;

            ShowDisconncetedWindowImpl();

            waitShowDisconncetedWindow = null;
        }

        private void ShowDisconncetedWindowImpl()
        {
            // The confirm callback restarts with DllMain.ReStart(true, true). The second callback
            // receives the created window and empties its remaining-time text.
            Utils.ShowOneChooseWindow(Lang.Instance.FormatString("error_prompt"), Lang.Instance.FormatString("network_exception"), Lang.Instance.FormatString("retry"), () => 
            {
                DllMain.ReStart(true, true);
            }, -1, (GameObject go)=> {
                var uiItem = go.GetComponent<CommonRemindWindow>();
                uiItem.remainTimeTxt.text = "";
                DllMain.ForbidPlayerJoystickOp(); //禁止操作
            });
        }

        private void ShowLoginFailedWindow()
        {
            // Uses the same window as the disconnect case, but with the login_failed message.
            Utils.ShowOneChooseWindow(Lang.Instance.FormatString("error_prompt"), Lang.Instance.FormatString("login_failed"), Lang.Instance.FormatString("retry"), () =>
            {
                DllMain.ReStart(true, true);
            }, -1, (GameObject go) => {
                var uiItem = go.GetComponent<CommonRemindWindow>();
                uiItem.remainTimeTxt.text = "";
                DllMain.ForbidPlayerJoystickOp(); //禁止操作
            });
        }
    }
}
