/*
 * Provides a one-button variant of the bracelet dialog: BraceletConfirm runs onClickConfirm if it
 * is assigned and then destroys the panel, and every event still reaches the base listener.
 */
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI.Bracelet
{
    public class GeneralBraceletYesPanel : XRBehaviour
    {
        public Action onClickConfirm;
        
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "BraceletConfirm")
            {
                onClickConfirm?.Invoke();
                GameObject.Destroy(BaseMono.gameObject);
            }

            return base.OnUIEventListener(EventType, go);
        }
    }
}
