using Hotfix.Standard;
using Hotfix.Standard.Event;
using Baidu.Meta.MCK.Settings;
using Baidu.Meta.MCK.Config.Define;
using Baidu.VR.Zion;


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
