/*
 * Holds where a cabinet item's model is loaded from: a bundle path for backpack props, plus
 * per-platform and per-quality URLs for NFTs. LoadFromBackpack fills the bundle path from the
 * backpack type config, looked up by staticId. It fills the URLs from the NFT backpack list entry
 * whose nId matches. ModelUrl then returns the first non-empty choice among the current platform's
 * URL, the high-quality URL and the low-quality URL, or an empty string when all are empty.
 */
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.VR.Zion.Utils;

namespace Hotfix.Standard.UI
{
    public class CabinetItemData
    {
        public string staticId;
        public string nId;
        public CabinetItemType type;

        //道具，轻雕本地, 加载bundle路径
        public string bundlePath;
        //NFT，分平台地址
        // windowsUrl 也用作NFT PC端模型地址
        public string windowsUrl;
        public string iosUrl;
        public string androidUrl;
        public string vrUrl;
        public string macUrl;
        public string webUrl;
        //NFT，分质量地址
        public string highModelUrl;
        public string lowModelUrl;

        /// <summary>
        /// Any platform other than Windows, Android, iOS or VR falls through to macUrl; webUrl is
        /// never returned here.
        /// </summary>
        private string PlatformModelUrl
        {
            get
            {
                if (DllMain.curPlatform == PlatformPath.WINDOWS)
                    return windowsUrl;
                else if (DllMain.curPlatform == PlatformPath.ANDROID)
                    return androidUrl;
                else if (DllMain.curPlatform == PlatformPath.IOS)
                    return iosUrl;
                else if (DllMain.curPlatform == PlatformPath.VR)
                    return vrUrl;
                else
                    return macUrl;
            }
        }

        public string ModelUrl
        {
            get
            {
                // On Android with androidUrl empty and highModelUrl set, highModelUrl is returned.
                if (!string.IsNullOrEmpty(PlatformModelUrl))
                    return PlatformModelUrl;
                else if (!string.IsNullOrEmpty(highModelUrl))
                    return highModelUrl;
                else if (!string.IsNullOrEmpty(lowModelUrl))
                    return lowModelUrl;
                else
                    return "";
            }
        }

        public void LoadFromBackpack()
        {
            BackPackConfigManager.Instance.MainConfig.GetConfig<BackpackTypeConfig>().GetItemsConfig(staticId, (src, itemConfig) =>
            {
                if (itemConfig == null)
                {
                    LoggerUtils.LogError($"@CabinetComponent LoadModel Error, {staticId} not exist in BackpackTypeConfig, source : {src}!", "CabinetItemData");
                    return;
                }

                // Expects a comma-separated value whose first part is exactly "[bundle]"; for
                // "[bundle],props/cup", bundlePath becomes "props/cup". Any other first part
                // leaves bundlePath unchanged.
                if (!string.IsNullOrEmpty(itemConfig.ItemUrl))
                {
                    string[] datas = itemConfig.ItemUrl.Split(',');
                    if (datas[0] == "[bundle]")
                        bundlePath = datas[1];
                }
            });

            // The nId string form is compared with this.nId. With no match or no NFT config, every
            // URL field keeps its previous value, and webUrl is never filled.
            var dataList = BackpackDataManager.Instance.GetDataList(3);
            var data = dataList.Find(item => item.nId.ToString() == this.nId);
            if (data != null && data.NFTCfg != null)
            {
                windowsUrl = data.NFTCfg.windowsModelUrl;
                androidUrl = data.NFTCfg.androidModelUrl;
                iosUrl = data.NFTCfg.iosModelUrl;
                vrUrl = data.NFTCfg.vrModelUrl;
                macUrl = data.NFTCfg.macModelUrl;

                highModelUrl = data.NFTCfg.highModelUrl;
                lowModelUrl = data.NFTCfg.lowModelUrl;
            }
        }
    }
}
