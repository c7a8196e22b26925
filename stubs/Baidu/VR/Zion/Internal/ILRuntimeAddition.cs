// Stand-in of the app's ILRuntime addition (runtime flavour): hot-update behaviours, their host component and the shared coroutine runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Baidu.VR.Zion.Internal.ILRuntimeAddition
{
    /// <summary>One entry of a host's ExtralDatas: an object of the scene handed to the script.</summary>
    public class BehaviourParamas
    {
        public Transform parama;
        public string paramaName;
    }

    /// <summary>Base class of the hot-update behaviours; the host forwards the engine's life cycle to it.</summary>
    public class XRBehaviour : XRBehaviourBase<XRBehaviour, XRBehaviourUnity>
    {
    }

    /// <summary>The host component: creates the class named by scriptClassName and forwards the life cycle to it.</summary>
    public class XRBehaviourUnity : XRBehaviourUnityBase<XRBehaviour, XRBehaviourUnity>
    {
    }

    /// <summary>The app's own behaviours that carry hot-update data (the Meta side of a hosted behaviour).</summary>
    public class BaseXRBehaviour : MonoBehaviour
    {
        public List<Baidu.APPFramework.Global.BehaviourParamas> ExtralDatas = new List<Baidu.APPFramework.Global.BehaviourParamas>();
        public string OtherData;
    }

    /// <summary>The app's folders: persistent data under the engine's persistent path, streaming assets beside the program.</summary>
    public static class PathUtils
    {
        public static string TexturesFolderPath => System.IO.Path.Combine(Application.persistentDataPath, "Textures");
        public static string GetPersistentDataPath(string relative) => System.IO.Path.Combine(Application.persistentDataPath, relative ?? "");
        public static string GetStreamingFilePath(string relative) => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets", relative ?? "");
    }

    /// <summary>The app's shared coroutine runner.</summary>
    public class CoroutineZion : MonoBehaviour
    {
        public static CoroutineZion Instance => Singleton2<CoroutineZion>.Instance;
    }
}
