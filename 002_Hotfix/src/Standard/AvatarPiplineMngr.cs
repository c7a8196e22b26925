/*
 * Switches the active render pipeline between the avatar pipeline asset and the one saved from the
 * previous scene, hiding the switch behind a full-screen waiting window. ChangePipline calls back
 * at once if the target asset is already active. Otherwise it opens the window, runs the callback,
 * applies the asset to GraphicsSettings and QualitySettings, and closes the window two seconds
 * later. If SaveLastPipline has never run, switching back applies a null asset and IsUrp becomes
 * false.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.VR;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Hotfix.Standard
{
    /// <summary>
    /// 管控urp渲染管线设置的配置
    /// </summary>
    public class AvatarPiplineMngr : Singleton<AvatarPiplineMngr>
    {
        /// <summary>
        /// Taken from GlobalData.Urp when the singleton is built.
        /// </summary>
        public RenderPipelineAsset AvatarPipline ;
        public RenderPipelineAsset LastScenePipline;
        /// <summary>
        /// True whenever a non-null pipeline asset is active, checked at construction and after
        /// each switch.
        /// </summary>
        public bool IsUrp { get; set; }
        private BaseUI WaitWindow = null;
        private YieldInstruction endOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// A single WaitForSeconds instance, reused by every delayed close.
        /// </summary>
        private YieldInstruction waitTime = new WaitForSeconds(2f);
        private Coroutine WaitCloseCT = null;
        public AvatarPiplineMngr()
        {
            AvatarPipline = GlobalData.Instance.Urp;
            IsUrp = GraphicsSettings.defaultRenderPipeline != null;
        }
        public void ChangePipline(bool isAvatarPipline, Action callback = null)
        {
            //假设进去的是新场景
            if (isAvatarPipline && GraphicsSettings.defaultRenderPipeline == AvatarPipline)
            {
                callback?.Invoke();
                return;
            }
            //没有虚拟形象
            if (!isAvatarPipline && GraphicsSettings.defaultRenderPipeline == LastScenePipline)
            {
                //点击入场问题，确保不会渐隐渐现
                callback?.Invoke();
                return;
            }

            // A pending close from an earlier switch is stopped, because it would close whatever
            // WaitWindow holds by then, including the new window.
            if (WaitCloseCT != null)
            {
                SingletonDontDestroy<App>.Instance.StopCoroutine(WaitCloseCT);
                WaitCloseCT = null;
            }

            Utils.OpenWindow("UI/FullScreenWaiting/FullScreenWaiting.prefab", (obj) =>
            {
                WaitWindow = obj;
                // The callback runs while the window is open but before the pipeline changes.
                callback?.Invoke();
                SetPipline(isAvatarPipline);
                WaitCloseCT = SingletonDontDestroy<App>.Instance.StartCoroutine(WaitNextTime(()=> {
                    if (WaitWindow != null)
                    {
                        if (UIManager.Instance != null)
                        {
                            UIManager.Instance.Close(WaitWindow);
                        }
                    }
                }));
            });
        }
        private void SetPipline(bool isAvatarPipline)
        {
            // Example: isAvatarPipline false with LastScenePipline null sets both settings to null
            // and IsUrp to false.
            RenderPipelineAsset ass = isAvatarPipline ? AvatarPipline : LastScenePipline;
            GraphicsSettings.defaultRenderPipeline = ass;
            QualitySettings.renderPipeline = ass;
            IsUrp = ass != null;
        }
            
        /// <summary>
        /// 第一个场景会调用到这里
        /// </summary>
        public void SaveLastPipline()
        {
            LastScenePipline = GraphicsSettings.defaultRenderPipeline;
        }

        private System.Collections.IEnumerator WaitNextFrame(Action callback)
        {
            yield return endOfFrame;
            callback?.Invoke();
        }

        private System.Collections.IEnumerator WaitNextTime(Action callback)
        {
            yield return waitTime;
            callback?.Invoke();
        }



    }
}
