/*
 * Loading stage for moving into or out of the meeting space, chosen by DllMain.isExitWigwam. Start
 * disables input, places the player at the origin, calls the matching Prepare method on
 * SceneMeetingTransfer and listens for core events. The transfer is completed when a SceneLoading
 * event reports Finish or when the object is destroyed, whichever comes first.
 */
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.MetaCore;
using Hotfix.Standard.BigWorld.Scene;
using com.ootii.Messages;
using UnityEngine;

namespace Hotfix.Standard
{
    internal class ConferenceHallLoading : StandardXRBehaviour
    {
        public override void Start()
        {
            inputMode(false);
            SetPlayerFeetAndLookDir(Vector3.zero, Vector3.forward);
            if(DllMain.isExitWigwam)
            {
                SceneMeetingTransfer.Get().PrepareExit();
            }
            else
            {
                SceneMeetingTransfer.Get().PrepareEnter();
            }
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent, true);
        }

        /// <summary>
        /// Exit runs before input is re-enabled; if Finish already completed the transfer, the call
        /// returns at once.
        /// </summary>
        public override void OnDestroy()
        {
            Exit();
            inputMode(true);
        }

        public void OnCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            if (coreEvent.type == "SceneLoading")
            {
                LoadSceneProgress((SceneLoading)coreEvent.data);
            }
        }

        private void LoadSceneProgress(SceneLoading loadSceneProgress)
        {
            switch (loadSceneProgress.status)
            {
                case SceneLoadingStatus.InstantiateAsync:

                    break;
                case SceneLoadingStatus.LoadSceneAsync:

                    break;
                case SceneLoadingStatus.Finish:
                    Exit();
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    break;
                case SceneLoadingStatus.Error:
                default:
                    break;
            }

        }

        /// <summary>
        /// The exit flag makes Exit run its body once per instance. On the exit path isExitWigwam
        /// is cleared afterwards, so the next load of this stage prepares an enter.
        /// </summary>
        bool exit = false;
        private void Exit()
        {
            if (exit)
                return;
            exit = true;
            if(DllMain.isExitWigwam)
            {
                SceneMeetingTransfer.Get().CompleteExit();
                DllMain.isExitWigwam = false;
            }
            else
            {
                SceneMeetingTransfer.Get().CompleteEnter();
            }
            MessageDispatcher.RemoveListener("NewCoreEvent", OnCoreEvent, true);
        }
    }
}
