/*
 * Opens and closes a voice assistant window in response to both dispatcher messages and UI events,
 * and asks for microphone permission through a prompt loaded as an addressable prefab. Opening
 * stores the current time in openTime and marks the VoiceAI shortcut window as showing. Closing
 * reports that open time together with the close time, closes the window and clears the shortcut
 * state. The message listeners registered in Awake share their handling with the matching UI
 * events.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using UnityEngine;
using Baidu.Meta.MCK.UI;
using Baidu.APPFramework.Native;
using Baidu.VR.Zion;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.MetaCore;

namespace Hotfix.Standard.UI
{
    public class VoiceInteractionWindow : XRBehaviour
    {
        VoiceInterationWindow voiceInterationWindow;
        private string openTime = null;
        public override void Awake()
        {
            Debug.Log("regiestListener");

            // Listeners are added in Awake and removed in OnDestroy.
            MessageDispatcher.AddListener("openWindow", OpenWindow, true);
            MessageDispatcher.AddListener("openCheckPemission", OpenCheckPemission, true);
            // A sibling component looked up once; OnEnable shows its first tips only if it exists.
            voiceInterationWindow = this.gameObject.GetComponent<VoiceInterationWindow>();
        }
        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener("openWindow", OpenWindow, true);
            MessageDispatcher.RemoveListener("openCheckPemission", OpenCheckPemission, true);
        }
        public override void OnEnable()
        {
            if (voiceInterationWindow)
            {
                voiceInterationWindow.ShowFirstTips();
            }
        }

        private void OpenWindow(IMessage rMessage)
        {
            Debug.Log("regiestListener openwindow");
            openTime = CommonInfo.currentTime.ToString();
            // The message Data must be the GameObject of the window to open; a value of any other
            // type makes this cast throw.
            UIManager.Instance.Open((GameObject)rMessage.Data);
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.VoiceAI);
        }
        private void OpenCheckPemission(IMessage rMessage)
        {
            OpenPermissionRequestWindow();
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "openWindow")
            {
                openTime = CommonInfo.currentTime.ToString();
                UIManager.Instance.Open(go);
                ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.VoiceAI);
                return false;
            }
            else if (EventType == "closeWindow")
            {
                // The array alternates keys and values: the first pair carries a fixed "1", the
                // second the stored open time and the third the close time. If the window closes
                // before any open was recorded, openTime is still null.
                DllMain.ReportFuncHelper( new string[]
                        {
                            "001001", "1",
                            "001002", openTime,
                            "001003", CommonInfo.currentTime.ToString()
                        });
                UIManager.Instance.Close(go);
                ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.VoiceAI);
                return false;
            }
            // This event opens the permission prompt but still falls through to return true, as
            // any unrecognised event does, while open and close return false.
            if (EventType == "openCheckPemission")
            {
                OpenPermissionRequestWindow();
            }
            return true;
        }
        private void OpenPermissionRequestWindow()
        {
            // The prefab loads asynchronously, and each request creates a new prompt when its
            // loading completes.
            InternalAddressable.LoadAssetAsync<GameObject>(AssetsCenter.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += OnRetainingLoadComplete;
        }
        /// <summary>
        /// Sets up a one-button prompt whose title and cancel label come from the language table.
        /// Confirming requests the microphone permission and closes the prompt; cancelling only
        /// closes it.
        /// </summary>
        private void OnRetainingLoadComplete(AsyncOperationHandle<GameObject> obj) {
                GameObject OpenPermissionPanel = GameObject.Instantiate(obj.Result);
                CommonRemindWindow commonRemindWindow = OpenPermissionPanel.GetComponent<CommonRemindWindow>();
                commonRemindWindow.Init(Lang.Instance.FormatString("permission_title"), "为保证您正常体验，特向您申请以下权限，申请后可于系统设置关闭授权。\n\n麦克风：用于即时的语音交流和唤起语音智能助手", RemindWindowType.OneButton, Lang.Instance.FormatString("cancel"), "继续", RemindWindowColor.White);
                UIManager.Instance.Open(OpenPermissionPanel);
                commonRemindWindow.onConfirmClick.AddListener(() =>
                {
                    Baidu.VR.Singleton2<DeviceInterface>.Instance.RequestPemission(new PermissionType[] { PermissionType.MICROPHONE });
                    UIManager.Instance.Close(OpenPermissionPanel);
                });
                commonRemindWindow.onCancelClick.AddListener(() =>
                {
                    UIManager.Instance.Close(OpenPermissionPanel);
                });
        }
    }
}
