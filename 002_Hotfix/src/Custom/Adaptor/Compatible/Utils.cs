/*
 * Mirrors a hotfix XRBehaviour onto its GameObject as a new component of type T, copying the extra
 * parameters entry by entry into new BehaviourParamas and handing over OtherData, while the
 * GameObject is briefly inactive. The hotfix behaviour itself stays on the object.
 */
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Custom.Adaptor.Compatible
{
    public class Utils
    {
        public static void HotfixToMeta<T>(XRBehaviour bev) where T : BaseXRBehaviour
        {
            // With the object inactive, Unity defers the new component's Awake and OnEnable until
            // reactivation, so they run after the data below is copied.
            bev.gameObject.SetActive(false);
            T metaBev = bev.gameObject.AddComponent<T>();
            if (bev.BaseMono.ExtralDatas.Count > 0)
            {
                // The list is only replaced when there is something to copy; otherwise T keeps
                // whatever ExtralDatas it starts with.
                metaBev.ExtralDatas = new List<Baidu.APPFramework.Global.BehaviourParamas>(bev.BaseMono.ExtralDatas.Count);
                foreach (BehaviourParamas p in bev.BaseMono.ExtralDatas)
                {
                    metaBev.ExtralDatas.Add(new Baidu.APPFramework.Global.BehaviourParamas()
                        { parama = p.parama, paramaName = p.paramaName });
                }
            }

            metaBev.OtherData = bev.BaseMono.OtherData;
            bev.gameObject.SetActive(true);
        }
    }
}
