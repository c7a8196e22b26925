// Stand-in of the app's internal messages (Baidu.VR.Zion.Internal.Message): message names and the payloads the developer layer receives.
using System;
using System.Collections;

namespace Baidu.VR.Zion.Internal.Message
{
    public enum Type
    {
        GotoGiftCenter, PullSpaceInfo, HTTP, DataAnalysisUpload, ReceiveJsonFromFlutter,
    }

    public enum CoreEventType
    {
        Spaceinfo,
    }

    public class HTTP
    {
        public string url;
        public string method;
        public string param;
        public Action<int, string> response;
    }

    public class DataAnalysisUpload
    {
        public Hashtable table = new Hashtable();
        public float delay;
        public bool hasTimeStamp;
        public bool hasSpaceId;
        public bool hasSpaceName;
        public bool hasUUID;
        public bool immediately;
    }
}
