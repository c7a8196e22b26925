/*
 * After the base Awake, the hotfix TaxiController passes itself to Utils.HotfixToMeta, typed as
 * the NavMap TaxiController. CarData only holds a static third-person camera reference, null at
 * start.
 */
using Baidu.VR.Zion;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Custom.Adaptor.Compatible;
using Baidu.Meta.MCK.NavMap.Taxi;
using Baidu.Meta.MCK.MetaCore;

namespace Hotfix.Standard.Taxi
{
    public class TaxiController : XRBehaviour
    {
        public override void Awake()
        {
            base.Awake();
            Hotfix.Custom.Adaptor.Compatible.Utils.HotfixToMeta<Baidu.Meta.MCK.NavMap.Taxi.TaxiController>(this);
        }
    }


    class CarData
    {
        public static PlayerThirdCamera targetCamera = null;
    }
}
