/*
 * Exposes the transform from the first ExtralDatas entry as head_position, which NPCObject reads
 * as its Head_position.
 */
using UnityEngine;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    public class NPCTarget : XRBehaviour
    {
        public Transform head_position;
        public override void Awake()
        {
            base.Awake();
            head_position = BaseMono.ExtralDatas[0].parama.gameObject.transform;
        }
    }
}
