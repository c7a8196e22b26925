/*
 * Exposes player setup as public methods that forward to PlayerSetting. Input mode goes through
 * its static inputMode, while position, rotation and feet-and-look direction go through the
 * Singleton2 instance.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard
{
    public class StandardXRBehaviour : XRBehaviour
    {

        /// <summary>
        /// 根据选择切换手柄/手势
        /// </summary>
        public void inputMode(bool needHand)
        {
            PlayerSetting.inputMode(needHand);
        }

        /// <summary>
        /// set player position
        /// </summary>
        public void SetPlayerPosition(float x, float y, float z)
        {
            Singleton2<PlayerSetting>.Instance.position = new Vector3(x, y, z);
        }

        /// <summary>
        /// set player rotation
        /// </summary>
        public void SetPlayerRotation(float x, float y, float z)
        {
            // The three floats go into a Vector3 unchanged, and PlayerSetting decides how they
            // become an orientation.
            Singleton2<PlayerSetting>.Instance.rotation = new Vector3(x, y, z);
        }

        /// <summary>
        /// 设置player脚部位置和朝向
        /// </summary>
        public void SetPlayerFeetAndLookDir(Vector3 feet, Vector3 look)
        {
            Singleton2<PlayerSetting>.Instance.SetPlayerFeetAndLookDir(feet, look);
        }
    }
}
