// Stand-in of the app's input SDK (Baidu.APPFramework.InputSDK): the player rig (also Baidu.VR.Player), controllers, input mode; nothing is pressed by itself.
using UnityEngine;

namespace Baidu.APPFramework.InputSDK
{
    /// <summary>The player rig, an app prefab: a blank placeholder with its tracking origin, head and hands.</summary>
    public class Player : MonoBehaviour
    {
        public static Player Instance => Baidu.VR.Singleton2<Baidu.VR.Player>.Instance;

        public Transform trackingOriginTransform;
        public Transform trackingInterliningTransform;
        public Transform hmdTransform;
        public Transform leftHand;
        public Transform rightHand;

        public Vector3 feetPositionGuess => hmdTransform == null ? transform.position : new Vector3(hmdTransform.position.x, trackingOriginTransform.position.y, hmdTransform.position.z);

        void Awake()
        {
            trackingOriginTransform = transform;
            trackingInterliningTransform = Part("TrackingInterlining", transform);
            hmdTransform = Part("HMD", trackingInterliningTransform);
            leftHand = Part("LeftHand", trackingInterliningTransform);
            rightHand = Part("RightHand", trackingInterliningTransform);
        }

        static Transform Part(string name, Transform parent)
        {
            Transform t = parent.Find(name) ?? new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }
    }
}

namespace Baidu.VR
{
    /// <summary>The same rig as the app's Baidu.VR code sees it; one instance serves both names.</summary>
    public class Player : Baidu.APPFramework.InputSDK.Player
    {
    }
}

namespace Baidu.APPFramework.InputSDK
{
    /// <summary>The current input mode of the app (VR controllers, or keyboard and mouse).</summary>
    public class InputManager
    {
        public enum Mode
        {
            EVPC, Vr,
        }

        public static InputManager Instance => Baidu.VR.Singleton2<InputManager>.Instance;

        public Mode CurMode { get; set; } = Mode.EVPC;
    }

    public enum MotionControllerMessageType
    {
        OnVRHandLayerChanged,
    }

    /// <summary>Marks a hand that may teleport while holding something.</summary>
    public class AllowTeleportWhileAttachedToHand : MonoBehaviour
    {
    }

    /// <summary>A hand's laser pointer and the camera its UI events use.</summary>
    public class ControllerLaserPointer : MonoBehaviour
    {
        public Camera eventCamera;
    }

    /// <summary>The VR controllers: nothing is pressed unless a test says so.</summary>
    public class MotionController : MonoBehaviour
    {
        public static MotionController Instance => Baidu.VR.Singleton2<MotionController>.Instance;

        /// <summary>The layer the hands' rays hit.</summary>
        public int HandLayer { get; set; }

        public System.Collections.Generic.HashSet<Baidu.VR.KeyEnums> Down { get; } = new System.Collections.Generic.HashSet<Baidu.VR.KeyEnums>();
        public System.Collections.Generic.HashSet<Baidu.VR.KeyEnums> Up { get; } = new System.Collections.Generic.HashSet<Baidu.VR.KeyEnums>();

        public bool GetButtonDown(Baidu.VR.KeyEnums key) => Down.Contains(key);
        public bool GetButtonUp(Baidu.VR.KeyEnums key) => Up.Contains(key);

        public Transform GetHand(Teleport.GazeType hand)
        {
            Player player = Player.Instance;
            return hand.ToString().StartsWith("Left") ? player.leftHand : player.rightHand;
        }
    }
}
