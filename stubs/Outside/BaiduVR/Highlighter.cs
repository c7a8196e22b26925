// Stand-in of the highlighting plug-in's Highlighter component: holds the on/off state, renders nothing.
using UnityEngine;

namespace BaiduVR.HighlightRendering
{
    public class Highlighter : MonoBehaviour
    {
        internal bool highlighted;

        public void On()
        {
            highlighted = true;
        }

        public void Off()
        {
            highlighted = false;
        }
    }
}
