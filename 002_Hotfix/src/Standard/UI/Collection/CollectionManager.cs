/*
 * Singleton that holds the collection config tables and sends text commands to the server.
 * InitConfigData loads the two tables once. GetCollectionData asks for all groups and marks
 * rewards received and items collected on those same config objects, so UI items built from them
 * see the changes. Every request goes through SendInteractionRequest, which wraps the command and
 * its callback in a SyncObject and posts it as a "NewSyncObject" message; the callback runs when
 * that message's handler replies. Lookup helpers map backpack item ids to collection ids, with 0
 * meaning not found. collectionData must already be loaded before GetCollectionData, which uses it
 * without loading it.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.UI;
using Baidu.VR.LitJson;
using com.ootii.Messages;
using Hotfix.Standard.UI.Collection;
using UnityEngine;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionManager : Singleton<CollectionManager>
    {
        public CollectionData collectionData;
        public CollectionItemsData collectionItemsData;
        /// <summary>
        /// Not assigned in this class; OnCollectionAdded and CollectionItem.OnClickCollectedItem
        /// both need it to hold the open collection panel.
        /// </summary>
        public GameObject _collectionPanel;

        public void OpenCollectionPanel()
        {
            // Tables are loaded before the panel opens so that the panel can read them.
            InitConfigData();
            Utils.OpenPanel("UI/Collection/CollectionPanel.prefab", null, false);
        }

        public void InitConfigData()
        {
            // Each table loads only while null; later calls reuse the cached objects, including
            // any state written into them.
            if (collectionData == null)
            {
                collectionData = Zion.Instance.MainConfig.GetConfig<CollectionData>();
            }

            if (collectionItemsData == null)
            {
                collectionItemsData = Zion.Instance.MainConfig.GetConfig<CollectionItemsData>();
            }
        }

        public void GetCollectionData(Action onComplete)
        {
            // Group id 0 requests every tab at once.
            SendGetCollectionDataReq(0, (code, msg) =>
            {
                // On failure onComplete still runs, so callers such as CheckIsInPack go on with
                // the cached state.
                if (code != NetworkErrorCode.NetworkSuccess)
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    return;
                }

                JsonData jsonData = JsonMapper.ToObject(msg);
                LoggerUtils.Log($"Get collection data code {code} msg {msg}", "CollectionManager");
                // A null or non-array reply skips all parsing but still reaches onComplete.
                if (jsonData != null && jsonData.GetJsonType() == JsonType.Array)
                {
                    for (int i = 0; i < jsonData.Count; i++)
                    {
                        // A missing group_id reads as 0.
                        int groupId = jsonData[i].GetValue("group_id", 0);
                        CollectionTabData tabData = collectionData.tabDatas.Find(obj => obj.tabId == groupId);
                        if (tabData != null)
                        {
                            JsonData rewardData = jsonData[i].GetValue("reward_done");
                            // Each reward_done entry is a collected-count threshold; for example,
                            // [3, 5] marks the rewards with collectionRequireCount 3 and 5 as
                            // received. Flags are only ever set true here.
                            for (int j = 0; j < rewardData.Count; j++)
                            {
                                int rewardCount = Utils.TryParseInt(rewardData[j]);
                                for (int k = 0; k < tabData.rewardDatas.Length; k++)
                                {
                                    if (tabData.rewardDatas[k].collectionRequireCount == rewardCount)
                                    {
                                        tabData.rewardDatas[k].isReceived = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            LoggerUtils.LogError($"本地收藏表页签id {groupId}不存在!", "CollectionManager");
                        }

                        // The item list is applied even when its group is missing from the local
                        // table.
                        JsonData dataArray = jsonData[i].GetValue("list");
                        for (int j = 0; j < dataArray.Count; j++)
                        {
                            // The id is read as text (default "") and then parsed to a long.
                            long itemId = Utils.TryParseLong(dataArray[j].GetValue("id", ""));
                            CollectionItemData configItem =
                                collectionItemsData.datas.Find(obj => obj.collectionItemId == itemId);
                            if (configItem != null)
                            {
                                configItem.getTime = dataArray[j].GetValue("time", 0);
                                configItem.status = CollectionItemStatus.Collected;
                            }
                            else
                            {
                                LoggerUtils.LogError($"本地藏品表藏品id {itemId}不存在!", "CollectionManager");
                            }
                        }

                        if (tabData != null)
                        {
                            // Counts every entry in the list, including entries whose ids were not
                            // found in the config.
                            tabData.collectedCount = dataArray.Count;
                        }
                    }

                    // Same backpack refresh as CollectionItem.Refresh, applied to every item that
                    // is not collected.
                    for (int i = 0; i < collectionItemsData.datas.Count; i++)
                    {
                        if (collectionItemsData.datas[i].status != CollectionItemStatus.Collected)
                        {
                            collectionItemsData.datas[i].itemCount =
                                Baidu.Meta.MCK.BackPack.BackpackDataManager.Instance.GetItemNum(collectionItemsData.datas[i]
                                    .associatedItemId);
                            collectionItemsData.datas[i].GetItemCount();
                        }
                    }
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        public void SendAddCollectionReq(long collectionItemId, Action<NetworkErrorCode, string> response)
        {
            // For example, id 1001 gives "#explore_coll_add 1001".
            string cmd = string.Format("#explore_coll_add {0}", collectionItemId);
            SendInteractionRequest(cmd, response);
        }

        // group_id 拉取对应收藏表页签下已收藏信息 0：拉取所有
        private void SendGetCollectionDataReq(int groupId, Action<NetworkErrorCode, string> response)
        {
            string cmd = string.Format("#explore_coll_get_all {0}", groupId);
            SendInteractionRequest(cmd, response);
        }

        // 领取奖励 group_id所属收藏表页签 target_count领取目标对应的收藏品数量
        public void SendGetRewardReq(int groupId, int targetCount, Action<NetworkErrorCode, string> response)
        {
            // For example, group 2 and target 5 give "#explore_coll_reward 2 5".
            string cmd = string.Format("#explore_coll_reward {0} {1}", groupId, targetCount);
            SendInteractionRequest(cmd, response);
        }

        public void SendTransReq(long collectionItemId, Action<NetworkErrorCode, string> response)
        {
            string cmd = string.Format("#explore_coll_trans {0}", collectionItemId);
            SendInteractionRequest(cmd, response);
        }

        private void SendInteractionRequest(string cmd, Action<NetworkErrorCode, string> response)
        {
            // Each request gets a new SyncObject, and the response delegate travels with it.
            SyncObject syncObject = new SyncObject();
            syncObject.cmd = cmd;
            syncObject.response = response;
            MessageDispatcher.SendMessageData("NewSyncObject", syncObject);
        }

        public void OnCollectionAdded(long collectionItemId)
        {
            // Broadcasts to message listeners first, then updates the panel directly.
            MessageDispatcher.SendMessageData("OnCollectionAdded", collectionItemId);
            _collectionPanel.GetComponent<CollectionPanel>().OnCollectionAdded();
        }

        public long GetCollectionId(ulong backpackItemId)
        {
            InitConfigData();
            // Returns 0 when the table is missing or no entry matches the backpack id.
            if (collectionItemsData == null) return 0;
            var data = collectionItemsData.datas.Find(obj => obj.associatedItemId == backpackItemId);
            LoggerUtils.Log($"GetCollectionId backpackItemId {backpackItemId} collectionId {(data == null ? 0 : data.collectionItemId)}", "");
            if (data != null) return data.collectionItemId;
            return 0;
        }

        /// <summary>
        /// Returns the first non-zero id in list order, or 0 for an empty list or no match.
        /// </summary>
        public long GetCollectionId(List<ulong> backpackItemIds)
        {
            long collectionId = 0;
            foreach (var backpackItemId in backpackItemIds)
            {
                collectionId = GetCollectionId(backpackItemId);
                if (collectionId != 0) return collectionId;
            }

            return collectionId;
        }

        public void CheckIsInPack(long collectionItemId, Action<bool> callback)
        {
            // Fetches the server state before answering; the callback gets true only for
            // Collected, and false for unknown ids.
            GetCollectionData(() =>
            {
                var data = collectionItemsData.datas.Find(obj => obj.collectionItemId == collectionItemId);
                if (data != null)
                {
                    callback?.Invoke(data.status == CollectionItemStatus.Collected);
                }
                else
                {
                    callback?.Invoke(false);
                }
            });
        }

        public string GetResourcePath(string collectionItemId)
        {
            // A null or empty id returns "" before any table is loaded.
            if (string.IsNullOrEmpty(collectionItemId)) return "";
            long id = Utils.TryParseLong(collectionItemId);
            InitConfigData();
            var data = collectionItemsData.datas.Find(obj => obj.collectionItemId == id);
            if (data == null) return "";
            return data.resourcePath;
        }
    }
}
