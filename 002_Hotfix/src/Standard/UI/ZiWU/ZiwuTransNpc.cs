/*
 * Links an NPC's trigger volume to the ZiWU panel: Awake subscribes to the NetworkObject's
 * client-function event, entering the trigger opens the panel through ZiWUUIManager with the NPC
 * and its latest client functions, and leaving closes it. TriggerEnter and TriggerExit fire after
 * the open and close respectively.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define.ZiWU;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;

namespace Hotfix.Standard.UI.ZiWU
{
    public class ZiWUTransNpc : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        public NetworkObject m_npc;
        public List<ClientFunction> m_ClientFunction;
        public System.Action TriggerEnter;
        public System.Action TriggerExit;

        public override void Awake()
        {
            base.Awake();
            m_npc = BaseMono.transform.GetComponent<NetworkObject>();
            m_npc.OnReceiveClientFunction += OnReceiveClientFunction;
        }
        
        private void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            Baidu.APPFramework.Utility.LoggerUtils.LogError("[OnReceiveClientFunctionZiWU] : " + clientFunction.Count, "");
            // Empty lists are ignored, so the last non-empty list stays in m_ClientFunction; until
            // one arrives, whatever the field already holds is passed to OpenPanel.
            if (clientFunction.Count <= 0) return;
            m_ClientFunction = clientFunction;
        }
        
        public override void OnTriggerEnter(Collider other)
        {
            Singleton<ZiWUUIManager>.Inst.OpenPanel(m_npc, m_ClientFunction);
            TriggerEnter?.Invoke();
        }

        public override void OnTriggerExit(Collider other)
        {
            Singleton<ZiWUUIManager>.Inst.ClosePanel();
            TriggerExit?.Invoke();
        }
    }
}
