/*
 * Drives a networked NPC on top of NPCNetwork. It owns an NPCBehaviorFacade and forwards network
 * data, transform updates, animation, chat, audio and life-state calls to it. InitData must set
 * Info before any click or incoming var pool, because those paths read Info through ParseInfo.
 * InitData also stores the parent, fills cmdDic and shows or hides the child trigger collider.
 * Self-player trigger entries and exits, and clicks, pass the matching function strings to the
 * facade, but only while NPCManager reports it is working. Connection loss and reconnects refresh
 * the facade's state, and OnDestroy removes the handlers installed in Awake and ShowTriggerEnable.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using Hotfix.Standard.NPC.Behavior;
using Hotfix.Standard.NPC.Data;
using Hotfix.Standard.UI.NPCTrans;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Teleport;
using UnityEngine;
using UnityEngine.XR;
using com.ootii.Messages;
using Random = UnityEngine.Random;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    public class NPCObject : NPCNetwork
    {
        public delegate void BehaviorDelegate(string msg, string type);
        public event BehaviorDelegate behaviorEventHandle;
        public CheckNpcInfo.Info Info { get; private set; }
        [HideInInspector]
        public string NPCServerName;
        /// <summary>
        /// Found or added in Awake. Most public methods here forward straight to it, so they need
        /// Awake to have run first.
        /// </summary>
        private NPCBehaviorFacade npcBehavior;
        private NPCTriggerCollider npcTriggerCollider;
        public TeleportEventListener tlpEvent;

        public float Distance { get; private set; } = 15f; // 显示距离 

         public float CollectDuration = -1f;

        private Transform parent;

        /// <summary>
        /// Set and cleared only by the trigger callback for the self player. On the Device
        /// platform, OnClicked uses it to also run the collider-and-click function.
        /// </summary>
        private bool isInTrigger; // UWP 
        /// <summary>
        /// Filled by InitData. Each key is the text before the first comma of a '|'-separated
        /// collider entry, and each value is the whole entry.
        /// </summary>
        public Dictionary<string, string> cmdDic = new Dictionary<string, string>();
        private string str_ColliderCFunction;
        private string str_ColliderAndClickCFunction;

        public float player2NpcAngles { get; set; } = 0f;//与NPC头部角度

        public Transform Head_position { get; private set; }

        //提供给NPC脚本的一些数据
        public string Id => ye.Id.ToString();
        public ulong NetID => ye.Id;
        public ulong OwnerNetID => ye.OwnerId;
        public bool IsInValidInteractArea => base.IsValidInteractArea;

        #region BaseMono

        public override void Awake()
        {
            // base.Awake must run first so that ye exists before OnApplyTransform is subscribed
            // below.
            base.Awake();

            npcBehavior = gameObject.GetComponent<NPCBehaviorFacade>();
            if (npcBehavior == null) npcBehavior = gameObject.AddComponent<NPCBehaviorFacade>();

            npcBehavior.Initialize(gameObject);

            tlpEvent = gameObject.GetComponent<TeleportEventListener>();
            if (tlpEvent == null) tlpEvent = gameObject.AddComponent<TeleportEventListener>();
            tlpEvent.onTriggerClick += OnClicked;

            // Head_position stays null when this object has no NPCTarget.
            NPCTarget target = gameObject.GetComponent<NPCTarget>();
            if (target != null)
            {
                Head_position = target.head_position;
            }

            ye.OnApplyTransform += ApplyTransform;

            // Removed in OnDestroy with the same arguments.
            MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
            
        }

        public void OnInternalCoreEvent(IMessage rMessage)
        {
            // Treats the message data as a CoreEvent and acts only on the Reconnecting and
            // Disconnected types.
            var core = (CoreEvent)rMessage.Data;
            if (core.type == "Reconnecting" || core.type == "Disconnected")
            {
                LoggerUtils.Log($"NPCObject staticId:{this.ye.StaticId} coreEventType:{core.type}", "DiscTag",LoggerUtils.Colour.Orange);
                this.npcBehavior?.OnDisConnected();//主动更新一次网络断开状态
            }
        }

        protected override void EnableNet(InstantiateNPCMessage instMsg)
        {
            // A null instMsg marks a reconnect, where the skin is checked against the nearby-NPC
            // data. If that NPC is not found, skinChanged stays false, and Refresh still runs.
            bool skinChanged = false;
            if (instMsg == null)
            {
                //断网后重连，需要根据远端数据来检查皮肤是否最新
                NpcInfo extendInfo = Singleton2<NetworkSetting>.Instance.GetNearbyNPC(ye.Id);
                if (extendInfo != null)
                {
                    skinChanged = Singleton<NPCManager>.Inst.ModifyInfoSkin(this.Info, extendInfo.LocalSkinID);
                }
            }
            else
            {
                //新加入场景，需要根据实例化消息包，来检查皮肤是否最新
                skinChanged = instMsg.skinChanged;
            }
            this.npcBehavior?.Refresh(skinChanged);
        }

        private void ShowTriggerEnable(bool bshow)
        {
            // Looked up once and cached; without a child NPCTriggerCollider the call does nothing.
            if (npcTriggerCollider == null)
            {
                npcTriggerCollider = gameObject.GetComponentInChildren<NPCTriggerCollider>();
            }

            if (npcTriggerCollider == null) return;

            if (!bshow)
            {
                npcTriggerCollider.gameObject.SetActive(false);
                return;
            }

            npcTriggerCollider.gameObject.SetActive(true);
            // Assigning replaces any earlier handler, so repeated calls never stack callbacks.
            npcTriggerCollider.TriggerAction = (bool bo, Collider col) => {
                if (bo)
                {
                    //处于交互状态的过程接受碰撞为false
                    if (!Singleton<NPCManager>.Inst.IsWorking) return; // while working
                    // Only self player entries are handled, and they skip the angle test.
                    if (!col.CompareTag("SelfPlayer"))
                    {
                        return;
                    }
                  
                    // On entry, the collider function runs first, then the collider-and-click
                    // function is handed to OnEnter.
                    isInTrigger = true;
                    npcBehavior.ParsingFunction(str_ColliderCFunction);
                    npcBehavior.OnEnter(str_ColliderAndClickCFunction);
                }
                else
                {
                    //处于交互状态的过程接受碰撞为false
                    if (!Singleton<NPCManager>.Inst.IsWorking) return; // while working
                    // Only the self player's exit clears the state, as only its entry sets it.
                    if (!col.CompareTag("SelfPlayer")) return;
                    isInTrigger = false;
                    npcBehavior.OnExit();
                }
            };
           
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Re-attaches to the parent passed to InitData each time the object is enabled. Before
            // InitData the parent is null, and SetParent(null) moves the object to the scene root.
            gameObject.transform.SetParent(parent);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// 请求多类NPC下的Manager管理器 执行主动交互后的数据
        /// </summary>
        /// <param name="info"></param>
        /// <param name="parent"></param>
        public void InitData(CheckNpcInfo.Info info, Transform parent)
        {
            Info = info;
            this.parent = parent;

            str_ColliderCFunction = ParseInfo(CheckNpcInfo.AllFunctionType.ColliderCFunction);
            str_ColliderAndClickCFunction = ParseInfo(CheckNpcInfo.AllFunctionType.ColliderAndClickCFunction);

            if (!string.IsNullOrEmpty(str_ColliderCFunction))
            {
                // Example: "a,1|b,2" gives cmdDic entries a to "a,1" and b to "b,2".
                // Dictionary.Add throws on a repeated key, whether it repeats within one string or
                // comes from InitData running again on the same object.
                string[] totalAction = str_ColliderCFunction.Split('|');
                foreach (var item in totalAction)
                {
                    var strArray = item.Split(',');
                    var cKey = strArray[0];
                    cmdDic.Add(cKey, item);
                }
            }

            // 碰撞时或者碰撞加上点击事件不为为空时显示碰撞体，需要添加脚本
            bool showTriggerCollider = (!string.IsNullOrEmpty(str_ColliderCFunction)  || !string.IsNullOrEmpty(str_ColliderAndClickCFunction));
            ShowTriggerEnable(showTriggerCollider);
        }

        #endregion

        public NetworkObject GetNetworkObject()
        {
            return ye;
        }

        #region 点击与碰撞

        public void OnClicked(GazeType obj)
        {
            if (!Singleton<NPCManager>.Inst.IsWorking) return; // while working

            //Create UIInstance 已有实例时忽略
            if (!Singleton<NPCUIManager>.Inst.IsCanCreateNewDialog) return;

            // Click
            npcBehavior.ParsingFunction(ParseInfo(CheckNpcInfo.AllFunctionType.ClickCFunction));

            // UWP
            if (DllMain.curPlatform == (int)TrackingOriginModeFlags.Device)
            {
                // isInTrigger is true only between a self-player enter and exit. So on Device a
                // click also runs the collider-and-click function while the player stands in the
                // trigger.
                if (isInTrigger)
                {
                    npcBehavior.ParsingFunction(str_ColliderAndClickCFunction);
                }
            }
        }

        //获取CFunction
        private string ParseInfo(CheckNpcInfo.AllFunctionType type)
        {
            // Looks the function up by the enum member's name; a missing entry gives an empty
            // string, which is passed on to the facade unchanged.
            return Info.allFunction.ContainsKey(type.ToString()) ? Info.allFunction[type.ToString()] : "";
        }

        #endregion

        #region 改变数据

        protected override void OnReceiveVarPool(VarPool data, ulong timeStamp)
        {
            // The base call stores the pool first, so GetVarString already returns the new values
            // while the facade and the enter function run, which happens on every received pool.
            base.OnReceiveVarPool(data, timeStamp);
            npcBehavior.OnRecevieData(data);
            // Enter
            npcBehavior.ParsingFunction(ParseInfo(CheckNpcInfo.AllFunctionType.EnterCFunction));
        }

        protected override void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            // The base call sorts the list in place by orderindex, so the facade and TransUIMgr
            // both receive it in that order.
            base.OnReceiveClientFunction(clientFunction);
            npcBehavior.OnReceiveClientFunction(clientFunction);

            // 逻辑层执行【委派 优先级 NPC特有功能】
            Singleton<TransUIMgr>.Inst.SetData(this, clientFunction); // UI提示委托
        }

        protected override void OnReceiveInteractionUpd(string data)
        {
            base.OnReceiveInteractionUpd(data);
            npcBehavior.OnReceiveInteractionUpd(data);
        }

        #endregion

        #region 改变NPCTrans

        public void NPCChangeEulerAngles(bool changeRoAndCamera)
        {
            npcBehavior.NPCChangeEulerAngles(changeRoAndCamera);
        }

        private void ApplyTransform(Vector3 position, Quaternion rotation)
        {
            npcBehavior.ApplyTransform(position, rotation);
        }
        #endregion
        # region 动作

        public void PlayAnimation(string key, bool noCross = false, Action<string> onFinished = null)
        {
            npcBehavior.PlayAnimation(key, noCross, onFinished);
        }

        #endregion

        #region 聊天合成

        // 聊
        public void TalkingToNpc(string msg, Action<AITalkState> callback = null)
        {
            npcBehavior.Talking(msg, callback);
        }

        //聊天记录
        public void GetNPCTalkingHistory(Action<NPCTalkingHistoryData> callback, int pageSize = 1, int curPage = 1)
        {
            npcBehavior.GetNPCTalkingHistory(callback, pageSize, curPage);
        }
        // 图生图
        public void SaveImageProp(Action<string> result, string task_id)
        {
            npcBehavior.SaveImageProp(result, task_id);
        }

        public void SetBehaviorData(string msg, string type)
        {
            // Raises behaviorEventHandle for any subscribers; nothing happens when none are
            // attached.
            behaviorEventHandle?.Invoke(msg, type);
        }

        #endregion

        #region 声音

        public void PlayAudio(DialogueInfo dInfo, string text = "")
        {
            // With TTS on, the given text is spoken in the NPC's tts_tone, falling back to the
            // dialogue's own text when the given text is empty. Otherwise the dialogue's audio is
            // passed with TTS off.
            if (dInfo.useTTS)
            {
                if (string.IsNullOrEmpty(text))
                {
                    npcBehavior.PlayAudio(dInfo.text, true, Info.tts_tone);
                }
                else
                {
                    npcBehavior.PlayAudio(text, true, Info.tts_tone);
                }
            }
            else //真人 通过pos
            {
                npcBehavior.PlayAudio(dInfo.audio, false, "-1");
            }
        }

        public void StopAudio()
        {
            npcBehavior.StopAudio();
        }

        #endregion

        #region 生物树

        public void ChangeLifeState(CollectLifeState state)
        {
            npcBehavior.ChangeLifeState(state);
        }

        #endregion


        #region Destory

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (tlpEvent) tlpEvent.onTriggerClick -= OnClicked;
            ye.OnApplyTransform -= ApplyTransform;
            if(npcTriggerCollider!=null)
            {
                // Clears the callback so the collider no longer calls into this destroyed object.
                npcTriggerCollider.TriggerAction = null;
            }

            MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
        }

        #endregion

        #region 是否面朝NPC

        public bool PlayerFacedNpcAngles()
        {
            return npcBehavior.PlayerFaceNpcAngles();
        }

        #endregion
    }
}
