// Stand-in of the app's ILRuntime addition (developer-tool flavour): hot-update behaviours, their host component and the coroutine runner.
using System;
using UnityEngine;

namespace Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition
{
    /// <summary>Base class of the hot-update behaviours; the host forwards the engine's life cycle to it.</summary>
    public class XRBehaviour : XRBehaviourBase<XRBehaviour, XRBehaviourUnity>
    {
    }

    /// <summary>The host component: creates the class named by scriptClassName and forwards the life cycle to it.</summary>
    public class XRBehaviourUnity : XRBehaviourUnityBase<XRBehaviour, XRBehaviourUnity>
    {
    }

    /// <summary>The developer tools' shared coroutine runner.</summary>
    public class CoroutineZion : MonoBehaviour
    {
        public static CoroutineZion Instance => Singleton2<CoroutineZion>.Instance;
    }
}
