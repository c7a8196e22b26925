// Stand-in of the app's Zion utilities (Baidu.VR.Zion.Utils): its logger, which writes through the app's logger.
using AppLogger = Baidu.APPFramework.Utility.LoggerUtils;

namespace Baidu.VR.Zion.Utils
{
    public static class LoggerUtils
    {
        public static void Log(object message, string tag = null) => AppLogger.Log(message, tag);
        public static void LogError(object message, string tag = null) => AppLogger.LogError(message, tag);
    }
}
