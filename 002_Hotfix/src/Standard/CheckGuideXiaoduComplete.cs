/*
 * Final guide step: loads XiaoduGuideWindow and finishes when the user either agrees or declines
 * to open system permissions. Both answers set Course to 1 and close and release the window; only
 * agreeing goes on to request RECORD_AUDIO and start the voice assistant through VoiceCheck.
 */
using Baidu.Meta.MCK.BeginnerGuide;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.APPFramework.Native;
using com.ootii.Messages;

namespace Hotfix.Standard
{
    public class CheckGuideXiaoduComplete : CheckMainProcess
    {
        public CheckGuideXiaoduComplete()
        {
            // Course is reset to 0 first, so the window is loaded on every run.
            UnityEngine.PlayerPrefs.SetInt("Course", 0);
            var course = UnityEngine.PlayerPrefs.GetInt("Course", 0);
            if (course == 0)//Loading
            {
                string path = Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/XiaoduGuideWindow.prefab");
                var handle = InternalAddressable.InstantiateAsync(path, null, false, true);
                handle.Completed += OnWindowLoadComplete;
                return;
            }
            m_isDone = true;
        }

        private void OnWindowLoadComplete(AsyncOperationHandle<GameObject> obj)
        {
            GameObject go = obj.Result;
            BeginnerGuideXiaodu script = go.GetComponent<BeginnerGuideXiaodu>();
            Singleton2<UIManager>.Instance.Open(go);
            // The step is marked finished before the permission request, so the caller can
            // continue while the permission outcome is still pending.
            script.OnAgreeOpenSysPermissions += () => 
            {
                m_isDone = true;
                UnityEngine.PlayerPrefs.SetInt("Course", 1);
                Singleton2<UIManager>.Instance.Close(go);
                InternalAddressable.ReleaseInstance(go);


                // The window is released before the microphone permission is requested. The
                // assistant starts at once if permission is already granted, otherwise when the
                // device reports the grant in a NewPermissionResult message.
                Singleton2<DeviceInterface>.Instance.RequestPemission(new PermissionType[] { PermissionType.RECORD_AUDIO });
                if (Singleton2<DeviceInterface>.Instance.HasUserAuthorizedPermission(PermissionType.RECORD_AUDIO))
                {
                    // VoiceCheck is tested through Unity's object truthiness, so StartXiaodu is
                    // skipped when no live instance exists.
                    if(Singleton2<VoiceCheck>.Instance)
                    {
                        Singleton2<VoiceCheck>.Instance.StartXiaodu();
                    }
                }
                else
                {
                    MessageDispatcher.AddListener($"{PermissionMessageType.NewPermissionResult}", OnPermissionResult, true);
                }

            };

            // Declining finishes the same way but requests nothing.
            script.OnNotAgreeOpenSysPermissions += () =>
            {
                m_isDone = true;
                UnityEngine.PlayerPrefs.SetInt("Course", 1);
                Singleton2<UIManager>.Instance.Close(go);
                InternalAddressable.ReleaseInstance(go);
            };
        }

        /// <summary>
        /// Ignores results for other permission types. The listener is removed on the first
        /// RECORD_AUDIO result whether it succeeded or not, and the assistant starts only on
        /// success with a VoiceCheck instance present.
        /// </summary>
        private void OnPermissionResult(IMessage rMessage)
        {
            PermissionResultData data = (PermissionResultData)rMessage.Data;
            if (data.permissionType == PermissionType.RECORD_AUDIO)
            {
                MessageDispatcher.RemoveListener($"{PermissionMessageType.NewPermissionResult}", OnPermissionResult, true);
                if (data.success && Singleton2<VoiceCheck>.Instance)
                {
                    Singleton2<VoiceCheck>.Instance.StartXiaodu();
                }
            }
        }
    }
}
