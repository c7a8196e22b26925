using Baidu.Meta.MCK.UI;
using System;
using UnityEngine;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK;
using Hotfix.Standard.UI;
using static Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.APPFramework.InputSDK;
using Baidu.Meta.MCK.NavMap;
using com.ootii.Messages;
using Baidu.Meta.MCK.MetaCore;

namespace Hotfix.Standard.NPC
{
    public class TransBaseNpc:NPCNetwork
    {
        //多平台传送标识前缀
        public const string TRANS_ISV = "trans_isv";
        public const string TRANS_COPY = "trans_copy";
        public Action OnEnterEvent;
        public Action OnExitEvent;

        // VR,安卓,IOS,Windows,MAC
        string[] platforms_available;

        bool android;
        bool vr;
        bool windows;
        bool ios;
        bool osx; 


        #region 属性


        public long TransSpaceId { get; set; } = 0;
        protected bool playerEnter = false;
        protected bool canTransfer = false;
        //支持传送的平台拼在一起的字符串
        protected string platforms = "";
        // 市面支持的平台
        static string[] supportedPlatforms = new string[5]{
            "[VR]", "[ANDROID]", "[IOS]", "[WINDOWS]","[OSX]"
        };
        #endregion

        #region 传送
        public virtual void Transfer()
        {

        }
        public virtual void Transfer(string spaceId)
        {

        }
        #endregion

        #region 生命周期
        public override void Start()
        {
            MessageDispatcher.AddListener(DownLoadMsg.DOWNLOAD_SUCCESS_ID.ToString(), DownloadFinish);
        }

        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener(DownLoadMsg.DOWNLOAD_SUCCESS_ID.ToString(), DownloadFinish);
        }

        protected override void OnReceiveVarPool(VarPool varpool, ulong vn)
        {
            ParsePlatformSupport(varpool);
        }


        protected virtual void ParsePlatformSupport(VarPool varPool)
        {
            if (varPool.AllVars.TryGetValue("trans_platform_available", out VarObj desc))
            {

                if (desc != null && desc.Var is string)
                {
                    if (string.IsNullOrEmpty((string)desc.Var))
                    {
                        LoggerUtils.LogError($"[Zion] {GetType()} platform_available 格式错误");
                        return;
                    }
#if UNITY_EDITOR || ZION_SHOW_LOG

                    LoggerUtils.Log($"[Zion] {GetType()} 平台支持情况解析 {((string)desc.Var)}");
#endif
                    try
                    {
                        platforms_available = ((string)desc.Var).Split(',');
                        if (platforms_available.Length < 5)
                        {
                            LoggerUtils.LogError($"[Zion] {GetType()} platform_available 格式错误");
                            return;
                        }

                        vr = int.Parse(platforms_available[0]) > 0;
                        android = int.Parse(platforms_available[1]) > 0;
                        ios = int.Parse(platforms_available[2]) > 0;
                        windows = int.Parse(platforms_available[3]) > 0;
                        osx = int.Parse(platforms_available[4]) > 0;

                        bool[] supported = new bool[5] { vr, android, ios, windows, osx };

                        platforms = "";

                        for (int i = 0; i < supported.Length; i++)
                        {
                            if (supported[i])
                            {
                                platforms += supportedPlatforms[i];
                            }
                        }
#if UNITY_EDITOR || ZION_SHOW_LOG
                        LoggerUtils.Log($"[Zion] {GetType()} 支持平台 " +
                           $"{(vr ? "[VR]" : "")}{(android ? "[Android]" : "")} {(ios ? "[IOS]" : "")} {(windows ? "[Win]" : "")} {(osx ? "[Mac]" : "")}");
#endif
                    }
                    catch (Exception e)
                    {
                        LoggerUtils.LogError($"[Zion] {GetType()} platform_available " + e.StackTrace);
                    }

                }
            }
        }

        protected virtual bool CheckPlatformAvalible()
        {

            canTransfer = false;

            if (!string.IsNullOrEmpty(platforms))
            {
                switch (DllMain.curPlatform)
                {
                    case LoggerUtils.RuntimePlatform.VR:
                        canTransfer = vr;
                        break;
                    case LoggerUtils.RuntimePlatform.Andorid:
                        canTransfer = android;
                        break;
                    case LoggerUtils.RuntimePlatform.IOS:
                        canTransfer = ios;
                        break;
                    case LoggerUtils.RuntimePlatform.Win:
                        canTransfer = windows;
                        break;
                    case LoggerUtils.RuntimePlatform.OSX:
                        canTransfer = osx;
                        break;
                }
            }
            else
            {
                canTransfer = true;
            }

            if (!canTransfer)
            {
                //平台不支持
                UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync(Baidu.VR.Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab")).Completed += (obj) =>
                {
                    GameObject go = obj.Result;
                    CommonRemindWindow window = go.GetComponent<CommonRemindWindow>();
                    window.Init("", $"检测到该开发者发布的空间当前仅支持{platforms}，\n暂不支持您当前所使用的客户端类型"
                         , RemindWindowType.One, "", "确定", RemindWindowColor.Blue);
                    window.confirmBtn.onClick.AddListener(() =>
                    {
                        UIManager.Instance.Close(go);
                        UnityEngine.Object.Destroy(go);
                    });
                    window.content.fontSize = App.IsVR ? 35 : 49;
                    window.content.alignment = TextAnchor.UpperCenter;
                    UIManager.Instance.Open(go);

                };
            }

            return canTransfer;
        }

        public override void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("SelfPlayer")) return;

            if (!OnEnterCheck()) return;

#if UNITY_EDITOR || ZION_SHOW_LOG
            LoggerUtils.Log($"{GetType()}    OnTriggerEnter");
#endif
            OnEnterHandler();
            OnEnterEvent?.Invoke();

            MessageDispatcher.SendMessage("OnEnterTransNpc");
        }

        public override void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("SelfPlayer")) return;
#if UNITY_EDITOR || ZION_SHOW_LOG
            LoggerUtils.Log($"{GetType()}  OnTriggerExit");
#endif
            OnExitHandler();

            OnExitEvent?.Invoke();
        }


        protected virtual bool OnEnterCheck()
        {
            if (TipsManager.Instance.IsShowOnVehicleTips()) return false;
            //检查平台支持
            if (!CheckPlatformAvalible()) return false;

            PlayerNaviController playerNaviController = Player.Instance.GetComponent<PlayerNaviController>();
            if (playerNaviController != null && playerNaviController.IsNaving())
            {
                //导航目标不在附近时不触发
                if (!playerNaviController.GetTargetPos().HasValue || !(Vector3.Distance(playerNaviController.GetTargetPos().Value, transform.position) <= 10f))
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void OnEnterHandler()
        {
            playerEnter = true;
            CheckSpaceDownloaded(TransSpaceId);

        }

        protected virtual void OnExitHandler()
        {
            playerEnter = false;
        }

        #endregion

        #region 方法

        protected virtual void CheckSpaceDownloaded(long spaceId)
        {

        }

        protected virtual void DownloadFinish(IMessage rMessage)
        {

        }

        #endregion
    }
}
