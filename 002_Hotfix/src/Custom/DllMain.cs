using Hotfix.Standard;
using Hotfix.Standard.Event;
using Hotfix.Standard.LuckyRadio;
using Hotfix.Standard.StateAnim.Setter;
using Hotfix.Standard.Custom.WorldMap;
using Baidu.Meta.MCK.Settings;
using Hotfix.Standard.MessageBox;
using Hotfix.Standard.Utility;
using Baidu.Meta.MCK.Config.Define;
using Hotfix.Standard.MainUI;
using Baidu.VR.Zion;
using Hotfix.Standard.InCallDialog;
using Hotfix.Standard.Friend;

using Hotfix.Standard.Friend.FriendGroup;
using Hotfix.Standard.Friend.FriendInfomation;
using Hotfix.Standard.Friend.Modify;
using Hotfix.Standard.Friend.QRcode;
using Hotfix.Standard.Friend.SelectAvatar;
using Hotfix.Standard.Friend.FriendApply;
using Hotfix.Standard.Friend.FriendList;
using Hotfix.Standard.UI.ActivityCenter;
using Hotfix.Standard.AICharacter;

namespace Hotfix
{
    /// <summary>
    /// Global start-up state. Main must run before anything reads curPlatform or curChannel; both
    /// stay 0 until then.
    /// </summary>
    public static class DllMain
    {
        public static int curPlatform;
        public static int curChannel;
        public static bool isDevelopVersion = false;
        public static bool isAuditVersion = false;
        public static string curConfig;
        public static void DllLoaded()
        {
        }

        /// <summary>
        /// These flags can only be turned on. Nothing shown here turns them off again.
        /// </summary>
        public static void SetDevelopVersion()
        {
            isDevelopVersion = true;
        }
        public static void SetAuditVersion()
        {
            isAuditVersion = true;
        }

        public static void SetConfig(string config)
        {
            curConfig = config;
        }

        public static void Main(int platform,int channel)
        {
            curPlatform = platform;
            curChannel = channel;
        }

        public static void DllUnLoaded()
        {

        }
    }
}
