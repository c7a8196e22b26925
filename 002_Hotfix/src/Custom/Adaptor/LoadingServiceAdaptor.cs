/*
 * Connects the loading panel to audio, shortcut keys and the current space's configuration.
 * Opening the panel disables shortcut keys and silences effects. Outside VR it also labels the
 * destination with the title of the entrance selected by the current meeting id. Closing the panel
 * re-enables the keys and restores volume, so open and close are meant to be called as a pair.
 * CheckRefreshLoadingPanel repeats the label lookup and reports whether it worked, and the two Ban
 * properties read the loading settings of the current space.
 */
using Assets.Scripts.Internal.Utils;
using Baidu.APPFramework.Utility;
using Baidu.VR;
using Baidu.VR.Zion.Global;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.Meta.MCK.Loading.Adaptor;
using Baidu.Meta.MCK.Loading;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MainUI.Meeting;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using Baidu.Meta.MCK.Loading.UI;

namespace Hotfix.Custom.Adaptor
{
    public class LoadingServiceAdaptor : ILoadingServiceAdaptor
    {
        public void OnOpenLoadingPanel(LoadingPanel loadingProgress)
        {
            ShortcutKeysManager.SetIsWorking(false);
            if (!App.IsVR)
            {

                string spaceName = "";
                if (GlobalData.Instance.EntranceList.Count > 0)
                {
                    // MeetId is 1-based. For MeetId 3 the check requires Count > 2 and then reads
                    // EntranceList[2]. An id of 0 or less, or one past the end of the list, leaves
                    // the label unchanged.
                    if (Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId > 0 && 
                        GlobalData.Instance.EntranceList.Count > Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId - 1)
                    {
                        try
                        {
                            spaceName = GlobalData.Instance.EntranceList[Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId - 1].title;
                            loadingProgress.destination.text = spaceName;
                        }
                        catch (System.Exception)
                        {
                            LoggerUtils.LogError($"LoadiingManager获取spaceName错误,GlobalData.Instance.EntranceList长度：{GlobalData.Instance.EntranceList.Count},MeetId:{Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId}");
                        }
                    }
                }
            }
            // IgnoreLoadEnd stays true until OnCloseLoadingPanel clears it, and the effect volume
            // is held at 0 while loading.
            Singleton2<AudioManager>.Instance.IgnoreLoadEnd = true;
            Singleton2<AudioManager>.Instance.UpdateVolumeEffect(0f);
        }

        public void OnCloseLoadingPanel()
        {
            ShortcutKeysManager.SetIsWorking(true);
            Singleton2<AudioManager>.Instance.IgnoreLoadEnd = false;
            // Puts back the volume that was lowered on open.
            Singleton2<AudioManager>.Instance.SetVolumeBack();
        }
        public bool CheckRefreshLoadingPanel(LoadingPanel loadingProgress)
        {
            if (!App.IsVR)
            {

                string spaceName = "";
                if (GlobalData.Instance.EntranceList.Count > 0)
                {
                    // Same 1-based MeetId lookup as OnOpenLoadingPanel.
                    if (Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId > 0 &&
                        GlobalData.Instance.EntranceList.Count > Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId - 1)
                    {
                        try
                        {
                            spaceName = GlobalData.Instance.EntranceList[Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId - 1].title;
                            loadingProgress.destination.text = spaceName;
                            // True only when the label was actually set. VR, an empty list, an id
                            // out of range or a caught exception all end in false.
                            return true;
                        }
                        catch (System.Exception)
                        {
                            LoggerUtils.LogError($"LoadiingManager获取spaceName错误,GlobalData.Instance.EntranceList长度：{GlobalData.Instance.EntranceList.Count},MeetId:{Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst.MeetId}");
                        }
                    }
                }
            }
            return false;

        }

        public T GetConfig<T>() 
            where T : ZData
        {
            // Plain generic pass-through to the main config for any ZData type.
            return Zion.Instance.MainConfig.GetConfig<T>();
        }

        public bool BanLerp
        {
            get
            {
                // Without current space info, lerping stays allowed; otherwise every loading type
                // except QUADRATIC bans it.
                var tempInfo= CheckSpaceConfig.curInfo;
                if (tempInfo == null) return false;
                else return tempInfo.loading.loadingType != LoadingType.QUADRATIC;
            }
        }
        public bool BanAutoClose
        {
            get
            {
                // Without current space info, auto-close stays on; otherwise the space's
                // manualClose flag decides.
                var tempInfo = CheckSpaceConfig.curInfo;
                if (tempInfo == null) return false;
                else return tempInfo.loading.manualClose;

            }
        }
    }
}
