using Hotfix.Standard;
using Hotfix.Standard.Event;
using Baidu.Meta.MCK.Settings;
using Baidu.Meta.MCK.Config.Define;
using Baidu.VR.Zion;
using System;
using System.Collections;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;


namespace Hotfix
{
    /// <summary>
    /// Global start-up state. Main must run before anything reads curPlatform or curChannel; both
    /// stay 0 until then.
    /// </summary>
    public static class DllMain
    {
        public static int curPlatform;
        public static int curChannel;
        public static bool isDevelopVersion = false;
        public static bool isAuditVersion = false;
        public static string curConfig;

        /// <summary>Platform numbers beyond the app's RuntimePlatform ones.</summary>
        public static class PlatformType
        {
            public const int Pico = Baidu.VR.Define.RuntimeMode.PICOProducts;
        }
        public static bool IsVR => curPlatform == LoggerUtils.RuntimePlatform.VR;
        public static bool IsMobile => curPlatform == LoggerUtils.RuntimePlatform.Andorid || curPlatform == LoggerUtils.RuntimePlatform.IOS;
        public static bool IsPC => curPlatform == LoggerUtils.RuntimePlatform.Win || curPlatform == LoggerUtils.RuntimePlatform.OSX;
        public static bool IsEditor => curPlatform == Baidu.VR.Unity.staticPlatform.PC_WIN_EDITOR || curPlatform == Baidu.VR.Unity.staticPlatform.PC_WIN_InScene
            || curPlatform == Baidu.VR.Unity.staticPlatform.ALONE_EDITOR || curPlatform == Baidu.VR.Unity.staticPlatform.PC_OSX_EDITOR;

        // Space state, as the app holds it.
        public static ulong curSpaceId => GlobalData.Instance.GetCurSpaceId();
        public static string curSpace => GlobalData.Instance.GetCurSpace()?.name ?? "";
        public static ulong spaceBigWorldId => GlobalData.Instance.GetCurWorld()?.bigWorldSpaceId ?? 0;
        public static Space[] spaces => GlobalData.Instance.GetCurWorld()?.spaces ?? new Space[0];
        public static bool IsInPersonSpace => GlobalData.Instance.GetCurSpace()?.isPersonal ?? false;
        public static bool IsInternalSpace => GlobalData.Instance.GetCurSpace()?.isInternal ?? false;
        public static bool IsInMyCopy => NetworkManager.Instance.CurSpaceCopyId == NetworkManager.Instance.MySpaceCopyId;
        /// <summary>True once the NPC settings of the current space are loaded (CheckNpcInfo).</summary>
        public static bool IsGetSpaceNpcInfo => Standard.NPC.CheckNpcInfo.spaceNPCConf.ContainsKey(curSpaceId.ToString());
        /// <summary>The account's roles from the last GetRoleListSuccessed; null until a list came.</summary>
        public static Baidu.Meta.MCK.MetaCore.Message.Role[] roles;
        private static int roleListAnswers;

        public static bool StepFinished;
        public static bool CanEnterWorld;
        public static bool forceBalcony;
        public static bool mainUIPanelOpened;
        public static bool applyActiveFinished;
        public static bool isExitWigwam;
        public static bool iSCloseMeetingPanel;
        public static int trans_pop_agreement;
        public static long beginTimeStamp;
        public static long beginLoginTimeStamp;
        public static int VRHandLayer
        {
            get => Baidu.APPFramework.InputSDK.MotionController.Instance.HandLayer;
            set => Baidu.APPFramework.InputSDK.MotionController.Instance.HandLayer = value;
        }

        // The debug environment, sent to the app with InternalRpc SetEnvironment.
        public static string ip = "";
        public static int port;
        public static int version;
        public static bool log;
        public static string appId = "";
        public static string appSecretId = "";

        // What Flutter asked for at the start; ProcFlutterSet arms it once the world is active and the
        // portal that uses it clears the flag.
        public static long flutterInitSpaceId;
        public static long flutterInitZoneId;
        public static bool flutterSetSpaceId;
        public static bool flutterSetZoneId;
        public const string flutterGotoWebNftStore = "{\"mtd\":\"gotoWebNftStore\",\"args\":{}}";

        public static void ProcFlutterSet()
        {
            flutterSetSpaceId = flutterInitSpaceId != 0;
            flutterSetZoneId = flutterInitZoneId != 0;
        }

        public static long GetCurrentTime() => GlobalData.Instance.GetCurrentTime();

        public static void DllLoaded()
        {
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent, true);
            MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
            MessageDispatcher.AddListener(Baidu.VR.Zion.Global.Message.Type.CoreEvent.ToString(), OnRpcReply, true);
        }

        /// <summary>The app's connection and login status, raised as internal core events, for ReconnectManager.</summary>
        private static void OnInternalCoreEvent(IMessage rMessage)
        {
            ReconnectManager reconnect = Standard.Singleton<ReconnectManager>.Inst;
            switch (((CoreEvent)rMessage.Data).type)
            {
                case "Connected": reconnect.OnConnected(); break;
                case "Reconnecting": reconnect.OnReconnecting(); break;
                case "ReconnectSussess": reconnect.OnReconnectSussess(); break;
                case "Disconnected": reconnect.OnDisconnected(); break;
                case "LoginSuccessed": reconnect.OnLoginSuccess(); break;
                case "LoginFailed": reconnect.OnLoginFailed(); break;
            }
        }

        // The replies to Rpc requests (RpcHandler answers with this core event).
        private static void OnRpcReply(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            Core.Rpc.ProcRpcCallback(coreEvent.type, coreEvent.data);
        }

        private static void OnCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            // The app's replies to InternalRpc requests (InternalRpcEvent answers with this core event).
            Core.InternalRpc.ProcRpcCallback(coreEvent.type, coreEvent.data);
            if (coreEvent.type == "GetRoleListSuccessed")
            {
                roles = (Baidu.Meta.MCK.MetaCore.Message.Role[])coreEvent.data;
            }
            if (coreEvent.type == "EnterSpace")
            {
                Coroutines.StartCoroutine(CheckSpace(curSpaceId.ToString()));
            }
            if (coreEvent.type == "GetRoleListSuccessed" || coreEvent.type == "GetRoleListFailed")
            {
                roleListAnswers++;
            }
        }

        /// <summary>
        /// Asks for the role list (RoleEvent answers with GetRoleListSuccessed/Failed) and, with a role,
        /// for the world's spaces; the world can be entered when both are there.
        /// </summary>
        public static IEnumerator CheckCanEnterWorld()
        {
            int answers = roleListAnswers;
            MessageDispatcher.SendMessageData("GetRoleList");
            while (answers == roleListAnswers)
            {
                yield return null;
            }
            CanEnterWorld = false;
            if (roles != null && roles.Length > 0)
            {
                yield return CheckWorldSpaceList();
            }
        }

        /// <summary>
        /// Refreshes the app's world (its spaces and big world) from the server; CanEnterWorld tells
        /// whether it has a space to enter.
        /// </summary>
        public static IEnumerator CheckWorldSpaceList()
        {
            bool answered = false;
            NetworkManager.Instance.GetWorldSpaceList((code, data) =>
            {
                answered = true;
                if (code == NetworkErrorCode.OK)
                {
                    GlobalData.Instance.CurWorld = Newtonsoft.Json.JsonConvert.DeserializeObject<WorldInfo>(data);
                }
                else
                {
                    LoggerUtils.LogError("[Zion] GetWorldSpaceList error:" + code);
                }
            });
            while (!answered)
            {
                yield return null;
            }
            CanEnterWorld = spaces.Length > 0;
        }

        /// <summary>Asks the server to enter a space of the world (0: the default one); EnterSpace follows.</summary>
        public static void ApplyEnterWorldSpace(ulong spaceId, Action<NetworkErrorCode, string> onResult = null)
        {
            NetworkManager.Instance.ApplyEnterWorldSpace(spaceId, (code, data) =>
            {
                if (code != NetworkErrorCode.OK)
                {
                    LoggerUtils.LogError("[Zion] ApplyEnterWorldSpace " + spaceId + " error:" + code);
                }
                onResult?.Invoke(code, data);
            });
        }

        /// <summary>
        /// Shows the login error with a retry button that calls onClosed; without the window (the login
        /// page shows the error itself) onClosed is called at once.
        /// </summary>
        public static void ShowLoginErrorWindow(CoreEvent e, Action onClosed, bool showWindow)
        {
            if (!showWindow)
            {
                onClosed?.Invoke();
                return;
            }
            Standard.Utils.ShowOneChooseWindow(Lang.Instance.FormatString("error_prompt"), e.data as string, Lang.Instance.FormatString("retry"), onClosed);
        }

        public static void ReStart(bool relogin, bool reload)
        {
            App.Restart(relogin, reload);
        }

        /// <summary>Back to the spawn point: the start position of the current space.</summary>
        public static void ResetScene()
        {
            Standard.Singleton<Standard.UI.NPCTrans.TransUIMgr>.Inst.InitPosInSpace();
        }

        public static void ForbidPlayerJoystickOp()
        {
            SetPlayerJoystickOp(false);
        }

        public static void ResumePlayerJoystickOp()
        {
            SetPlayerJoystickOp(true);
        }

        private static void SetPlayerJoystickOp(bool enabled)
        {
            var ctrl = Baidu.APPFramework.InputSDK.Player.Instance.GetComponent<PlayerJoystickController>();
            if (ctrl != null)
            {
                ctrl.UiPlayerMoveEnabled = enabled;
            }
        }

        public static void GotoConferenceHall(int meetId)
        {
            isExitWigwam = false;
            Baidu.Meta.MCK.MainUI.Meeting.MeetingManager.Inst.GotoConferenceHall(meetId);
        }

        /// <summary>The main UI's meeting button (entrance 1): asks first in a two-choice window.</summary>
        public static void GotoConferenceHaTwoPanel()
        {
            var entrance = GlobalData.Instance.EntranceList.Count > 0 ? GlobalData.Instance.EntranceList[0] : new Entrance();
            Standard.Utils.ShowTwoChooseWindow(entrance.tips, entrance.tipDesc, "取消", null, "前往", () => GotoConferenceHall(1));
        }

        /// <summary>The meeting button without asking: goes when the entrance is open (state 1), else shows its tip.</summary>
        public static void GotoConferenceHaNoPanel(int state)
        {
            if (state == 1)
            {
                GotoConferenceHall(1);
            }
            else if (GlobalData.Instance.EntranceList.Count > 0)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips(GlobalData.Instance.EntranceList[0].tips);
            }
        }

        // Legacy content formats of 2021 spaces, by the space's content in the world's list.
        public static bool CheckCompatible2021SpaceLinearMetaCore(ulong spaceId) => SpaceContent(spaceId) == "BdeSpaceContent";
        public static bool CheckCompatible2021SpaceLinearMCKData(ulong spaceId) => SpaceContent(spaceId) == "migrationv2Content";
        public static bool CheckCompatible2021SpaceLinear(ulong spaceId) => SpaceContent(spaceId) == "slAssetContent";
        public static bool CheckCompatible2021Space(ulong spaceId) => SpaceContent(spaceId) == "assetContent";

        private static string SpaceContent(ulong spaceId) => Array.Find(spaces, s => s != null && s.id == spaceId)?.content;

        /// <summary>Hands key/value pairs to the app's report service (with time, space and UUID).</summary>
        public static void ReportFuncHelper(params string[] kv)
        {
            Upload(0f, kv);
        }

        /// <summary>World-entry reports: notices (002…) count from beginTimeStamp, roles (007…) from beginLoginTimeStamp.</summary>
        public static void ReportEnterWorld(int delay, string[] kv)
        {
            long begin = kv.Length > 0 && kv[0].StartsWith("007") ? beginLoginTimeStamp : beginTimeStamp;
            var all = new System.Collections.Generic.List<string>(kv);
            if (begin != 0)
            {
                all.AddRange(new[] { "duration", (GetCurrentTime() - begin).ToString() });
            }
            Upload(delay, all.ToArray());
        }

        public static void ReportAvatar(string p1001, string p1003, string p1004, string p1005) => Upload(0f, "event", "avatar", "1001", p1001, "1003", p1003, "1004", p1004, "1005", p1005);
        public static void ReportEditorRole(string p1003, string p1004, string p1006) => Upload(0f, "event", "editor_role", "1003", p1003, "1004", p1004, "1006", p1006);
        public static void ReportCreateRole(string p1001, string p1002) => Upload(0f, "event", "create_role", "1001", p1001, "1002", p1002);
        public static void ReportPrivacyUsage(string content, string extra) => Upload(0f, "event", "privacy_usage", "content", content, "extra", extra);
        public static void ReportEmoji(string emoji, string extra) => Upload(0f, "event", "emoji", "emoji", emoji, "extra", extra);
        public static void ReportPhotoFrame(string action, string json) => Upload(0f, "event", "photo_frame", "action", action, "data", json);
        public static void ReportMic(string val) => Upload(0f, "event", "mic", "value", val);
        public static void ReportPersonalCenter(string val) => Upload(0f, "event", "personal_center", "value", val);
        public static void ReportPlayBegin(string val) => Upload(0f, "event", "play_begin", "value", val);
        public static void ReportNPC(string type, string spaceId, string npcId) => Upload(0f, "event", "npc", "type", type, "space_id", spaceId, "npc_id", npcId);
        public static void ReportPersonalSpaceComponentChange(string op, string componentId, string itemId, string nId) => Upload(0f, "event", "personal_space_component", "op", op, "component_id", componentId, "item_id", itemId, "n_id", nId);
        public static void ReportShare(string type, string resId, string resType, string shareCode) => Upload(0f, "event", "share", "type", type, "res_id", resId, "res_type", resType, "share_code", shareCode);
        public static void ReportBusiness(string type, string itemId, string count, string coins, string reason) => Upload(0f, "event", "business", "type", type, "item_id", itemId, "count", count, "coins", coins, "reason", reason);

        private static void Upload(float delay, params string[] kv)
        {
            var msg = new DataAnalysisUpload { delay = delay, hasTimeStamp = true, hasSpaceId = true, hasSpaceName = true, hasUUID = true };
            for (int i = 0; i + 1 < kv.Length; i += 2)
            {
                msg.table[kv[i]] = kv[i + 1];
            }
            App.Instance.StartCoroutine(Baidu.VR.Singleton2<Report>.Instance._DataAnalysisUpload(msg));
        }

        /// <summary>
        /// These flags can only be turned on. Nothing shown here turns them off again.
        /// </summary>
        public static void SetDevelopVersion()
        {
            isDevelopVersion = true;
        }
        public static void SetAuditVersion()
        {
            isAuditVersion = true;
        }

        public static void SetConfig(string config)
        {
            curConfig = config;
        }

        public static void Main(int platform,int channel)
        {
            curPlatform = platform;
            curChannel = channel;
            // The start asks for the full login flow at the first balcony entry.
            forceBalcony = true;
            StartUp();
        }

        private static InterLayerBCH interLayer;

        /// <summary>
        /// The layer's own start: the event listeners and managers, then Zion (the UI canvas and the
        /// configs), then the start-up steps in the order their data needs.
        /// </summary>
        private static void StartUp()
        {
            ConfigDataEvent.RegisterListener();
            DeveloperEvent.RegisterListener();
            InternalRpcEvent.RegisterListener();
            MaterialEvent.RegisterListener();
            NetworkObjectEvent.RegisterListener();
            NpcEvent.RegisterListener();
            PlayerEvent.RegisterListener();
            RoleEvent.RegisterListener();
            Core.RpcHandler.AddListener();
            AppAccountMgr.Init();
            _ = Standard.Singleton<HotfixUtilsMngr>.Inst;
            _ = Standard.Singleton<DeveloperInterface>.Inst;
            _ = Standard.Singleton<ReconnectManager>.Inst;
            _ = Standard.Singleton<Standard.UI.InteractiveMngr>.Inst;
            Standard.UI.ShortcutKeysManager.Init();
            _ = Standard.Singleton<Standard.UI.NPCSteward.NpcStewardManager>.Inst;
            interLayer = new InterLayerBCH();
            Coroutines.StartCoroutine(UpdateInterLayer());
            Zion.Instance.InitAsync(() => Coroutines.StartCoroutine(StartSteps()));
        }

        private static Baidu.VR.Zion.Internal.ILRuntimeAddition.CoroutineZion Coroutines => Baidu.VR.Zion.Internal.ILRuntimeAddition.CoroutineZion.Instance;

        private static IEnumerator UpdateInterLayer()
        {
            while (interLayer != null)
            {
                interLayer.Update();
                yield return null;
            }
        }

        /// <summary>
        /// Debug console first (it rewrites the environment), the permissions after the intro's
        /// protocol, the bulletin board (the first report), the cloud-control switches, then, once
        /// logged in, the PC wait panel, the last gate before the world.
        /// </summary>
        private static IEnumerator StartSteps()
        {
            if (isDevelopVersion)
            {
                yield return Step(new CheckDebugWindow());
            }
            while (!StepFinished)
            {
                yield return null;
            }
            yield return Step(new CheckRequestPemission());
            yield return Step(new CheckBulletinBoard());
            yield return Step(new CheckPlayerWhiteDomains());
            yield return Step(new CheckAllowSmartProgram());
            while (!GlobalData.Instance.IsLogin)
            {
                yield return null;
            }
            if (IsPC)
            {
                yield return Step(new CheckWaitPanel());
            }
        }

        private static CheckMainProcess Step(CheckMainProcess step)
        {
            LoggerUtils.Log("start-up step: " + step.GetType().Name, "DllMain");
            return step;
        }

        /// <summary>Per space entered: its NPCs, its config, then the entrances its config names.</summary>
        private static IEnumerator CheckSpace(string spaceId)
        {
            yield return Step(new Standard.NPC.CheckNpcInfo(spaceId));
            yield return Step(new CheckSpaceConfig(spaceId));
            yield return Step(new CheckEntrance(CheckSpaceConfig.curInfo.trans.cloudControl));
        }

        public static void DllUnLoaded()
        {
            MessageDispatcher.RemoveListener("NewCoreEvent", OnCoreEvent, true);
            MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
            MessageDispatcher.RemoveListener(Baidu.VR.Zion.Global.Message.Type.CoreEvent.ToString(), OnRpcReply, true);
            Core.RpcHandler.RemoveListener();
            interLayer?.OnDestroy();
            interLayer = null;
            AppAccountMgr.UnInit();
        }
    }
}
