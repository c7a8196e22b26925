/*
 * Forwards trigger enters and exits to a single TriggerAction callback, flagged true for enter and
 * false for exit; NPCObject assigns it, and destroying the component drops it.
 */
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.NPC
{
    public class NPCTriggerCollider : XRBehaviour
    {
        public Action<bool, Collider> TriggerAction;

        public override void OnTriggerEnter(Collider other)
        {
            TriggerAction?.Invoke(true, other);
        }

        public override void OnTriggerExit(Collider other)
        {
            TriggerAction?.Invoke(false, other);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            TriggerAction = null;
        }
    }
}
