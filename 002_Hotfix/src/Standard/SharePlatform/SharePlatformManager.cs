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
using Hotfix.Standard.UI.Bracelet;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using static Hotfix.Standard.ConstructionLogic;

namespace Hotfix.Standard.SharePlatform
{
    /// <summary>
    /// Sharing-platform manager; it declares no members, so all behaviour comes from
    /// StandardXRBehaviour.
    /// </summary>
    public class SharePlatformManager : StandardXRBehaviour
    {

    }
}
