// Stand-in of the app's voice (RTC) client and its app-wide message names: calls are recorded, nothing is sent.
using System.Collections.Generic;

namespace Baidu.APPFramework
{
    /// <summary>Names of app-wide messages (MessageDispatcher keys).</summary>
    public static class BDMessageType
    {
        public const string SwitchMicrophone = "SwitchMicrophone";
        public const string AllGuideComplete = "AllGuideComplete";
    }

    /// <summary>The voice channel of the game's connection: its calls are recorded in Calls.</summary>
    public class RtcClient
    {
        public static RtcClient Instance => Baidu.VR.Singleton2<RtcClient>.Instance;

        public List<string> Calls { get; } = new List<string>();
        public bool MicrophoneEnabled { get; private set; }

        public void SetMicrophoneEnable(bool enable)
        {
            MicrophoneEnabled = enable;
            Calls.Add($"{nameof(SetMicrophoneEnable)}({enable})");
        }
    }
}
