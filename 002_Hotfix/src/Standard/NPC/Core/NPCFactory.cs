/*
 * Loads NPC GameObjects from Addressables, sets them up as networked NPCs, and manages a pool of
 * particle effects. CreateNPC picks a path from the NPC info: an avatar customization asset or a
 * plain prefab. Each path loads asynchronously, then keeps the object inactive while it places it
 * and adds the NPC, network and script components, activates it, and registers it with the network
 * layer. Effects come from the pool when one is free, or are loaded otherwise. After their
 * particle duration they are deactivated and returned. PoolItem records which asset system
 * produced each instance, so Clean can release it through that same system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.AvatarCustomizationLogic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Baidu.Meta.MCK;
using Hotfix.Standard.NPC;

namespace Hotfix.Standard.NPC.Core
{
    /// <summary>
    /// A pooled effect object together with the mark telling Clean how it was created and how it
    /// must be released.
    /// </summary>
    public class PoolItem
    {
        public EAssetMark assetMark;
        public GameObject go;

        public PoolItem(EAssetMark assetMark, GameObject go)
        {
            this.assetMark = assetMark;
            this.go = go;
        }

        /// <summary>
        /// true means the instance came from InternalAddressable and false means it came from the
        /// global Addressables, matching the flag InstantiatePrefab reports.
        /// </summary>
        public PoolItem(bool isInternal, GameObject go)
        {
            assetMark = isInternal ? EAssetMark.Internal : EAssetMark.Global;
            this.go = go;
        }
    }
    public class NPCFactory
    {
        private Transform rootPath;

        //粒子特效对象池
        public PoolMgr<string, PoolItem> effPoolMgr;

        public NPCFactory(Transform trans)
        {
            this.rootPath = trans;

            // The pool's factory copies an existing item and keeps the source's name. The copy is
            // marked Clone, so Clean releases no asset for it.
            effPoolMgr = new PoolMgr<string, PoolItem>(obj =>
            {
                var nextobj = GameObject.Instantiate(obj.go);
                nextobj.name = obj.go.name;
                return new PoolItem(EAssetMark.Clone, nextobj);
            }, true);
        }

        /// <summary>
        /// Internal and Global instances are released through the asset system that loaded them;
        /// Clone items are skipped. Reset runs last, after every pooled item has been visited.
        /// </summary>
        public void Clean()
        {
            effPoolMgr.ForeachAll((id, obj) =>
            {
                if (obj != null)
                {
                    if (obj.assetMark == EAssetMark.Internal)
                    {
                        InternalAddressable.ReleaseInstance(obj.go);
                    }
                    else if (obj.assetMark == EAssetMark.Global)
                    {
                        Addressables.ReleaseInstance(obj.go);
                    }
                }
            });

            effPoolMgr.Reset();
        }

        public void CreateNPC(InstantiateNPCMessage data, CheckNpcInfo.Info info, MapObjectInfo MapObj)
        {
            // Avatar data takes priority over prefab. If both are empty nothing is loaded and
            // data.onComplete is never invoked.
            if (!string.IsNullOrEmpty(info.avatar_data))
            {
                CreateCustomHumanNPC(data, info, MapObj);
            }
            else if (!string.IsNullOrEmpty(info.prefab))
            {
                CreateNormalNPC(data, info, MapObj);
            }
        }

        private void CreateCustomHumanNPC(InstantiateNPCMessage data, CheckNpcInfo.Info info, MapObjectInfo MapObj)
        {
            CreateNPCWithData(info.avatar_data, ((handle) =>
            {
                // On success the object is set up while inactive, so components added here wait to
                // run Awake/OnEnable until SetActive(true), when their data is already set.
                // onComplete runs whether loading succeeded or failed.
                if (handle.Status == AsyncOperationStatus.Succeeded)
                {
                    GameObject go = handle.Result;
                    go.SetActive(false);
                    go.transform.position = MapObj.Position;
                    go.transform.eulerAngles = MapObj.Direction;
                    AddNPCComponent(info, go);
                    var networkObj = AddNetworkObjectComponent(data, MapObj, go);
                    AddNetworkObjectComponent(data, MapObj, go);
                    go.SetActive(true);
                    AddNetworkListener(data, MapObj, networkObj);
                }
                data.onComplete?.Invoke();
            }));
        }

        private void CreateNormalNPC(InstantiateNPCMessage data, CheckNpcInfo.Info info, MapObjectInfo MapObj)
        {
            LoadPrefab(info.prefab, ((handle) =>
            {
                if (handle.Status == AsyncOperationStatus.Succeeded)
                {
                    Baidu.APPFramework.Utility.LoggerUtils.Log("Init npc name " + info.name + ", prefab is " + info.prefab + ", id is " + info.id, "NPC");
                    GameObject go = handle.Result;
                    go.SetActive(false);
                    go.transform.position = MapObj.Position;
                    go.transform.eulerAngles = MapObj.Direction;
                    AddNPCComponent(info, go);
                    var networkObj = AddNetworkObjectComponent(data, MapObj, go);
                    // Only the prefab path attaches the extra hotfix and developer script
                    // behaviours.
                    AddExtraBehaviour(info, go);
                    AddExtraDeveloperBehaviour(info, go);
                    go.SetActive(true);
                    AddNetworkListener(data, MapObj, networkObj);
                }
                data.onComplete?.Invoke();
            }));
        }

        private void AddNPCComponent(CheckNpcInfo.Info info, GameObject o)
        {
            // NPCObject is added only when the info lists no extra or custom scripts; NPCs with
            // scripts rely on those behaviours instead.
            if (info.extra.Count == 0 && info.custom.Count == 0)
            {
                NPCObject nPCObject = o.AddComponent<NPCObject>();
                nPCObject.InitData(info, rootPath);
            }
        }

        private NetworkObject AddNetworkObjectComponent(InstantiateNPCMessage data, MapObjectInfo MapObj, GameObject o)
        {
            // A NetworkObject already on the prefab is reused; otherwise one is added. OnIDChanged
            // is raised so listeners see the instance id.
            NetworkObject networkObj = o.GetComponent<NetworkObject>();
            if (networkObj == null)
                networkObj = o.AddComponent<NetworkObject>();
            networkObj.StaticId = data.staticId;
            networkObj.Id = data.instanceId;
            networkObj.OnIDChanged?.Invoke(data.instanceId);
            networkObj.IsStatic = false;
            networkObj.OwnerId = data.info.OwnerId;
            return networkObj;
        }

        private void AddExtraBehaviour(CheckNpcInfo.Info info, GameObject o)
        {
            var hotfixLogicCustom = o.GetComponents<XRBehaviourUnity>();
            XRBehaviourUnity customBehaviour = null;
            // For each script name in info.extra, an existing component with that scriptClassName
            // is enabled, or a new one is added with that name. customBehaviour is reset at the
            // end of each pass so the next name is searched from scratch.
            for (int i = 0; i < info.extra.Count; i++)
            {
                for (int j = 0; j < hotfixLogicCustom.Length; j++)
                {
                    if (info.extra[i].Equals(hotfixLogicCustom[j].scriptClassName))
                    {
                        customBehaviour = hotfixLogicCustom[j];
                        customBehaviour.enabled = true;
                        break;
                    }
                }
                if (customBehaviour == null)
                {
                    customBehaviour = o.AddComponent<XRBehaviourUnity>();
                    customBehaviour.scriptClassName = info.extra[i];
                }
                AddBaseNpc(customBehaviour, info);
                customBehaviour = null;
            }
        }

        private void AddExtraDeveloperBehaviour(CheckNpcInfo.Info info, GameObject o)
        {
            Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition.XRBehaviourUnity customBehaviour = null;
            var behaviours = o.GetComponents<Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition.XRBehaviourUnity>();
            // Same match-or-add pass as AddExtraBehaviour for the developer-tool behaviour type,
            // but with no BaseNpc setup.
            for (int i = 0; i < info.custom.Count; i++)
            {
                for (int j = 0; j < behaviours.Length; j++)
                {
                    if (info.custom[i].Equals(behaviours[j].scriptClassName))
                    {
                        customBehaviour = behaviours[j];
                        customBehaviour.enabled = true;
                        break;
                    }
                }
                if (customBehaviour == null)
                {
                    customBehaviour = o.AddComponent<Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition.XRBehaviourUnity>();
                    customBehaviour.scriptClassName = info.custom[i];
                }
                customBehaviour = null;
            }
        }

        private void AddBaseNpc(XRBehaviourUnity behaviour, CheckNpcInfo.Info info)
        {
            // With no functions configured nothing is assigned; otherwise each of the four hooks
            // gets its configured name or "" when the key is absent.
            if (info.allFunction.Count == 0)
                return;
            // Looks up the first XRBehaviourUnity on the same object and asks
            // Utils.GetFixComponent for its BaseNpc script.
            BaseNpc npc = Utils.GetFixComponent(behaviour.transform.GetComponent<XRBehaviourUnity>(), "Hotfix.Standard.NPC.BaseNpc") as BaseNpc;
            if (npc != null)
            {
                npc.EnterCFunction = info.allFunction.ContainsKey("EnterCFunction") ? info.allFunction["EnterCFunction"] : "";
                npc.ClickCFunction = info.allFunction.ContainsKey("ClickCFunction") ? info.allFunction["ClickCFunction"] : "";
                npc.ColliderEnter = info.allFunction.ContainsKey("ColliderEnter") ? info.allFunction["ColliderEnter"] : "";
                npc.ColliderExit = info.allFunction.ContainsKey("ColliderExit") ? info.allFunction["ColliderExit"] : "";
            }
        }

        private void AddNetworkListener(InstantiateNPCMessage data, MapObjectInfo MapObj, NetworkObject netObj)
        {
            // The instance pool is applied first and the map object's pool second, both with the
            // message timestamp. Inited is set only after both pools and the client functions are
            // in place.
            netObj.ReceiveVarPool(data.info.Pool, data.timeStamp);
            netObj.ReceiveVarPool(MapObj.Pool, data.timeStamp);
            netObj.ReceiveClientFunctions(data.info.ClientFunctions);
            netObj.Inited = true;
            Singleton2<NetworkSetting>.Instance.AddObject(netObj, data);
            NetworkNpc network = new NetworkNpc(data.info, netObj);
            Singleton2<NetworkSetting>.Instance.AddNpc(network);
            // Sends the NpcLoadComplete message with the instance id after a 0.1 delay, once the
            // object and NPC are registered with NetworkSetting.
            MessageDispatcher.SendMessageData("NpcLoadComplete", data.instanceId, 0.1f);
        }

        private void CreateNPCWithData(string config, Action<AsyncOperationHandle<GameObject>> callback)
        {
            // Reads the avatar config as text from InternalAddressable and builds the human from
            // it. If loading fails or returns null, the callback is never called.
            InternalAddressable.LoadAssetAsync<TextAsset>(config).Completed += (obj) =>
            {
                if (obj.Result != null)
                {
                    if (obj.Status == AsyncOperationStatus.Succeeded)
                    {
                        CustomizationHuman customizationHuman = new CustomizationHuman(obj.Result.ToString());
                        customizationHuman.MakeNPCHuman(callback);
                    }
                }
            };
        }

        public void LoadPrefab(string prefab, Action<AsyncOperationHandle<GameObject>> callback)
        {
            Addressables.InstantiateAsync(prefab).Completed += (obj) =>
            {
                // The global Addressables are tried first. When they return no object, the
                // internal loader is tried, and its handle is passed on whatever its status.
                if (obj.Result != null)
                {
                    callback?.Invoke(obj);
                }
                else
                {
                    var handle = InternalAddressable.InstantiateAsync(prefab);
                    handle.Completed += (internalobj) =>
                    {
                        callback?.Invoke(internalobj);
                    };
                }
            };
        }

        /// <summary>
        /// Like LoadPrefab but checks Status too and reports through a flag which loader produced
        /// the object; if both fail the callback receives (true, null).
        /// </summary>
        public void InstantiatePrefab(string prefab, Action<bool/*isInternal*/, GameObject> callback)
        {
            Addressables.InstantiateAsync(prefab).Completed += (obj) =>
            {
                if (obj.Status == AsyncOperationStatus.Succeeded && obj.Result != null)
                {
                    callback?.Invoke(false, obj.Result);
                }
                else
                {
                    var handle = InternalAddressable.InstantiateAsync(prefab);
                    handle.Completed += (internalobj) =>
                    {
                        if (internalobj.Status == AsyncOperationStatus.Succeeded && internalobj.Result != null)
                        {
                            callback?.Invoke(true, internalobj.Result);
                        }
                        else
                        {
                            callback?.Invoke(true, null);
                        }
                    };
                }
            };
        }

        public void PlayEffect(string effKey, Vector3 pos, Vector3 eulers)
        {
            int poolID;
            // Uses the factory held by NPCManager rather than this instance, so every effect
            // shares one pool.
            var eff = Singleton<NPCManager>.Inst.npcFactory.effPoolMgr.Get(effKey, out poolID);
            if (eff != null)
            {
                PlayEffect(effKey, poolID, eff, pos, eulers);
            }
            else
            {
                // With no free pooled item the effect is loaded fresh and wrapped in a PoolItem.
                // DelayReturnPool later adds it to the pool if Return rejects it.
                Singleton<NPCManager>.Inst.npcFactory.InstantiatePrefab(effKey, (isInternal, result) =>
                {
                    if (result != null)
                    {
                        eff = new PoolItem(isInternal, result);
                        PlayEffect(effKey, poolID, eff, pos, eulers);
                    }
                });
            }
        }

        private void PlayEffect(string effKey, int poolID, PoolItem effItem, Vector3 pos, Vector3 rot)
        {
            // The effect root must have a ParticleSystem. Unparenting places it in world space at
            // pos and rot with unit scale, and Stop then Play restarts it from the beginning.
            var particleSys = effItem.go.GetComponent<ParticleSystem>();
            if (!particleSys.gameObject.activeSelf)
                particleSys.gameObject.SetActive(true);
            particleSys.transform.parent = null;
            particleSys.transform.position = pos;
            particleSys.transform.eulerAngles = rot;
            particleSys.transform.localScale = Vector3.one;
            particleSys.Stop();
            particleSys.Play();
            // The item is given back after main.duration seconds, the length of one particle
            // cycle.
            Singleton2<CoroutineZion>.Instance.StartCoroutine(DelayReturnPool(effItem, effKey, poolID, particleSys.main.duration));
        }

        IEnumerator DelayReturnPool(PoolItem effItem, string effKey, int poolID, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Skipped if the object was destroyed meanwhile. Otherwise the object is hidden and
            // given back by pool id, and it is added as a new entry when Return does not accept
            // that id.
            if (effItem?.go != null)
            {
                effItem.go.SetActive(false);
                var effectPool = Singleton<NPCManager>.Inst.npcFactory.effPoolMgr;
                if (!effectPool.Return(effKey, poolID))
                {
                    effectPool.Add(effKey, effItem);
                }
            }
        }
    }
}
