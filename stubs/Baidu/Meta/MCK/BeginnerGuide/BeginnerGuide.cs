// Stand-in of the app's beginner guide windows (Baidu.Meta.MCK.BeginnerGuide); their callbacks are kept for whoever plays the user.
using System;
using UnityEngine;

namespace Baidu.Meta.MCK.BeginnerGuide
{
    public class BeginnerGuideWindow : MonoBehaviour
    {
        public Action onSkipGuideClick;
        public Action onConfirmClick;
    }

    public class BeginnerGuideVR : MonoBehaviour
    {
        public Action onComplete;
    }

    public class BeginnerGuideMobile : MonoBehaviour
    {
        public Action onComplete;
    }

    public class BeginnerGuidePC : MonoBehaviour
    {
        public Action onComplete;
    }

    public class BeginnerGuideXiaodu : MonoBehaviour
    {
        public Action OnAgreeOpenSysPermissions;
        public Action OnNotAgreeOpenSysPermissions;
    }
}
