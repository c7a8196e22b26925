/*
 * Declares a behaviour class derived from StandardXRBehaviour that adds no fields, methods or
 * overrides of its own.
 */
using Baidu.VR.Zion.Internal;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.UI.Bracelet;
using UnityEngine;
using UnityEngine.Networking;

namespace Hotfix.Standard.SharePlatform
{
    public class ShareFriendManager : StandardXRBehaviour
    {

    }
}
