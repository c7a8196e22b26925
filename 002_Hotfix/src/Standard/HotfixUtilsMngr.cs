/*
 * Routes string-keyed messages from the ootii MessageDispatcher into the main UI, tiny map,
 * backpack, avatar, voice check, sharing and data-reporting systems. Creating the singleton
 * instance runs the constructor, which subscribes every handler, so messages sent before that
 * point are not handled here. Each handler unpacks rMessage.Data with a direct cast to an ArgsN
 * container or a raw type, and each element with another cast or unboxing. Sender and handler must
 * therefore agree exactly on arity and element types, or an InvalidCastException is thrown.
 * Several handlers return early when Data is null; the rest assume it is present.
 */
using Baidu.VR;
using Hotfix.DataUpload;
using Hotfix.Standard.SCComponent;
using Hotfix.Standard.UI;
using com.ootii.Messages;
using System;
using UnityEngine.UI;
using Baidu.Meta.MCK.MainUI;
using Baidu.VR.Zion;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Avatar;
using Baidu.Meta.MCK.NavMap;

using UnityEngine;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define.Task;
using Baidu.Meta.MCK.AvatarEmoji;

using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.VR.LitJson;
using System.Collections;
using Baidu.Meta.MCK.BeginnerGuide;
using Baidu.Meta.MCK.Share;
using Baidu.Meta.MCK.Login;
using Baidu.VR.Zion.Global.Message;

namespace Hotfix.Standard
{
    /// <summary>
    /// Holds no fields of its own; all state it reads or changes lives in other managers and
    /// singletons, reached through their static instances.
    /// </summary>
    public class HotfixUtilsMngr : Singleton<HotfixUtilsMngr>
    {
        /// <summary>
        /// Registration happens here, so the listeners stay bound for as long as the dispatcher
        /// keeps them.
        /// </summary>
        public HotfixUtilsMngr()
        {
            MsgRegister();
        }

        #region 消息(与外部的交互)
        /// <summary>
        /// Each key must match the sender's string exactly, including case. One key differs from
        /// its handler's name: "CameraResetPlayerJoystick" is bound to ResetPlayerJoystick.
        /// </summary>
        private void MsgRegister()
        {
            MessageDispatcher.AddListener("ShowTip", ShowTip);
            MessageDispatcher.AddListener("HidingWindowBag", HidingWindowBag);
            MessageDispatcher.AddListener("ShowTipsOnlyOnceWithTime", ShowTipsOnlyOnceWithTime);
            MessageDispatcher.AddListener("GoToDestination", GoToDestination);
            MessageDispatcher.AddListener("GetProjInfoAndGoToDestination", GetProjInfoAndGoToDestination);
            MessageDispatcher.AddListener("OpenGiftCenter", OpenGiftCenter);
            MessageDispatcher.AddListener("TransNPC", TransNPC);
            MessageDispatcher.AddListener("TaskGoToDestination", TaskGoToDestination);
            MessageDispatcher.AddListener("OpenUrl", OpenUrl);
            MessageDispatcher.AddListener("ShowVRMainPanel", ShowVRMainPanel);
            MessageDispatcher.AddListener("TinyMapOnTaskComplete", TinyMapOnTaskComplete);
            MessageDispatcher.AddListener("TaskToDrawLine", TaskToDrawLine);
            MessageDispatcher.AddListener("TinyMapSelectTaskIconSetNull", TinyMapSelectTaskIconSetNull);
            MessageDispatcher.AddListener("SCManagerUseProp", SCManagerUseProp);
            MessageDispatcher.AddListener("HandlePlayerAction", HandlePlayerAction);
            MessageDispatcher.AddListener("SetAvatarActionBtnsState", SetAvatarActionBtnsState);
            MessageDispatcher.AddListener("ReportEmoji", ReportEmoji);
            MessageDispatcher.AddListener("CameraResetPlayerJoystick", ResetPlayerJoystick);
            MessageDispatcher.AddListener("ReportTakePhoto", ReportTakePhoto);
            MessageDispatcher.AddListener("ReportRecordVideoComplete", ReportRecordVideoComplete);
            MessageDispatcher.AddListener("ShowEmojiPanel", ShowEmojiPanel);
            MessageDispatcher.AddListener("ShortkeyHidePhotoWindow", ShortkeyHidePhotoWindow);
            MessageDispatcher.AddListener("ShortkeyHideAlbumWindow", ShortkeyHideAlbumWindow);
            MessageDispatcher.AddListener("ShortkeyHideSettingWindow", ShortkeyHideSettingWindow);
            MessageDispatcher.AddListener("ReportMaterialShare", ReportMaterialShare);
            MessageDispatcher.AddListener("SetPhotoAlbumIconAllRead", SetPhotoAlbumIconAllRead);
            MessageDispatcher.AddListener("ShareImageToPlatform", ShareImageToPlatform);
            MessageDispatcher.AddListener("InitCompatibilityPlayerJoystickController", InitCompatibilityPlayerJoystickController);
            MessageDispatcher.AddListener("BeginnerGuideShowMainUI", BeginnerGuideShowMainUI);
            MessageDispatcher.AddListener("BeginnerGuideShowBubleTip", BeginnerGuideShowBubleTip);
            MessageDispatcher.AddListener("StartXiaoduVoiceCheck", StartXiaoduVoiceCheck);
            MessageDispatcher.AddListener("CloseXiaoduVoiceCheck", CloseXiaoduVoiceCheck);
            MessageDispatcher.AddListener("OpenVoiceCheckWindow", OpenVoiceCheckWindow);
            MessageDispatcher.AddListener("SetAvatarNameText", SetAvatarNameText);
            MessageDispatcher.AddListener("SetAvatarParamFirstCreate", SetAvatarParamFirstCreate);


        }

        /// <summary>
        /// Unsubscribes the key and handler pairs registered above, using the same string key for
        /// each pair.
        /// </summary>
        private void MsgUnRegister()
        {
            MessageDispatcher.RemoveListener("ShowTip", ShowTip);
            MessageDispatcher.RemoveListener("HidingWindowBag", HidingWindowBag);
            MessageDispatcher.RemoveListener("ShowTipsOnlyOnceWithTime", ShowTipsOnlyOnceWithTime);
            MessageDispatcher.RemoveListener("GoToDestination", GoToDestination);
            MessageDispatcher.RemoveListener("GetProjInfoAndGoToDestination", GetProjInfoAndGoToDestination);
            MessageDispatcher.RemoveListener("OpenGiftCenter", OpenGiftCenter);
            MessageDispatcher.RemoveListener("TransNPC", TransNPC);
            MessageDispatcher.RemoveListener("TaskGoToDestination", TaskGoToDestination);
            MessageDispatcher.RemoveListener("OpenUrl", OpenUrl);
            MessageDispatcher.RemoveListener("ShowVRMainPanel", ShowVRMainPanel);
            MessageDispatcher.RemoveListener("TinyMapOnTaskComplete", TinyMapOnTaskComplete);
            MessageDispatcher.RemoveListener("TaskToDrawLine", TaskToDrawLine);
            MessageDispatcher.RemoveListener("TinyMapSelectTaskIconSetNull", TinyMapSelectTaskIconSetNull);
            MessageDispatcher.RemoveListener("SCManagerUseProp", SCManagerUseProp);
            MessageDispatcher.RemoveListener("HandlePlayerAction", HandlePlayerAction);
            MessageDispatcher.RemoveListener("SetAvatarActionBtnsState", SetAvatarActionBtnsState);
            MessageDispatcher.RemoveListener("ReportEmoji", ReportEmoji);
            MessageDispatcher.RemoveListener("CameraResetPlayerJoystick", ResetPlayerJoystick);
            MessageDispatcher.RemoveListener("ReportTakePhoto", ReportTakePhoto);
            MessageDispatcher.RemoveListener("ReportRecordVideoComplete", ReportRecordVideoComplete);
            MessageDispatcher.RemoveListener("ShowEmojiPanel", ShowEmojiPanel);
            MessageDispatcher.RemoveListener("ShortkeyHidePhotoWindow", ShortkeyHidePhotoWindow);
            MessageDispatcher.RemoveListener("ShortkeyHideAlbumWindow", ShortkeyHideAlbumWindow);
            MessageDispatcher.RemoveListener("ShortkeyHideSettingWindow", ShortkeyHideSettingWindow);
            MessageDispatcher.RemoveListener("SetPhotoAlbumIconAllRead", SetPhotoAlbumIconAllRead);
            MessageDispatcher.RemoveListener("ShareImageToPlatform", ShareImageToPlatform);
            MessageDispatcher.RemoveListener("InitCompatibilityPlayerJoystickController", InitCompatibilityPlayerJoystickController);
            MessageDispatcher.RemoveListener("BeginnerGuideShowMainUI", BeginnerGuideShowMainUI);
            MessageDispatcher.RemoveListener("BeginnerGuideShowBubleTip", BeginnerGuideShowBubleTip);
            MessageDispatcher.RemoveListener("StartXiaoduVoiceCheck", StartXiaoduVoiceCheck);
            MessageDispatcher.RemoveListener("CloseXiaoduVoiceCheck", CloseXiaoduVoiceCheck);
            MessageDispatcher.RemoveListener("OpenVoiceCheckWindow", OpenVoiceCheckWindow);
            MessageDispatcher.RemoveListener("SetAvatarNameText", SetAvatarNameText);
            MessageDispatcher.RemoveListener("SetAvatarParamFirstCreate", SetAvatarParamFirstCreate);
        }

        #region MessageHandles

        /// <summary>
        /// arg1 is a localization key, not display text; it is translated through Localization.Get
        /// before the tip is shown.
        /// </summary>
        void ShowTip(IMessage rMessage)
        {
            var args = (Args1)rMessage.Data;
            string tipKey = (string)args.arg1;
            Baidu.Meta.MCK.UI.Tips.ShowTips(Localization.Get(tipKey));
        }
        void HidingWindowBag(IMessage rMessage)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Bag);
        }

        /// <summary>
        /// arg2 is unboxed as float, so the sender must box a float. A boxed int 3 or double 3.0
        /// would throw, not convert.
        /// </summary>
        public void ShowTipsOnlyOnceWithTime(IMessage rMessage)
        {
            Args2 args = (Args2)rMessage.Data;
            // A direct cast of null Data yields null args, so a message without data is ignored
            // here; Data of any other type still throws on the cast above.
            if (args == null) return;
            string tips = (string)args.arg1;
            float time = (float)args.arg2;
            Utils.ShowTipsOnlyOnceWithTime(tips,
                time);
        }

        public void GoToDestination(IMessage rMessage)
        {
            Args1 args = (Args1)rMessage.Data;

            // arg1 must be a boxed Vector3; null would fail this unboxing.
            var pos = (Vector3)args.arg1;
            Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.GoToDestination(pos, null);
        }

        public void GetProjInfoAndGoToDestination(IMessage rMessage)
        {
            Args1 args = (Args1)rMessage.Data;

            // The id is unboxed as long, so a project id boxed as int throws here.
            var projId = (long)args.arg1;
            // Navigation is asynchronous. The callback runs once the project info request answers,
            // and it moves to that project's exitPosition; the handler itself returns at once.
            SpaceManager.GetNetProjectInfo(projId, (int errorCode, ProjectData data) =>
            {
                Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.GoToDestination(data.exitPosition, null);
            });
        }

        public void OpenGiftCenter(IMessage rMessage)
        {
            Utils.OpenGiftCenter();
        }

        /// <summary>
        /// arg1 is a boxed Vector3 handed to Utils.TransNPC as the target position.
        /// </summary>
        public void TransNPC(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args1 args = (Args1)rMessage.Data;

            var pos = (Vector3)args.arg1;
            Utils.TransNPC(pos);
        }

        /// <summary>
        /// arg1 is the TaskData and arg2 the target position. TinyMapManager.GoToDestination
        /// returns whether navigation started, and that result picks the success or failure path.
        /// </summary>
        public void TaskGoToDestination(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args2 args = (Args2)rMessage.Data;

            var taskData = (TaskData)args.arg1;
            var pos = (Vector3)args.arg2;
            if (Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.GoToDestination(pos, null))
            {
                Baidu.Meta.MCK.BackPack.Utils.ShowTips("Task_NaviTip");
                // The flag is cleared before the message goes out, so listeners of the task
                // message see isPosOk as false.
                taskData.isPosOk = false;
                // The message key is the name of the TaskMsg member whose value is 2, produced by
                // ToString on the enum; the TaskData travels as the payload with zero delay.
                Baidu.Meta.MCK.MetaCore.Utils.Send(((TaskMsg)2).ToString(), taskData, 0f);
            }
            else
            {
                // The failure path shows only a tip; the TaskData is left untouched.
                Baidu.Meta.MCK.BackPack.Utils.ShowTips("Map_Navigation_Fail");
            }
        }

        public void OpenUrl(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args3 args = (Args3)rMessage.Data;

            string toUrl = (string)args.arg1;
            bool useShortcutKey = (bool)args.arg2;
            bool showSmallLoading = (bool)args.arg3;
            Utils.OpenUrl(toUrl, useShortcutKey, showSmallLoading);
        }

        public void ShowVRMainPanel(IMessage rMessage)
        {
            Utils.ShowVRMainPanel(true);
        }

        public void TinyMapOnTaskComplete(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args2 args = (Args2)rMessage.Data;

            var taskData = (TaskData)args.arg1;
            Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.OnTaskComplete(taskData);
        }

        /// <summary>
        /// Works like TaskGoToDestination, but taskData may be null and isPosOk is not changed. On
        /// success it also asks the map page to close.
        /// </summary>
        public void TaskToDrawLine(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args2 args = (Args2)rMessage.Data;

            var taskData = (TaskData)args.arg1;
            var pos = (Vector3)args.arg2;
            if (Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.GoToDestination(pos, null))
            {
                if (taskData != null) Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.navigatingTaskId = taskData.id;  //记录下经过此方式寻路的任务ID
                // The map page is closed on every successful navigation, whether or not a task is
                // attached.
                MessageDispatcher.SendMessage("OnCloseMapPage", 0f);

                // SendMessage
                if (taskData != null)
                {
                    // The task message is skipped when no TaskData was supplied, because the
                    // payload would be null.
                    Baidu.Meta.MCK.MetaCore.Utils.Send(((TaskMsg)2).ToString(), taskData, 0f);
                }
            }
            else { Baidu.Meta.MCK.BackPack.Utils.ShowTips("Map_Navigation_Fail"); }
        }

        /// <summary>
        /// Clears the tiny map's selected task icon; the message carries no data.
        /// </summary>
        public void TinyMapSelectTaskIconSetNull(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst.selectedTaskIcon = null;
        }

        /// <summary>
        /// arg1 must be a PackItemZData, which is passed unchanged to SCManager.UseProp.
        /// </summary>
        public void SCManagerUseProp(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args1 args = (Args1)rMessage.Data;
            PackItemZData data = (PackItemZData)args.arg1;

            Singleton<SCManager>.Inst.UseProp(data);

        }

        /// <summary>
        /// arg1 is a space-separated string of which only tokens 1 and 2 are read. For "act 12
        /// 3456", actionId is 12 and networkId is 3456, and token 0 is ignored.
        /// </summary>
        public void HandlePlayerAction(IMessage rMessage)
        {
            if (rMessage.Data == null) return;
            Args1 args = (Args1)rMessage.Data;
            string playerAction = (string)args.arg1;
            string[] playerActions = playerAction.Split(' ');
            // Fewer than three tokens throws IndexOutOfRangeException, and non-numeric tokens
            // throw FormatException from Parse.
            int actionId = int.Parse(playerActions[1]);
            ulong networkId = ulong.Parse(playerActions[2]);

            // Actions carrying the local player's own network id are dropped, so the effect is
            // only shown for other players.
            if (networkId == Baidu.VR.Singleton<GlobalData>.Instance.Me.NetworkId) return;
            var avatar = Singleton2<NetworkSetting>.Instance.GetPlayer(networkId).Avatar;
            // The effect attaches to the avatar's emojiPos anchor when one exists, and otherwise
            // falls back to HeadAnchor.
            if (avatar.emojiPos != null)
            {
                Baidu.VR.Singleton<ActionEmojDataManager>.Instance.LoadEffect(Baidu.VR.Singleton<ActionEmojDataManager>.Instance.GetEmojDataWithId(actionId), null, avatar.emojiPos);
            }
            else
            {
                Baidu.VR.Singleton<ActionEmojDataManager>.Instance.LoadEffect(Baidu.VR.Singleton<ActionEmojDataManager>.Instance.GetEmojDataWithId(actionId), null, avatar.HeadAnchor);
            }
        }

        public void SetAvatarActionBtnsState(IMessage rMessage)
        {
            // The null-conditional makes this a no-op while no MainUI instance exists.
            MainUI.Instance?.SetAvatarActionBtnsState();
        }

        void ReportEmoji(IMessage rMessage)
        {
            // Data must be the emoji string itself; the second argument is always passed as an
            // empty string.
            DllMain.ReportEmoji((string)rMessage.Data, "");
        }


        /// <summary>
        /// This class is not a MonoBehaviour, so the coroutine is hosted on the persistent App
        /// singleton.
        /// </summary>
        public void ResetPlayerJoystick(IMessage rMessage)
        {
            Baidu.VR.SingletonDontDestroy<Baidu.APPFramework.Utility.App>.Instance.StartCoroutine(RevertJoystick());
        }
        /// <summary>
        /// Unbinds the player's move joystick, waits 0.1 seconds, then rebinds it to the
        /// FixedJoystick on the first child of PhoneOperationWindow. If the player has no
        /// PlayerJoystickController, it only yields once and ends.
        /// </summary>
        private IEnumerator RevertJoystick()
        {
            var joystickController = Singleton2<Player>.Instance.GetComponent<PlayerJoystickController>();
            if (joystickController != null)
            {
                // The joystick reference is cleared first, so nothing reads the old joystick
                // during the wait.
                joystickController.moveJoystick = null;
                yield return new WaitForSeconds(0.1f);
                // GetChild(0) needs PhoneOperationWindow to have at least one child. If that child
                // has no FixedJoystick, moveJoystick is left null.
                var playerJoystick = MainUI.Instance.PhoneOperationWindow.GetChild(0)?.GetComponent<FixedJoystick>();
                joystickController.moveJoystick = playerJoystick;
            }
            yield return null;
        }

        /// <summary>
        /// Builds a three-field JSON payload: "01" is "1", "02" is the current time and "03" is
        /// empty. It is sent with the same code array as ReportRecordVideoComplete; only the
        /// payload differs.
        /// </summary>
        private void ReportTakePhoto(IMessage rMessage)
        {
            string time = CommonInfo.currentTime.ToString();
            var dic = new JsonData
            {
                ["01"] = "1",
                ["02"] = time,
                ["03"] = ""
            };

            string json = dic.ToJson();
            DllMain.ReportFuncHelper(new[] { "002001", "1", "002002", json });
        }

        /// <summary>
        /// Data carries the recording start time, stringified as "02", with the current time as
        /// "03". Field "01" is "2" here, against "1" for photos.
        /// </summary>
        private void ReportRecordVideoComplete(IMessage rMessage)
        {
            string beginTime = rMessage.Data.ToString();
            string endTime = CommonInfo.currentTime.ToString();
            var dic = new JsonData
            {
                ["01"] = "2",
                ["02"] = beginTime,
                ["03"] = endTime
            };

            string json = dic.ToJson();
            DllMain.ReportFuncHelper(new[] { "002001", "1", "002002", json });
        }

        void ShowEmojiPanel(IMessage rMessage)
        {
            StatusBar.Instance.ShowEmojiPanel();
        }

        void ShortkeyHidePhotoWindow(IMessage rMessage)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Photo);
        }


        void ShortkeyHideAlbumWindow(IMessage rMessage)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Album);
        }

        void ShortkeyHideSettingWindow(IMessage rMessage)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Setting);

        }

        /// <summary>
        /// All four Args4 elements must be strings; they are forwarded to DllMain.ReportShare in
        /// order.
        /// </summary>
        void ReportMaterialShare(IMessage rMessage)
        {
            Args4 args = (Args4)rMessage.Data;

            string type = (string)args.arg1;
            string resId = (string)args.arg2;
            string resType = (string)args.arg3;
            string shareCode = (string)args.arg4;

            DllMain.ReportShare(type, resId, resType, shareCode);
        }

        void SetPhotoAlbumIconAllRead(IMessage rMessage)
        {
            // A count of 0 clears the album red dot.
            StatusBar.SetPhotoRedDot(0);
        }
        /// <summary>
        /// arg1 is the platform, arg2 the image path and arg3 whether the file is deleted.
        /// ShareImage reports through sysShare whether the share went ahead.
        /// </summary>
        void ShareImageToPlatform(IMessage rMessage)
        {
            Args3 args = (Args3)rMessage.Data;
            string platform = (string)args.arg1;
            string imgPath = (string)args.arg2;
            bool deleteFile = (bool)args.arg3;

            ShareTool.ShareImage(null, platform, imgPath, out var sysShare, deleteFile);

            if (!sysShare)
            {
                // When sysShare is false, a fixed tip is shown to the user; nothing else is
                // retried.
                Baidu.Meta.MCK.UI.Utils.ShowTips("未安装此应用");
            }
        }

        void InitCompatibilityPlayerJoystickController(IMessage rMessage)
        {
            // Forwards directly to ClientManager; the message data is ignored.
            ClientManager.InitCompatibilityPlayerJoystickController();
        }


        private void StartXiaoduVoiceCheck(IMessage rMessage)
        {
            // The three voice-check handlers ignore the data and each call one VoiceCheck
            // singleton method.
            Singleton2<VoiceCheck>.Instance.StartXiaodu();
        }

        private void CloseXiaoduVoiceCheck(IMessage rMessage)
        {
            Singleton2<VoiceCheck>.Instance.CloseXiaoDu();
        }

        private void OpenVoiceCheckWindow(IMessage rMessage)
        {
            Singleton2<VoiceCheck>.Instance.OpenWindow();
        }

        /// <summary>
        /// Data is a bool that shows or hides the StatusBar, PhoneOperationWindow and MiniMap
        /// children together.
        /// </summary>
        void BeginnerGuideShowMainUI(IMessage rMessage)
        {
            GameObject mainUI = Baidu.Meta.MCK.MainUI.UIManager.Instance.GetPanel("MainUIPanel");
            bool state = (bool)rMessage.Data;
            if (mainUI != null)
            {
                // Find returns null when a child is missing or renamed, which makes the SetActive
                // chain throw NullReferenceException.
                mainUI.transform.Find("StatusBar").gameObject.SetActive(state);
                mainUI.transform.Find("PhoneOperationWindow").gameObject.SetActive(state);
                mainUI.transform.Find("MiniMap").gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// Data is the guide tip object. It is reparented under StatusBar and then removed after
        /// five seconds.
        /// </summary>
        void BeginnerGuideShowBubleTip(IMessage rMessage)
        {
            GameObject mainUI = Baidu.Meta.MCK.MainUI.UIManager.Instance.GetPanel("MainUIPanel");
            GameObject guideTip = (GameObject)rMessage.Data;
            if (mainUI != null && guideTip != null)
            {
                Transform statusBar = mainUI.transform.Find("StatusBar");
                // Passing false keeps the tip's local position, rotation and scale relative to
                // StatusBar rather than its world placement.
                guideTip.transform.SetParent(statusBar, false);
                guideTip.SetActive(true);
                // The tip is destroyed only on this path. When the main panel is missing, the tip
                // is neither shown nor scheduled for destruction.
                GameObject.Destroy(guideTip, 5);
            }
        }

        /// <summary>
        /// Data is the Text to fill with the name of the first entry in DllMain.roles.
        /// </summary>
        void SetAvatarNameText(IMessage rMessage)
        {
            Text text = (Text)rMessage.Data;
            if (text != null)
            {
                // With null or empty roles the text keeps its current value.
                if (DllMain.roles != null && DllMain.roles.Length > 0)
                {
                    text.text = DllMain.roles[0].name;
                }
            }
        }

        void SetAvatarParamFirstCreate(IMessage rMessage)
        {
            // Data must be a boxed bool, which becomes the IsFirstCreate flag on the
            // DataUploadMngr avatar parameters.
            bool isFirst = (bool)rMessage.Data;
            Singleton<DataUploadMngr>.Inst.AvatarParam.IsFirstCreate = isFirst;
        }

        #endregion


        #endregion

    }
}
