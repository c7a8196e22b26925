/*
 * Another StandardXRBehaviour subclass with an empty body, so it has only what its base class
 * provides.
 */
using Baidu.VR.Zion.Internal;
using Hotfix.Standard.UI.Bracelet;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.SharePlatform
{
    public class SharePlatformManager : StandardXRBehaviour
    {

    }
}
