/*
 * Sets up the welcome scene on Start. It turns input mode off, places the player at the origin
 * with zero rotation, and switches the "Canvas" to screen-space overlay on the desktop editor and
 * in-scene platforms. It then sets `DllMain.StepFinished`. `SetLogoActive` shows or hides a child
 * named "Logo" under that canvas.
 */
using com.ootii.Messages;
using Baidu.VR.Unity;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard
{
	public class Welcome : StandardXRBehaviour
    {
        public override void Start()
        {
            // Requires an active GameObject named "Canvas" that carries a Canvas component.
            Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();

            inputMode(false);

            SetPlayerPosition(0, 0, 0);
            SetPlayerRotation(0, 0, 0);
            if (DllMain.curPlatform == staticPlatform.PC_WIN_EDITOR ||
                DllMain.curPlatform == staticPlatform.PC_WIN_InScene ||
                DllMain.curPlatform == staticPlatform.ALONE_EDITOR ||
                DllMain.curPlatform == staticPlatform.PC_OSX_EDITOR)
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Set only after the player and canvas setup above has run.
            DllMain.StepFinished = true;
        }

        /// <summary>
        /// Shows or hides the logo: the "Logo" object under the welcome canvas.
        /// </summary>
        public void SetLogoActive(bool active)
        {
            GameObject canvas = GameObject.Find("Canvas");
            // Transform.Find with a plain name checks direct children only. A missing canvas or
            // logo is silently ignored.
            Transform logo = canvas == null ? null : canvas.transform.Find("Logo");
            if (logo != null)
                logo.gameObject.SetActive(active);
        }
    }
}
