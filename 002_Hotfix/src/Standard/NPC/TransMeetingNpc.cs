using Baidu.Meta.MCK.MainUI.Meeting;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.SCSceneLoader;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI;

using Hotfix.Standard.UI;

using Unsafe.Standard;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.World.Protocol.Defines;


namespace Hotfix.Standard.NPC
{
    public class TransMeetingNpc : TransBaseNpc
    {
        public class MeetingItem
        {
            public int functionID;
            public string destination = "";//大厅编号
            public string Meetingtype = "";
            public uint startTime;
            public uint endTime;
            public bool InwhiteList;
            public bool platformSupported;//平台支持

            public MeetingItem(int functionID, string destination, string Meetingtype, uint startTime, uint endTime, bool inwhiteList = false, bool platformSupported = true)
            {
                this.functionID = functionID;
                this.destination = destination;
                this.Meetingtype = Meetingtype;
                this.startTime = startTime;
                this.endTime = endTime;
                InwhiteList = inwhiteList;
                this.platformSupported = platformSupported;
            }

            // Method to compare two MeetingItem objects,按照起始时间排序
            public static int Compare(MeetingItem meetingItem1, MeetingItem meetingItem2)
            {
                if (meetingItem1.startTime < meetingItem2.startTime)
                {
                    return -1; // meetingItem1 should come before meetingItem2
                }
                else if (meetingItem1.startTime > meetingItem2.startTime)
                {
                    return 1; // meetingItem2 should come before meetingItem1
                }
                else
                {
                    return 0; // both meetingItem1 and meetingItem2 have the same startTime
                }
            }
        }
        public List<MeetingItem> meetingItems = new List<MeetingItem>();
        public Action<NetworkErrorCode, string> response;
        public override void Transfer(string SpaceName)
        {
            if (functionList != null && functionList.Count > 0)
            {
                for (int i = 0; i < meetingItems.Count; i++)
                {
                    if (meetingItems[i].destination == SpaceName)
                    {
                        if (meetingItems[i].platformSupported)
                            SendInteractionRequest("#" + functionList[meetingItems[i].functionID].TriggerType + " " + functionList[meetingItems[i].functionID].Name, response);
                        else
                        {
                            UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync(Baidu.VR.Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += (obj) =>
                            {
                                GameObject go = obj.Result;
                                CommonRemindWindow window = go.GetComponent<CommonRemindWindow>();
                                window.Init("", "当前客户端不支持该项目，请登录\n其他客户端体验"
                                    , RemindWindowType.Two, "5s", "我知道了", RemindWindowColor.Blue);
                                window.confirmBtn.onClick.AddListener(() => {
                                    UIManager.Instance.Close(go);
                                    UnityEngine.Object.Destroy(go);
                                    DllMain.GotoConferenceHall(MeetingManager.Inst.MeetId);

                                });
                                m_ForceLeaveEnumerator = ForceLeaveWindow(window, go);
                                StartCoroutine(m_ForceLeaveEnumerator);
                                UIManager.Instance.Open(go);

                            };
                        }
                        return;
                    }
                }
                LoggerUtils.LogError(string.Format("Space {0} Portal Not Found in this NPC!",SpaceName),"TransMeetingNpc");
                return;
            }
            LoggerUtils.LogError("functionList not ready!", "TransMeetingNpc");
           
        }

        static IEnumerator ForceLeaveWindow(CommonRemindWindow window, GameObject go)
        {
            var waitForSeconds = 5;
            while (waitForSeconds > 0)
            {
                waitForSeconds--;
                yield return new UnityEngine.WaitForSeconds(1f);
                if (go == null) yield break;
                window.cancelBtnTxt.text = string.Format("{0}s",waitForSeconds.ToString());
            }
            UIManager.Instance.Close(go);
            UnityEngine.Object.Destroy(go);
            yield break;
        }
        System.Collections.IEnumerator m_ForceLeaveEnumerator;
        protected override void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            LoggerUtils.Log("OnReceiveClientFunction:" + clientFunction.Count, "TransMeetingNpc");
            base.OnReceiveClientFunction(clientFunction);

            meetingItems.Clear();
            for (int i = 0; i < functionList.Count; i++)
            {
                if (!functionList[i].TriggerParam.StartsWith("time,"))
                {
                    LoggerUtils.LogError("TriggerParam Not StartsWith [time]" + functionList[i].TriggerParam, "TransMeetingNpc");
                    continue;
                }
                LoggerUtils.Log("TriggerParam " + functionList[i].TriggerParam, "TransMeetingNpc");
                var TriggerParams = functionList[i].TriggerParam.Split('&');

                var supporetdByClientType = true;
                var timeStr = TriggerParams[0].Replace("time,", "").Split('|');

                if (TriggerParams.Length > 1)
                {
                    //VR,安卓,IOS,Windows,MAC
                    string[] supportedStr = functionList[i].TriggerParam.Split('&')[1].Replace("trans_platform_available|", "").Split(',');
                    if (supportedStr.Length < 5)
                    {
                        LoggerUtils.Log("TransNpc platform_available 格式错误", "TransMeetingNpc");
                    }
                    else
                    {
                        switch (DllMain.curPlatform)
                        {
                            case LoggerUtils.RuntimePlatform.VR:
                                supporetdByClientType = int.Parse(supportedStr[0]) > 0;
                                break;
                            case LoggerUtils.RuntimePlatform.Andorid:
                                supporetdByClientType = int.Parse(supportedStr[1]) > 0;
                                break;
                            case LoggerUtils.RuntimePlatform.IOS:
                                supporetdByClientType = int.Parse(supportedStr[2]) > 0;
                                break;
                            case LoggerUtils.RuntimePlatform.Win:
                                supporetdByClientType = int.Parse(supportedStr[3]) > 0;
                                break;
                            case LoggerUtils.RuntimePlatform.OSX:
                                supporetdByClientType = int.Parse(supportedStr[4]) > 0;
                                break;
                        }
                    }
                }



                bool inwhitelist = false;
                if (PlayerInWhiteList(functionList[i].WhiteList))
                {
                    LoggerUtils.Log("functionList[i].strWhiteList:" + functionList[i].WhiteList, "TransMeetingNpc");
                    inwhitelist = true;
                }
                foreach (string time in timeStr)
                {
                    string[] stimectime = time.Split(',');
                    string destination = functionList[i].Desc;
                    meetingItems.Add(new MeetingItem(i, destination, "branch", uint.Parse(stimectime[0]), uint.Parse(stimectime[1]), inwhitelist, supporetdByClientType));
                    LoggerUtils.Log(string.Format("TransMeeting Parameters: {0}, {1}, {2}, {3}", functionList[i].Name, functionList[i].Desc, uint.Parse(stimectime[0]), uint.Parse(stimectime[1])));
                }

            }
#if UNITY_EDITOR || ZION_SHOW_LOG

            foreach (var item in meetingItems)
                LoggerUtils.Log("meetingItems:" + item.destination);
#endif
            // Sort the meetingItems list based on startTime
            // 排序
            meetingItems.Sort(MeetingItem.Compare);
        }

        public bool PlayerInWhiteList(string whiteListStr)
        {
            string[] whitelist = whiteListStr.Split(',');
            long appealId;
            bool success = Baidu.VR.Singleton<GlobalData>.Instance.Me.GetNAppealNO(out appealId);
            int ret = Array.IndexOf(whitelist, appealId.ToString());
            if (ret >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }


        }

    }
}
