/*
 * Outer window of the floor browser. Behind a double-click guard, it passes its close button to
 * IsvUIManager.ClosePanel, which also marks the player as having left the NPC.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.MetaCore;
using UnityEngine;
using UnityEngine.UI;


namespace Hotfix.Standard.UI.ISV
{
    class IsvPanel : XRBehaviour
    {
        public override void Awake()
        {
            base.Awake();
           
        }


        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            return Utils.AvoidDoubleClick(EventType, () =>
            {
                if (EventType == "ISVSHOWPANEL_CLOSE")
                {
                    IsvUIManager.Inst.ClosePanel();
                }
            });
        }

    }
}
