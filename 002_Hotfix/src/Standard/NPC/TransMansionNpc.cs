/*
 * Lets a transfer NPC issue an interaction command built from the first client function it
 * received. Transfer sends "#TriggerType Name", optionally followed by a space id, and does
 * nothing until a function has arrived. MansionType exposes that function's Type and is null
 * before then.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.MetaCore;
using System.Collections.Generic;
using com.ootii.Messages;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.Meta.MCK.SCSceneLoader;
using Unsafe.Standard;
using Hotfix.Standard.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    /// <summary>
    /// 穿梭服务
    /// </summary>
    public class TransMansionNpc : TransBaseNpc
    {
        private ClientFunction m_ClientFunction;

        public string MansionType
        {
            get
            {
                // Null until OnReceiveClientFunction stores a function.
                return m_ClientFunction?.Type;
            }
        }

        public override void Transfer()
        {
            // With TriggerType "go" and Name "hall", this sends "#go hall"; with space id "7", the
            // overload sends "#go hall 7".
            if (m_ClientFunction != null)
                SendInteractionRequest("#" + m_ClientFunction.TriggerType + " " + m_ClientFunction.Name);
        }

        public override void Transfer(string spaceId)
        {
            if (m_ClientFunction != null)
                SendInteractionRequest("#" + m_ClientFunction.TriggerType + " " + m_ClientFunction.Name +" "+ spaceId);
        }
        protected override void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            // The base handler runs first, even for an empty list.
            base.OnReceiveClientFunction(clientFunction);

            // An empty list keeps the previously stored function.
            if (!(clientFunction.Count > 0)) return;

            m_ClientFunction = clientFunction[0];
        }
    }
}
