// Stand-in of the app's utility layer (Baidu.APPFramework.Utility): logger, string helpers and the app's root behaviour.
using System;
using UnityEngine;

namespace Baidu.APPFramework.Utility
{
    /// <summary>The app's logger: to the engine's log, with an optional tag.</summary>
    public static class LoggerUtils
    {
        public enum Colour
        {
            white, orange, Orange, Red, Cyan, FIREBRICK,
        }

        /// <summary>The platform numbers the app starts the hot-update layer with.</summary>
        public static class RuntimePlatform
        {
            public const int Win = 4;
            public const int VR = 1;
            public const int Andorid = 2;
            public const int IOS = 3;
            public const int OSX = 5;
        }

        public static void Log(object message, string tag = null, Colour colour = Colour.white) => Debug.Log(Format(message, tag));
        public static void LogWarning(object message, string tag = null, Colour colour = Colour.white) => Debug.LogWarning(Format(message, tag));
        public static void LogError(object message, string tag = null, Colour colour = Colour.white) => Debug.LogError(Format(message, tag));

        static string Format(object message, string tag) => string.IsNullOrEmpty(tag) ? $"{message}" : $"[{tag}] {message}";
    }

    public static class Utils
    {
        public static void SetActive(UnityEngine.Component target, bool active)
        {
            if (target != null) target.gameObject.SetActive(active);
        }

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }

    /// <summary>The app's root behaviour (runs coroutines for code that has no object of its own).</summary>
    public class App : MonoBehaviour
    {
        public static App Instance => Baidu.VR.SingletonDontDestroy<App>.Instance;

        /// <summary>The platform number the app runs on (see LoggerUtils.RuntimePlatform); a setting of the start.</summary>
        public static int Platform { get; set; } = LoggerUtils.RuntimePlatform.Win;
        public static bool IsVR => Platform == LoggerUtils.RuntimePlatform.VR;
        public static bool IsMobile => Platform == LoggerUtils.RuntimePlatform.Andorid || Platform == LoggerUtils.RuntimePlatform.IOS;

        /// <summary>The restarts asked for (recorded; the app reloads itself).</summary>
        public static System.Collections.Generic.List<(bool relogin, bool reload)> Restarts { get; } = new System.Collections.Generic.List<(bool, bool)>();
        public static void Restart(bool relogin, bool reload) => Restarts.Add((relogin, reload));
    }
}

namespace Baidu.APPFramework.Global
{
    /// <summary>One entry of an app behaviour's ExtralDatas.</summary>
    public class BehaviourParamas
    {
        public Transform parama;
        public string paramaName;
    }
}
