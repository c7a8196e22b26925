/*
 * Asks whether to go back to the spawn point. BackBorn_Cancel destroys this panel's GameObject,
 * BackBorn_Confirm calls DllMain.ResetScene, and both events are then passed to the base listener.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI.Bracelet
{
    //穿越界面
    public class VR_BackBornPanel : XRBehaviour
    {
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "BackBorn_Cancel") //取消空间传送
            {
                OnClickCancel();
            }
            else if (EventType == "BackBorn_Confirm") //确认传送
            {
                OnClickConfirm();
            }

            return base.OnUIEventListener(EventType, go);
        }

        /// <summary>
        ///取消空间传送
        /// </summary>
        void OnClickCancel()
        {
            GameObject.Destroy(BaseMono.gameObject); //关闭穿越界面
        }

        /// <summary>
        ///确认传送
        /// </summary>
        void OnClickConfirm()
        {
            // The panel is not destroyed on this path; only the cancel path removes it.
            DllMain.ResetScene(); //返回重生点
        }
    }
}
