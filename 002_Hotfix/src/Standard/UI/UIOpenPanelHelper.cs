/*
 * Opens the panel named by the host object's OtherData when that object itself is clicked; the
 * name is read once in Awake, and clicks on other objects or an empty name open nothing.
 */
using Baidu.Meta.MCK.UI.Protocol;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    class UIOpenPanelHelper : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        string _openName;
        public override void Awake()
        {
            _openName = BaseMono.OtherData;
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            // The action runs through Utils.AvoidDoubleClick keyed by the clicked object's name,
            // and the base listener's result is returned in every case.
            Utils.AvoidDoubleClick(go.name, () => 
            {
                if (go == BaseMono.gameObject)
                {
                    if (_openName != "")
                        Utils.OpenPanel(_openName, null, false);
                }
            });

            return base.OnUIEventListener(EventType, go);
        }
    }
}
