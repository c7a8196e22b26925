/*
 * Connects the NetworkTransferNPC on the same object to player trigger events and keeps the client
 * function list it delivers. When a collider under a Player enters, the component's OnEnter
 * delegate runs with exceptions swallowed, or, when no delegate is set, DoTransfer runs.
 * DoTransfer opens the ISV panel with the whole list if any function has type "trans_isv", and
 * otherwise sends an interaction request for the first function.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.UI.ISV;
using UnityEngine;

namespace Hotfix.Standard.NPC
{
    public class HotFixNetworkTransNPC : XRBehaviour
    {
        public NetworkTransferNPC BaseNetworkTransferNPC = null;

        public List<ClientFunction> FunctionList;

        public override void Awake()
        {
            BaseNetworkTransferNPC = gameObject.GetComponent<NetworkTransferNPC>();

            BaseNetworkTransferNPC.OnReceiveClientFunction += (OnReceiveClientFunctions);
        }

        public void OnReceiveClientFunctions(List<ClientFunction> clientFunctions)
        {
            // The list is replaced wholesale. Until the first delivery it is null, and DoTransfer
            // does nothing.
            FunctionList = clientFunctions;
        }

        public override void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<Player>() != null)
            {
                if (BaseNetworkTransferNPC != null)
                {
                    if (BaseNetworkTransferNPC.OnEnter != null)
                    {
                        try
                        {
                            BaseNetworkTransferNPC.OnEnter();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        DoTransfer();
                    }
                }
            }
        }

        public override void OnTriggerExit(Collider other)
        {
            // As on enter, only a collider under a Player closes the panel.
            if (other.GetComponentInParent<Player>() != null)
            {
                IsvUIManager.Inst.ClosePanel();
            }
        }

        public void DoTransfer()
        {
            if (null == FunctionList) return;

            for (int i = 0; i < FunctionList.Count; i++)
            {
                // The first "trans_isv" entry decides; the remaining entries are not checked.
                if (FunctionList[i].Type == "trans_isv")
                {
                    IsvUIManager.Inst.OpenPanel(BaseNetworkTransferNPC, FunctionList);
                    return;
                }
            }

            Transfer(0);
        }


        public void Transfer(int index)
        {
            if (null != FunctionList && FunctionList.Count > 0)
            {
                if (null != BaseNetworkTransferNPC)
                {
                    // For example, TriggerType "click" and Name "gate" send "#click gate".
                    BaseNetworkTransferNPC.SendInteractionRequest("#" + FunctionList[index].TriggerType + " " +
                                                                  FunctionList[index].Name);
                }
            }
        }
    }
}
