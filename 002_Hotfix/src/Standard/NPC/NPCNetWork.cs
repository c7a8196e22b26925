/*
 * Connects an NPC game object to its NetworkObject. Awake finds or adds the component and
 * subscribes to its var-pool, client-function, interaction-update and enable/disable-net events,
 * and OnDestroy removes the same handlers. Each received var pool is kept so GetVarString can read
 * values by key, and its interaction distance and angle values drive the area and direction
 * checks. Received client functions are sorted by the orderindex read from each one's ShowParams
 * JSON. Outgoing commands go through SendInteractionRequest, which first checks the player's
 * distance, or through the WithoutInValidInteractArea variants, which skip that check.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    public class NPCNetwork : XRBehaviour
    {
        /// <summary>
        /// The NetworkObject on the same game object, set in Awake and used by every send method
        /// and by NetObj and StaticId.
        /// </summary>
        protected NetworkObject ye;
        protected MapObjectInfo mapObjectInfo;
        protected ulong timeStamp;
        protected VarPool varPool;
        protected List<ClientFunction> functionList;
        public NetworkObject NetObj => ye;
        public ulong StaticId => ye.StaticId;

        public override void Awake()
        {
            base.Awake();
            ye = gameObject.GetComponent<NetworkObject>();
            // Reuses an existing NetworkObject or adds one, so the handlers below always have a
            // component to attach to.
            if (ye == null) ye = gameObject.AddComponent<NetworkObject>();

            ye.OnReceiveVarPool += OnReceiveVarPool;
            ye.OnReceiveClientFunction += OnReceiveClientFunction;
            ye.OnReceiveInteractionUpd += OnReceiveInteractionUpd;

            ye.onEnableNet += OnEnableNet;
            ye.onDisableNet += OnDisableNet;
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (ye != null)
            {
                // Removes exactly the handlers added in Awake, so the NetworkObject stops calling
                // into this destroyed behaviour.
                ye.OnReceiveVarPool -= OnReceiveVarPool;
                ye.OnReceiveClientFunction -= OnReceiveClientFunction;
                ye.OnReceiveInteractionUpd -= OnReceiveInteractionUpd;

                ye.onEnableNet -= OnEnableNet;
                ye.onDisableNet -= OnDisableNet;
            }
        }

        protected void OnEnableNet(InstantiateNPCMessage instMsg)
        {
            EnableNet(instMsg);
        }

        ///<summary>
        /// 关掉连接时，会执行的操作。不要使用OnDisable，它对主动释放也有效。
        ///</summary>
        protected void OnDisableNet()
        {
            DisableNet();
        }

        /// <summary>
        /// Empty hooks that subclasses override to react when the connection comes up or drops;
        /// NPCObject's override treats a null message as a reconnect.
        /// </summary>
        protected virtual void EnableNet(InstantiateNPCMessage instMsg)
        {

        }

        protected virtual void DisableNet()
        {

        }

        protected virtual void OnReceiveInteractionUpd(string obj)
        {
        }

        protected virtual void OnReceiveVarPool(VarPool data, ulong timeStamp)
        {
            // Keeps the latest pool; GetVarString and the area and direction checks read this
            // stored copy, so their values change only when the next pool arrives.
            varPool = data;
            this.timeStamp = timeStamp;
        }

        protected virtual void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            // List.Sort works in place, so the caller's list object itself ends up ordered by
            // orderindex, lowest first, and functionList shares that same list.
            functionList = clientFunction;
            functionList.Sort(SortCompare);
        }

        public class SortFuncParams
        {
            public int orderindex;
        };

        /// <summary>
        /// Orders two client functions by the orderindex field in their ShowParams JSON. A null or
        /// empty ShowParams counts as orderindex 0. Example: {"orderindex":2} sorts after an entry
        /// with no params and before {"orderindex":5}. The JSON is parsed again on every
        /// comparison.
        /// </summary>
        protected virtual int SortCompare(ClientFunction x, ClientFunction y)
        {
            SortFuncParams xProps;
            if (string.IsNullOrEmpty(x.ShowParams))
            {
                xProps = new SortFuncParams();
            }
            else
            {
                xProps = JsonConvert.DeserializeObject<SortFuncParams>(x.ShowParams);
            }
            SortFuncParams yProps;
            if (string.IsNullOrEmpty(y.ShowParams))
            {
                yProps = new SortFuncParams();
            }
            else
            {
                yProps = JsonConvert.DeserializeObject<SortFuncParams>(y.ShowParams);
            }
            return xProps.orderindex.CompareTo(yProps.orderindex);
        }

        protected bool IsValideVarPool
        {
            get
            {
                // True only when a pool has been received and it carries a variable dictionary.
                return (varPool != null && varPool.AllVars != null);
            }
        }

        /// <summary>
        /// Returns the string form of the variable stored under paramKey. It returns an empty
        /// string when no valid pool exists or the key is absent; a present key whose Var is null
        /// yields null.
        /// </summary>
        public string GetVarString(string paramKey)
        {
            if (!IsValideVarPool) return string.Empty;
            VarObj varobj;
            if (varPool.AllVars.TryGetValue(paramKey, out varobj))
            {
                return varobj.Var?.ToString();
            }
            return string.Empty;
        }

        //是否在有效区域
        protected virtual bool IsValidInteractArea
        {
            get
            {
                var distance = GetVarString("npc.interaction_distance");
                // Without an interaction distance, or without a player instance, every position
                // counts as inside the area.
                if (!string.IsNullOrEmpty(distance))
                {
                    if (Singleton2<Player>.Instance != null)
                    {
                        var headTransform = Singleton2<Player>.Instance.trackingOriginTransform;
                        var headPos = headTransform.position;
                        float dis = 0;
                        // If the text does not parse, dis stays 0, so the player counts as outside
                        // unless exactly at the NPC's position. Example: distance "3" with the
                        // tracking origin 5 units away returns false.
                        float.TryParse(distance, out dis);
                        if (Vector3.Distance(headPos, transform.position) > dis)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        protected virtual bool IsValidDirection
        {
            get
            {
                // The angle is the full width of a cone around the tracking origin's forward
                // direction. A missing value, a missing player, a value of 0 or less, or
                // unparsable text leaves the check passing.
                var angle = GetVarString("npc.interaction_angle");
                if (!string.IsNullOrEmpty(angle))
                {
                    if (Singleton2<Player>.Instance != null)
                    {
                        float coneAngle = 0;
                        float.TryParse(angle, out coneAngle);
                        if (coneAngle > 0)
                        {
                            Transform headTransform = Singleton2<Player>.Instance.trackingOriginTransform;
                            Vector3 playerdir = (BaseMono.transform.position - headTransform.position).normalized;
                            Vector3 local = headTransform.forward.normalized;
                            // Compares the angle between forward and the direction to this object
                            // with half the cone. Example: angle "60" accepts the NPC only when it
                            // lies less than 30 degrees off the forward axis.
                            return Mathf.Acos(Vector3.Dot(playerdir, local)) * Mathf.Rad2Deg < coneAngle / 2;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 发送交互指令， 会判断交互有效区域
        /// </summary>
        /// <param name="cmd"></param>
        public void SendInteractionRequest(string cmd)
        {
            // When the player is outside the area, the interaction tip is shown and nothing is
            // sent.
            if (!IsValidInteractArea)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips(Utils.GetText(NetworkErrorCode.NetworkErrorCode_MSG_NPCInteractive.ToString()));
                return;
            }
            else
            {
                ye?.SendInteractionRequest(cmd);
            }
        }

        /// <summary>
        /// 发送交互指令， 会判断交互有效区域
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        public void SendInteractionRequest(string cmd, Action<NetworkErrorCode, string> result)
        {
            // When the player is out of the area, the command is not sent and result is never
            // invoked.
            if (!IsValidInteractArea)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips(Utils.GetText(NetworkErrorCode.NetworkErrorCode_MSG_NPCInteractive.ToString()));
                return;
            }
            else
            {
                // OnResponse runs before the caller's callback, so its error tip shows first.
                ye?.SendInteractionRequest(cmd, (NetworkErrorCode errorCode, string msg)=> {
                        OnResponse(errorCode, msg);
                        result?.Invoke(errorCode, msg);
                    }
                );
            }
        }

        /// <summary>
        /// 发送交互指令, 不需要判断交互区域 
        /// </summary>
        /// <param name="cmd"></param>
        public void SendInteractionRequestWithoutInValidInteractArea(string cmd)
        {
            ye?.SendInteractionRequest(cmd);
        }

        /// <summary>
        /// 发送交互指令, 不需要判断交互区域
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="response"></param>
        public void SendInteractionRequestWithoutInValidInteractArea(string cmd, Action<NetworkErrorCode, string> response)
        {
            // Skips both the area check and OnResponse; the response callback goes straight to the
            // NetworkObject.
            ye?.SendInteractionRequest(cmd, response);
        }

        protected virtual void OnResponse(NetworkErrorCode errorCode, string msg)
        {
            // Only the NPC interaction error shows a tip here; any other failure code is left to
            // the caller's callback.
            if (errorCode == NetworkErrorCode.NetworkErrorCode_MSG_SUCCESS)
                return;

           	switch (errorCode)
            {
                case NetworkErrorCode.NetworkErrorCode_MSG_NPCInteractive:
                    //区域
                    Baidu.Meta.MCK.UI.Utils.ShowTips(Utils.GetText(errorCode.ToString()));
                    break;
            }
        }
    }
}
