using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition;

namespace Hotfix.DeveloperTool
{
    public class StandardXRBehaviour : XRBehaviour
    {
        public void inputMode(bool needHand)
        {
            PlayerSetting.inputMode(needHand);
        }
        public void SetPlayerPosition(float x, float y, float z)
        {
            // Each axis is stored as given; nothing here clamps or normalizes the values.
            PlayerSetting.Instance.position = new Vector3(x, y, z);
        }

        public void SetPlayerRotation(float x, float y, float z)
        {
            PlayerSetting.Instance.rotation = new Vector3(x, y, z);
        }

        public void SetPlayerFeetAndLookDir(Vector3 feet, Vector3 look)
        {
            // Feet and look direction are passed through together so the view is set from one
            // call.
            PlayerSetting.Instance.SetPlayerFeetAndLookDir(feet, look);
        }
    }
}
