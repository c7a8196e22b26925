/*
 * Waiting overlay that closes itself through UIManager once it has been enabled for 3 seconds. The
 * timer restarts on every enable and stops on disable.
 */
using Baidu.Meta.MCK.UI;
using UnityEngine;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;

namespace Hotfix.Standard.UI
{
    public class FullScreenWaiting : XRBehaviour
    {
        float fTime = 0f;
        bool isShow = false;
        public override void OnEnable()
        {
            isShow = true;
            fTime = 0f;
        }

        public override void Update()
        {
            if (isShow)
            {
                fTime += Time.deltaTime;
                // Time accumulates from deltaTime, so at 60 fps about 180 frames pass before
                // closing. isShow is cleared only when a UIManager instance exists, so without one
                // the check repeats every frame.
                if (fTime >= 3f && base.gameObject != null)
                {
                    if (Baidu.VR.Singleton2<UIManager>.Instance != null)
                    {
                        Baidu.VR.Singleton2<UIManager>.Instance?.Close(base.gameObject);
                        isShow = false;
                    }
                }
            }
        }

        public override void OnDisable()
        {
            isShow = false;
            fTime = 0;
        }
    }
}
