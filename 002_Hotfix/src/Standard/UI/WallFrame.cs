/*
 * Photo-wall interaction component that is added to a scene object at runtime. On non-VR
 * platforms, entering its trigger starts a coroutine that waits for a nonzero space copy id. Then,
 * only in the player's own copy, the coroutine loads the interaction panel. Leaving the trigger,
 * entering the avatar page or destroying the component closes that panel. A request counter
 * discards panel loads that finish after a newer open or a close. DoAction opens the photo-frame
 * management panel and reports an interaction through WallFrameDataReport.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition;
using com.ootii.Messages;
using Hotfix.Standard.UI;
using Hotfix.Standard.UI.Interactive;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 个人照片墙
    /// </summary>
    public class WallFrame : BaseInteractiveObj
    {
        /// <summary>
        /// 照片墙Id
        /// </summary>
        private int photoFrameId { get; set; }
        //个人面板预制体
        public GameObject interactivePanel = null;
        //个人照片墙管理面板
        public GameObject photoFrameModelPanel = null;
        //照片墙编辑面板
        public GameObject photoFrameEditorPanel = null;

        private IEnumerator cOnPlayerTriggerEnter;

        private int interactionUIRequest;

        public override void Awake()
        {
            base.Awake();
            //目前照片墙暂定为1
            photoFrameId = 1;
            // Each WallFrame that wakes replaces the manager's PhotoFrameBoard, so the manager
            // holds the most recent one.
            WallFrameMgr.Inst.PhotoFrameBoard = this;
            // The listener is added here and removed in OnDestroy, so entering the avatar page
            // closes this panel for as long as the component lives.
            MessageDispatcher.AddListener(CustomizationAvatarMsg.EnterAvatarPage.ToString(), EnterAvatarPageHandler);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // A pending entry coroutine runs on the shared CoroutineZion instance rather than on
            // this object, so it has to be stopped explicitly.
            if (this.cOnPlayerTriggerEnter != null)
            {
                CoroutineZion.Instance.StopCoroutine(this.cOnPlayerTriggerEnter);
                this.cOnPlayerTriggerEnter = null;
            }
            MessageDispatcher.RemoveListener(CustomizationAvatarMsg.EnterAvatarPage.ToString(), EnterAvatarPageHandler);
        }

        private void EnterAvatarPageHandler(IMessage rmessage)
        {
            CloseInteractionUI();
        }


        public override void OnPlayerTriggerEnter(Collider other)
        {
            // VR is excluded on both enter and exit, so no interaction UI opens there.
            if (DllMain.curPlatform == PlatformPath.VR)
                return;

            LoggerUtils.Log("Interactive Enter :" + gameObject.name, "PhotoFrame");
            // The enumerator is kept in a field so that CloseInteractionUI and OnDestroy can stop
            // it.
            this.cOnPlayerTriggerEnter = OnPlayerTriggerEnterCoroutine();
            CoroutineZion.Instance.StartCoroutine(this.cOnPlayerTriggerEnter);
        }

        private IEnumerator OnPlayerTriggerEnterCoroutine()
        {
            // The loop polls once per frame until the space copy id is set; zero counts as not yet
            // set.
            while (true)
            {
                if (NetworkManager.Instance.CurSpaceCopyId != 0)
                {
                    break;
                }
                yield return null;
            }
            // In someone else's copy, the coroutine ends without opening anything.
            if (DllMain.IsInMyCopy)
            {
                WallFrameMgr.Inst.CurPhotoFrameId = photoFrameId;
                OpenInteractionUI(gameObject);

            }
            // The field is cleared on normal completion, so a later close does not try to stop a
            // finished coroutine.
            cOnPlayerTriggerEnter = null;
        }

        public override void OnPlayerTriggerExit(Collider other)
        {
            if (DllMain.curPlatform == PlatformPath.VR)
                return;

            LoggerUtils.Log("Interactive Exit :" + gameObject.name, "PhotoFrame");
            CloseInteractionUI();

            if (IsOn)
            {
                // IsOn is true at this point, so this passes false to the base DoAction overload.
                DoAction(!IsOn);
            }
        }

        public override void DoAction()
        {
            OpenPhotoFrameModelPanel();
            WallFrameDataReport.Report(WallFrameDataReport.Action_Inter);
        }

        public override void UnDoAction()
        {
        }
        /// <summary>
        /// 开启交互面板
        /// </summary>
        public void OpenInteractionUI(GameObject go)
        {
            if (interactivePanel != null)
            {
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }

            // OpenInteractionUI stamps each load with the incremented counter, and
            // CloseInteractionUI bumps the counter too. Example: an open takes request 1 and a
            // close raises the counter to 2. When the load then completes, 1 != 2, so its result
            // is destroyed instead of shown.
            int request = ++interactionUIRequest;
            Utils.InstantiateAsyncCommon("UI/InteractPhotoFrame.prefab", (AsyncOperationHandle<GameObject> obj) =>
            {
                if (request != interactionUIRequest)
                {
                    UnityEngine.Object.Destroy(obj.Result);
                    return;
                }
                interactivePanel = obj.Result;
                interactivePanel.GetComponent<BaseInteractionPanel>().OnInit(this);
                // Scale on the shared interactive root is reset before the panel opens.
                Singleton2<UIManager>.Instance.interactiveTrans.localScale = Vector3.one;//场景交互UI
                Singleton2<UIManager>.Instance.Open(interactivePanel);
            });

        }

        //关闭交互面板
        public void CloseInteractionUI()
        {
            if (this.cOnPlayerTriggerEnter != null)
            {
                CoroutineZion.Instance.StopCoroutine(this.cOnPlayerTriggerEnter);
                this.cOnPlayerTriggerEnter = null;
            }
            // The counter is bumped even when no panel exists, which invalidates any load still in
            // flight.
            interactionUIRequest++;
            if (this.interactivePanel != null)
            {
                Singleton2<UIManager>.Instance.Close(this.interactivePanel);
                UnityEngine.Object.Destroy(this.interactivePanel);
                this.interactivePanel = null;
            }
        }
        /// <summary>
        /// 右下角图标点击打开管理窗口
        /// </summary>
        public void OpenPhotoFrameModelPanel()
        {

            // Each call instantiates a new panel, and nothing here keeps or closes a previous
            // instance.
            var loadHandle = Addressables.InstantiateAsync(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/PhotoFrameModelPanel.prefab"));
            loadHandle.Completed += (AsyncOperationHandle<GameObject> obj) =>
            {
                PhotoFrameModelPanel itemInfoPanelScript = obj.Result.GetComponent<PhotoFrameModelPanel>();
                itemInfoPanelScript.Show();
            };
        }
    }
}
