/*
 * Shows a debug console window and runs the commands typed into it. The constructor starts an
 * Addressables load, and the completion callback instantiates the window, opens it through
 * UIManager, and sends ConferenceDisableAWSD until the window closes. On confirm, a command of the
 * form "#gm type args" is handled on the client by ClientCmd. Any other non-empty command is
 * wrapped as "#server_gm ..." in a SyncObject and dispatched, and the server's reply is written
 * back into the input field. Only closing the window sets m_isDone.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Baidu.VR;
using Baidu.Meta.MCK.UI;
using com.ootii.Messages;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.APPFramework.Utility;

namespace Hotfix.Standard
{
    public class CheckDebugWindow : CheckMainProcess
    {
        public CheckDebugWindow()
        {
            // The load is asynchronous, so the window and its listeners exist only once
            // OnWindowLoadComplete runs.
            Addressables.LoadAssetAsync<GameObject>(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/DebugWindow.prefab")).Completed += OnWindowLoadComplete;
        }

        private void OnWindowLoadComplete(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
        {
            GameObject go = GameObject.Instantiate(obj.Result);
            DebugWindow window = go.GetComponent<DebugWindow>();
            Singleton2<UIManager>.Instance.Open(go);
            // This is paired with ConferenceEnableAWSD in the onClose listener, so movement keys
            // stay off for as long as the window is open.
            MessageDispatcher.SendMessage("ConferenceDisableAWSD");
            window.onClose.AddListener(() =>
            {
                m_isDone = true;
                Singleton2<UIManager>.Instance.Close(go);
                GameObject.Destroy(go);
                MessageDispatcher.SendMessage("ConferenceEnableAWSD");
            });

            window.onConfirm.AddListener(() =>
            {
                // Client commands come first; a command reaches the server only when
                // CheckClientCmd returns false.
                if (!CheckClientCmd(window))
                {
                    if (!string.IsNullOrEmpty(window.command))
                    {
                        SyncObject msg = new SyncObject();
                        // A dstobj of 0 means the command targets the local player's own
                        // NetworkId.
                        msg.instanceIds.Add(window.dstobj == 0 ? Singleton<GlobalData>.Instance.Me.NetworkId : window.dstobj);
                        msg.cmd = string.Format("#server_gm {0}", window.command);
                        // The reply replaces the input text as "code message"; for example, code 0
                        // with "ok" shows "0 ok".
                        msg.response = (code, message) =>
                        {
                            window.SetInputText(string.Format("{0} {1}", code, message));
                        };
                        MessageDispatcher.SendMessageData(NetKeys.NewSyncObject.ToString(), msg);
                    }
                }
            });
        }

        private bool CheckClientCmd(DebugWindow window)
        {
            string cmd = window.command;
            // Splitting on single spaces with StringSplitOptions.None keeps empty entries, so
            // double spaces shift the arguments. For example, "#gm trans 1 2 3" gives five parts:
            // type "trans" and params ["1","2","3"].
            var args = cmd.Split(' ', System.StringSplitOptions.None);
            // "#gm" alone has only one part, so it returns false and is sent to the server as
            // "#server_gm #gm".
            if (args.Length > 1)
            {
                if (args[0] == "#gm")
                {
                    int n = args.Length - 2;
                    string[] _param = new string[n];
                    for (int i = 0; i < n; i++)
                    {
                        _param[i] = args[i + 2];
                    }

                    ClientCmd(window, args[1], _param);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An unknown type or a wrong argument count does nothing, yet CheckClientCmd has already
        /// returned true, so nothing is sent to the server either.
        /// </summary>
        private void ClientCmd(DebugWindow window, string type, string[] args)
        {
            if (type == "trans" && args.Length == 3)
            {
                try
                {
                    // If a coordinate fails to parse, the exception is caught and the position
                    // stays unchanged.
                    Singleton2<Player>.Instance.trackingOriginTransform.position = new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2]));
                }
                catch (Exception) { }
            }
            else if (type == "version" && args.Length == 1)
            {
                // Unlike the trans branch, a non-numeric value here throws out of the confirm
                // listener.
                int version = int.Parse(args[0]);
                // Each environment branch replaces one value and reuses the current DllMain values
                // for the others. The result of window.SetText is the SetEnvironment payload.
                Hotfix.Core.InternalRpc.Send(Core.InternalRpc.Type.SetEnvironment, window.SetText(version, DllMain.ip, DllMain.port));
            }
            else if (type == "ip" && args.Length == 1)
            {
                Hotfix.Core.InternalRpc.Send(Core.InternalRpc.Type.SetEnvironment, window.SetText(DllMain.version, args[0], DllMain.port));
            }
            else if (type == "port" && args.Length == 1)
            {
                int port = int.Parse(args[0]);
                Hotfix.Core.InternalRpc.Send(Core.InternalRpc.Type.SetEnvironment, window.SetText(DllMain.version, DllMain.ip, port));
            }
            else if (type == "log" && args.Length == 1)
            {
                // The log, appId and appSecretId branches store their value on DllMain first, then
                // resend the unchanged version, ip and port.
                DllMain.log = bool.Parse(args[0]);
                Hotfix.Core.InternalRpc.Send(Core.InternalRpc.Type.SetEnvironment, window.SetText(DllMain.version, DllMain.ip, DllMain.port));
            }
            else if (type == "appId" && args.Length == 1)
            {
                DllMain.appId = args[0];
                Hotfix.Core.InternalRpc.Send(Core.InternalRpc.Type.SetEnvironment, window.SetText(DllMain.version, DllMain.ip, DllMain.port));
            }
            else if (type == "appSecretId" && args.Length == 1)
            {
                DllMain.appSecretId = args[0];
                Hotfix.Core.InternalRpc.Send(Core.InternalRpc.Type.SetEnvironment, window.SetText(DllMain.version, DllMain.ip, DllMain.port));
            }
        }
    }
}
