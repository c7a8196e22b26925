/*
 * Caches, for each transfer NPC id, the list of destination spaces built from that NPC's client
 * functions, and tracks which NPC and which entry are currently chosen. SetData fills the cache
 * asynchronously: it waits until the zone download UI has initialised, then requests project info
 * for one function at a time. Download messages received on the dispatcher update the status and
 * size of matching entries for the current NPC, then are re-broadcast as a load-state-change
 * message for the UI. The remaining methods act on the cached entries (teleport, enter a space,
 * set the starting pose), or map a download status to visible widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.MetaCore;
using com.ootii.Messages;
using Baidu.VR;
using Hotfix.Standard.NPC;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR.LitJson;
using Baidu.APPFramework.Utility;


namespace Hotfix.Standard.UI.NPCTrans
{
    using Utils = Baidu.Meta.MCK.MetaCore.Utils;

    /// <summary>
    /// 巴别塔UI管理
    /// 1,数据的保存
    /// 2,数据的获取
    /// </summary>
    class TransUIMgr : Singleton<TransUIMgr>
    {
        //缓存空间下载信息
        private Dictionary<string, List<TransItemData>> transITtemDic = new Dictionary<string, List<TransItemData>>();
        //记录当前选择数据
        private TransItemData nowChooseItemData;
        /// <summary>
        /// The field can only be set to a non-null entry through SetNowChooseData, and only Clear
        /// sets it back to null.
        /// </summary>
        public TransItemData GetNowChooseData => this.nowChooseItemData;
        /// <summary>
        /// Selects which cached list TransItemDataLists exposes, and so which entries the download
        /// messages update.
        /// </summary>
        public NPCObject nowTransNpc;
        public List<TransItemData> TransItemDataLists
        {
            get
            {
                // With no current NPC, or no cache for it, a fresh empty list is returned, so
                // changes made to it are not kept.
                var list = new List<TransItemData>();
                if (null != nowTransNpc && transITtemDic.ContainsKey(nowTransNpc.Id))
                {
                    // The cached list itself is returned, not a copy, so edits to its items change
                    // the cache.
                    list = transITtemDic[nowTransNpc.Id];
                }

                return list;

            }

        }


        public TransUIMgr()
        {
            // Six download messages route to loadStateChange and DELETE_ITEM routes to
            // DeleteProject; the destructor removes exactly these seven subscriptions.
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_FAIL.ToString(), loadStateChange);
            Utils.OnReceive(DownLoadMsg.ZONE_DOWNLOADING.ToString(), loadStateChange);
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), loadStateChange);
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_CANCEL.ToString(), loadStateChange);
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_WAIT.ToString(), loadStateChange);
            Utils.OnReceive(DownLoadMsg.DELETE_ITEM.ToString(), DeleteProject);
            Utils.OnReceive(DownLoadMsg.BTN_TASK_PAUSE.ToString(), loadStateChange);

        }
        ~TransUIMgr()
        {
           
            
            Utils.BeRemoved(DownLoadMsg.DOWNLOAD_FAIL.ToString(), loadStateChange);
            Utils.BeRemoved(DownLoadMsg.ZONE_DOWNLOADING.ToString(), loadStateChange);
            Utils.BeRemoved(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), loadStateChange);
            Utils.BeRemoved(DownLoadMsg.DOWNLOAD_CANCEL.ToString(), loadStateChange);
            Utils.BeRemoved(DownLoadMsg.DOWNLOAD_WAIT.ToString(), loadStateChange);
            Utils.BeRemoved(DownLoadMsg.BTN_TASK_PAUSE.ToString(), loadStateChange);
            Utils.BeRemoved(DownLoadMsg.DELETE_ITEM.ToString(), DeleteProject);
        }
        public bool ShowDowningState(DownLoadStatus status)
        {
            // Pause and wait count as in progress, so a paused or queued download shows the same
            // widget as an active one.
            return status == DownLoadStatus.PAUSE || status == DownLoadStatus.WAIT || status == DownLoadStatus.DOWNLOAD;
        }
        public void Clear()
        {
            // The current NPC is kept, so the next SetData for it rebuilds its list from scratch.
            transITtemDic.Clear();
            nowChooseItemData = null;
        }
        void loadStateChange(IMessage rMessage)
        {
            // Message data must be a ProjectData; the update is forwarded only if at least one
            // entry of the current NPC matched its project id.
            var projectData = (ProjectData)rMessage.Data;
            var list = this.RefreshData(projectData);
            if (null != list)
            {
                Utils.Send(TransSpaceMsg.LOAD_STATE_CHANGE.ToString(), projectData);

            }
        }
        void DeleteProject(IMessage rMessage)
        {
            var projectData = (ProjectData)rMessage.Data;
            var isChange = false;
            // Only entries of the current NPC are reset to the undownloaded state; cached lists of
            // other NPCs keep their old status.
            foreach (var item in TransItemDataLists)
            {
                if (item.projectId == projectData.projectId)
                {
                    item.status = DownLoadStatus.DEFAULT;
                    item.curSize = 0;
                    isChange = true;
                }
            }
            if (isChange)
            {
                Utils.Send(TransSpaceMsg.LOAD_STATE_CHANGE.ToString(), projectData);
            }
           

        }
        List<TransItemData> RefreshData(ProjectData info)
        {
            List<TransItemData> transDatas = null;;
            // A null info, like a project id with no match, yields null, which tells
            // loadStateChange not to re-broadcast.
            if (info == null) return transDatas;
           

            foreach (var item in TransItemDataLists)
            {

                if (item.projectId == info.projectId)
                {
                    // Every entry with the project id is updated, so one project listed twice
                    // updates both entries.
                    item.status = info.status;
                    item.curSize = info.curSize;
                    if (transDatas == null)
                    {
                        transDatas = new List<TransItemData>();
                    }
                    transDatas.Add(item);
                }


            }
            return transDatas;
            
            
       
        }


        public void SetData(NPCObject npc, List<ClientFunction> cfuntion)
        {
            // Returns at once; entries are added later, as each project-info callback arrives.
            CoroutineZion.Instance.StartCoroutine(SetDataByCor(npc, cfuntion));
        }
        IEnumerator SetDataByCor(NPCObject npc, List<ClientFunction> cfuntion)
        {
            while (!Singleton<ZoneDownload_UIManager>.Inst.isInitSuccess)
            {
                // Polls once per frame until the download UI manager reports it is initialised.
                yield return null;
            }
            // Every SetData makes its NPC the current one; only the first per NPC id builds its
            // list, repeat calls keep the cached one.
            if (null == npc || null == cfuntion || cfuntion.Count == 0) yield break;
            if (npc.Info.nowNPCType != NPCType.TransNpc) yield break;
            nowTransNpc = npc;
            if (transITtemDic.ContainsKey(npc.Id)) yield break;
            
            transITtemDic[npc.Id] = new List<TransItemData>();

            var isAddOk = false;
            var resetCount = 0;
            for (var i = 0; i < cfuntion.Count; i++)
            {
                var item = cfuntion[i];

                if (!String.IsNullOrEmpty(item.Param))
                {
                    // The first space-separated token of Param is the space id, e.g. Param "1001
                    // x" gives lo = 1001; if it does not parse as a long, the function is skipped.
                    var strs = item.Param.Split(' ');
                    if (strs.Length != 0)
                    {
                        if (long.TryParse(strs[0], out long lo))
                        {
                            // Desc holds "name|specialName|description". Missing fields are
                            // padded empty, so the callback can read all three.
                            var sttemp = item.Desc.Split('|').ToList();
                            while (sttemp.Count < 3)
                            {
                                sttemp.Add("");
                            }
                            // The completion flag and the frame counter are reset for every
                            // request, so each function waits for its own callback.
                            isAddOk = false;
                            resetCount = 0;
                            SpaceManager.GetProjectInfo(lo,(errorCode, data) =>
                            {
                                if (errorCode == 0)
                                {
                                    // An entry already held in SpaceManager.projItems for this
                                    // project id is used in place of the fetched data.
                                    if (SpaceManager.projItems.ContainsKey(data.projectId))
                                    {
                                        data = SpaceManager.projItems[data.projectId];
                                    }
                                    var transItemData = new TransItemData
                                    {
                                        spaceId = lo,
                                        name = sttemp[0],
                                        specialName = sttemp[1],
                                        detailDescription = string.IsNullOrEmpty(data.des)? sttemp[2]: data.des,
                                        status = data.status,
                                        curSize = data.curSize,
                                        iconUrl = data.iconUrl,
                                        totalSize= data.totalSize,
                                        projectId= data.projectId,
                                        index = i,
                                        sendToServerAction = () => npc.SendInteractionRequest( string.Format("#{0} {1} {2}", item.TriggerType, item.Name, lo))

                                    };
                                    if (transItemData != null)
                                    {
                                        transITtemDic[npc.Id].Add(transItemData);
                                    }
                                }
                                else
                                {
                                    LoggerUtils.LogError(string.Format("副本不存在 id={0}", lo), "");
                                }
                                isAddOk = true;
                            });
                        }
                        // Waits up to 200 frames for the callback before moving on; a later
                        // callback still adds its entry, so entries are added in the order their
                        // callbacks arrive.
                        while (!isAddOk && resetCount < 200)
                        {
                            resetCount++;
                            yield return null;
                        }
                    }
                }
               


            }
        }
       

      

       

        public void SetNowChooseData(TransItemData data)
        {
            // A null entry is ignored, so the current choice can only go back to null through
            // Clear.
            if (data == null) return;
            nowChooseItemData = data;
            
        }
        public void ChangeByState(GameObject go1, GameObject go2, GameObject go3, DownLoadStatus status)
        {
            // Exactly one widget is shown per known status: go1 for not yet downloaded or failed,
            // go2 while downloading, paused or waiting, and go3 once downloaded; any other status
            // hides all three.
            go1.SetActive(status == DownLoadStatus.DEFAULT || status == DownLoadStatus.FAIL);
            go2.SetActive(ShowDowningState(status));
            go3.SetActive(status == DownLoadStatus.SUCCESS);
        }

        public void TransTo(int inde, long spaceID)
        {
            // Both the index and the space id must match; if nothing matches, no request is sent.
            var data = TransItemDataLists.Find(x => x.index == inde && x.spaceId == spaceID);
            if (null != data)
            {
                data.sendToServerAction?.Invoke();
            }
        }

        public void GotoSpace(ProjectData item)
        {
            if (item == null) return;
            // The first entry of the current NPC with this project id is used; if none exists, a
            // tip is shown instead of travelling.
            var transItemData = this.TransItemDataLists.Find(x => x.projectId == item.projectId);

            if (transItemData != null)
            {
                transItemData.sendToServerAction?.Invoke();
                
            }
            else
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("不能前往此副本");
            }
        }

        public void GotoPersonSpace(string str)//进入个人空间
        {
            // Text that does not parse as an unsigned 64-bit id is ignored without any message.
            if (UInt64.TryParse(str, out var cid))
            {
                // Visiting the copy the player is already in only shows a tip, and no request is
                // sent.
                if (cid != NetworkManager.Instance.CurSpaceCopyId)
                {
                    string cmd = string.Format("#personal_copy_visit {0}", cid);
                    LoggerUtils.Log("GotoPersonSpace SendMsg=" + cmd , "");
                    Player.Instance.GetComponentInChildren<NetworkAvatar>().SendInteractionRequest(cmd, (NetworkErrorCode errorCode, string message) =>
                    {
                        bool isError = false;
                        LoggerUtils.Log($"personal_copy_visit callback  errorCode={errorCode}  message={message}" , "");
                        if (errorCode == NetworkErrorCode.Success)
                        {
                            // Success counts as a failure when the server also returns a non-empty
                            // message, so either a bad code or any message shows the failure tip.
                            isError = !string.IsNullOrEmpty(message);
                        }
                        else
                        {
                            isError = true;
                        }
                        if (isError)
                        {
                            Baidu.Meta.MCK.UI.Utils.ShowTips("进入空间失败");
                        }
                    });
                }
                else
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips("您正在此空间");
                }
            }
        }

        public void InitPosInSpace()
        {
            var cmd = "#get_space_start_pos";
            Player.Instance.GetComponentInChildren<NetworkAvatar>().SendInteractionRequest(cmd, (NetworkErrorCode err, string msg) =>
            {
                if (err == NetworkErrorCode.Success)
                {
                    Vector3 pos = Vector3.zero;
                    Vector3 angle = Vector3.zero;
                    JsonData d = JsonMapper.ToObject(msg);
                    // All six fields must parse, checked in order and stopping at the first
                    // failure; if any fails, the player is not moved at all.
                    if (float.TryParse(d.GetValue("x").ToString(), out pos.x) &&
                        float.TryParse(d.GetValue("y").ToString(), out pos.y) &&
                        float.TryParse(d.GetValue("z").ToString(), out pos.z) &&
                        float.TryParse(d.GetValue("dx").ToString(), out angle.x) &&
                        float.TryParse(d.GetValue("dy").ToString(), out angle.y) &&
                        float.TryParse(d.GetValue("dz").ToString(), out angle.z))
                    {
                        // The tracking origin is moved, not the avatar, so the whole play space is
                        // placed at the start position and rotated to the start rotation.
                        Player.Instance.trackingOriginTransform.position = pos;
                        Player.Instance.trackingOriginTransform.eulerAngles = angle;
                    }
                }
                else
                {
                    Debug.LogError($"get start pos failed!");
                }
            });
        }
    }
}
