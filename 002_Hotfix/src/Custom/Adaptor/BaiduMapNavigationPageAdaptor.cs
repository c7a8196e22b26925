/*
 * Turns map sharing back on through ShareManager when the navigation page's close button is
 * clicked, reversing ActivityPageAdaptor.OnLoadPage.
 */
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.NavMap.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Share;
using Baidu.Meta.MCK.MainUI;

namespace Hotfix.Custom.Adaptor
{
    public class BaiduMapNavigationPageAdaptor : IBaiduMapNavigationPageAdaptor
    {
        public void OnCloseButtonClick(BaiduMapNavigationPage page)
        {
            Singleton<ShareManager>.Inst.EnableMapShare(true);
        }
    }
}
