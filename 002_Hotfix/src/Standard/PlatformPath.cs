using System;
using Baidu.APPFramework.Utility;

namespace Hotfix.Standard
{
    /// <summary>
    /// The platform numbers DllMain.curPlatform is compared with, under the names the files use;
    /// the numbers are the app's (LoggerUtils.RuntimePlatform). A kind of device that covers
    /// several numbers is a Group. The app starts with no number of its own for a pad or AR
    /// glasses, so those groups hold none.
    /// </summary>
    public static class PlatformPath
    {
        public const int VR = LoggerUtils.RuntimePlatform.VR;
        public const int ANDROID = LoggerUtils.RuntimePlatform.Andorid;
        public const int IOS = LoggerUtils.RuntimePlatform.IOS;
        public const int WINDOWS = LoggerUtils.RuntimePlatform.Win;
        public const int OSX = LoggerUtils.RuntimePlatform.OSX;

        public const int Android = ANDROID;
        public const int MobilePhoneAndroid = ANDROID;
        public const int iOS = IOS;
        public const int iPhonePlayer = IOS;
        public const int MobilePhoneIOS = IOS;
        public const int PcWin = WINDOWS;
        public const int PcMac = OSX;
        // The headset: MainLogic loads the VR hands and reads the controller buttons for it.
        public const int Phone = VR;

        public static readonly Group PC = new Group(WINDOWS, OSX);
        public static readonly Group Mobile = new Group(ANDROID, IOS);
        public static readonly Group MOBILE = Mobile;
        public static readonly Group Pad = new Group();
        public static readonly Group IPAD = Pad;
        public static readonly Group FLAT = Pad;
        public static readonly Group AR = new Group();
        public static readonly Group Rokid = AR;

        public static bool IsVRPlatform()
        {
            return DllMain.curPlatform == VR;
        }

        /// <summary>
        /// The path of a config file in the folder of the current platform: vr/, mobile/ or pc/.
        /// </summary>
        public static string GetEachPlatformConfigPrefix(string fileName)
        {
            if (DllMain.curPlatform == VR)
                return "vr/" + fileName;
            if (DllMain.curPlatform == Mobile)
                return "mobile/" + fileName;
            return "pc/" + fileName;
        }

        /// <summary>
        /// Several platform numbers: a number is == to the group when it is one of them.
        /// </summary>
        public struct Group
        {
            private readonly int[] platforms;

            public Group(params int[] platforms)
            {
                this.platforms = platforms;
            }

            public static bool operator ==(int platform, Group group)
            {
                return group.platforms != null && Array.IndexOf(group.platforms, platform) >= 0;
            }

            public static bool operator !=(int platform, Group group)
            {
                return !(platform == group);
            }

            public override bool Equals(object obj)
            {
                return obj is Group other && other.platforms == platforms;
            }

            public override int GetHashCode()
            {
                return platforms == null ? 0 : platforms.GetHashCode();
            }
        }
    }
}
