/*
 * When auto-walk starts, asks the zone download UI manager to check the download for the current
 * navigation area's copy, using the area name and transCopyId. A null area, or a transCopyId of 0,
 * is only logged under the "Nav" tag and no check runs. The pos argument is not used.
 */
using UnityEngine;

using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;

using com.ootii.Messages;
using Baidu.Meta.MCK.Task;
using Baidu.Meta.MCK.NavMap.UI;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.MetaCore.Adaptor;

using UnityEngine.AddressableAssets;
using Baidu.VR.Zion.Utils;
using Hotfix.Standard.UI;

namespace Hotfix.Custom.Adaptor
{
    public class NavigationBaseAdaptor : INavigationBaseAdaptor
    {
        public void OnStartAutoWalk(Vector3 pos)
        {
            if (NavigationBase.area != null && NavigationBase.area.transCopyId != 0)
            {
                Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst.CheckDownload(NavigationBase.area.name, NavigationBase.area.transCopyId);
            }
            else if (NavigationBase.area == null)
            {
                LoggerUtils.Log($"自动下载area副本失败，area=null", "Nav");
            }
            else
            {
                LoggerUtils.Log($"自动下载area副本失败，areaId {NavigationBase.area.areaId} area.transCopyId {NavigationBase.area.transCopyId}", "Nav");
            }
        }
    }
}
