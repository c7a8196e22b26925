/*
 * Wait conditions for the app's startup sequence. Each class starts its work in its constructor: a
 * cloud-control subscription, an HTTP request or an async prefab load. A callback later sets
 * m_isDone, and keepWaiting returns its negation, so a coroutine that yields one of these objects
 * resumes only after that callback. CheckEntrance rebuilds the global entrance list and
 * CheckWhitelist appends user ids to a list the caller passes in. CheckBulletinBoard posts device
 * data and shows notices, while CheckProtocol and CheckRequestPemission wait for the user's answer
 * in a dialog.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework;
using Baidu.APPFramework.Native;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.CloudController.Protocol;
using Baidu.Meta.MCK.MainUI.Meeting;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using Baidu.VR.LitJson;
using Hotfix.Core;
using UnityEngine;
using Object = System.Object;

namespace Hotfix.Standard
{
    public class CheckMainProcess : ZionBaseYieldInstruction
    {
        /// <summary>
        /// IsDone and keepWaiting read the same flag, and Update does nothing, so completion
        /// depends only on subclass callbacks setting m_isDone.
        /// </summary>
        public override bool IsDone()
        {
            return m_isDone;
        }

        public override bool keepWaiting
        {
            get => !m_isDone;
        }

        public override void Update()
        {
        }
    }
    /// <summary>
    /// 获取会议地图入口列表
    /// </summary>
    public class CheckEntrance : CheckMainProcess
    {
        /// <summary>
        /// The list is emptied at once, so readers see no entrances until the first message
        /// arrives.
        /// </summary>
        public CheckEntrance(string cloudControl)
        {
            Singleton<GlobalData>.Instance.EntranceList.Clear();
            ICloudControllerManager mgr = ServiceManager.Get<ICloudControllerManager>();
            mgr.Subscribe(cloudControl, HandleEntrance);
        }

        /// <summary>
        /// Runs for every message on the subscribed key. Each one clears and rebuilds the list,
        /// marks the wait done and broadcasts UpdateEntrance, even when the message is empty or
        /// fails to parse.
        /// </summary>
        private void HandleEntrance(string message)
        {
            //请求会议地图入口列表
            Singleton<GlobalData>.Instance.EntranceList.Clear();
            LoggerUtils.Log($"收到后台的会议更新,内容为:  {message}", "Initialize");
            if(!Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(message))
            {
                try
                {
                    LoggerUtils.Log($"CheckEntrance Success message:  {message}", "Initialize");

                    JsonData dataJson = JsonMapper.ToObject(message);

                    if(dataJson.Keys.Contains("TransferData"))
                    {
                        JsonData entryData = dataJson["TransferData"];

                        for(int i = 0; i < entryData.Count; ++i)
                        {
                            JsonData data = entryData[i];
                            Entrance entrance = new Entrance();
                            // state is read without a default, so an entry missing it throws. The
                            // catch below then stops the whole loop, and entrances added before
                            // that entry stay in the list.
                            entrance.state = (int)data["state"];
                            if(data.Keys.Contains("trans"))
                            {
                                JsonData trans = data["trans"];
                                entrance.title = trans.GetValue("title", string.Empty);
                                entrance.tips = trans.GetValue("tips",string.Empty);
                                // Defaults apply per key: a missing iconWidth gives 72, and a
                                // missing braceletTips gives false.
                                entrance.iconWidth = trans.GetValue<float>("iconWidth", 72f);
                                entrance.braceletTips = trans.GetValue("braceletTips", false);
                                entrance.tipDesc = trans.GetValue("tipDesc", string.Empty);
                            }

                            if(data.Keys.Contains("trans"))
                            {
                                JsonData trans = data["trans"];
                                if(trans.Keys.Contains("icon"))
                                {
                                    JsonData iconJson = trans["icon"];
                                    JsonData posJson = trans["position"];
                                    JsonData direction = trans["lookat"];
                                    entrance.iconVrNormal = iconJson.GetValue<string>("vrnormal", string.Empty);
                                    entrance.iconNormal = iconJson.GetValue<string>("normal", string.Empty);
                                    entrance.iconHover = iconJson.GetValue<string>("hover", string.Empty);
                                    entrance.iconPressed = iconJson.GetValue<string>("click", string.Empty);
                                    //后台解析
                                    entrance.posIsSet = false;
                                    entrance.dirIsSet = false;
                                    entrance.pos = Vector3.zero;
                                    entrance.dir = Vector3.zero;
                                    if (posJson.IsArray && posJson.Count == 3)
                                    {
                                        // posIsSet becomes true for any three-element array, even
                                        // if a component then fails to convert. pos is assigned
                                        // only after all three convert, so in that case it keeps
                                        // the zero set just above.
                                        entrance.posIsSet = true;
                                        try
                                        {
                                            entrance.pos = new Vector3(posJson[0].ToFloat(), posJson[1].ToFloat(),
                                                posJson[2].ToFloat());
                                        }
                                        catch (Exception)
                                        {
                                            // ignored
                                        }
                                    }

                                    if (direction.IsArray && direction.Count == 3)
                                    {
                                        // Same rule as position: dirIsSet marks a three-element
                                        // array, and dir stays zero if any component fails.
                                        entrance.dirIsSet = true;
                                        try
                                        {
                                            entrance.dir = new Vector3(direction[0].ToFloat(), direction[1].ToFloat(),
                                                direction[2].ToFloat());
                                        }
                                        catch (Exception)
                                        {
                                            // ignored
                                        }
                                    }
                                }
                              
                                if(trans.Keys.Contains("radius"))
                                {
                                    // Without a radius key the field is left untouched.
                                    entrance.radius = trans["radius"].ToFloat();
                                }
                              
                            }

                            // Every element of TransferData is added, including entries without
                            // trans, which carry only their state.
                            Singleton<GlobalData>.Instance.EntranceList.Add(entrance);
                        }
                    }
                }
                catch(Exception e)
                {
                    LoggerUtils.LogError($"[Zion] CheckEntrance Exception message:{e}");
                }
            }
            // Set outside the try, so an empty or malformed message still ends the wait.
            m_isDone = true;
            Baidu.Meta.MCK.MetaCore.Utils.Send(MeetingMsg.UpdateEntrance.ToString(), 0f);
        }
    }

    /// <summary>
    /// 检查白名单
    /// </summary>
    public class CheckWhitelist : CheckMainProcess
    {
        private List<Int64> list;
        /// <summary>
        /// The given list is appended to and not cleared, so ids already in it remain and repeated
        /// ids are added again.
        /// </summary>
        public CheckWhitelist(List<Int64> list)
        {
            this.list = list;
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("config_name", "htyhtest");
            // Both callbacks set m_isDone, so the wait ends whether the request succeeds or fails.
            HttpClient.Get(HttpProtocol.GETCONFIG_URL, p, OnSuccess, OnError);
        }
		
		private void OnSuccess(string message)
		{
			try
			{
			var v = JsonMapper.ToObject(message);
			JsonData data;
			if (v.TryGetValue("data", out data))
			{
				JsonData whiteList;
				if (data.TryGetValue("whitelist", out whiteList))
				{
					// Each item is converted through its string form. An item that does not parse
					// as a 64-bit integer is logged and skipped, and the rest are still added.
					foreach (var item in whiteList)
					{
						Int64 uid;
						if (Int64.TryParse(item.ToString(), out uid))
						{
							list.Add(uid);
						}
						else
						{
							LoggerUtils.LogError("白名单数据配置有误");
						}
					}
				}
				else
				{
					LoggerUtils.LogError("白名单whitelist参数配置有误");
				}
			}
			else
			{
				LoggerUtils.LogError("白名单data参数配置有误");
			}
			}
			catch (Exception e)
			{
				LoggerUtils.LogError($"白名单数据解析异常 {e}");
			}

			// Reached after success and after a parse exception, so a bad payload ends the wait
			// with whatever ids were added before the failure.
			m_isDone = true;
        }

        private void OnError(string message)
        {
            LoggerUtils.LogError("白名单配置访问失败 " + message);
            m_isDone = true;
        }
    }
    /// <summary>
    /// 检查公告
    /// </summary>
    public class CheckBulletinBoard : CheckMainProcess
    {
        /// <summary>
        /// Sent as group_type. One is chosen from the current platform, and VR_GROUP covers every
        /// platform other than Android, iOS and Windows.
        /// </summary>
        private readonly string ANDROID_GROUP = "0010";
        private readonly string IOS_GROUP = "0001";
        private readonly string WINDOWS_GROUP = "1000";
        private readonly string VR_GROUP = "0100";
        public enum BullentinType
        {
            /// <summary>
            /// 阻塞关闭操作
            /// </summary>
            BlockClose = 1,
            /// <summary>
            /// 非阻塞关闭操作
            /// </summary>
            UnBlockClose = 2 
        }
        public CheckBulletinBoard()
        {
            GetBulletinBoard(OnSuccess,OnError);
        }
        /// <summary>
        /// 检查公告（额外配置回调）
        /// 非参数化的回调（OnSuccess和OnError参数化回调）
        /// </summary>
        /// <param name="successCallback"></param>
        /// <param name="errorCallback"></param>
        public CheckBulletinBoard(HttpCallBack successCallback,HttpCallBack errorCallback)
        {
            // These callbacks go straight to the request, so this instance's OnSuccess and OnError
            // never run and nothing here sets m_isDone.
            GetBulletinBoard(successCallback, errorCallback);
        }

        /// <summary>
        /// 检查公告
        /// </summary>
        /// <param name="successCallback"></param>
        /// <param name="errorCallback"></param>
        public void GetBulletinBoard(HttpCallBack successCallback, HttpCallBack errorCallback)
        {
            //组装版本号
            string appVersion = Utils.GetText("WaitPanelVersion", new object[] { GetAppVersion() });
            // The localized text must contain a ':'. The part between the first and any second ':'
            // becomes version, and text without one throws.
            string[] versionSplit = appVersion.Split(':');
            string version = versionSplit[1];
            
            JsonData json = new JsonData();
            if (DllMain.curPlatform == PlatformPath.ANDROID)
            {
                json["group_type"] = ANDROID_GROUP;
            }
            else if (DllMain.curPlatform == PlatformPath.IOS)
            {
                json["group_type"] = IOS_GROUP;
            }
            else if (DllMain.curPlatform == PlatformPath.WINDOWS)
            {
                json["group_type"] = WINDOWS_GROUP;
            }
            else
            {
                json["group_type"] = VR_GROUP;
            }
            json["filter_id"] = SystemInfo.deviceUniqueIdentifier;
            json["id_type"] = "device";
            json["version"] = version;
            // The result is split on errorCode: zero sends the body to the success callback, and
            // any other value sends it to the error callback.
            InternalRpc.Http(HotfixHttpProtocol.BULLETIN_BOARD, "POST", JsonMapper.ToJson(json), (errorCode,message) =>
            {
                if(errorCode == 0){
                    successCallback(message);
                    
                }else{
                    errorCallback(message);
                }
            }, true);
        }

        private string GetAppVersion()
        {
            var appVersion = Singleton<DeviceInterface>.Instance.GetAppVersion();
            string[] versionArray = appVersion.Split('.');
            if (versionArray.Length > 3)
            {
                appVersion =  versionArray[0] + "." + versionArray[1] + "." + versionArray[2];
            }
            return appVersion;
        }

        private void OnSuccess(string message)
        {
            try
            {
                JsonData JsonData = JsonMapper.ToObject(message);
                // A missing code reads as -1 and is handled like any failure code.
                int code = JsonData.GetValue("code", -1);
                if (code == 0)
                {
                    JsonData jsonData = JsonData["data"];
                    //获取要显示的目标公告次数
                    int count = jsonData.Count;
                    //开始显示第零个公告或者根据频率控制的最后一个公告
                    int index = 0;
                    // index counts notices opened in this pass, and showTotal counts notices
                    // skipped as already seen. The loop below runs while their sum is under count.
                    int showTotal = 0;
                    if (count > index)
                    {
                        //新增time
                        DllMain.beginTimeStamp = DllMain.GetCurrentTime();
                        // The retention prefab is loaded once, reused for every non-blocking
                        // notice, and all notices are handled in its completion callback.
                        UnityEngine.AddressableAssets.InternalAddressable
                            .LoadAssetAsync<GameObject>(Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab"))
                            .Completed +=
                            obj =>
                            {
                                //检查所有公告
                                while (count > index + showTotal)
                                {
                                    GameObject go = null;
                                    CommonRemindWindow nb;
                                    int jumpValue = index + showTotal;
                                    string content = jsonData[jumpValue].GetValue("content", string.Empty);
                                    string title = jsonData[jumpValue].GetValue("title", string.Empty);
                                    // A missing push_rate reads as 1, so by default a notice is
                                    // shown once per device.
                                    int push_rate = jsonData[jumpValue].GetValue("push_rate", 1);
                                    if (push_rate == 1)
                                    {
                                        //只要查阅了公告，不再向用户多次发送。通过id
                                        int auto_id = jsonData[jumpValue].GetValue("auto_id", 1);
                                        // The PlayerPrefs key is auto_id as text, and a stored 1
                                        // marks the notice as already shown. Example: with count 3
                                        // and the first notice seen before, showTotal becomes 1;
                                        // the other two are shown, index reaches 2, and the loop
                                        // stops at 1 + 2 = 3.
                                        if (UnityEngine.PlayerPrefs.GetInt(auto_id.ToString()) == 1)
                                        {
                                            showTotal++;
                                            // The wait ends here only when every notice was
                                            // skipped.
                                            if (showTotal == count)
                                            {
                                                m_isDone = true;
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // Marked as seen when it is about to be shown, before
                                            // the user closes it.
                                            UnityEngine.PlayerPrefs.SetInt(auto_id.ToString(),1);
                                        }
                                    }

                                    // A missing type reads as 0, which matches neither member and
                                    // so takes the non-blocking branch.
                                    BullentinType type =
                                        (BullentinType)jsonData[jumpValue].GetValue("type", 0);
                                    //非阻塞情况下不用系统自带的弹窗
                                    if(type == BullentinType.BlockClose){
                                        DllMain.ReportEnterWorld(0,new string[]{ "002001","1","002003","02" });
                                        // Blocking notices open their own panel, and this branch
                                        // neither sets m_isDone nor counts index down.
                                        UnityEngine.AddressableAssets.InternalAddressable.LoadAssetAsync<GameObject>("Assets/Prefabs/Common/UI/UINoticePanel.prefab").Completed +=
                                            o =>
                                            {
                                                go = UnityEngine.Object.Instantiate(o.Result);
                                                UINoticePanel uiNoticePanel = go.GetComponent<UINoticePanel>();
                                                uiNoticePanel.Init(title,content);
                                                Singleton<UIManager>.Instance.Open(go);
                                            };
                                        
                                    }else{
                                        // go is declared inside the loop, so each confirm handler
                                        // closes and destroys its own window.
                                        go = UnityEngine.Object.Instantiate(obj.Result);
                                        nb = go.GetComponent<CommonRemindWindow>();
                                        nb.Init(title, content, RemindWindowType.DoubleBtn, "", "我知道了",
                                            RemindWindowColor.Blue);
                                        nb.onConfirmClick.AddListener(() =>
                                        {
                                            // Example: two non-blocking notices leave index at 2;
                                            // the first confirm makes it 1, and the second makes
                                            // it 0 and sets m_isDone.
                                            index--;
                                            Singleton<UIManager>.Instance.Close(go);
                                            UnityEngine.Object.Destroy(go);
                                            if(index == 0){
                                                 m_isDone = true;
                                            }
                                            DllMain.ReportEnterWorld(0,new string[]{ "002001","1","002003","01","002002","1"});
                                        });
                                        Singleton<UIManager>.Instance.Open(go);
                                    }
                                    index++;
                                }
                            };
                    }
                    else
                    {
                        // The same report and completion are used on each path that shows no
                        // notice: an empty list, a non-zero code, an exception or a failed
                        // request.
                        DllMain.ReportEnterWorld(0,new string[]{ "002001","0" });
                        m_isDone = true;
                    }
                }
                else
                {
                    DllMain.ReportEnterWorld(0,new string[]{ "002001","0" });
                    m_isDone = true;
                }
            }
            catch (Exception exception)
            {
                LoggerUtils.LogError($"##### 公告Exception:{exception}");
                DllMain.ReportEnterWorld(0,new string[]{ "002001","0" });
                m_isDone = true;
            }
        }

        private void OnError(string message)
        {
            LoggerUtils.LogError($"#### Bulletin Board: {message}");
            DllMain.ReportEnterWorld(0,new string[]{ "002001","0" });
            m_isDone = true;
        }
    }
    
    /// <summary>
    /// 检查动画结束
    /// </summary>
    public abstract class CheckAnimFinish : CheckMainProcess
    {
        /// <summary>
        /// Protected and empty, so subclasses do their own work and set m_isDone themselves.
        /// </summary>
        protected CheckAnimFinish()
        {
        }
    }

    /// <summary>
    /// 隐私保护弹窗
    /// </summary>
    public class CheckProtocol : CheckMainProcess
    {
        public CheckProtocol()
        {
            UnityEngine.AddressableAssets.InternalAddressable
                .LoadAssetAsync<GameObject>(
                    Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/PrivacyProtection.prefab")).Completed +=
                OnWindowLoadComplete;
        }

        private void OnWindowLoadComplete(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
        {
            GameObject go = UnityEngine.Object.Instantiate(obj.Result);
            PrivacyProtection privacy = go.GetComponent<PrivacyProtection>();
            Singleton<UIManager>.Instance.Open(go);
            // Only agreeing ends the wait; the window is then closed and destroyed.
            privacy.onAgreeClick.AddListener(() => {
                    m_isDone = true;
                    Singleton<UIManager>.Instance.Close(go);
                    UnityEngine.Object.Destroy(go);    
            });
            // Each click loads a new retention dialog while the privacy window stays open.
            privacy.onDisagreeClick.AddListener(()=>{
                 UnityEngine.AddressableAssets.InternalAddressable
                .LoadAssetAsync<GameObject>(
                    Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed +=OnRetainingLoadComplete;
            });
        }

       
        private void OnRetainingLoadComplete(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
        {
            GameObject go = UnityEngine.Object.Instantiate(obj.Result);
            CommonRemindWindow nb = go.GetComponent<CommonRemindWindow>();
            nb.Init(Lang.Instance.FormatString("warm_prompt"),
                Lang.Instance.FormatString("service_promt_content"),RemindWindowType.SigleBtn, Lang.Instance.FormatString("disagree_exit"),
                Lang.Instance.FormatString("agree"),RemindWindowColor.Blue);
            Singleton<UIManager>.Instance.Open(go);
            // Confirming closes only the retention dialog and returns the user to the privacy
            // window, while cancel quits the application.
            nb.onConfirmClick.AddListener(() =>
            {
                Singleton<UIManager>.Instance.Close(go);
                UnityEngine.Object.Destroy(go);
            });
            nb.onCancelClick.AddListener(() =>
            {
                Application.Quit();
            });
        }

        
    }
    /// <summary>
    /// 请求权限弹窗
    /// </summary>
    public class CheckRequestPemission : CheckMainProcess
    {
        private string[] permission = {"",}; //传入可以是多个权限
        public CheckRequestPemission()
        {
            UnityEngine.AddressableAssets.InternalAddressable
                .LoadAssetAsync<GameObject>(
                    Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed +=
                OnWindowLoadComplete;
        }


        private void OnWindowLoadComplete(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
        {
            GameObject go = UnityEngine.Object.Instantiate(obj.Result);
            CommonRemindWindow permissions = go.GetComponent<CommonRemindWindow>();
            permissions.Init(Lang.Instance.FormatString("permission_title"),
                "为保证您正常体验，特向您申请以下权限，申请后可于系统设置关闭授权。\n\n设备：用于正常识别终端设备",RemindWindowType.SigleBtn, Lang.Instance.FormatString("cancel"),
                "继续",RemindWindowColor.Blue);
            Singleton<UIManager>.Instance.Open(go);
            // Both buttons end the wait and destroy the window; only confirm then requests the
            // camera permission.
            permissions.onConfirmClick.AddListener(() =>
            {
                m_isDone = true;
                Singleton<UIManager>.Instance.Close(go);
                UnityEngine.Object.Destroy(go);
                Singleton<DeviceInterface>.Instance.RequestPemission(PermissionType.CAMERA);
            });
            permissions.onCancelClick.AddListener(() =>
            {
                m_isDone = true;
                Singleton<UIManager>.Instance.Close(go);
                UnityEngine.Object.Destroy(go);
            });
        }
    }
}
