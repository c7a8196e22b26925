/*
 * Manages a floor-transfer panel and the transfer command sent to an interaction target, driven by
 * messages registered in the constructor. An open message stores the target object and its client
 * functions, then opens the panel prefab. A transfer message builds a "#type name" command and
 * saves the start and end floor indices to PlayerPrefs. It then sends the command through the
 * stored object, so OpenPanel must have supplied a non-null object first. Floor data comes from
 * the main config when the singleton is created.
 */
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define.ZiWU;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;
using com.ootii.Messages;

// ReSharper disable once CheckNamespace
namespace Hotfix.Standard.UI.ZiWU
{
    public class ZiWUUIManager : Singleton<ZiWUUIManager>
    {
        #region 路径
        ZiWUPanel ziwuPanel;
        private const string panelPath = "UI/ZiWU/ZiWuPanel.prefab";
        #endregion
        /// <summary>
        /// Set by OpenPanel. Transfer uses it, and logs and returns if it is null.
        /// </summary>
        NetworkObject npc;
        List<ClientFunction> clientFunctions;
        public List<ZiWUFloorData> datas = new List<ZiWUFloorData>();

        /// <summary>
        /// Registers all message handlers, then replaces the initial empty list with the floor list
        /// from config.
        /// </summary>
        public ZiWUUIManager()
        {
            RegisterMsg();
            datas = Zion.Instance.MainConfig.GetConfig<ZiWUFloorDataList>().datas;
        }
        /// <summary>
        /// A finalizer runs only when the instance is garbage-collected, so handler removal happens
        /// then and not at any fixed point.
        /// </summary>
        ~ZiWUUIManager()
        {
            RemoveMsg();
        }

        /// <summary>
        /// 打开面板
        /// </summary>
        public void OpenPanel(NetworkObject _npc, List<ClientFunction> _cf)
        {
            npc = _npc;
            clientFunctions = _cf;
            Utils.OpenWindow(panelPath, (ui) =>
            {
                ziwuPanel = ui.gameObject.GetComponent<ZiWUPanel>();
            }, false);
        }
        public void OpenPanel(IMessage msg)
        {
            // Expects a two-element list of the target object and its client functions. Any other
            // count opens the panel with both null, and a later Transfer then stops at the null
            // check.
            List<object> objs = (List<object>)msg.Data;
            if (objs.Count != 2)
            {
                OpenPanel(null, null);
                return;
            }
            // The as casts give null for elements of the wrong type instead of throwing.
            OpenPanel(objs[0] as NetworkObject, objs[1] as List<ClientFunction>);
        }

        /// <summary>
        /// 关闭面板
        /// </summary>
        public void ClosePanel()
        {
            // Guards against a panel that was never opened or whose root is already gone.
            if (ziwuPanel != null && ziwuPanel.BaseMono != null)
            {
                Utils.Close(ziwuPanel.BaseMono.gameObject);
            }
        }
        public void ClosePanel(IMessage msg)
        {
            ClosePanel();
        }

        /// <summary>
        /// 楼层传送
        /// </summary>
        /// <param name="data"></param>
        public void Transfer(ZiWUFloorData data)
        {
            if (data == null)
            {
                LoggerUtils.LogError("data==null");
                return;
            }
            //相应npc交互
            if (npc == null)
            {
                LoggerUtils.LogError("npc == null");
                return;
            }
            // @#TransType@$TransQuestName
            string cmd = $"#{data.transType} {data.transName}";
            LoggerUtils.LogError($"cmd:{cmd}");
            // cmd always contains "#", so in practice the return happens when both parts are empty
            // or whitespace. For example "# " trims to "#".
            if (string.IsNullOrEmpty(cmd) || cmd.TrimEnd() == "#")
            {
                return;
            }

            #region ZiWU_Trans_Data
            // If rooftopIndex were 10 and floorIndex 3, this would store {"start":10,"end":3}. It
            // is saved before the request is sent.
            string json = "{\"start\":" + ZiWUFloorData.rooftopIndex.ToString() + ",\"end\":" + data.floorIndex.ToString() + "}";
            PlayerPrefs.SetString("ZiWU_Trans_Data", json);
            LoggerUtils.LogError("ZiWU_Trans_Data : " + json);
            #endregion

            npc.SendInteractionRequest(cmd);
        }
        public void Transfer(IMessage msg)
        {
            Transfer((ZiWUFloorData)msg.Data);
        }

        /// <summary>
        /// Two messages route to ClosePanel and two to Transfer, through the IMessage overloads.
        /// </summary>
        public void RegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(ZiWUMsg.CloseZiWUPanel.ToString(), ClosePanel);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(ZiWUMsg.OpenZiWUPanel.ToString(), OpenPanel);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(ZiWUMsg.ZiWUTransfer.ToString(), Transfer);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(ZiWUMsg.OnClose.ToString(), ClosePanel);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(ZiWUMsg.OnSend.ToString(), Transfer);
        }
        /// <summary>
        /// Must mirror RegisterMsg with the same names and method groups so that each handler is
        /// actually removed.
        /// </summary>
        public void RemoveMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(ZiWUMsg.CloseZiWUPanel.ToString(), ClosePanel);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(ZiWUMsg.OpenZiWUPanel.ToString(), OpenPanel);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(ZiWUMsg.ZiWUTransfer.ToString(), Transfer);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(ZiWUMsg.OnClose.ToString(), ClosePanel);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(ZiWUMsg.OnSend.ToString(), Transfer);
        }
        /// <summary>
        /// Builds the same "#type name" format from the stored client functions. It returns the
        /// first match by name, or an empty string if none match.
        /// </summary>
        string GetTransName(string transName)
        {
            foreach (ClientFunction item in clientFunctions)
            {
                if (item.Name == transName)
                {
                    return "#" + item.TriggerType + " " + item.Name;
                }
            }
            return "";
        }
    }
}
