/*
 * Holds the local-NPC debug flags and sends debug commands as interaction requests through the
 * local player's avatar. CheckDebugPermission sets IsDebugAuthorized, which LocalNpcDebugCheck
 * reads before opening the debug window, while the create and clear methods build #server_command
 * strings.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.Meta.MCK.UI;
using System;
using Baidu.APPFramework.Utility;


namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 本地NPC的调试工具相关功能脚本
    /// </summary>
    public class LocalNpcDebug : Singleton<LocalNpcDebug>
    {

        /// <summary>
        /// 是否有正在运行DebugModel的权限(服务器的网络层检查)
        /// </summary>
        public bool IsDebugAuthorized { get; set; }

        public bool IsNpcDebugPanelHidden { get; set; }


        public void SendInteractionRequest(string cmd, Action<NetworkErrorCode, string> ret = null)
        {
            LoggerUtils.Log("cmd=" + cmd, "LocalNpcDebug");
            // If the local player or its avatar is null, nothing is sent and the callback is never
            // invoked.
            Baidu.VR.Singleton<GlobalData>.Instance.Me?.Avatar?.SendInteractionRequest(cmd, ret);
        }


        /// <summary>
        /// 检查是否有Debug权限
        /// </summary>
        /// <param name="onResult"></param>
        public void CheckDebugPermission(Action onResult)
        {
            //#server_command_check  ret: 0或者其他
            string cmd = "#server_command_check";
            // The flag is only ever set to true here; a failed check leaves any earlier value in
            // place. onResult runs in either case.
            SendInteractionRequest(cmd, (errorCode, msg) =>
            {
                if (errorCode == NetworkErrorCode.OK)
                {
                    LoggerUtils.Log(cmd + " is success." , "LocalNpcDebug");
                    IsDebugAuthorized = true;
                }
                onResult?.Invoke();
            });
        }


        /// <summary>
        /// 创建NPC
        /// </summary>
        public void CreatNpc()
        {
            int number = 1;
            // Each request creates one NPC. Error code 1290 shows the max-count tip, and all other
            // error codes are ignored.
            string cmd = $"#server_command create_local_npc {number}";
            SendInteractionRequest(cmd, (errorCode, msg) =>
            {
                if((int)errorCode == 1290)//服务器定义：当超出数量时报:1290
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips(HotfixLang.Instance.FormatErrorString("LocalNpcCreatMaxNumErr"));
                }

            });
        }

        /// <summary>
        /// 清除NPC
        /// </summary>
        /// <param name="num">清除的个数</param>
        public void ClearNpc(int num = 10)
        {
            // By default this removes 10 NPCs. ClearAllNpc sends the same command without a count.
            string cmd = $"#server_command del_local_npc {num}";

            SendInteractionRequest(cmd);
        }

        /// <summary>
        /// 清除所有NPC
        /// </summary>
        public void ClearAllNpc()
        {
            string cmd = "#server_command del_local_npc";
            SendInteractionRequest(cmd);
        }
    }
}
