/*
 * Coordinates NPC spawning and skin state for the current space. The manager listens on a message
 * dispatcher for space leave, map loading, interaction and NPC-info events. On an instantiate
 * request LoadNPC runs on a shared coroutine runner: it creates the pooled root, factory and
 * dialogue data on first use, waits for the skin config JSON and the space NPC info, then merges
 * config and network vars and asks the factory to create the NPC. Skin overrides use the configs
 * loaded from that JSON, and a per-netID set marks local skin changes that expire after two
 * seconds. NPCManagerObjct, placed on the root, resets the manager and the UI singletons when that
 * root is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World;
using Baidu.Meta.MCK.Friend;
using Baidu.VR.LitJson;
using com.ootii.Messages;
using Baidu.VR;
using Baidu.VR.Zion;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.NPC.Core;
using Hotfix.Standard.NPC.Data;
using Hotfix.Standard.UI.NPCTrans;
using System.Linq;
using Baidu.Meta.MCK.InfiniteMap;

namespace Hotfix.Standard.NPC
{
    /// <summary>
    /// The constructor registers the dispatcher listeners and the finalizer removes the same ones.
    /// </summary>
    public class NPCManager : Singleton<NPCManager>
    {
        GameObject root;
        public NPCFactory npcFactory;
        private NPCDialogue npcDialogue;
        /// <summary>
        /// Set true when the active apply finishes outside the big world, or when all big-world
        /// layers have loaded; Reset sets it back to false.
        /// </summary>
        public bool IsWorking { get; private set; } = false;
        /// <summary>
        /// Stays null until the first load succeeds; LoadNPCSkinConf uses null to decide whether to
        /// load.
        /// </summary>
        Dictionary<int, SkinConf> skinConfs = null;
        public NPCManager()
        {
            InitNPCComponent();
        }
        private void InitNPCComponent()
        {
            MessageDispatcher.AddListener(MetaEngineMsg.NetworkTransferNPCAwake.ToString(), OnNetworkTransferNPCAwake, true);
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent, true);
            MessageDispatcher.AddListener(InfiniteMapMessage.AllLayersLoaded.ToString(), OnBigWorldAllLayerLoaded);
            MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent);
            MessageDispatcher.AddListener(RadioMsg.ApplyActiveFinished.ToString(), OnApplyActiveFinished, true);
            
        }

        ~NPCManager()
        {
            MessageDispatcher.RemoveListener(MetaEngineMsg.NetworkTransferNPCAwake.ToString(), OnNetworkTransferNPCAwake, true);
            MessageDispatcher.RemoveListener("NewCoreEvent", OnCoreEvent, true);
            MessageDispatcher.RemoveListener(InfiniteMapMessage.AllLayersLoaded.ToString(), OnBigWorldAllLayerLoaded);
            MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent);
            MessageDispatcher.RemoveListener(RadioMsg.ApplyActiveFinished.ToString(), OnApplyActiveFinished, true);

        }

        /// <summary>
        /// In the big world, IsWorking waits for OnBigWorldAllLayerLoaded instead.
        /// </summary>
        void OnApplyActiveFinished(IMessage rMessage)
        {
            if(DllMain.curSpaceId != DllMain.spaceBigWorldId)
            {
                IsWorking = true;
            }
        }
        /// <summary>
        /// On leaving a space the factory's NPCs are cleaned and local skin marks dropped, but the
        /// factory and dialogue objects are kept, unlike Reset.
        /// </summary>
        public void OnCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            if (coreEvent.type == Baidu.Meta.MCK.MetaCore.Message.CoreEventType.LeaveSpace.ToString())
            {
                if (npcFactory != null)
                {
                    npcFactory.Clean();
                }
                CleanLocalChangeSkin();
            }
        }

        /// <summary>
        /// Branches on the event type string: interaction updates, nearby NPC info, and space info,
        /// which resets the per-space skins.
        /// </summary>
        void OnInternalCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            if(coreEvent.type == "InteractionUpd")
            {
                OnCollectingEvent(coreEvent);
            }
            else if(coreEvent.type == "NpcInfoUpd")
            {
                OnNeabyNpcUpd(coreEvent);
            }
            else if(coreEvent.type == Baidu.VR.Zion.Internal.Message.CoreEventType.Spaceinfo.ToString())
            {
                Baidu.Meta.MCK.MetaCore.Message.WorldSpaceInfo info = (Baidu.Meta.MCK.MetaCore.Message.WorldSpaceInfo)coreEvent.data;
                CheckNpcInfo.ResetSpaceSkin(info.spaceId);
            }
        }
        
        /// <summary>
        /// Runs on the shared CoroutineZion runner, so loading does not depend on any NPC object
        /// staying alive.
        /// </summary>
        public void OnReceiveData(InstantiateNPCMessage data)
        {
            Singleton2<CoroutineZion>.Instance.StartCoroutine(LoadNPC(data));
        }

        /// <summary>
        /// Every transferred NPC object gets a HotFixNetworkTransNPC component.
        /// </summary>
        public void OnNetworkTransferNPCAwake(IMessage rMessage)
        {
            GameObject target = (GameObject)rMessage.Data;
            if (target != null)
            {
                HotFixNetworkTransNPC npcController = target.AddComponent<HotFixNetworkTransNPC>();
            }
        }

        public DialogueInfo GetDialogueByID(string id)
        {
            return npcDialogue.GetDialogueByID(id);
        }

        //重进Space时，场景会被卸载，避免残留数据导致错误
        public void Reset()
        {
            IsWorking = false;
            if (npcFactory!=null)
            {
                npcFactory.Clean();
                npcFactory = null;
            }
            npcDialogue = null;
            CleanLocalChangeSkin();
        }
        
        void OnBigWorldAllLayerLoaded(IMessage rMessage)
        {
            IsWorking = true;
        }
        /// <summary>
        /// Handles "$collect_start &lt;staticId&gt; &lt;timestamp&gt;" and "$collect_end
        /// &lt;staticId&gt; &lt;code&gt;", split on spaces; fewer than three parts are ignored, and
        /// a non-numeric third part throws from float.Parse or int.Parse.
        /// </summary>
        private void OnCollectingEvent(CoreEvent coreEvent)
        {
            var data = (string) coreEvent.data;
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            
            if (data.StartsWith("$collect_start"))
            {
                var temp = data.Split(' ');
                if (temp.Length < 3)
                {
                    return;
                }
                var staticId = temp[1];
                var timestamp = float.Parse(temp[2]);
                Singleton<NPCUIManager>.Inst.EnterNPCCapture(staticId, timestamp);
            }
            else if (data.StartsWith("$collect_end"))
            {
                var temp = data.Split(' ');
                if (temp.Length < 3)
                {
                    return;
                }

                var staticId = temp[1];
                var code = (NetworkErrorCode)int.Parse(temp[2]);
                // Both sides are compared as ints; a match shows a tip and is passed on to
                // EndNPCCapture.
                var capturedByOthers = (int)code == (int)NetworkErrorCode.SCENE_CHARACTER_CAPTURED_ERROR;
                if (capturedByOthers)
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips("已被其他⽤户采集");
                }
                Singleton<NPCUIManager>.Inst.EndNPCCapture(staticId, capturedByOthers);
            }
        }
        
        /// <summary>
        /// Forwards the info and client functions to the network object with the same id; an
        /// unknown id is ignored.
        /// </summary>
        private void OnNeabyNpcUpd(CoreEvent coreEvent)
        {
            NpcInfo info = coreEvent.data as NpcInfo;
                
            var networkObject = Singleton2<NetworkSetting>.Instance.GetObject(info.Id);
            if (networkObject != null)
            {               
                networkObject.ReceiveData(info, 0);
                networkObject.ReceiveClientFunctions(info.ClientFunctions);
            }
        }

        /// <summary>
        /// Runs once per instantiate request; the first request creates the shared root, factory
        /// and dialogue, and later requests reuse them.
        /// </summary>
        IEnumerator LoadNPC(InstantiateNPCMessage data)
        {
            
            if (root == null)
            {
                root = new GameObject("NPCPool");
                root.AddComponent<NPCManagerObjct>();
            }

            if (npcFactory == null)
            {
                npcFactory = new NPCFactory(root.transform);
            }
            
            if (npcDialogue == null)
            {
                npcDialogue = new NPCDialogue();
                npcDialogue.InitDialogRoot();
                npcDialogue.LoadDialogueData();
            }
            
            bool skinConfLoaded = false;
            // The callback sets the flag that the loop below checks each frame; with force false
            // and configs cached, it is set at once.
            LoadNPCSkinConf(() => { skinConfLoaded = true;}, false);
            while (!skinConfLoaded) yield return null;
            // InstantiateNPC reads CheckNpcInfo.spaceNPCConf, so it waits until the space NPC info
            // has arrived.
            yield return new WaitUntil(() => DllMain.IsGetSpaceNpcInfo);
            InstantiateNPC(data);
            
        }

        private static string NPCSkinConfPath => "NPCSkin.json";
        public void LoadNPCSkinConf(Action onLoadEnd, bool force)
        {
            // Without force, cached configs end the call here and the callback runs synchronously.
            if (!force && skinConfs != null)
            {
                onLoadEnd?.Invoke();
                return;
            }
            
            // The callback runs after every completed load, including a failed one, which leaves
            // skinConfs unchanged.
            InternalAddressable.LoadAssetAsync<TextAsset>(NPCSkinConfPath).Completed += (AsyncOperationHandle<TextAsset> obj) =>
            {
                if (obj.Result != null)
                {
                    if (obj.Status == AsyncOperationStatus.Succeeded)
                    {
                        skinConfs = new Dictionary<int, SkinConf>();
                        string content = obj.Result.text;
                        JsonData jd = JsonMapper.ToObject(content);

                        for (int i = 0, imax = jd.Count; i < imax; ++i)
                        {
                            JsonData element = jd[i];
                            SkinConf sc = new SkinConf()
                            {
                                id = (int)element["id"],
                                name = (string)element["name"],
                                prefab = (string)element["prefab"],
                                showEffect = (string)element["showEffect"],
                            };

                            // "cmdReplaces" holds pairs joined by '&', each "src,new", so
                            // "a,b&c,d" maps a to b and c to d; a repeated src throws from
                            // Dictionary.Add.
                            if (element.TryGetValue("cmdReplaces", out JsonData cmdReplaces))
                            {
                                string cmdrStr = (string)cmdReplaces;
                                if(!string.IsNullOrEmpty(cmdrStr))
                                {
                                    sc.cmdReplaces = new Dictionary<string, string>();
                                    string[] rstrs = cmdrStr.Split('&');
                                    foreach (string rs in rstrs)
                                    {
                                        string[] r = rs.Split(',');
                                        sc.cmdReplaces.Add(r[0], r[1]);
                                    }
                                }
                            }

                            // When ids repeat, the first entry wins.
                            if (!skinConfs.ContainsKey(sc.id)) skinConfs.Add(sc.id, sc);
                        }
                    }
                }

                onLoadEnd?.Invoke();
            };
        }
        /// <summary>
        /// Returns null when no config has the given id.
        /// </summary>
        public SkinConf GetSkinConf(int skin)
        {
            SkinConf result;
            skinConfs.TryGetValue(skin, out result);
            return result;
        }

        void ModifyInfoSkin(CheckNpcInfo.Info info, InstantiateNPCMessage data)
        {
            if (data.skinChanged)
            {
                ModifyInfoSkin(info, data.info.LocalSkinID);
            }
        }

        /// <summary>
        /// After the delay, drops the local-change mark; SkinLocalChangeEnd also removes this
        /// coroutine's entry from waitChangeSkins.
        /// </summary>
        IEnumerator cWaitChangeSkin(ulong netID, float sec)
        {
            yield return new WaitForSeconds(sec);
            SkinLocalChangeEnd(netID);
            StopChangeSkin(netID);
        }
        Dictionary<ulong, IEnumerator> waitChangeSkins = new Dictionary<ulong, IEnumerator>();
        /// <summary>
        /// Any pending timer for the same netID is stopped and removed first, so the Add below
        /// cannot hit a duplicate key.
        /// </summary>
        void WaitChangeSkin(ulong netID, float sec)
        {
            StopChangeSkin(netID);
            IEnumerator cor = cWaitChangeSkin(netID, sec);
            waitChangeSkins.Add(netID, cor);
            SingletonDontDestroy<App>.Instance.StartCoroutine(cor);
        }

        void StopChangeSkin(ulong netID)
        {
            if(waitChangeSkins.TryGetValue(netID, out IEnumerator cor))
            {
                Utils.TryStopAppCoroutine(ref cor);
                waitChangeSkins.Remove(netID);
            }
        }

        /// <summary>
        /// NetIDs with a local skin change still marked; each mark expires after 2 s through
        /// WaitChangeSkin unless it is ended earlier.
        /// </summary>
        HashSet<ulong> skinLocalChanges = new HashSet<ulong>();
        /// <summary>
        /// A repeat call while the mark is set does not restart the 2 s timer.
        /// </summary>
        public void SkinLocalChangeBegin(ulong netID)
        {
            if (!skinLocalChanges.Contains(netID))
            {
                Debug.Log(string.Format("skin change ++ {0}", netID));
                skinLocalChanges.Add(netID);
                WaitChangeSkin(netID, 2.0f);
            }
        }

        public void SkinLocalChangeEnd(ulong netID)
        {
            if (skinLocalChanges.Contains(netID))
            {
                Debug.Log(string.Format("skin change -- {0}", netID));
                skinLocalChanges.Remove(netID);
                StopChangeSkin(netID);
            }
        }

        public bool IsLocalChangeSkin(ulong netID)
        {
            return skinLocalChanges.Contains(netID);
        }

        public void CleanLocalChangeSkin()
        {
            skinLocalChanges.Clear();
        }

        /// <summary>
        /// Returns true only when the info's skin actually changes. A positive id replaces skinInfo
        /// with the config's name and prefab and throws if no config has that id; zero or less
        /// clears it. Example: skin 3 with skinID 3 gives false, while skinID 0 with a skin set
        /// gives true and null skinInfo.
        /// </summary>
        public bool ModifyInfoSkin(CheckNpcInfo.Info info, int skinID)
        {
            bool result = false;

            if (skinID > 0)
            {
                SkinConf skin = skinConfs[skinID];

                if (info.skinInfo == null || info.skinInfo.skin != skinID)
                {
                    result = true;
                    info.skinInfo = new CheckNpcInfo.SkinInfo();
                    info.skinInfo.skin = skinID;
                    info.skinInfo.skinName = skin.name;
                    info.skinInfo.skinPrefab = skin.prefab;
                }
            }
            else
            {
                if (info.skinInfo != null)
                {
                    result = true;
                    info.skinInfo = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the current space's config for this static id, or falls back to space "0". Example:
        /// space 42 lacks id 7 but "0" has it, so space 0's entry is used. If neither has it,
        /// onComplete is invoked here; otherwise it is not invoked here.
        /// </summary>
        private void InstantiateNPC(InstantiateNPCMessage data)
        {
            ulong spaceId = DllMain.curSpaceId;
            string staticId = data.staticId.ToString();
            if (!CheckNpcInfo.spaceNPCConf.ContainsKey(spaceId.ToString()) 
                || !CheckNpcInfo.spaceNPCConf[spaceId.ToString()].ContainsKey(staticId)) spaceId = 0;
            bool hasCompleted = true;

            if (CheckNpcInfo.spaceNPCConf.ContainsKey(spaceId.ToString()) 
                && CheckNpcInfo.spaceNPCConf[spaceId.ToString()].ContainsKey(staticId))
            {
                hasCompleted = false;

                CheckNpcInfo.Info info = CheckNpcInfo.spaceNPCConf[spaceId.ToString()][staticId];
                ModifyInfoSkin(info, data);

                MapObjectInfo netInfo = data.info;
                // Network vars are merged into the config's vars before the factory creates the
                // NPC.
                CheckNpcInfo.MergeVars(netInfo.Pool.AllVars, info.allVars);
                npcFactory.CreateNPC(data, info, netInfo);
            }

            if (hasCompleted) data.onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Sits on the NPC root; destroying it resets NPCManager and calls Clear on the NPCUIManager
    /// and TransUIMgr singletons.
    /// </summary>
    public class NPCManagerObjct : XRBehaviour
    {
        public override void Awake()
        {
            base.Awake();
            MessageDispatcher.AddListener(LogicMsg.ON_START.ToString(), OnRestart, true);
        }
        
        /// <summary>
        /// Each ON_START message clears the NPC UI state.
        /// </summary>
        private void OnRestart(IMessage rMessage)
        {
            Singleton<NPCUIManager>.Inst.Clear();
        }
        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener(LogicMsg.ON_START.ToString(), OnRestart, true);
            Singleton<NPCManager>.Inst.Reset();
            Singleton<NPCUIManager>.Inst.Clear();
            Singleton<TransUIMgr>.Inst.Clear();
        }
    }
    
    
    /// <summary>
    /// One entry parsed from NPCSkin.json, keyed by id in skinConfs.
    /// </summary>
    public class SkinConf
    {
        public int id;
        public string name;
        public string prefab;
        public string showEffect;
        public Dictionary<string,string> cmdReplaces;    //src, new
    }
}
