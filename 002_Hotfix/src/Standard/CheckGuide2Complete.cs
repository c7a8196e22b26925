/*
 * Second beginner guide step. If the first step was skipped (Course 2), it sets Course to 1 and
 * finishes at once without loading anything. Otherwise it resets Course to 0 and loads
 * BeginnerGuideWindow2, whose component is picked by platform: BeginnerGuideVR,
 * BeginnerGuideMobile for Android and iOS, or BeginnerGuidePC for Windows and OSX.
 */
using Baidu.Meta.MCK.BeginnerGuide;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Hotfix.Standard
{
    public class CheckGuide2Complete : CheckMainProcess
    {
        public CheckGuide2Complete()
        {
            if (UnityEngine.PlayerPrefs.GetInt("Course", 0) == 2)//已经在1跳过了
            {
                // Consumes the skip marker: Course moves from 2 to 1 and the step ends.
                UnityEngine.PlayerPrefs.SetInt("Course", 1);
                m_isDone = true;
            }
            else
            {
                // Any other stored value, including 1, is reset to 0 before the window is loaded.
                UnityEngine.PlayerPrefs.SetInt("Course", 0);
                var course = UnityEngine.PlayerPrefs.GetInt("Course", 0);
                if (course == 0)//Loading
                {
                    string path = Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/BeginnerGuideWindow2.prefab");
                    var handle = InternalAddressable.InstantiateAsync(path, null, false, true);
                    handle.Completed += OnWindowLoadComplete;
                    return;
                }
                m_isDone = true;
            }
        }

        /// <summary>
        /// The window is opened right after loading; its onComplete callback finishes the step and
        /// closes and releases the instance.
        /// </summary>
        private void OnWindowLoadComplete(AsyncOperationHandle<GameObject> obj)
        {
            GameObject go = obj.Result;
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                BeginnerGuideVR script = go.GetComponent<BeginnerGuideVR>();
                Singleton2<UIManager>.Instance.Open(go);
                // On VR completion Course is left as it is, while the mobile and PC branches set
                // it to 1.
                script.onComplete += () => 
                {
                    m_isDone = true;//VR或者手柄
                    Singleton2<UIManager>.Instance.Close(go);
                    InternalAddressable.ReleaseInstance(go);
                };
            }
            else if (DllMain.curPlatform == PlatformPath.ANDROID || DllMain.curPlatform == PlatformPath.IOS)
            {
                BeginnerGuideMobile script = go.GetComponent<BeginnerGuideMobile>();
                Singleton2<UIManager>.Instance.Open(go);
                script.onComplete += () => 
                {
                    m_isDone = true;//手机
                    UnityEngine.PlayerPrefs.SetInt("Course", 1);
                    Singleton2<UIManager>.Instance.Close(go);
                    InternalAddressable.ReleaseInstance(go);
                };
            }
            else if (DllMain.curPlatform == PlatformPath.WINDOWS || DllMain.curPlatform == PlatformPath.OSX)
            {
                BeginnerGuidePC script = go.GetComponent<BeginnerGuidePC>();
                Singleton2<UIManager>.Instance.Open(go);
                script.onComplete += () => 
                {
                    m_isDone = true;
                    UnityEngine.PlayerPrefs.SetInt("Course", 1);
                    Singleton2<UIManager>.Instance.Close(go);
                    InternalAddressable.ReleaseInstance(go);
                };
            }        
        }
    }
}
