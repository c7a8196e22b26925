/*
 * On VR, switches the bracelet trigger off while the player rides a metro and back on when they
 * get off. On other platforms both handlers do nothing, and the metro argument is never read.
 */
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.Meta.MCK.NavMap.TinyMap;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.TransportSystem;
using UnityEngine.AddressableAssets;
using Baidu.Meta.MCK.NavMap.TransportSystem.Metro;
using Baidu.Meta.MCK.MainUI.Bracelet;
using Baidu.Meta.MCK.Share;
using Hotfix.Standard;
using Baidu.Meta.MCK.NavMap.Adaptor;

namespace Hotfix.Custom.Adaptor
{
    public class MetroVehicleAdaptor : IMetroVehicleAdaptor
    {
        public void OnReceiveGetOffVehicleMsg(MetroVehicle metro)
        {
            if (DllMain.curPlatform == Hotfix.Standard.PlatformPath.VR)
            {
                BraceletModel.Instance.OpenTrigger();
            }
        }

        public void OnReceiveGetOnVehicleMsg(MetroVehicle metro)
        {
            if (DllMain.curPlatform == Hotfix.Standard.PlatformPath.VR)
            {
                // Stays closed until the matching get-off message reopens it.
                BraceletModel.Instance.CloseTrigger();
            }
        }
    }
}
