// Stand-in of the UI module's protocol: the base of every window and its layer modes.
using UnityEngine;

namespace Baidu.Meta.MCK.UI.Protocol
{
    public enum UIMode { Normal, BG, PANEL, WINDOW, SUSPENSION, INTERACTIVE, HANDOP }

    public enum VRUILocationType { FixPos, FixCenter, Follow }

    public class BaseUI : MonoBehaviour
    {
        public UIMode uiMode = UIMode.Normal;
        public VRUILocationType VRUiLocationType = VRUILocationType.FixPos;
        public bool isSocketPanel;
        public bool playerCanMove = true;
        public bool hasModel;
    }
}
