// Stand-in of the app's VR layer (Baidu.VR): run modes, controller keys, teleport, the main-thread queue, VR input fields and keyboard, scene chooser, editor platforms.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Baidu.VR
{
    /// <summary>Controller keys.</summary>
    public enum KeyEnums
    {
        A, Select, Grasp, Axis2DDown, Axis2DRightDown, OculusTouch_Button_A, OculusTouch_Button_X,
    }

    /// <summary>The teleport locomotion of the player rig.</summary>
    public class MoveTeleport : MonoBehaviour
    {
        public static MoveTeleport instance;

        public bool Active { get; set; } = true;
        public Transform PointerHand { get; set; }

        void Awake() => instance = this;
    }

    /// <summary>What the app knows of the device it runs on.</summary>
    public class RuntimeContext
    {
        public enum PlatformType
        {
            HBN1 = 20,
        }
    }

    /// <summary>Runs actions on the frame loop's thread (the next frame).</summary>
    public class Loom
    {
        public static void QueueOnMainThread(Action action) => EngineLoop.Post(action);
    }
}

namespace Baidu.VR.Define
{
    /// <summary>The run modes, compared with the platform number the app starts with.</summary>
    public static class RuntimeMode
    {
        public const int Desktop = 4; // the PC platform number (LoggerUtils.RuntimePlatform.Win), as VRPlayer is the VR one
        public const int VRPlayer = 1;
        public const int Vive = 10;
        public const int Rift = 11;
        public const int PICOProducts = 12;
    }
}

namespace Baidu.VR.MckEntrance
{
    public enum BackpackBag_ShowTypes
    {
        ALL, PROPBAG, NFTBAG,
    }
}

namespace Baidu.VR.IME
{
    /// <summary>The VR keyboard's input field: holds its text.</summary>
    public class VrInputField : MonoBehaviour
    {
        public string text { get; set; } = "";
        public bool interactable { get; set; } = true;
    }
}

namespace Baidu.VR.IME.Keyboard
{
    /// <summary>The VR keyboard, when one is shown.</summary>
    public class VRKeyboard : MonoBehaviour
    {
        public static VRKeyboard Instance { get; set; }
    }
}

namespace Baidu.VR.Zion.DeveloperTool
{
    /// <summary>The scene chooser window: a list of scenes, a close button and a choice event.</summary>
    public class ChooseScene : MonoBehaviour
    {
        public Button btnClose;
        public event Action<int, string> onClick;

        public System.Collections.Generic.List<(int index, string name)> Items { get; } = new System.Collections.Generic.List<(int, string)>();

        private void Awake() => btnClose ??= transform.Find("BtnClose")?.GetComponent<Button>() ?? new GameObject("BtnClose").AddComponent<Button>();

        public void Clear() => Items.Clear();
        public void Add(int index, string name) => Items.Add((index, name));

        /// <summary>Chooses the entry at 'index' (as a click on it would).</summary>
        public void Choose(int index) => onClick?.Invoke(Items[index].index, Items[index].name);
    }
}

namespace Baidu.VR.Unity
{
    /// <summary>The editor and desktop run modes, compared with the platform number the app starts with.</summary>
    public static class staticPlatform
    {
        public const int PC_WIN_EDITOR = 100;
        public const int PC_WIN_InScene = 101;
        public const int ALONE_EDITOR = 102;
        public const int PC_OSX_EDITOR = 103;
    }
}
