using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define.Task;
using Baidu.Meta.MCK.MainUI.Bracelet;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.NavMap.TinyMap;
using Baidu.Meta.MCK.NavMap.UI;
using Baidu.Meta.MCK.Share;
using Baidu.Meta.MCK.Task;
using com.ootii.Messages;
using Hotfix.Custom.Adaptor;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using DllMain = Hotfix.DllMain;
using Object = UnityEngine.Object;
using static Tests.App.MainLogicShellKit;

namespace Tests.App
{
    /// <summary>The helpers of the Custom/ adaptor tests.</summary>
    internal static class CustomAdaptorsKit
    {
        /// <summary>The adaptor registered for the interface, looked up as the app looks it up.</summary>
        public static T Adaptor<TInterface, T>() where TInterface : class, IAdaptor where T : class =>
            Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Get<TInterface>() as T;

        /// <summary>Runs the action as the app on that platform, then puts the platform back.</summary>
        public static void OnPlatform(int platform, Action action)
        {
            int layer = DllMain.curPlatform, app = Baidu.APPFramework.Utility.App.Platform;
            DllMain.curPlatform = platform;
            Baidu.APPFramework.Utility.App.Platform = platform;
            try
            {
                action();
            }
            finally
            {
                DllMain.curPlatform = layer;
                Baidu.APPFramework.Utility.App.Platform = app;
            }
        }

        /// <summary>The table of the last analytics upload (DllMain's reports).</summary>
        public static System.Collections.Hashtable LastUpload() => Baidu.VR.Singleton2<Report>.Instance.Uploads.Last();

        /// <summary>The shortcut window that ShortcutKeysManager tracks now.</summary>
        public static ShortcutKeysManager.KeyType CurrentKey() =>
            (ShortcutKeysManager.KeyType)typeof(ShortcutKeysManager).GetField("_currType", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The native requests (InternalRpc) sent while the action ran and a few frames after, as (type, param).</summary>
        public static List<(string Type, string Param)> Rpcs(Action action, int frames = 10)
        {
            using var heard = new Heard("InternalRpc");
            action();
            EngineLoop.RunFrames(frames);
            return heard.Messages.Select(m => Newtonsoft.Json.Linq.JObject.Parse((string)m.Data))
                .Select(j => ((string)j["type"], (string)j["param"])).ToList();
        }

        /// <summary>A map whose slot 0 holds a task button template (with a label and a "selected" child).</summary>
        public static T MapWithTemplate<T>(out Button template) where T : MapBase
        {
            var map = new GameObject("map").AddComponent<T>();
            var layer = new GameObject("layer").transform;
            layer.SetParent(map.transform, false);
            template = new GameObject("tasktemplate").AddComponent<Button>();
            template.transform.SetParent(layer, false);
            new GameObject("label").AddComponent<Text>().transform.SetParent(template.transform, false);
            new GameObject("selected").transform.SetParent(template.transform, false);
            map.ExtralDatas.Add(new Baidu.APPFramework.Global.BehaviourParamas { parama = layer });
            return map;
        }

        /// <summary>Two navigable tasks (ids 7 and 8) while the action runs.</summary>
        public static void WithTasks(Action action)
        {
            var tasks = TaskUIManager.Instance;
            tasks.NaviTasks[7] = new TaskData { id = 7, task_name = "seven", task_aim = "aim7" };
            tasks.NaviTasks[8] = new TaskData { id = 8, task_name = "eight", task_aim = "aim8" };
            tasks.NaviPositions[7] = new Vector3(14, 3, 26);
            tasks.NaviPositions[8] = new Vector3(10, 0, 20);
            try
            {
                action();
            }
            finally
            {
                tasks.NaviTasks.Clear();
                tasks.NaviPositions.Clear();
            }
        }

        /// <summary>Entrances (titles "first", "second"; the first open with the given icon) and a meeting id while the action runs.</summary>
        public static void WithEntrances(int meetId, Action action, string icon = "")
        {
            var list = GlobalData.Instance.EntranceList;
            var saved = list.ToList();
            int savedMeet = Baidu.Meta.MCK.MainUI.Meeting.MeetingManager.Inst.MeetId;
            list.Clear();
            list.Add(new Entrance { title = "first", state = 1, iconNormal = icon });
            list.Add(new Entrance { title = "second" });
            Baidu.Meta.MCK.MainUI.Meeting.MeetingManager.Inst.MeetId = meetId;
            try
            {
                action();
            }
            finally
            {
                list.Clear();
                list.AddRange(saved);
                Baidu.Meta.MCK.MainUI.Meeting.MeetingManager.Inst.MeetId = savedMeet;
            }
        }

        /// <summary>The account's roles (one, named as given, or none with null) while the action runs.</summary>
        public static void WithRoles(string name, Action action)
        {
            var saved = DllMain.roles;
            DllMain.roles = name == null ? null : new[] { new Baidu.Meta.MCK.MetaCore.Message.Role { name = name } };
            try
            {
                action();
            }
            finally
            {
                DllMain.roles = saved;
            }
        }

        /// <summary>Shortcut keys working while the action runs, as in the world.</summary>
        public static void WithShortcuts(Action action)
        {
            bool working = ShortcutKeysManager.IsWorking;
            ShortcutKeysManager.SetIsWorking(true);
            try
            {
                action();
            }
            finally
            {
                ShortcutKeysManager.SetIsWorking(working);
            }
        }

        /// <summary>Runs the action, then puts the main UI panel and the open windows back as they were.</summary>
        public static void KeepingMainUi(Action action)
        {
            var mainUI = Baidu.Meta.MCK.MainUI.MainUI.Instance;
            bool open = mainUI.PanelOpen;
            var windows = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.Where(w => w != null && w.activeSelf).ToList();
            try
            {
                action();
            }
            finally
            {
                if (open) mainUI.OpenMainUIPanel(); else mainUI.CloseMainUIPanel();
                windows.Where(w => w != null).ToList().ForEach(Baidu.Meta.MCK.UI.UIManager.Instance.Open);
            }
        }

        /// <summary>
        /// Runs the action without the test runner's synchronization context, as on the app's own thread:
        /// what the code awaits (Timer.DelayInvoke) resumes on its own instead of waiting for the test to end.
        /// </summary>
        public static void OnAppThreadContext(Action action)
        {
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                action();
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        public static Baidu.VR.Zion.Global.AudioManager Audio => Baidu.VR.Singleton2<Baidu.VR.Zion.Global.AudioManager>.Instance;
    }

    /// <summary>
    /// The adaptors that ComAdaptorMgr registers (jobs 4–39 of custom-adaptors-storage.md), looked up
    /// through AdaptorMgr as the app looks them up and called as the app's modules call them.
    /// </summary>
    [Collection("App")]
    public class CustomAdaptorsTests
    {
        private readonly AppFixture app;

        public CustomAdaptorsTests(AppFixture app)
        {
            this.app = app;
        }

        // ---- The start registers every adaptor once ----

        [Theory]
        [InlineData(typeof(ITinyMapManagerAdaptor), typeof(TinyMapManagerAdaptor))]
        [InlineData(typeof(ITaxiOnWindowAdaptor), typeof(TaxiOnWindowAdaptor))]
        [InlineData(typeof(ITaxiControllerAdaptor), typeof(TaxiControllerAdaptor))]
        [InlineData(typeof(ITinyMapPanelAdaptor), typeof(TinyMapPanelAdaptor))]
        [InlineData(typeof(ITaxiVehicleAdaptor), typeof(TaxiVehicleAdaptor))]
        [InlineData(typeof(IActivityPageAdaptor), typeof(ActivityPageAdaptor))]
        [InlineData(typeof(IBaiduMapNavigationPageAdaptor), typeof(BaiduMapNavigationPageAdaptor))]
        [InlineData(typeof(IMiniMapAdaptor), typeof(MiniMapAdaptor))]
        [InlineData(typeof(IMapBaseAdaptor), typeof(MapBaseAdaptor))]
        [InlineData(typeof(IMetroVehicleAdaptor), typeof(MetroVehicleAdaptor))]
        [InlineData(typeof(INavigationBaseAdaptor), typeof(NavigationBaseAdaptor))]
        [InlineData(typeof(Baidu.Meta.MCK.Loading.Adaptor.ILoadingServiceAdaptor), typeof(LoadingServiceAdaptor))]
        [InlineData(typeof(Baidu.Meta.MCK.Settings.Adaptor.ISettingsServiceAdaptor), typeof(SettingsServiceAdaptor))]
        [InlineData(typeof(Baidu.Meta.MCK.Avatar.Create.Adaptor.IAvatarCreateServiceAdaptor), typeof(AvatarCreateServiceAdaptor))]
        [InlineData(typeof(Baidu.Meta.MCK.AvatarCustomizationLogic.Adaptor.IAvatarCustomizationLogicAdaptor), typeof(AvatarCustomizationLogicAdaptor))]
        [InlineData(typeof(Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor), typeof(MainUIServiceAdaptor))]
        public void TheStartRegistersEachAdaptorUnderItsInterface(Type face, Type adaptor)
        {
            Assert.IsType(adaptor, Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst.Get(face));
        }

        [Fact]
        public void ASecondInitRegistersNothingAgain()
        {
            var registry = Baidu.Meta.MCK.MetaCore.Singleton<AdaptorMgr>.Inst;
            var face = typeof(Baidu.Meta.MCK.Loading.Adaptor.ILoadingServiceAdaptor);
            IAdaptor registered = registry.Get(face);
            registry.Unregister(face);
            Hotfix.Standard.Singleton<ComAdaptorMgr>.Inst.Init_Loading();
            Assert.Null(registry.Get(face));
            registry.Register(face, registered);
        }

        // ---- Map sharing follows the activity and navigation pages ----

        [Fact]
        public void ActivityPageTurnsSharingOff_NavigationPageCloseTurnsItOn()
        {
            var activity = CustomAdaptorsKit.Adaptor<IActivityPageAdaptor, ActivityPageAdaptor>();
            activity.OnLoadPage(null);
            Assert.False(activity.MapShareAvaliable);
            CustomAdaptorsKit.Adaptor<IBaiduMapNavigationPageAdaptor, BaiduMapNavigationPageAdaptor>().OnCloseButtonClick(null);
            Assert.True(activity.MapShareAvaliable);
        }

        // ---- Taxi reports ----

        [Fact]
        public void ACancelledTaxiReportsCodeOneWithEmptyTripFields()
        {
            CustomAdaptorsKit.Adaptor<ITaxiOnWindowAdaptor, TaxiOnWindowAdaptor>().OnClickCencel();
            var table = CustomAdaptorsKit.LastUpload();
            Assert.Equal("1", table["004001"]);
            Assert.Equal(new object[] { "", "", "", "" }, new[] { table["004002"], table["004003"], table["004004"], table["004005"] });
        }

        [Fact]
        public void AnArrivedTaxiSetsItsEndTimeAndReportsTheTrip()
        {
            var taxi = new GameObject("taxi").AddComponent<Baidu.Meta.MCK.NavMap.Taxi.TaxiController>();
            taxi.startTime = "100";
            taxi.startLocation = "gate";
            taxi.endLocation = "tower";
            CustomAdaptorsKit.Adaptor<ITaxiControllerAdaptor, TaxiControllerAdaptor>().OnArrived(taxi);
            Assert.InRange(long.Parse(taxi.endTime), 1, Hotfix.Standard.CommonInfo.currentTime);
            var table = CustomAdaptorsKit.LastUpload();
            Assert.Equal(new object[] { "1", "100", taxi.endTime, "gate", "tower" },
                new[] { table["004001"], table["004002"], table["004003"], table["004004"], table["004005"] });
            Object.Destroy(taxi.gameObject);
        }

        // ---- The wrist trigger is closed during a ride, on VR only ----

        [Theory]
        [InlineData(LoggerUtils.RuntimePlatform.VR, false)]
        [InlineData(LoggerUtils.RuntimePlatform.Win, true)]
        public void GettingOnATaxiOrMetroClosesTheWristTriggerOnVr_GettingOffOpensIt(int platform, bool openWhileRiding)
        {
            var bracelet = BraceletModel.Instance;
            bool wasOpen = bracelet.TriggerOpen;
            var taxi = CustomAdaptorsKit.Adaptor<ITaxiVehicleAdaptor, TaxiVehicleAdaptor>();
            var metro = CustomAdaptorsKit.Adaptor<IMetroVehicleAdaptor, MetroVehicleAdaptor>();
            CustomAdaptorsKit.OnPlatform(platform, () =>
            {
                bracelet.OpenTrigger();
                taxi.OnReceiveGetOnVehicleMsg();
                Assert.Equal(openWhileRiding, bracelet.TriggerOpen);
                taxi.OnReceiveGetOffVehicleMsg();
                Assert.True(bracelet.TriggerOpen);
                metro.OnReceiveGetOnVehicleMsg(null);
                Assert.Equal(openWhileRiding, bracelet.TriggerOpen);
                metro.OnReceiveGetOffVehicleMsg(null);
                Assert.True(bracelet.TriggerOpen);
            });
            if (!wasOpen) bracelet.CloseTrigger();
        }

        // ---- Auto-walk checks the area's download ----

        [Fact]
        public void AutoWalkToAnAreaWithACopyChecksThatCopysUpdate()
        {
            var saved = NavigationBase.area;
            NavigationBase.area = new NavigationArea { areaId = 3, name = "hall", transCopyId = 4242 };
            var rpcs = CustomAdaptorsKit.Rpcs(() => CustomAdaptorsKit.Adaptor<INavigationBaseAdaptor, NavigationBaseAdaptor>().OnStartAutoWalk(Vector3.zero), 40);
            NavigationBase.area = saved;
            Assert.Contains(rpcs, r => r.Type == "Http" && r.Param.Contains("4242"));
            Assert.Contains(rpcs, r => r.Type == "CheckUpdate" && r.Param.Contains("4242"));
        }

        [Fact]
        public void AutoWalkWithoutAreaOrCopyAsksForNothing()
        {
            var saved = NavigationBase.area;
            var adaptor = CustomAdaptorsKit.Adaptor<INavigationBaseAdaptor, NavigationBaseAdaptor>();
            NavigationBase.area = null;
            var none = CustomAdaptorsKit.Rpcs(() => adaptor.OnStartAutoWalk(Vector3.zero), 8);
            NavigationBase.area = new NavigationArea { areaId = 3, transCopyId = 0 };
            var zero = CustomAdaptorsKit.Rpcs(() => adaptor.OnStartAutoWalk(Vector3.zero), 8);
            NavigationBase.area = saved;
            Assert.Empty(none);
            Assert.Empty(zero);
        }

        // ---- Map shortcut keys and the main UI ----

        [Fact]
        public void MapShortcutKeysReachThePanelAndMap_WhileTheyLive()
        {
            var panelAdaptor = CustomAdaptorsKit.Adaptor<ITinyMapPanelAdaptor, TinyMapPanelAdaptor>();
            var mapAdaptor = CustomAdaptorsKit.Adaptor<IMiniMapAdaptor, MiniMapAdaptor>();
            var panel = new GameObject("tiny").AddComponent<TinyMapPanel>();
            var map = new GameObject("mini").AddComponent<MiniMap>();
            panelAdaptor.OnStart(panel);
            mapAdaptor.OnAwake(map);
            MessageDispatcher.SendMessage(ShortcutKeysManager.KEY_MAP_HIDE);
            MessageDispatcher.SendMessage(ShortcutKeysManager.KEY_MAP_SHOW);
            Assert.False(panel.PanelShown);
            Assert.True(map.PanelShown);

            panelAdaptor.OnDestroy(panel);
            mapAdaptor.OnDestroy(map);
            var otherPanel = new GameObject("tiny2").AddComponent<TinyMapPanel>();
            panelAdaptor.OnStart(otherPanel);
            panelAdaptor.OnDestroy(otherPanel);
            MessageDispatcher.SendMessage(ShortcutKeysManager.KEY_MAP_HIDE);
            Assert.True(otherPanel.PanelShown);
            Object.Destroy(panel.gameObject);
            Object.Destroy(map.gameObject);
            Object.Destroy(otherPanel.gameObject);
        }

        [Theory]
        [InlineData(LoggerUtils.RuntimePlatform.Win, true)]
        [InlineData(LoggerUtils.RuntimePlatform.VR, false)]
        public void TheTinyMapHidesTheMainUiWhileShown_ExceptOnVr(int platform, bool handled)
        {
            var adaptor = CustomAdaptorsKit.Adaptor<ITinyMapPanelAdaptor, TinyMapPanelAdaptor>();
            var mainUI = Baidu.Meta.MCK.MainUI.MainUI.Instance;
            CustomAdaptorsKit.KeepingMainUi(() => CustomAdaptorsKit.OnPlatform(platform, () =>
            {
                mainUI.OpenMainUIPanel();
                adaptor.OnEnable(null);
                Assert.Equal(!handled, mainUI.PanelOpen);
                mainUI.CloseMainUIPanel();
                adaptor.OnDisable(null);
                Assert.Equal(handled, mainUI.PanelOpen);
            }));
        }

        [Fact]
        public void TheMiniMapButtonTracksTheMapWindow_AClickOnTheTinyMapReleasesIt()
        {
            bool working = ShortcutKeysManager.IsWorking;
            ShortcutKeysManager.SetIsWorking(true);
            CustomAdaptorsKit.Adaptor<IMiniMapAdaptor, MiniMapAdaptor>().OnClickMiniMapBtn(null);
            Assert.Equal(ShortcutKeysManager.KeyType.Map, CustomAdaptorsKit.CurrentKey());
            CustomAdaptorsKit.Adaptor<ITinyMapPanelAdaptor, TinyMapPanelAdaptor>().OnClickTinyMapPanel(null);
            Assert.Equal(ShortcutKeysManager.KeyType.None, CustomAdaptorsKit.CurrentKey());
            ShortcutKeysManager.SetIsWorking(working);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheSpaceMapIsEnabledAsTheSpaceConfigSays(bool enabled)
        {
            var saved = Hotfix.Standard.CheckSpaceConfig.curInfo;
            Hotfix.Standard.CheckSpaceConfig.curInfo = new Hotfix.Standard.SpaceConfig();
            Hotfix.Standard.CheckSpaceConfig.curInfo.spaceMap.enable = enabled;
            bool result = CustomAdaptorsKit.Adaptor<IMiniMapAdaptor, MiniMapAdaptor>().CheckSpaceMapEnable(null);
            Hotfix.Standard.CheckSpaceConfig.curInfo = saved;
            Assert.Equal(enabled, result);
        }

        // ---- Task markers on the mini map and on the full map ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OneMarkerPerNavigableTask_AtItsFlatMapPosition_TemplateHidden(bool mini)
        {
            CustomAdaptorsKit.WithTasks(() =>
            {
                MapBase map;
                Button template;
                if (mini)
                {
                    map = CustomAdaptorsKit.MapWithTemplate<MiniMap>(out template);
                }
                else
                {
                    map = CustomAdaptorsKit.MapWithTemplate<MapBase>(out template);
                }
                map.spaceData.spaceCenetr = new Vector3(10, 0, 20);
                map.mapScale = 2;
                if (mini)
                {
                    CustomAdaptorsKit.Adaptor<IMiniMapAdaptor, MiniMapAdaptor>().OnCalcMapTaskLayer((MiniMap)map);
                }
                else
                {
                    CustomAdaptorsKit.Adaptor<IMapBaseAdaptor, MapBaseAdaptor>().OnCalcMapTaskLayer(map);
                }
                var markers = template.transform.parent.GetComponentsInChildren<Button>(true).Where(b => b != template).ToList();
                Assert.Equal(2, markers.Count);
                Assert.All(markers, m => Assert.True(m.gameObject.activeSelf));
                Assert.All(markers, m => Assert.False(m.transform.Find("selected").gameObject.activeSelf));
                Assert.Contains(markers, m => m.transform.localPosition == new Vector3(8, 12, 0));
                Assert.Contains(markers, m => m.transform.localPosition == Vector3.zero);
                Assert.False(template.gameObject.activeSelf);
                Object.Destroy(map.gameObject);
            });
        }

        [Fact]
        public void OnVrNoMarkersAreMade()
        {
            CustomAdaptorsKit.WithTasks(() => CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () =>
            {
                var map = CustomAdaptorsKit.MapWithTemplate<MiniMap>(out Button template);
                CustomAdaptorsKit.Adaptor<IMiniMapAdaptor, MiniMapAdaptor>().OnCalcMapTaskLayer(map);
                CustomAdaptorsKit.Adaptor<IMapBaseAdaptor, MapBaseAdaptor>().OnCalcMapTaskLayer(map);
                Assert.Single(template.transform.parent.GetComponentsInChildren<Button>(true));
                Assert.True(template.gameObject.activeSelf);
                Object.Destroy(map.gameObject);
            }));
        }

        // ---- The tiny map's task icons, navigation marks, sharing and HTTP ----

        private static bool tinyMapBound;

        /// <summary>The tiny map module bound to its adaptor once, as the module binds it; a map root for the icons.</summary>
        private static TinyMapManagerAdaptor TinyMap(out TinyMapManager module)
        {
            var adaptor = CustomAdaptorsKit.Adaptor<ITinyMapManagerAdaptor, TinyMapManagerAdaptor>();
            module = TinyMapManager.Inst;
            if (!tinyMapBound)
            {
                tinyMapBound = true;
                adaptor.Init(module);
            }
            module.tinyOject = new GameObject("tinyObject");
            return adaptor;
        }

        private static void ResetTinyMap(TinyMapManager module)
        {
            module.taskButtonObjs.ForEach(Object.Destroy);
            module.taskButtonObjs.Clear();
            module.navigatingTaskIcon = module.taskAreaIcon = module.selectedTaskIcon = null;
            module.navigatingTaskId = module.taskAreaId = 0;
            module.taskIsOn = false;
            module.minimap = null;
            module.HideNavigatingTask();
            Object.Destroy(module.tinyOject);
        }

        private static GameObject Icon(TinyMapManager module, ulong id) => module.taskButtonObjs.Single(i => i.GetComponent<TaskButton>().tId == id);

        [Fact]
        public void IconsPerTask_ThenNavigationStartMarksOne_AreaReachedTurnsItIntoTheAreaMarker_EndClears()
        {
            var adaptor = TinyMap(out var module);
            CustomAdaptorsKit.WithTasks(() =>
            {
                adaptor.OnInitMapObjs();
                Assert.True(AppFixture.RunUntil(() => module.taskButtonObjs.Count == 2, 10));
                GameObject icon = Icon(module, 7);
                Assert.True(icon.activeSelf);
                Assert.Same(module.tinyOject.transform, icon.transform.parent);
                Assert.Equal(new Vector3(14, 3, 26), icon.transform.position);
                Assert.Equal("seven", icon.GetComponent<TaskButton>().Title);

                Baidu.Meta.MCK.MetaCore.Utils.Send(TaskMsg.StartNavi.ToString(), TaskUIManager.Instance.NaviTasks[7]);
                Assert.Same(icon, module.navigatingTaskIcon);
                Assert.Equal(7UL, module.navigatingTaskId);
                Assert.True(module.NavigatingTaskShown);

                module.minimap = new GameObject("mini").AddComponent<MiniMap>();
                Baidu.Meta.MCK.MetaCore.Utils.Send(TaskMsg.ArriveArea.ToString());
                Assert.Same(icon, module.taskAreaIcon);
                Assert.Equal((7UL, 0UL, true), (module.taskAreaId, module.navigatingTaskId, module.taskIsOn));
                Assert.False(icon.transform.Find("TinyNameBtn").gameObject.activeSelf);
                Assert.True(icon.transform.Find("TaskArea").gameObject.activeSelf);
                Assert.Equal(icon.transform.position, module.minimap.TaskArea);

                Baidu.Meta.MCK.MetaCore.Utils.Send(TaskMsg.EndNavi.ToString());
                Assert.False(module.NavigatingTaskShown);

                // A rebuild for the tiny manager replaces the icons with hidden ones; the reached area stays marked.
                adaptor.OnInitTinyManager();
                Assert.True(AppFixture.RunUntil(() => module.taskButtonObjs.Count == 2, 10));
                Assert.True(icon == null);
                Assert.All(module.taskButtonObjs, i => Assert.False(i.activeSelf));
                Assert.Same(Icon(module, 7), module.taskAreaIcon);
                Object.Destroy(module.minimap.gameObject);
            });
            ResetTinyMap(module);
        }

        [Fact]
        public void NavigationToATaskWithoutIconMarksNone()
        {
            TinyMap(out var module);
            module.ShowNavigatingTask();
            Baidu.Meta.MCK.MetaCore.Utils.Send(TaskMsg.StartNavi.ToString(), new TaskData { id = 99 });
            Assert.False(module.NavigatingTaskShown);
            Assert.Null(module.navigatingTaskIcon);
            ResetTinyMap(module);
        }

        [Fact]
        public void ATaskIconClickOpensItsDetail_NotWhileTheNavigationPageIsOpen()
        {
            var adaptor = TinyMap(out var module);
            CustomAdaptorsKit.WithTasks(() =>
            {
                adaptor.OnInitMapObjs();
                Assert.True(AppFixture.RunUntil(() => module.taskButtonObjs.Count == 2, 10));
                Button button = Icon(module, 8).transform.Find("TinyNameBtn").GetComponent<Button>();

                BaiduMapNavigationPage.Instance = new GameObject("navigation").AddComponent<BaiduMapNavigationPage>();
                button.onClick.Invoke();
                EngineLoop.RunFrames(3);
                Assert.Null(AppFixture.Window("UI/Task/Map_TaskDetail.prefab"));
                Object.Destroy(BaiduMapNavigationPage.Instance.gameObject);
                BaiduMapNavigationPage.Instance = null;

                button.onClick.Invoke();
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/Task/Map_TaskDetail.prefab") != null, 10));
                GameObject detail = AppFixture.Window("UI/Task/Map_TaskDetail.prefab");
                Assert.Equal(8UL, detail.GetComponent<TaskDetail>().Task.id);
                Assert.Same(Icon(module, 8), module.selectedTaskIcon);
                Baidu.Meta.MCK.UI.UIManager.Instance.Close(detail);
            });
            ResetTinyMap(module);
        }

        [Fact]
        public void APoiOfTheTaskDetailOpensIt_OtherPoisAreLeftToTheApp()
        {
            var adaptor = TinyMap(out var module);
            CustomAdaptorsKit.WithTasks(() =>
            {
                module.spaceId = 55;
                var other = new Message { Data = new Dictionary<int, string> { [0] = "7", [1] = "vr/UI/Other.prefab" } };
                Assert.False(adaptor.OnOpenPOI(other));
                var poi = new Message { Data = new Dictionary<int, string> { [0] = "7", [1] = "vr/UI/Task/Map_TaskDetail.prefab" } };
                Assert.True(adaptor.OnOpenPOI(poi));
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window("vr/UI/Task/Map_TaskDetail.prefab") != null, 10));
                GameObject detail = AppFixture.Window("vr/UI/Task/Map_TaskDetail.prefab");
                Assert.Equal(7UL, detail.GetComponent<TaskDetail>().Task.id);
                Assert.Equal((55UL, 7UL), (SpaceMap.currentSpaceId, SpaceMap.selectedAreaId));
                Baidu.Meta.MCK.UI.UIManager.Instance.Close(detail);
                module.spaceId = 0;
            });
            ResetTinyMap(module);
        }

        [Fact]
        public void SharingIsOnWhileTheMapIsLoaded_AndMapClicksCountOnlyThen()
        {
            var adaptor = TinyMap(out var module);
            adaptor.OnLoaded();
            Assert.True(adaptor.CheckClickMap());
            adaptor.OnEndMapMode();
            Assert.False(adaptor.CheckClickMap());
            Baidu.Meta.MCK.MetaCore.ComMain.IsVR = true;
            adaptor.OnLoaded();
            Assert.False(adaptor.CheckClickMap());
            Baidu.Meta.MCK.MetaCore.ComMain.IsVR = false;
            ShareManager.Inst.EnableMapShare(true);
            ResetTinyMap(module);
        }

        [Fact]
        public void TheModulesHttpGoesOutThroughTheNativeSide_AndItsMessageComesBack()
        {
            var adaptor = TinyMap(out var module);
            (int, string)? reply = null;
            app.Server.Reply = (path, body) => path == "/tinymap" ? (200, "map " + body) : (200, "{\"code\":0,\"data\":{}}");
            adaptor.Http(app.Server.Url + "/tinymap", "POST", "{\"a\":1}", (code, message) => reply = (code, message));
            Assert.True(AppFixture.RunUntil(() => reply != null, 300));
            app.Server.Reply = (path, body) => (200, "{\"code\":0,\"data\":{}}");
            Assert.Equal((0, "map {\"a\":1}"), reply);
            Assert.Equal("POST", app.Server.Last("/tinymap").Method);
            ResetTinyMap(module);
        }

        [Fact]
        public void SharesRestoreTheMapOrMainUiWhenTheSharePanelCloses()
        {
            var adaptor = TinyMap(out var module);
            var share = ShareManager.Inst;
            module.tinyMapPanel = new GameObject("panel");
            var panel = module.tinyMapPanel.AddComponent<TinyMapPanel>();
            module.clickedTarget = new GameObject("clicked");
            module.clickedTarget.transform.position = new Vector3(1, 2, 3);

            adaptor.OnShareMapLocation(new Vector3(4, 5, 6), 9);
            adaptor.OnShareMapLocation(Vector3.zero, 0, new GameObject("pic").AddComponent<Image>(), "party");
            adaptor.OnShareClickedMapPosition();
            Assert.Equal(new[] { "position (4.00, 5.00, 6.00) 9", "activity party (0.00, 0.00, 0.00) 0", "position (1.00, 2.00, 3.00) 0" }, share.Shared.Skip(share.Shared.Count - 3));
            share.onCloseSharePanel();
            Assert.True(panel.ButtonsShown);

            var mainUI = Baidu.Meta.MCK.MainUI.MainUI.Instance;
            adaptor.OnShareThirdView();
            Assert.False(mainUI.MainUIShown || mainUI.MiniMapShown);
            Assert.StartsWith("position ", share.Shared.Last());
            share.onCloseSharePanel();
            Assert.True(mainUI.MainUIShown && mainUI.MiniMapShown);
            share.onCloseSharePanel = null;
            Object.Destroy(module.tinyMapPanel);
            Object.Destroy(module.clickedTarget);
            module.tinyMapPanel = module.clickedTarget = null;
            ResetTinyMap(module);
        }

        // ---- A hotfix taxi hands itself over to the app's taxi controller ----

        [Fact]
        public void TheHostedHotfixTaxiSwapsInTheAppsTaxiController_WithCopiesOfItsData()
        {
            var host = Layer.Host("Hotfix.Standard.Taxi.TaxiController");
            var meta = host.Go.GetComponent<Baidu.Meta.MCK.NavMap.Taxi.TaxiController>();
            Assert.NotNull(meta);
            Assert.True(host.Go.activeSelf);
            Assert.Equal(host.Unity.ExtralDatas.Select(p => p.parama), meta.ExtralDatas.Select(p => p.parama));
            Assert.Equal(host.Unity.OtherData, meta.OtherData);
            Object.Destroy(host.Go);
        }

        // ---- The loading screen ----

        private static LoadingServiceAdaptor Loading => CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.Loading.Adaptor.ILoadingServiceAdaptor, LoadingServiceAdaptor>();

        private static Baidu.Meta.MCK.Loading.UI.LoadingPanel NewLoadingPanel()
        {
            var panel = new GameObject("loading").AddComponent<Baidu.Meta.MCK.Loading.UI.LoadingPanel>();
            panel.destination = new GameObject("destination").AddComponent<Text>();
            panel.destination.text = "kept";
            return panel;
        }

        [Fact]
        public void LoadingMutesEffectsStopsShortcutsAndNamesTheMeeting_ClosingPutsThemBack()
        {
            var panel = NewLoadingPanel();
            CustomAdaptorsKit.WithShortcuts(() => CustomAdaptorsKit.WithEntrances(2, () =>
            {
                Loading.OnOpenLoadingPanel(panel);
                Assert.Equal("second", panel.destination.text);
                Assert.False(ShortcutKeysManager.IsWorking);
                Assert.True(CustomAdaptorsKit.Audio.IgnoreLoadEnd);
                Assert.Equal(0f, CustomAdaptorsKit.Audio.VolumeEffect);

                Loading.OnCloseLoadingPanel();
                Assert.True(ShortcutKeysManager.IsWorking);
                Assert.False(CustomAdaptorsKit.Audio.IgnoreLoadEnd);
                Assert.Equal(CustomAdaptorsKit.Audio.DefaultVolumeEffect, CustomAdaptorsKit.Audio.VolumeEffect);
            }));
            Object.Destroy(panel.gameObject);
        }

        [Theory]
        [InlineData(1, LoggerUtils.RuntimePlatform.Win, "first")]
        [InlineData(0, LoggerUtils.RuntimePlatform.Win, null)]
        [InlineData(3, LoggerUtils.RuntimePlatform.Win, null)]
        [InlineData(1, LoggerUtils.RuntimePlatform.VR, null)]
        public void TheLabelIsRefreshedOnlyForAMeetingOfTheList_OffVr(int meetId, int platform, string label)
        {
            var panel = NewLoadingPanel();
            bool refreshed = false;
            CustomAdaptorsKit.OnPlatform(platform, () => CustomAdaptorsKit.WithEntrances(meetId, () => refreshed = Loading.CheckRefreshLoadingPanel(panel)));
            Assert.Equal(label != null, refreshed);
            Assert.Equal(label ?? "kept", panel.destination.text);
            Object.Destroy(panel.gameObject);
        }

        [Fact]
        public void ConfigsComeFromTheLayersMainConfig()
        {
            Assert.Same(Hotfix.Standard.Zion.Instance.MainConfig.GetConfig<Baidu.Meta.MCK.Config.Define.RandomNameData>(),
                Loading.GetConfig<Baidu.Meta.MCK.Config.Define.RandomNameData>());
        }

        [Theory]
        [InlineData(false, Hotfix.Standard.LoadingType.QUADRATIC, false, false, false)]
        [InlineData(true, Hotfix.Standard.LoadingType.QUADRATIC, false, false, false)]
        [InlineData(true, Hotfix.Standard.LoadingType.Normal, true, true, true)]
        public void LerpAndAutoCloseBansFollowTheSpaceConfig(bool config, Hotfix.Standard.LoadingType type, bool manualClose, bool banLerp, bool banAutoClose)
        {
            var saved = Hotfix.Standard.CheckSpaceConfig.curInfo;
            Hotfix.Standard.CheckSpaceConfig.curInfo = config ? new Hotfix.Standard.SpaceConfig() : null;
            if (config)
            {
                Hotfix.Standard.CheckSpaceConfig.curInfo.loading.loadingType = type;
                Hotfix.Standard.CheckSpaceConfig.curInfo.loading.manualClose = manualClose;
            }
            var result = (Loading.BanLerp, Loading.BanAutoClose);
            Hotfix.Standard.CheckSpaceConfig.curInfo = saved;
            Assert.Equal((banLerp, banAutoClose), result);
        }

        // ---- The settings window ----

        private static SettingsServiceAdaptor Settings => CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.Settings.Adaptor.ISettingsServiceAdaptor, SettingsServiceAdaptor>();

        [Fact]
        public void TheRoleNameIsTheFirstRoles_AndCanBeRenamed()
        {
            CustomAdaptorsKit.WithRoles("ann", () =>
            {
                Assert.Equal(("ann", 1), (Settings.RoleName, Settings.RoleCnt));
                Settings.RoleName = "bob";
                Assert.Equal("bob", DllMain.roles[0].name);
            });
            CustomAdaptorsKit.WithRoles(null, () => Assert.Equal(0, Settings.RoleCnt));
        }

        [Fact]
        public void SettingSubWindowsAreTrackedAsTheSettingShortcut_UntilClosedOrDestroyed()
        {
            var window = new GameObject("sub");
            var loaded = new Action<GameObject>[] { Settings.OnExitLoginLoadComplete, Settings.OnCancelAccountLoadComplete, Settings.OnAboutUsLoadComplete, Settings.OnKeyboardTipsLoadComplete, Settings.OnExitApplicationLoadComplete };
            CustomAdaptorsKit.WithShortcuts(() =>
            {
                foreach (var load in loaded)
                {
                    load(window);
                    Assert.Equal(ShortcutKeysManager.KeyType.Setting, CustomAdaptorsKit.CurrentKey());
                    Settings.OnSettingEvent_Close();
                    Assert.Equal(ShortcutKeysManager.KeyType.None, CustomAdaptorsKit.CurrentKey());
                }
                Settings.OnExitLoginLoadComplete(window);
                Settings.OnDestroySettingWindow();
                Assert.Equal(ShortcutKeysManager.KeyType.None, CustomAdaptorsKit.CurrentKey());
            });
            int heard = 0;
            MessageHandler hide = m => heard++;
            Settings.AddHidePanelListener(hide);
            MessageDispatcher.SendMessage(ShortcutKeysManager.KEY_SETTING);
            Settings.RemoveHidePanelListener(hide);
            MessageDispatcher.SendMessage(ShortcutKeysManager.KEY_SETTING);
            Assert.Equal(1, heard);
            Object.Destroy(window);
        }

        [Theory]
        [InlineData(5UL, 5UL, false)]
        [InlineData(6UL, 5UL, true)]
        public void TheEffectButtonIsOffInTheBigWorldOnly(ulong space, ulong bigWorld, bool enabled)
        {
            var data = GlobalData.Instance;
            ulong savedSpace = data.CurSpace.id, savedBig = data.CurWorld.bigWorldSpaceId;
            data.CurSpace.id = space;
            data.CurWorld.bigWorldSpaceId = bigWorld;
            bool result = Settings.EnableEffectButton;
            data.CurSpace.id = savedSpace;
            data.CurWorld.bigWorldSpaceId = savedBig;
            Assert.Equal(enabled, result);
        }

        [Fact]
        public void TheDownloadPanelOpensFromSettingsAndFromTheMainUi()
        {
            const string path = "UI/ZoneDownload/ZoneDownloadPanel.prefab";
            Settings.OpenDownloadPanel();
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window(path) != null, 10));
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window(path));
            var mainUI = CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor, MainUIServiceAdaptor>();
            mainUI.OpenDownloadPanel();
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window(path) != null, 10));
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window(path));
            Assert.False(mainUI.IsDownloading);
            Assert.Equal(0, mainUI.GetNewCount);
        }

        [Fact]
        public void ConfirmingExitMutesBackgroundAndEffects_OpeningSettingsOpensTheVoiceCheck()
        {
            Settings.OnExitLoginComfirm();
            Assert.Equal((0f, 0f), (CustomAdaptorsKit.Audio.VolumeBG, CustomAdaptorsKit.Audio.VolumeEffect));
            CustomAdaptorsKit.Audio.SetVolumeBack();
            Settings.OnSettingEvent_Awake();
            Assert.True(Baidu.VR.Singleton2<VoiceCheck>.Instance.WindowOpened);
        }

        [Theory]
        [InlineData(true, false, false, false, "OnVehicleTips")]
        [InlineData(false, false, false, false, "UI/ServiceRetaining.prefab")]
        [InlineData(false, true, false, true, null)]
        [InlineData(false, false, true, true, null)]
        public void AvatarRedoIsRefusedOnAVehicleOrOutsideThePersonalSpace(bool onVehicle, bool personal, bool metaStack, bool allowed, string shown)
        {
            var data = GlobalData.Instance;
            var saved = (data.Me.IsOnVehicle, data.CurSpace.isPersonal, data.MetaStack);
            int tips = Baidu.Meta.MCK.UI.Utils.Shown.Count;
            data.Me.IsOnVehicle = onVehicle;
            data.CurSpace.isPersonal = personal;
            data.MetaStack = metaStack;
            bool result = Settings.CanRedoAvatar;
            (data.Me.IsOnVehicle, data.CurSpace.isPersonal, data.MetaStack) = saved;
            Assert.Equal(allowed, result);
            if (shown == "OnVehicleTips")
            {
                Assert.Equal(shown, Baidu.Meta.MCK.UI.Utils.Shown.Last());
            }
            else if (shown != null)
            {
                Assert.True(AppFixture.RunUntil(() => AppFixture.Window(shown) != null, 10));
                Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window(shown));
            }
            else
            {
                Assert.Equal(tips, Baidu.Meta.MCK.UI.Utils.Shown.Count);
            }
        }

        [Fact]
        public void RedoOffVrLoadsTheBalcony_ClosesAllUi_ChangesTheRole_RefreshesTheWorld_AndReopensTheMainUi()
        {
            const string balcony = "Assets/MCKComponents/Scenes/Prefabs/Common/Balcony.prefab";
            using var scene = new AccountScene(app);
            var steps = new List<string>();
            Hotfix.Standard.Singleton<Hotfix.DataUpload.DataUploadMngr>.Inst.AvatarParam.IsFirstCreate = true;
            var open = new GameObject("open");
            Baidu.Meta.MCK.UI.UIManager.Instance.Open(open);
            Baidu.Meta.MCK.MainUI.MainUI.Instance.OpenMainUIPanel();
            CustomAdaptorsKit.KeepingMainUi(() =>
            {
                Settings.RedoCreateRole(() => steps.Add("begin"), go => steps.Add("loaded"), () => steps.Add("end"));
                Assert.Equal(new[] { "begin", "end" }, steps);
                Assert.False(Hotfix.Standard.Singleton<Hotfix.DataUpload.DataUploadMngr>.Inst.AvatarParam.IsFirstCreate);
                Assert.True(AppFixture.RunUntil(() => !open.activeSelf, 10));
                Assert.False(Baidu.Meta.MCK.MainUI.MainUI.Instance.PanelOpen);
                GameObject made = Object.FindObjectsOfType<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().Single(h => h.DllClass?.GetType().FullName == "Hotfix.Standard.Balcony").gameObject;
                scene.Call("GetWorldSpaceList").Reply(NetworkErrorCode.OK, "{\"id\":7,\"spaces\":[{\"id\":100}]}");
                Assert.True(AppFixture.RunUntil(() => Baidu.Meta.MCK.MainUI.MainUI.Instance.PanelOpen, 3));
                Assert.Contains("ChangeRole " + balcony, scene.NewAvatarCalls);
                Assert.True(made == null);
                Assert.Equal(0, scene.NewLoginCalls);
            });
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(open);
            Object.Destroy(open);
        }

        [Fact]
        public void RedoOnPlatformOneWaitsForTheNameWindow()
        {
            var steps = new List<string>();
            CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () =>
                Settings.RedoCreateRole(() => steps.Add("begin"), go => steps.Add("loaded " + go.name), () => steps.Add("end")));
            Assert.Equal(new[] { "begin" }, steps);
            Assert.True(AppFixture.RunUntil(() => steps.Count == 3, 10));
            Assert.Equal(new[] { "begin", "loaded CreateName", "end" }, steps);
        }

        // ---- The main UI ----

        private static MainUIServiceAdaptor MainUI => CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.MainUI.Adaptor.IMainUIServiceAdaptor, MainUIServiceAdaptor>();

        [Fact]
        public void XiaoduStartsAndStopsListening_AndTheVoiceWindowOpens()
        {
            var voice = Baidu.VR.Singleton2<VoiceCheck>.Instance;
            MainUI.StartXiaodu();
            Assert.True(MainUI.IsVoiceListening);
            MainUI.CloseXiaoDu();
            Assert.False(MainUI.IsVoiceListening);
            MainUI.OpenVoiceWindow();
            Assert.True(voice.WindowOpened);
        }

        [Fact]
        public void MainUiLookupsReadTheRolesSpaceMeetingFlagClothesAndGesture()
        {
            CustomAdaptorsKit.WithRoles("ann", () => Assert.Equal((true, "ann"), (MainUI.IsGetRoleInfo, MainUI.Role0Name)));
            CustomAdaptorsKit.WithRoles(null, () => Assert.False(MainUI.IsGetRoleInfo));
            bool personal = GlobalData.Instance.CurSpace.isPersonal;
            GlobalData.Instance.CurSpace.isPersonal = true;
            Assert.True(MainUI.IsInPersonSpace);
            GlobalData.Instance.CurSpace.isPersonal = personal;
            Assert.True(MainUI.IsVRAvatarUIStateDefault);
            MainUI.IsCloseMeetingPanel = true;
            Assert.True(DllMain.iSCloseMeetingPanel);
            MainUI.IsCloseMeetingPanel = false;

            var clothes = Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.AvatarLogic.ClothingPropsManager>.Inst.datas;
            clothes.Add(new Baidu.Meta.MCK.AvatarLogic.ClothingPropData());
            Assert.False(MainUI.IsClothingPropsRedNew);
            clothes.Add(new Baidu.Meta.MCK.AvatarLogic.ClothingPropData { IsNew = true });
            Assert.True(MainUI.IsClothingPropsRedNew);
            clothes.RemoveRange(clothes.Count - 2, 2);

            Assert.True(MainUI.SCGestureIsSelectedObj(new Message { Data = new Baidu.VR.Zion.Global.Message.Args1 { arg1 = true } }));
            Assert.False(MainUI.SCGestureIsSelectedObj(new Message()));
        }

        [Theory]
        [InlineData(LoggerUtils.RuntimePlatform.Win, 1, true)]
        [InlineData(LoggerUtils.RuntimePlatform.Win, 0, false)]
        [InlineData(LoggerUtils.RuntimePlatform.VR, 1, false)]
        public void TheOneTapMeetingButtonShowsOffVrForAnOpenFirstEntrance(int platform, int state, bool shown)
        {
            var button = new GameObject("toMeeting");
            button.SetActive(false);
            CustomAdaptorsKit.OnPlatform(platform, () => CustomAdaptorsKit.WithEntrances(0, () =>
            {
                GlobalData.Instance.EntranceList[0].state = state;
                MainUI.ShowToMeetingBtn(button.transform);
            }));
            Assert.Equal(shown, button.activeSelf);
            Object.Destroy(button);
        }

        [Theory]
        [InlineData(true, 200)]
        [InlineData(false, 0)]
        [InlineData(false, 404)]
        public void TheEntranceButtonShowsWithItsTitleOnceItsIconDownloads_StaysHiddenWhenItCannot(bool reachable, int status)
        {
            var button = Object.Instantiate(Resources.Load<GameObject>("ToMeeting"));
            bool? succeeded = null;
            string icon = status != 0 ? app.Server.Url + "/entrance/icon.png" : "http://127.0.0.1:1/icon.png";
            var reply = app.Server.Reply;
            app.Server.Reply = (path, body) => path == "/entrance/icon.png" ? (status, "") : reply(path, body);
            CustomAdaptorsKit.WithEntrances(0, () =>
            {
                MainUI.LoadEntrance(button.transform, ok => succeeded = ok);
                Assert.False(button.activeSelf);
                Assert.True(AppFixture.RunUntil(() => succeeded != null, 300));
            }, icon);
            app.Server.Reply = reply;
            Assert.Equal(reachable, succeeded);
            Assert.Equal(reachable, button.activeSelf);
            if (reachable)
            {
                Assert.Equal("GET", app.Server.Last("/entrance/icon.png").Method);
                Assert.NotNull(button.transform.Find("icon").GetComponent<Image>().sprite);
                Assert.Equal("first", button.transform.Find("Mask").GetComponentInChildren<Text>().text);
            }
            Object.Destroy(button);
        }

        [Fact]
        public void ClothingIntroAndCollectionPanelsOpen()
        {
            var clothing = Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.AvatarLogic.ClothingPropsManager>.Inst.Calls;
            MainUI.OpenClothingPropPanel();
            MainUI.OpenVitualIntroducePanel(null);
            Assert.Equal(new[] { "OpenClothingPropPanel True", "OpenVitualIntroducePanel" }, clothing.Skip(clothing.Count - 2));
            MainUI.OpenCollectionPanel();
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/Collection/CollectionPanel.prefab") != null, 10));
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window("UI/Collection/CollectionPanel.prefab"));
        }

        [Fact]
        public void TheAvatarPipelineSwitchesBehindTheWaitingWindowAndBack()
        {
            var pipelines = Hotfix.Standard.Singleton<Hotfix.Standard.AvatarPiplineMngr>.Inst;
            var saved = (UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline, pipelines.LastScenePipline);
            MainUI.SaveLastPipline();
            MainUI.ChangePipline(true);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/FullScreenWaiting/FullScreenWaiting.prefab") != null, 10));
            Assert.Same(pipelines.AvatarPipline, UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline);
            bool back = false;
            CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.Avatar.Create.Adaptor.IAvatarCreateServiceAdaptor, AvatarCreateServiceAdaptor>().ChangePipline(false, () => back = true);
            Assert.True(AppFixture.RunUntil(() => back, 10));
            Assert.Same(saved.defaultRenderPipeline, UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/FullScreenWaiting/FullScreenWaiting.prefab") == null, 200));
            pipelines.LastScenePipline = saved.LastScenePipline;

            MainUI.SetAvatarParamIsFirstCreate(true);
            Assert.True(Hotfix.Standard.Singleton<Hotfix.DataUpload.DataUploadMngr>.Inst.AvatarParam.IsFirstCreate);
        }

        [Fact]
        public void TheMeetingButtonAsksFirst_ThenGoesToHallOne_OrGoesStraightWhenOpen()
        {
            var meetings = Baidu.Meta.MCK.MainUI.Meeting.MeetingManager.Inst.Requested;
            CustomAdaptorsKit.WithEntrances(0, () =>
            {
                int before = meetings.Count;
                var open = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.ToList();
                MainUI.GotoConferenceHaTwoPanel();
                GameObject ask = null;
                Assert.True(AppFixture.RunUntil(() => (ask = AppFixture.Window("UI/ServiceRetaining.prefab")) != null && !open.Contains(ask), 10));
                ask.GetComponent<Baidu.Meta.MCK.UI.CommonRemindWindow>().confirmBtn.onClick.Invoke();
                Assert.Equal(new[] { 1 }, meetings.Skip(before));
                MainUI.GotoConferenceHaNoPanel(1);
                Assert.Equal(new[] { 1, 1 }, meetings.Skip(before));
                GlobalData.Instance.EntranceList[0].tips = "closed now";
                MainUI.GotoConferenceHaNoPanel(0);
                Assert.Equal(2, meetings.Count - before);
                Assert.Equal("closed now", Baidu.Meta.MCK.UI.Utils.Shown.Last());
            });
        }

        [Fact]
        public void MicAndPersonalCentreReportsAreUploaded()
        {
            MainUI.ReportMic("on");
            Assert.Equal(("mic", "on"), ((string)CustomAdaptorsKit.LastUpload()["event"], (string)CustomAdaptorsKit.LastUpload()["value"]));
            MainUI.ReportPersonalCenter("open");
            Assert.Equal(("personal_center", "open"), ((string)CustomAdaptorsKit.LastUpload()["event"], (string)CustomAdaptorsKit.LastUpload()["value"]));
        }

        [Fact]
        public void ResettingAsksTheServerForTheStartAndMovesThePlayerThere()
        {
            var player = Baidu.VR.Player.Instance.trackingOriginTransform;
            Vector3 saved = player.position;
            Quaternion savedRotation = player.rotation;
            var sent = NetworkManager.Instance.Sent;
            int before = sent.Count;
            MainUI.ResetScene();
            var call = sent.Skip(before).Single(c => c.Name == "SendInteractionRequest");
            Assert.Equal("#get_space_start_pos", call.Args[1]);
            call.Reply(NetworkErrorCode.Success, "{\"x\":1,\"y\":2,\"z\":3,\"dx\":0,\"dy\":90,\"dz\":0}");
            Assert.Equal(new Vector3(1, 2, 3), player.position);
            player.position = saved;
            player.rotation = savedRotation;
        }

        [Fact]
        public void PersonalSpaceInfoAndViolationNoticeWindowsOpen_TheNoticeReplacesTheOldAndClosesItself()
        {
            var me = GlobalData.Instance.Me;
            var avatar = me.Avatar;
            me.Avatar = new GameObject("me").AddComponent<NetworkAvatar>();
            MainUI.ShowPersonalSpaceInfoWindow();
            bool shown = AppFixture.RunUntil(() => AppFixture.Window("UI/PersonalSpaceInfoWindow.prefab") != null, 10);
            Object.Destroy(me.Avatar.gameObject);
            me.Avatar = avatar;
            Assert.True(shown);
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window("UI/PersonalSpaceInfoWindow.prefab"));

            var old = new GameObject("oldNotice");
            Baidu.Meta.MCK.UI.UIManager.Instance.Open(old);
            MainUI.ShowViolationNoticeWindow(old);
            Assert.False(Baidu.Meta.MCK.UI.UIManager.Instance.Opened.Contains(old));
            GameObject notice = null;
            Assert.True(AppFixture.RunUntil(() => (notice = AppFixture.Window("UI/ViolationNoticeWindow.prefab")) != null, 10));
            var window = notice.GetComponent<ViolationNoticeWindow>();
            window.closeNotice();
            EngineLoop.RunFrame();
            Assert.True(notice == null);
        }

        [Theory]
        [InlineData("settings")]
        [InlineData("mainUI")]
        [InlineData("avatarCreate")]
        public void HeadIconsAreAskedOfTheServerByUser_ThenLoaded(string from)
        {
            var image = new GameObject("head").AddComponent<RawImage>();
            var before = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/avatar/query", StringComparison.Ordinal) ? (200, "{\"code\":0,\"data\":{\"avatar\":\"http://127.0.0.1/head.png\"}}") : before(path, body);
            if (from == "settings") Settings.GetAvartarHeadIcon(image, "u-" + from);
            else if (from == "mainUI") MainUI.GetAvartarHeadIcon(image, "u-" + from);
            else CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.Avatar.Create.Adaptor.IAvatarCreateServiceAdaptor, AvatarCreateServiceAdaptor>().GetAvartarHeadIcon(image, "u-" + from);
            bool loaded = AppFixture.RunUntil(() => image.texture != null, 300);
            app.Server.Reply = before;
            Assert.True(loaded);
            Assert.Contains("user_id=u-" + from, app.Server.Last("/avatar/query").Query);
            Object.Destroy(image.gameObject);
        }

        [Fact]
        public void SideBarsTakeTheButtonsAddedToThem_UntilCleared()
        {
            var bars = Hotfix.Standard.Singleton<UserDefinedBarMngr>.Inst;
            var roots = Enumerable.Range(0, 6).Select(i => new GameObject("bar" + i)).ToArray();
            var button = new GameObject("custom");
            MainUI.UserDefinedBarMngr_Init(roots[0], roots[1], roots[2], roots[3], roots[4], roots[5]);
            bars.AddObj(new UserDefinedBtnData { type = UserDefinedUI.UserDefinedUI_RightTop, index = 0, obj = button });
            Assert.Same(roots[3].transform, button.transform.parent);
            MainUI.UserDefinedBarMngr_Clear();
            EngineLoop.RunFrame();
            Assert.True(button == null);
            Assert.Empty(bars.UserDefinedObjList);
            roots.ToList().ForEach(Object.Destroy);
        }

        [Fact]
        public void ShortcutWindowsByName_EscClosesChat_TheMapKeyClosesTheMap()
        {
            CustomAdaptorsKit.WithShortcuts(() =>
            {
                using var chat = new Heard(ShortcutKeysManager.KEY_CHAT);
                MainUI.ShowShortKeyWindow("Chat");
                Assert.Equal(ShortcutKeysManager.KeyType.Chat, CustomAdaptorsKit.CurrentKey());
                MainUI.ShortKeyOnEscTriggered();
                Assert.Single(chat.Messages);
                MainUI.ShortKeyHideWindow("Chat");
                Assert.Equal(ShortcutKeysManager.KeyType.None, CustomAdaptorsKit.CurrentKey());

                using var hide = new Heard(ShortcutKeysManager.KEY_MAP_HIDE);
                MainUI.ShowShortKeyWindow("Map");
                MainUI.ShortKeySwitchOnOff("Map");
                Assert.Single(hide.Messages);
                Assert.Equal(ShortcutKeysManager.KeyType.None, CustomAdaptorsKit.CurrentKey());
            });
        }

        [Fact]
        public void TheStoreIsOpenedByTheNativeSide()
        {
            using var rpc = new Heard("Rpc");
            MainUI.OpenXirangStore();
            EngineLoop.RunFrames(8);
            Assert.Contains(rpc.Messages, m => ((string)m.Data).Contains("\"type\":\"OpenXirangStore\""));
        }

        [Fact]
        public void TheFriendCallbackIsSetOnceTheFriendComponentAppearsAbove()
        {
            var tf = new GameObject("tf").transform;
            var parent = new GameObject("parent").transform;
            tf.SetParent(parent, false);
            float? height = null;
            Baidu.VR.SingletonDontDestroy<Baidu.APPFramework.Utility.App>.Instance.StartCoroutine(MainUI.TrySetCallBack(tf, h => height = h));
            EngineLoop.RunFrames(3);
            var friend = Layer.Host("Hotfix.Standard.FriendMutualComponent");
            parent.SetParent(friend.Go.transform, false);
            var component = (Hotfix.Standard.FriendMutualComponent)friend.Unity.DllClass;
            Assert.True(AppFixture.RunUntil(() => component.VRCallBack != null, 10));
            component.VRCallBack(1.5f);
            Assert.Equal(1.5f, height);
            Object.Destroy(friend.Go);
        }

        [Fact]
        public void TheShowAvatarPanelTakesBackItsModelRoots_AndOnOpenShowsThePlayersStandardAvatar()
        {
            var panel = Layer.Host("Hotfix.Standard.UI.IntegratedPanels.IntegratedPanel_ShowAvatar");
            var showAvatar = (Hotfix.Standard.UI.IntegratedPanels.IntegratedPanel_ShowAvatar)panel.Unity.DllClass;
            showAvatar.standardModelRoot = new GameObject("standard").transform;
            showAvatar.specialModelRoot = new GameObject("special").transform;
            MainUI.ShowAvatarResetParent(panel.Go);
            Assert.Same(panel.Go.transform, showAvatar.standardModelRoot.parent);
            Assert.Same(panel.Go.transform, showAvatar.specialModelRoot.parent);

            var me = GlobalData.Instance.Me;
            var saved = (me.AvatarStaticId, me.transfiguration);
            me.AvatarStaticId = 12;
            me.transfiguration = "{\"avatar_id\":100001}";
            MainUI.ShowAvatarOnPanelOpen(panel.Go);
            (me.AvatarStaticId, me.transfiguration) = saved;
            Assert.Equal((12, 100001), (showAvatar.showAvatar_AvatarId_Standard, showAvatar.showAvatar_AvatarId_Special));
            Assert.True(AppFixture.RunUntil(() => showAvatar.standardModelRoot.gameObject.activeSelf, 20));
            Assert.False(showAvatar.specialModelRoot.gameObject.activeSelf);
            Object.Destroy(panel.Go);
        }

        // ---- Avatar creation ----

        private static AvatarCreateServiceAdaptor AvatarCreate => CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.Avatar.Create.Adaptor.IAvatarCreateServiceAdaptor, AvatarCreateServiceAdaptor>();
        private static AvatarCustomizationLogicAdaptor Customization => CustomAdaptorsKit.Adaptor<Baidu.Meta.MCK.AvatarCustomizationLogic.Adaptor.IAvatarCustomizationLogicAdaptor, AvatarCustomizationLogicAdaptor>();
        private static Hotfix.DataUpload.AvatarCreateUploadParam AvatarParam => Hotfix.Standard.Singleton<Hotfix.DataUpload.DataUploadMngr>.Inst.AvatarParam;

        [Fact]
        public void RoleCountAndFirstRoleName_NoRolesCountAsNone()
        {
            CustomAdaptorsKit.WithRoles("ann", () =>
            {
                Assert.Equal((1, "ann", 1, "ann"), (AvatarCreate.RoleCnt, AvatarCreate.RoleName, Customization.RoleCnt, Customization.RoleName));
                AvatarCreate.RoleName = "bob";
                Assert.Equal("bob", Customization.RoleName);
                Customization.RoleName = "cat";
                Assert.Equal("cat", DllMain.roles[0].name);
            });
            CustomAdaptorsKit.WithRoles(null, () =>
            {
                Assert.Equal((0, 0, ""), (AvatarCreate.RoleCnt, Customization.RoleCnt, Customization.RoleName));
                DllMain.roles = new Baidu.Meta.MCK.MetaCore.Message.Role[0];
                AvatarCreate.RoleName = "ignored";
                Assert.Equal("", AvatarCreate.RoleName);
            });
        }

        [Fact]
        public void CreationHidesTheLogoWithoutRolesAndSwitchesPipeline_BackingOutOrNamingReopensTheMainUi()
        {
            var pipelines = Hotfix.Standard.Singleton<Hotfix.Standard.AvatarPiplineMngr>.Inst;
            var saved = (UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline, pipelines.LastScenePipline);
            var mainUI = Baidu.Meta.MCK.MainUI.MainUI.Instance;
            Transform logo = GameObject.Find("Canvas").transform.Find("Logo");
            bool panelOpen = mainUI.PanelOpen;
            pipelines.SaveLastPipline();
            CustomAdaptorsKit.WithRoles(null, () => AvatarCreate.CreatePlayerAvatar_Refresh());
            Assert.False(logo.gameObject.activeSelf);
            Assert.True(AppFixture.RunUntil(() => UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline == pipelines.AvatarPipline, 10));

            mainUI.CloseMainUIPanel();
            AvatarCreate.CreatePlayerAvatar_OnBack();
            Assert.True(mainUI.PanelOpen);
            Assert.True(AppFixture.RunUntil(() => UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline == saved.defaultRenderPipeline, 10));
            mainUI.CloseMainUIPanel();
            AvatarCreate.OnCreateNameComplete(null);
            Assert.True(mainUI.PanelOpen);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/FullScreenWaiting/FullScreenWaiting.prefab") == null, 200));
            pipelines.LastScenePipline = saved.LastScenePipline;
            logo.gameObject.SetActive(true);
            if (!panelOpen) mainUI.CloseMainUIPanel();
        }

        [Theory]
        [InlineData(true, "1")]
        [InlineData(false, "2")]
        public void TheGenderStepReportsWhetherThisIsTheFirstCreation(bool first, string reported)
        {
            AvatarParam.CreateType = Hotfix.DataUpload.AvatarCreateType.TYPE_PTA;
            AvatarCreate.OnCreateNameLoadComplete(first);
            AvatarCreate.AvatarChooseGender_Start();
            Assert.Equal(Hotfix.DataUpload.AvatarCreateType.TYPE_NORMAL, AvatarParam.CreateType);
            var table = CustomAdaptorsKit.LastUpload();
            Assert.Equal(("avatar", "1", reported), ((string)table["event"], (string)table["1001"], (string)table["1004"]));
        }

        [Fact]
        public void LoadedEditPanelsAreWiredToTheirAvatarAndPanels()
        {
            var panel = new GameObject("edit").AddComponent<WelcomeScene.CustomizationAvatarPanel>();
            var back = new GameObject("back");
            var balcony = new GameObject("balcony");
            var avatar = new GameObject("avatar").AddComponent<WelcomeScene.CreatePlayerAvatar>();
            AvatarCreate.OnCustomizationAvatarPanelLoaded(panel.gameObject, avatar, back, balcony);
            Assert.Same(back, panel.backpanel);
            Assert.Same(balcony, panel.balcony);

            var select = new GameObject("select").AddComponent<WelcomeScene.CustomizationAvatarSelectModelPanel>();
            var returnTo = new GameObject("return");
            AvatarCreate.CustomizationAvatarSelectModelPanel_OpenNextPanelLoaded(panel.gameObject, select, returnTo, balcony, 4);
            Assert.Equal((select, returnTo, balcony), (panel.customizationAvatarSelectModelPanel, panel.returnPanelObj, panel.backpanel));
            new[] { panel.gameObject, back, balcony, avatar.gameObject, select.gameObject, returnTo }.ToList().ForEach(Object.Destroy);
        }

        [Fact]
        public void RoleLoopsRestartTheLoginTimer_RoleEndsReportTheWorldEntryFromIt()
        {
            long saved = DllMain.beginLoginTimeStamp;
            AvatarCreate.CreateRole_Loop();
            Assert.Equal(DllMain.GetCurrentTime(), DllMain.beginLoginTimeStamp);
            AvatarCreate.CreateRoleEnd();
            var table = CustomAdaptorsKit.LastUpload();
            Assert.Equal(("1", "1"), ((string)table["007001"], (string)table["007002"]));
            Assert.True(table.ContainsKey("duration"));
            DllMain.beginLoginTimeStamp = 0;
            AvatarCreate.ChangeRole_Loop();
            Assert.Equal(DllMain.GetCurrentTime(), DllMain.beginLoginTimeStamp);
            AvatarCreate.ChangeRoleEnd();
            Assert.Equal("1", CustomAdaptorsKit.LastUpload()["007001"]);
            DllMain.beginLoginTimeStamp = saved;
        }

        [Fact]
        public void OnVrTheModelSelectShowsTheBalconyScenery_CreationEndHidesIt()
        {
            XRBehaviourHost host = Layer.Host("Hotfix.Standard.Balcony", "Balcony"); // the balcony of the app's scene on VR
            var balcony = host.Go;
            Transform scenery = host.Slot(1);
            bool shown = scenery.gameObject.activeSelf;
            scenery.gameObject.SetActive(false);
            CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () => AvatarCreate.CustomizationAvatarSelectModelPanel_Start());
            Assert.Same(balcony, Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony);
            Assert.True(scenery.gameObject.activeSelf);
            Customization.OnAvatarCreateEndOnVR();
            Assert.False(scenery.gameObject.activeSelf);
            Assert.Null(Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony);
            scenery.gameObject.SetActive(shown);

            var world = new GameObject("world").AddComponent<Baidu.Meta.MCK.AvatarLogic.SkyBoxController>();
            world.skybox = new GameObject("sky");
            Baidu.Meta.MCK.AvatarLogic.AvatarUtil.BigWorld = world.gameObject;
            Customization.OnAvatarCreateEndOnVR();
            Assert.False(world.skybox.activeSelf);
            Assert.Null(Baidu.Meta.MCK.AvatarLogic.AvatarUtil.BigWorld);
            Object.Destroy(world.gameObject);
            Object.Destroy(world.skybox);
            Object.Destroy(balcony);
        }

        [Fact]
        public void OffVrTheModelSelectTouchesNoScenery()
        {
            AvatarCreate.CustomizationAvatarSelectModelPanel_Start();
            Assert.Null(Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony);
        }

        [Fact]
        public void AvatarConfigsComeFromTheLayersMainConfig()
        {
            var config = Hotfix.Standard.Zion.Instance.MainConfig;
            config.GetConfig<Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarHandlerData>().count = 6;
            Assert.Equal(6, AvatarCreate.AvatarCnt);
            Assert.Same(config.GetConfig<Baidu.Meta.MCK.Config.Define.RandomNameData>(), AvatarCreate.RandomNameData);
            Assert.Same(config, Customization.MainConfig);
            Assert.Same(config.GetConfig<Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarHandlerData>(), Customization.CustomAvatarHandlerData);
            Assert.Same(config.GetConfig<Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarFaceNodeData>(), Customization.FaceNodeData);
            Assert.Same(config.GetConfig<Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarControlData>(), Customization.CustomAvatarCtrlData);
        }

        [Fact]
        public void TheNameCheckGoesToTheGameServer_ItsAnswerComesBack()
        {
            (int, string)? answer = null;
            var sent = NetworkManager.Instance.Sent;
            int before = sent.Count;
            AvatarCreate.CheckUserName("neo", (code, message) => answer = (code, message));
            NetworkCall call = null;
            Assert.True(AppFixture.RunUntil(() => (call = sent.Skip(before).FirstOrDefault(c => c.Name == "CheckUserName")) != null, 20));
            Assert.Equal("neo", call.Args[0]);
            call.Reply(NetworkErrorCode.Success, "free");
            Assert.True(AppFixture.RunUntil(() => answer != null, 5));
            Assert.Equal((0, "free"), answer);
        }

        [Fact]
        public void NameNextDestroysTheEditorAndUploadsTheAvatar_ClosingTheNameScreenShowsTheEditor()
        {
            var panel = new GameObject("editor").AddComponent<WelcomeScene.CustomizationAvatarPanel>();
            panel.gameObject.SetActive(false);
            AvatarCreate.CreateName_OnCloseClick();
            Assert.True(panel.gameObject.activeSelf);

            panel.backpanel = new GameObject("back");
            var back = panel.backpanel;
            AvatarCreate.CraeteName_OnClickNext_OnChangePipeline();
            Assert.True(panel == null && back == null);

            AvatarParam.IsFirstCreate = true;
            AvatarParam.CreateType = Hotfix.DataUpload.AvatarCreateType.TPYE_RANDOM;
            AvatarCreate.CraeteName_OnClickNext_OnCheckUserName();
            var table = CustomAdaptorsKit.LastUpload();
            Assert.Equal(("2", "1", "2"), ((string)table["1001"], (string)table["1004"], (string)table["1005"]));
            AvatarParam.CreateType = Hotfix.DataUpload.AvatarCreateType.TYPE_NORMAL;
        }

        // ---- Avatar customization ----

        [Fact]
        public void TheCloudPhonePhotoCallbackUrlAndRequestGoToTheAppsCloudPhone()
        {
            var phone = Baidu.VR.Singleton<Baidu.Meta.MCK.AvatarLogic.CloudPhoneManager>.Instance;
            int got = 0, requests = phone.Requests;
            Customization.CloudPhoneManagerOnGotImageInfo = () => got++;
            phone.OnGotImageInfo();
            Customization.CloudPhoneManagerImageUrl = "http://127.0.0.1/photo.png";
            Customization.CloudPhoneManagerRequestImageInfo();
            Assert.Equal((1, "http://127.0.0.1/photo.png", requests + 1), (got, phone.imageUrl, phone.Requests));
            Customization.CloudPhoneManagerOnGotImageInfo = null;
        }

        [Theory]
        [InlineData("editorError", "UI/1ButtonPop.prefab", "错误提示")]
        [InlineData("twoButtons", "UI/2ButtonPop.prefab", "name")]
        [InlineData("oneButton", "UI/1ButtonPop.prefab", "name")]
        public void PopUpsOpenTheOneOrTwoButtonWindowWithTheirTexts(string kind, string window, string title)
        {
            int confirmed = 0;
            if (kind == "editorError") Customization.ShowAvatarEditorError("hand", "hand_gen");
            else if (kind == "twoButtons") Customization.ShowPopTip("name", "text", () => confirmed++);
            else Customization.ShowPopTipOneBtn("name", "text", () => confirmed++);
            GameObject pop = null;
            Assert.True(AppFixture.RunUntil(() => (pop = AppFixture.Window(window)) != null, 10));
            var info = pop.GetComponent<Hotfix.Standard.UI.PopWindowBase>().PopInfo;
            Assert.Equal(title, info.Title);
            Assert.Equal(kind == "editorError" ? "骨骼数据中不存在：hand以及hand_gen\n请检查！" : "text", info.Text);
            info.CallBack?.Invoke();
            Assert.Equal(kind == "editorError" ? 0 : 1, confirmed);
            PopUIManager.Inst.CloseAll();
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(pop);
        }

        [Fact]
        public void AGalleryImageIsLoadedFromItsPath()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "custom-adaptors-photo.png");
            System.IO.File.WriteAllBytes(path, new Texture2D(4, 3).EncodeToPNG());
            Texture2D image = Customization.LoadImageAtPath(path, 1024, false);
            System.IO.File.Delete(path);
            Assert.Equal((4, 3), (image.width, image.height));
            Assert.Null(Customization.LoadImageAtPath(path, 1024, false));
        }

        [Theory]
        [InlineData("avatar")]
        [InlineData("editor_role")]
        [InlineData("create_role")]
        [InlineData("privacy_usage")]
        public void CustomizationReportsAreUploaded_AndTheUploadParamsReset(string report)
        {
            AvatarParam.CreateType = Hotfix.DataUpload.AvatarCreateType.TPYE_TEMPLATE;
            Customization.AvatarParamReset();
            Assert.Equal(Hotfix.DataUpload.AvatarCreateType.TYPE_NORMAL, AvatarParam.CreateType);
            if (report == "avatar") Customization.ReportAvatar("a", "b", "c", "d");
            else if (report == "editor_role") Customization.ReportEditorRole("a", "b", "d");
            else if (report == "create_role") Customization.ReportCreateRole("a", "d");
            else Customization.ReportPrivacyUsage("d");
            var table = CustomAdaptorsKit.LastUpload();
            Assert.Equal(report, table["event"]);
            Assert.Contains("d", table.Values.Cast<object>());
        }
    }
}
