/*
 * Holds the floor browser's shared state. That state is the ISV space list, fetched over HTTP, the
 * floor-group labels, the VR selection and the player's current floor. The floor is kept in
 * PlayerPrefs under "ISV_currentFloor", so it outlasts the session. OpenPanel stores the NPC and
 * its client functions, loads the list if it is empty, then opens the window, and Transfer later
 * uses the stored values to send the NPC interaction. An EnterSpace core event maps the entered
 * space id back to a floor through a dictionary built when the list is parsed.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.UI;
using UnityEngine;
using com.ootii.Messages;
using Baidu.Meta.MCK.AIChat;
using Baidu.Meta.MCK.Config.Define.ISV;
using Baidu.Meta.MCK.Config.Protocol;
using System.Net.Http;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Hotfix.Core;
using Transform = UnityEngine.Transform;

namespace Hotfix.Standard.UI.ISV
{
    public class IsvUIManager : Singleton<IsvUIManager>
    {
        public int currentFloor
        {
            get
            {
                return PlayerPrefs.GetInt("ISV_currentFloor");
            }
            set
            {
                PlayerPrefs.SetInt("ISV_currentFloor", value);
            }
        }
     
        /// <summary>
        /// The item selected on VR that is waiting for confirmation. It is cleared each time the
        /// panel opens.
        /// </summary>
        public IsvItemData vrClickData;

        public List<IsvItemData> datas = new List<IsvItemData>();
        public List<IsvFloorData> floorDatas = new List<IsvFloorData>();
        public int groupCount = 20; //楼层数量
        public int oneGroupNum = 20;//一个楼层中所包含的空间数
        public int currentChooseFloorIndex = 0;
        private const string _panelPath = "UI/ISV/IsvPanel.prefab";

        private IsvPanel isvPanel;
        private NetworkObject npc;
        private List<ClientFunction> cf;

        /// <summary>
        /// Set by ClosePanel. A load that finishes after the panel was closed finds it true and
        /// does not open the window.
        /// </summary>
        public bool isLeaveNpc=false;
        public IsvUIManager()
        {
            // Added once, when the singleton is created, and not removed by this class.
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent, true);
        }

        #region 管理居住空间对应的层级数
        /// <summary>
        /// Filled in SolveGetDatas. Before the first successful load every lookup misses, so
        /// GetSpaceFloor returns 1.
        /// </summary>
        private Dictionary<ulong, IsvItemData> spaceItemDic = new Dictionary<ulong, IsvItemData>();

        public void OnCoreEvent(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.CoreEvent tmpce = (Baidu.Meta.MCK.MetaCore.Message.CoreEvent)rMessage.Data;
            if (tmpce.type == "EnterSpace")
            {
                // The event data is cast straight to ulong, so EnterSpace events must carry a
                // ulong.
                ulong spaceid = (ulong)tmpce.data;
                currentFloor = GetSpaceFloor(spaceid);
            }
        }
        #endregion

        public void Load(Action<bool> onGet)
        {
            // The request runs only while the list is empty. After that, calls answer at once from
            // the cached list.
            if (datas == null || datas.Count == 0)
            {
                string req = HotfixHttpProtocol.GET_ISV_SPACE_LIST;
                LoggerUtils.Log($"req={req}", "IsvList");
                InternalRpc.Http(req, "GET", "", (err, msg) =>
                {
                    bool get = SolveGetDatas(err, msg);
                    // onGet receives false for any non-zero error code.
                    onGet?.Invoke(get);
                }, forceinternal: true);
            }
            else
            {
                onGet?.Invoke(datas?.Count > 0);
            }
        }

        public void OpenPanel(NetworkObject _npc, List<ClientFunction> _cf)
        {
            vrClickData = null;
            npc = _npc;
            cf = _cf;
            isLeaveNpc = false;
            if (datas == null || datas.Count == 0)
            {
                Load((get) =>
                {
                    if (get)
                        OpenPanel();
                });

            }
            else
            {
                OpenPanel();

            }
        }
        private void OpenPanel()
        {
            // Covers the asynchronous path: if ClosePanel ran while the list was loading, the
            // window stays closed.
            if (isLeaveNpc)
                return;
            isLeaveNpc = false;
            Utils.OpenWindow(_panelPath, (ui) =>
            {
                isvPanel = ui.gameObject.GetComponent<IsvPanel>();
            });
        }
        private bool SolveGetDatas(int errorCode, string message)
        {
            LoggerUtils.Log($"res={message}", "IsvList");
            if (errorCode == 0)
            {
                IsvItemDataList t = new IsvItemDataList();
                t.ParseJson(message);
                datas = new List<IsvItemData>();
                floorDatas = new List<IsvFloorData>();
                int newGroupNum = oneGroupNum;


                for (int i = 0; i < groupCount; i++)
                {
                    // Builds groupCount labels. With 20 per group, group 0 reads "001-020 层" and
                    // group 2 reads "041-060 层".
                    string l = (i * newGroupNum + 1).ToString("D3") + "-" + (i * newGroupNum + newGroupNum).ToString("D3") + " 层";
                    floorDatas.Add(new IsvFloorData(l, i));
                }
                //首层单独处理
                Singleton<IsvUIManager>.Inst.datas.Add(new IsvItemData { project_name = "大厦出口", floor = 1, spaceId = (long)DllMain.spaceBigWorldId });
                List<ZData>  l1 = t.GetList();
                for (int i = 0; i < l1.Count; i++)
                {
                    IsvItemData tempd=(IsvItemData)l1[i];
                    // Server items are numbered from 1 in response order, and their floor values
                    // come from the parsed data.
                    tempd.index = i + 1;
                    datas.Add(tempd);
                }


                #region 建造楼层对应的spaceId的关系
                // Entries are overwritten, not cleared first. A later item with the same space id
                // replaces an earlier one, and ids from an earlier parse remain.
                for (int i = 0, iMax = datas.Count; i < iMax; i++)
                {
                    var itemdata = datas[i];
                    spaceItemDic[(ulong)itemdata.spaceId] = itemdata;
                }
                #endregion
                return true;
            }
            return false;
        }
        public int GetSpaceFloor(ulong spaceid)
        {
            if (spaceItemDic.TryGetValue(spaceid, out var item))
            {
                return item.floor;
            }
            else
            {
                // A space that is not in the list counts as floor 1, the exit floor.
                return 1;
            }
        }

        public void ClosePanel()
        {
            // Set before closing so that a pending Load does not reopen the window.
            isLeaveNpc = true;
            if (isvPanel != null && isvPanel.BaseMono != null)
            {
                Utils.Close(isvPanel.BaseMono.gameObject);
            }
        }
        public void ChangeCurrentChooseFloorIndex(int index)
        {
            currentChooseFloorIndex = index;
            // IsvShowPanel.ReceiveClickFloor receives this index and scrolls to that group.
            Baidu.Meta.MCK.MetaCore.Utils.Send(IsvMsg.ISV_MSG_CLICKFLOORITEM.ToString(), index);
        }

        public void Transfer(string spaceid)
        {
            if (npc == null)
            {
                return;
            }
            if (cf == null)
            {
                return;
            }
            if (cf.Count == 0)
            {
                return;
            }
            try
            {
                for (int i = 0; i < cf.Count; i++)
                {
                    // With a space id, the first trans_isv function is used. Without one, the
                    // first function of any other type is used. If nothing matches, cf[0] is used
                    // whatever its type. For example, cf = [trans_isv, X] with an empty id picks
                    // X.
                    if (cf[i].Type == "trans_isv" && !string.IsNullOrEmpty(spaceid))
                    {
                        TransferTo(npc, cf[i], spaceid);
                        return;
                    }
                    else if (cf[i].Type != "trans_isv" && string.IsNullOrEmpty(spaceid))
                    {
                        TransferTo(npc, cf[i], spaceid);
                        return;
                    }
                }
                TransferTo(npc, cf[0], spaceid);
            }
            catch (Exception e)
            {
                LoggerUtils.LogError($"transfer error:{e.Message}", "");
            }
        }

        private void TransferTo(NetworkObject _npc, ClientFunction npcCF, string spaceID)
        {
            string action = "";
            if (_npc == null)
            {
                LoggerUtils.LogError($"TransferTo :npc为空", "");
            }
            else if (string.IsNullOrEmpty(spaceID) || spaceID == "0")
            {
                // An empty id or "0" means the exit: currentFloor resets to 1, and the action
                // carries no id, ending in a trailing space.
                currentFloor = 1;
                action = $"#{npcCF.TriggerType} {npcCF.Name} ";
            }
            else
            {
                action = $"#{npcCF.TriggerType} {npcCF.Name} {spaceID}";
            }
            _npc.SendInteractionRequest(action);
        }
    }
}
