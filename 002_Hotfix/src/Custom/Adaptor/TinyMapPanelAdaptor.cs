/*
 * Connects a TinyMapPanel to the shortcut keys and the main UI. OnStart and OnDestroy add and
 * remove the "ShortcutKey_Map_Hide" listener with the same panel.HideMapPanel handler. Clicking
 * the panel hides the Map window through ShortcutKeysManager. Off VR, the main UI panel is closed
 * while the map panel is enabled and reopened when it is disabled.
 */
using com.ootii.Messages;
using Baidu.Meta.MCK.NavMap.TinyMap;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Hotfix.Standard;
using Hotfix.Standard.UI;

namespace Hotfix.Custom.Adaptor
{
    public class TinyMapPanelAdaptor : ITinyMapPanelAdaptor
    {
        public void OnStart(TinyMapPanel panel)
        {
            MessageDispatcher.AddListener("ShortcutKey_Map_Hide", panel.HideMapPanel);
        }

        public void OnDestroy(TinyMapPanel panel)
        {
            MessageDispatcher.RemoveListener("ShortcutKey_Map_Hide", panel.HideMapPanel);
        }

        /// <summary>
        /// Evaluated on each access, so enable and disable read the current platform.
        /// </summary>
        private bool NeedDealMainUI => DllMain.curPlatform != Baidu.Meta.MCK.NavMap.PlatformPath.VR;

        public void OnEnable(TinyMapPanel panel)
        {
            if (NeedDealMainUI)
            {
                Baidu.Meta.MCK.MainUI.MainUI.Instance.CloseMainUIPanel();
            }
        }

        public void OnDisable(TinyMapPanel panel)
        {
            if (NeedDealMainUI)
            {
                Baidu.Meta.MCK.MainUI.MainUI.Instance.OpenMainUIPanel();
            }
        }

        public void OnClickTinyMapPanel(TinyMapPanel panel)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Map);
        }
    }
}
