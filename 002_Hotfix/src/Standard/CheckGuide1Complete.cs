/*
 * First beginner guide step: loads BeginnerGuideWindow1 and counts as finished when its speech
 * audio stops, its confirm button is clicked, or its skip button is clicked. Skipping stores
 * Course as 2, which CheckGuide2Complete reads to skip the second guide; the other two ways leave
 * Course at 0.
 */
using Baidu.VR;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.UI;
using com.ootii.Messages;
using baidu.VR.SpeechAsistant;
using UnityEngine.AddressableAssets;
using Baidu.Meta.MCK.MetaCore.Message;

namespace Hotfix.Standard
{
    public class CheckGuide1Complete : CheckMainProcess
    {
        /// <summary>
        /// Set once the window instance has loaded; the finishing handlers close and release it
        /// only when it is set.
        /// </summary>
        private GameObject guideSpeechWindow = null;
        private AudioPlay audioPlay = null;

        public CheckGuide1Complete()
        {
            MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
            // Course is reset to 0 at the start of every run, so the window is loaded each time.
            UnityEngine.PlayerPrefs.SetInt("Course", 0);
            var course = UnityEngine.PlayerPrefs.GetInt("Course", 0);
            if (course == 0)//Loading
            {
                string path = Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/BeginnerGuideWindow1.prefab");
                var handle = InternalAddressable.InstantiateAsync(path, null, false, true);
                handle.Completed += OnWindowLoadComplete;
                return;
            }
            m_isDone = true;
        }

        ~CheckGuide1Complete()
        {
            MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
        }


        /// <summary>
        /// Finishing path taken when the window's AudioPlay reports that its audio stopped.
        /// </summary>
        private void TtsEnd()
        {
            m_isDone = true;
            if (guideSpeechWindow != null)
            {
                Singleton2<UIManager>.Instance.Close(guideSpeechWindow);
                InternalAddressable.ReleaseInstance(guideSpeechWindow);
            }
            
        }


        /// <summary>
        /// Wires the skip handler, the audio stop handler and the confirm handler, opening the
        /// window between them; any of the three finishes the step.
        /// </summary>
        private void OnWindowLoadComplete(AsyncOperationHandle<GameObject> obj)
        {
            guideSpeechWindow = obj.Result;
            Baidu.Meta.MCK.BeginnerGuide.BeginnerGuideWindow script = guideSpeechWindow.GetComponent<Baidu.Meta.MCK.BeginnerGuide.BeginnerGuideWindow>();
            script.onSkipGuideClick = () => {
                UnityEngine.PlayerPrefs.SetInt("Course", 2);
                m_isDone = true;
                if (guideSpeechWindow != null)
                {
                    Singleton2<UIManager>.Instance.Close(guideSpeechWindow);
                    InternalAddressable.ReleaseInstance(guideSpeechWindow);
                }
            };
            audioPlay = guideSpeechWindow.GetComponent<AudioPlay>();
            audioPlay.AudioStop += TtsEnd;
            Singleton2<UIManager>.Instance.Open(guideSpeechWindow);
            script.onConfirmClick += () =>
            {
                m_isDone = true;
                if (guideSpeechWindow != null)
                {
                    Singleton2<UIManager>.Instance.Close(guideSpeechWindow);
                    InternalAddressable.ReleaseInstance(guideSpeechWindow);
                }
            };
        }

        public void OnInternalCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
        }
    }
}
