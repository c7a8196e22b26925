/*
 * Provides a two-button bracelet dialog. A caller assigns onClickCancel and onClickConfirm, and
 * the matching event runs that callback if it is set and then destroys the panel's GameObject.
 * Every event, handled or not, still goes on to the base listener.
 */
using System;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI.Bracelet
{
    public class GeneralBraceletYesNoPanel : XRBehaviour
    {
        public Action onClickCancel;
        public Action onClickConfirm;
        
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "BraceletCancel")
            {
                onClickCancel?.Invoke();
                GameObject.Destroy(BaseMono.gameObject);
            }
            else if (EventType == "BraceletConfirm")
            {
                onClickConfirm?.Invoke();
                GameObject.Destroy(BaseMono.gameObject);
            }

            return base.OnUIEventListener(EventType, go);
        }
    }
}
