/*
 * Connects the activity page to the shared ShareManager. Loading the page turns map sharing off,
 * and BaiduMapNavigationPageAdaptor turns it back on when that page closes. MapShareAvaliable is
 * read from the manager on every access.
 */
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.NavMap.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Share;

namespace Hotfix.Custom.Adaptor
{
    public class ActivityPageAdaptor : IActivityPageAdaptor
    {
        public bool MapShareAvaliable
        {
            get { return Singleton<ShareManager>.Inst.MapShareAvaliable; }
        }

        public void OnLoadPage(ActivityPage page)
        {
            Singleton<ShareManager>.Inst.EnableMapShare(false);
        }
    }
}
