// Stand-in of the app's analytics-side log helper (Baidu.Bi): hands on to the engine's log.
namespace Baidu.Bi
{
    public static class LoggerUtils
    {
        public static void Log(object message) => UnityEngine.Debug.Log(message);
        public static void LogError(object message) => UnityEngine.Debug.LogError(message);
    }
}
