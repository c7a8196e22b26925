/*
 * Caches the first Image from Utils.Get and answers UI events: a BgClick returns false, and any
 * other event type goes to the base handler.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    class TopPinUI : XRBehaviour
    {
        private Image _image;
        
        public override void Awake()
        {
            _image = Utils.Get(0, this).GetComponent<Image>();
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            switch (EventType)
            {
                case "BgClick":
                    return false;
            }
            return base.OnUIEventListener(EventType, go);
        }
    }
}
