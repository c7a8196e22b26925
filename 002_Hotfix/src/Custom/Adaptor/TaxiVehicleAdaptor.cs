/*
 * Does for taxis what the metro adaptor does for metros: on VR the bracelet trigger is closed when
 * the player gets on and reopened when they get off. Other platforms ignore both messages.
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
    public class TaxiVehicleAdaptor : ITaxiVehicleAdaptor
    {
        public void OnReceiveGetOffVehicleMsg()
        {
            if (DllMain.curPlatform == Hotfix.Standard.PlatformPath.VR)
            {
                BraceletModel.Instance.OpenTrigger();
            }
        }

        public void OnReceiveGetOnVehicleMsg()
        {
            if (DllMain.curPlatform == Hotfix.Standard.PlatformPath.VR)
            {
                BraceletModel.Instance.CloseTrigger();
            }
        }
    }
}
