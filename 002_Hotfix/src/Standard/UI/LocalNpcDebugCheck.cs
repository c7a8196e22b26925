/*
 * Watches input on each Update call and opens the local-NPC debug window for authorized users. Off
 * VR a trigger is a left mouse press; on VR it is the A, Grasp and Select buttons all reported
 * down in the same call. Counting runs from touchTime: five counted triggers inside the top-middle
 * screen area within 2 seconds open the window, and a trigger after that span restarts the count.
 * While the panel is hidden, a press in the bottom-left 200 by 200 pixel corner reopens it
 * directly. The window prefab is instantiated once and then reused while its BaseMono exists.
 */
using Baidu.APPFramework.InputSDK;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using KeyEnums = Baidu.VR.KeyEnums;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 用户Debug ,当用户在Debug身份情况下的操作脚本
    /// 1） 检测输入事件并显示调试窗区
    /// 2） 持续检测Debug权限，权限持续时间为服务器检测的时间间隔
    /// </summary>
    public class LocalNpcDebugCheck : Singleton<LocalNpcDebugCheck>
    {
        /// <summary>
        /// 触摸连续累加时间
        /// </summary>
        const float TOUCH_LIMIT_TIME = 2.0f;

        /// <summary>
        /// 触发显示调试UI连续5次
        /// </summary>
        const int TOUCH_ENABLE_COUNT = 5;

        /// <summary>
        /// 调试窗口显示区域
        /// </summary>
        private LocalNpcDebugWindow localNpcDebugWindow;

        private int touchAddCnt = 0;

        private float touchTime = 0.0f;

        public void Update()
        {

            if (CheckInput())
            {
                // Unauthorized users never reach the counting, so triggers made before
                // CheckDebugPermission succeeds are not kept.
                if (LocalNpcDebug.Inst.IsDebugAuthorized == false) //必须为debug模式才会显示
                    return;

                // touchTime marks the start of the span, not the last tap, so the span does not
                // slide. Example: with touchTime=0, a first press at t=10 takes the else branch,
                // clears the count and sets touchTime=10 without being counted. Presses at 10.5,
                // 11, 11.2, 11.8 and 11.9 inside the rect then reach 5 and open the window.
                if (UnityEngine.Time.time - touchTime <= TOUCH_LIMIT_TIME)
                {
                    if (IsTouchNpcDebugRect())
                    {
                        touchAddCnt++;
                    }

                    if (touchAddCnt >= TOUCH_ENABLE_COUNT)
                    {
                        Show();
                        // Resetting after a show means another five presses are needed for the
                        // next open.
                        touchAddCnt = 0;
                        touchTime = UnityEngine.Time.time;
                    }
                }
                else
                {
                    // The press that starts a new span is not itself counted.
                    touchAddCnt = 0;
                    touchTime = UnityEngine.Time.time;
                }





                // This check runs after the counting branch, so a single press can both count
                // toward five and reopen a hidden panel.
                if (LocalNpcDebug.Inst.IsNpcDebugPanelHidden) //如果隐藏了LocalDebug窗口
                {
                    if (IsTouchNpcDebugShowArea())
                    {
                        Show();
                    }
                }
            }
        }

        /// <summary>
        /// 检查触发
        /// </summary>
        private bool CheckInput()
        {
            if (DllMain.curPlatform == PlatformPath.VR)
            {

                bool isAButtonDown = MotionController.Instance.GetButtonDown(KeyEnums.A);
                bool isGraspButtonDown = MotionController.Instance.GetButtonDown(KeyEnums.Grasp);
                bool isSelectButtongDown = MotionController.Instance.GetButtonDown(KeyEnums.Select);

                // All three buttons must report down in the same call, so pressing them one after
                // another never triggers.
                bool isTwoGraspAndASelectDown = isAButtonDown && isGraspButtonDown && isSelectButtongDown;

                bool isAnyButtonDown = isAButtonDown || isGraspButtonDown || isSelectButtongDown;

                if (isAnyButtonDown)
                {
                    LoggerUtils.Log($"isAButtonDown={isAButtonDown} isGraspButtonDown={isGraspButtonDown} isSelectButtongDown={isSelectButtongDown}" , "TAG_LocalNPC");
                }

                return isTwoGraspAndASelectDown;
            }
            else
            {
                return Input.GetMouseButtonDown(0);
            }
        }

        /// <summary>
        /// 显示调试窗区
        /// </summary>
        public void Show()
        {
            if (localNpcDebugWindow != null && localNpcDebugWindow.BaseMono != null)
            {
                localNpcDebugWindow.Show();
            }
            else
            {
                // The load is asynchronous, and localNpcDebugWindow stays null until it completes.
                // A second Show call before then starts another instantiation.
                var loadHandle = Addressables.InstantiateAsync($"{Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/LocalNpcDebugWindow.prefab")}");
                loadHandle.Completed += (AsyncOperationHandle<GameObject> obj) =>
                {
                    GameObject go = obj.Result;
                    localNpcDebugWindow = go.GetComponent<LocalNpcDebugWindow>();
                    localNpcDebugWindow.Show();
                };
            }
        }

        /// <summary>
        /// 是否触摸到NPCDebug区域，一般为全屏区域
        /// </summary>
        /// <returns>是否点击到区域</returns>
        private bool IsTouchNpcDebugRect()
        {
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                var mousePositoion = Input.mousePosition;
                // Integer division sets the bounds. On a 1920x1080 screen, x must lie between 480
                // and 1440 and y between 810 and 1080, all exclusive. On VR every trigger counts.
                return (mousePositoion.x > Screen.width / 4 && mousePositoion.x < Screen.width * 3 / 4 && mousePositoion.y > Screen.height * 3 / 4 && mousePositoion.y < Screen.height);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 是否触摸到左下角区域
        /// </summary>
        /// <returns></returns>
        private bool IsTouchNpcDebugShowArea()
        {
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                var mousePositoion = Input.mousePosition;
                // These are fixed pixel bounds that do not scale with resolution. On VR this
                // returns false, so a hidden panel cannot be reopened this way there.
                return (mousePositoion.x > 0 && mousePositoion.x < 200 && mousePositoion.y > 0 && mousePositoion.y < 200);
            }
            return false;
        }

    }
}
