// Stand-in of the Teleport VR interaction plug-in: gaze types and the event listener component.
using System;
using Teleport;
using UnityEngine;

namespace Teleport
{
    public enum GazeType
    {
        GazeLeft,
        GazeRight,
        LeftHand,
        RightHand
    }
}

// Raises the pointer events of the object it sits on; a test raises them by invoking the fields.
public class TeleportEventListener : MonoBehaviour
{
    public Action<GazeType> onHoverEnter;
    public Action<GazeType> onHoverExit;
    public Action<GazeType> onTriggerClick;
    public Action<GazeType> onTriggerDown;
    public Action<GazeType> onTriggerUp;
}
