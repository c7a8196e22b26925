/*
 * Shows the wait panel loaded from Resources and gates its Continue button on the notice fetch.
 * waitNotice starts true and is cleared by OnError, by a parse failure, by missing data, when no
 * popup is needed, or when the auto-opened notice window's callback runs. After that, Continue
 * reports play begin, sets m_isDone and hides itself. The other buttons toggle the background
 * audio, open the notice window by hand, or load a logout confirmation dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using Baidu.Bi;
using Baidu.Meta.MCK.Login;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Global;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Notice;
using Baidu.Meta.MCK.UI;
using System;
using Baidu.Meta.MCK.UI.Protocol;
using Hotfix.Standard.UI;

namespace Hotfix.Standard
{
    class CheckWaitPanel : CheckMainProcess
    {
        public static bool hasShow;
        /// <summary>
        /// While true, Continue clicks are ignored.
        /// </summary>
        private bool waitNotice = false;
        /// <summary>
        /// This PlayerPrefs key is set to 1 once the notice window has opened automatically.
        /// </summary>
        private const string NOTICE_OPEN = "NOTICE_OPEN";

        public CheckWaitPanel()
        {
            {
                hasShow = true;
                GameObject result = Resources.Load<GameObject>("pc/UI/WaitPanel");
                GameObject go = GameObject.Instantiate(result);
                WaitPanel waitPanel = go.GetComponent<WaitPanel>();

                if (!waitPanel.audioSource.isPlaying)
                {
                    waitPanel.audioSource.Play();
                }
                
                // This is set before the listener exists and before GetNotice starts, so no early
                // click can finish the step.
                waitNotice = true;
                waitPanel.continueBtn.onClick.AddListener(() =>
                {
                    // Clicks made while the notice is pending are dropped, not queued, so the
                    // player must click again.
                    if(waitNotice) return;
                    DllMain.ReportPlayBegin("1");
                    m_isDone = true;
                    // Hiding the button prevents a second click from reporting play begin again.
                    waitPanel.continueBtn.SetActive(false);
                });
                waitPanel.muteBtn.onClick.AddListener(() =>
                {
                    // With no clip, the click only logs an error and leaves the icons as they are.
                    if (waitPanel.audioSource.clip == null)
                    {
                        Debug.LogError("waitPanel音频文件丢失");
                    }
                    else
                    {
                        // The toggle is keyed on isPlaying: musicUnmute shows while audio plays
                        // and musicMute shows while it is paused.
                        if (waitPanel.audioSource.isPlaying)
                        {
                            waitPanel.audioSource.Pause();
                            waitPanel.musicUnmute.SetActive(false);
                            waitPanel.musicMute.SetActive(true);
                        }
                        else
                        {
                            waitPanel.audioSource.UnPause();
                            waitPanel.musicUnmute.SetActive(true);
                            waitPanel.musicMute.SetActive(false);
                        }
                    }
                });
                waitPanel.noticeBtn.onClick.AddListener(() =>
                {
                    // A manual open neither sets NOTICE_OPEN nor touches waitNotice.
                    Utils.OpenWindow("Assets/Prefabs/Mobile/UI/NoticeWindow.prefab", (ui) =>
                    {

                    });
                });
                waitPanel.logOutBtn.onClick.AddListener(() =>
                {
                    // Each click starts a new asynchronous load of the confirmation dialog.
                    Addressables.LoadAssetAsync<GameObject>(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += OnExitLoginLoadComplete;
                });
                waitPanel.version.text = Utils.GetText("WaitPanelVersion", GetAppVersion());
                Utils.Open(go);
            }

            // The fetch starts after the panel is open, and its outcome decides when Continue is
            // released.
            NoticeMessage.GetNotice(OnSuccess,OnError);
        }
        
        private string GetAppVersion()
        {
            string appVersion =  Singleton2<Baidu.APPFramework.Native.DeviceInterface>.Instance.GetAppVersion();
            string[] versionStr = appVersion.Split('.');
            if (versionStr.Length > 3) appVersion = versionStr[0] + "." + versionStr[1] + "." + versionStr[2];
            return appVersion;
        }
        
        private void OnExitLoginLoadComplete(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<UnityEngine.GameObject> obj)
        {
            var go = GameObject.Instantiate(obj.Result);
            CommonRemindWindow window = go.GetComponent<CommonRemindWindow>();
            window.Init(Lang.Instance.FormatString("warm_prompt"),
                Lang.Instance.FormatString("settings_prompt_exitLogin"),
                RemindWindowType.Dual,
                Lang.Instance.FormatString("think_again"),
                Lang.Instance.FormatString("agree_login_out"),
                RemindWindowColor.Blue);
            Singleton2<UIManager>.Instance.Open(go);
            // The dialog is registered with ShortcutKeysManager under the Setting key type.
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Setting, go);
            window.onConfirmClick.AddListener(() =>
            {
                Singleton2<UIManager>.Instance.Close(go);
                GameObject.Destroy(go);
                // Confirming destroys the dialog, logs out and sets background and effect volume
                // to 0. The wait panel itself is not closed here.
                ILoginService.Service.Logout();
                Singleton2<AudioManager>.Instance.UpdateVolumeBG(0);
                Singleton2<AudioManager>.Instance.UpdateVolumeEffect(0);
            });
            window.onCancelClick.AddListener(() =>
            {
                Singleton2<UIManager>.Instance.Close(go);
                GameObject.Destroy(go);
            });
        }

        /// <summary>
        /// Every early return clears waitNotice; when a popup opens, it is cleared only in the
        /// window callback.
        /// </summary>
        private void OnSuccess(string message)
        {
            LoggerUtils.Log("公告信息拉取成功  "+ message);
            JsonData jsonMsg;
            try
            {
                jsonMsg = JsonMapper.ToObject(message);
            }
            catch (Exception e)
            {
                LoggerUtils.LogError("公告信息解析失败  " + e.Message);
                waitNotice = false;
                return;
            }
            JsonData jsonData = jsonMsg.GetValue("data");
            // With no "data" field, Continue is released without showing a notice.
            if(jsonData == null){
                waitNotice = false;
                return;
            }

            //当次打开拉取到未读的公告弹框

            bool open = (PlayerPrefs.GetInt(NOTICE_OPEN) == 0 ) && jsonData.Count > 0;

            // open starts true only if NOTICE_OPEN was never set and the list is non-empty. Any
            // currently active notice with push_rate 2 forces it true even after the notice was
            // seen. Times are in milliseconds; for example, begin 1000 and end 2000 are active at
            // 1500. A missing end_time defaults to 0, so that notice counts as inactive.
            for (int i = 0; i < jsonData.Count; i++)
            {
                long beginTime = jsonData[i].GetValue("begin_time", 0L);
                long endTime = jsonData[i].GetValue("end_time", 0L);
                long curTimestamp = GetCurrentTimestamp();
                
                //当前开启中的公告
                if (beginTime <= curTimestamp && endTime >= curTimestamp)
                {
                    // A missing push_rate defaults to 1, which does not force the popup.
                    int pushRate = jsonData[i].GetValue("push_rate", 1);
                    if (pushRate == 2)
                    {
                        open = true;
                    }
                }
            }
            

            if (open)
            {
                Utils.OpenWindow("Assets/Prefabs/Mobile/UI/NoticeWindow.prefab", (go) =>
                {
                    // Once this is set, later launches auto-open the window only for an active
                    // push_rate 2 notice.
                    PlayerPrefs.SetInt(NOTICE_OPEN, 1);
                    waitNotice = false;
                });
            } 
            else {
                waitNotice = false;
            }
        }

        public long GetCurrentTimestamp()
        {
            // Unix milliseconds: UTC now less the UTC epoch, whatever the device's time zone.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
        }

        /// <summary>
        /// A failed fetch still releases Continue.
        /// </summary>
        private void OnError(string message)
        {
            LoggerUtils.LogError("公告信息拉取失败  " + message);
            waitNotice = false;
        }
    }
}
