/*
 * Answers the settings module's adaptor calls from hotfix state. Role names come from
 * DllMain.roles, window hooks go through ShortcutKeysManager, the hide-panel listener rides the
 * "ShortcutKey_Setting" message, and exit sets both audio volumes to 0. Each load-complete hook
 * records its window under the Setting key, closing hides Setting, and destroying the settings
 * window hides the None key. RedoCreateRole runs CreateRole as a coroutine on the App singleton,
 * calling begin, then a VR or non-VR rebuild step, then end.
 */
using Baidu.Meta.MCK.Settings.Adaptor;
using Baidu.Meta.MCK.Settings;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using UnityEngine;
using System.Collections;
using com.ootii.Messages;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Hotfix.DataUpload;

namespace Hotfix.Custom.Adaptor
{
    public class SettingsServiceAdaptor : ISettingsServiceAdaptor
    {
        public string RoleName
        {
            // Reads and writes only the first role; like RoleCnt a null array counts as zero roles,
            // and with zero roles it returns empty and a set is ignored.
            get => DllMain.roles != null && DllMain.roles.Length != 0 ? DllMain.roles[0].name : string.Empty;
            set { if (DllMain.roles != null && DllMain.roles.Length != 0) DllMain.roles[0].name = value; }
        }

        public int RoleCnt => DllMain.roles != null ? DllMain.roles.Length : 0;

        public void OnDestroySettingWindow()
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.None);
        }

        /// <summary>
        /// False only while the current space is the big-world space.
        /// </summary>
        public bool EnableEffectButton => DllMain.curSpaceId != DllMain.spaceBigWorldId;

        public void GetAvartarHeadIcon(RawImage rawImg, string userID)
        {
            Utils.GetAvartarHeadIcon(rawImg, userID);
        }

        public void OpenDownloadPanel()
        {
            Singleton<ZoneDownload_UIManager>.Inst.OpenDownloadPanel();
        }

        public void AddHidePanelListener(MessageHandler lsn)
        {
            MessageDispatcher.AddListener("ShortcutKey_Setting", lsn);
        }

        /// <summary>
        /// Takes the handler off only if it is the same instance that AddHidePanelListener
        /// registered.
        /// </summary>
        public void RemoveHidePanelListener(MessageHandler lsn)
        {
            MessageDispatcher.RemoveListener("ShortcutKey_Setting", lsn);
        }

        public void OnExitLoginLoadComplete(GameObject go)
        {
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Setting, go);
        }

        public void OnExitLoginComfirm()
        {
            Baidu.VR.Singleton2<Baidu.VR.Zion.Global.AudioManager>.Instance.UpdateVolumeBG(0);
            Baidu.VR.Singleton2<Baidu.VR.Zion.Global.AudioManager>.Instance.UpdateVolumeEffect(0);
        }

        public void OnCancelAccountLoadComplete(GameObject go)
        {
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Setting, go);
        }

        public void OnAboutUsLoadComplete(GameObject go)
        {
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Setting, go);
        }

        public void OnKeyboardTipsLoadComplete(GameObject go)
        {
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Setting, go);
        }

        public void OnExitApplicationLoadComplete(GameObject go)
        {
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Setting, go);
        }

        public bool CanRedoAvatar
        {
            get
            {
                // Checked in order: the vehicle tip blocks first without showing a window here;
                // outside the personal space a tip is shown and the redo is blocked unless
                // GlobalData.MetaStack is true.
                if (TipsManager.Instance.IsShowOnVehicleTips())
                    return false;
                else if (!DllMain.IsInPersonSpace && !Baidu.VR.Singleton<Baidu.Meta.MCK.MetaCore.GlobalData>.Instance.MetaStack)
                {
                    Utils.ShowTipWindow(Utils.GetText("PersonalErrorTip1"));
                    return false;
                }
                return true;
            }
        }

        public void OnSettingEvent_Close()
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Setting);
        }

        public void OnSettingEvent_Awake()
        {
            Baidu.VR.Singleton2<VoiceCheck>.Instance.OpenWindow();
        }

        public void RedoCreateRole(System.Action begin, System.Action<GameObject> loaded, System.Action end)
        {
            ((MonoBehaviour)Baidu.VR.SingletonDontDestroy<Baidu.APPFramework.Utility.App>.Instance).StartCoroutine(CreateRole(begin, loaded, end));
        }

        private IEnumerator CreateRole(System.Action begin, System.Action<GameObject> loaded, System.Action end)
        {
            // begin runs synchronously inside StartCoroutine, before RedoCreateRole returns; in
            // VR, end waits until the yielded CheckCreateName, which receives loaded, finishes.
            begin?.Invoke();
            if (Baidu.APPFramework.Utility.App.Platform == PlatformPath.VR)
            {
                yield return new CheckCreateName(loaded);
            }
            else
            {
                // Outside VR the avatar is marked as not a first creation and the pipeline is
                // saved before the prefab load starts; loaded is not called on this branch.
                Singleton<DataUploadMngr>.Inst.AvatarParam.IsFirstCreate = false;
                Singleton<AvatarPiplineMngr>.Inst.SaveLastPipline();
                AsyncOperationHandle<GameObject> handler = Addressables.InstantiateAsync($"Assets/MCKComponents/Scenes/Prefabs/Common/Balcony.prefab");
                // Runs when the async instantiate finishes, which is after end has already been
                // called, since nothing here waits on handler.
                handler.Completed += (obj) =>
                {
                    Baidu.Meta.MCK.MainUI.MainUI.Instance.CloseMainUIPanel();
                    Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.CloseAllUI();
                };
            }
            
            end?.Invoke();
        }
    }
}
