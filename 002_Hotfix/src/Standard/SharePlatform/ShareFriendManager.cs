using Baidu.VR.Zion.CodeEvent;
using Baidu.VR.Zion.CodeEvent.Commands;
using Baidu.VR.Zion.Core;
using Baidu.VR.UI;
using Baidu.VR.Zion.Internal;
using Baidu.VR.Zion.Internal.EventsFrame;
using Baidu.VR.Zion.Internal.LogUtils;
using Baidu.VR.Zion.Internal.PointEvent;
using Baidu.VR.Zion.Internal.ToolUtils;
using Baidu.VR.Zion.SDK;
using Baidu.VR.Zion.UI;
using Baidu.VR.Zion.UI.Event;
using Baidu.VR.Zion.UI.View;
using Hotfix.Client;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.UI.Bracelet;
using UnityEngine;
using UnityEngine.Networking;
using static Hotfix.Standard.ConstructionLogic;

namespace Hotfix.Standard.SharePlatform
{
    /// <summary>
    /// Sharing-with-friends manager; it declares no members and adds nothing beyond
    /// StandardXRBehaviour.
    /// </summary>
    public class ShareFriendManager : StandardXRBehaviour
    {

    }
}
