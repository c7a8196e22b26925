/*
 * Keeps a static Instance, which Awake sets, so the last copy to awaken receives calls. It reacts
 * to marquee messages by platform: on VR, while isSocketUIMsg is false, each call starts a new
 * asynchronous instantiation of the VR marquee popup prefab. The other platform branches do
 * nothing.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine.AddressableAssets;

namespace Hotfix.Standard.UI
{
    public class MarqueeListenerManager : XRBehaviour
    {
        public static MarqueeListenerManager Instance;

        private bool isSocketUIMsg = false;
        public override void Awake()
        {
            Instance = this;
        }

        public void OnReceiveMarqueeMessage()
        {
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                if (!isSocketUIMsg)
                {
                    InternalAddressable.InstantiateAsync(
                        AssetsCenter.Instance.GetAssetsPath("UI/VR_MarqueePupWindow.prefab"), null, false, true);
                }
            }
            else if (DllMain.curPlatform == PlatformPath.MOBILE ||
                     DllMain.curPlatform == PlatformPath.PC)
            {
            }
            else if (DllMain.curPlatform == PlatformPath.FLAT ||
                     DllMain.curPlatform == PlatformPath.IPAD)
            {
            }
        }
    }
}
