/*
 * Keeps the first client function this NPC receives and turns it into an interaction request. The
 * request reads "#TriggerType Name", with the space id appended by the one-argument overload.
 * MansionType returns that function's Type, or null until a function has arrived.
 */
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.Meta.MCK.Config.Define;
using com.ootii.Messages;
using Baidu.Meta.MCK.World;
using Hotfix.Core;

namespace Hotfix.Standard.NPC
{
    /// <summary>
    /// 思域楼层
    /// </summary>
    internal class TransIsvNpc : TransBaseNpc
    {
        public ClientFunction m_ClientFunction;
        public string MansionType
        {
            get => m_ClientFunction?.Type;
        }
        public override void Transfer(string spaceId)
        {
            // Both Transfer overloads do nothing until OnReceiveClientFunction has stored a
            // function.
            if (m_ClientFunction != null)
            {
                SendInteractionRequest($"#{m_ClientFunction.TriggerType} {m_ClientFunction.Name} {spaceId}");
            }
        }
        public override void Transfer()
        {
            if (m_ClientFunction != null)
            {
                SendInteractionRequest($"#{m_ClientFunction.TriggerType} {m_ClientFunction.Name}");
            }
        }
        protected override void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            base.OnReceiveClientFunction(clientFunction);
            // An empty list keeps the function stored earlier, so Transfer goes on using it.
            if (clientFunction.Count <= 0) return;
            m_ClientFunction = clientFunction[0];
        }
    }
}
