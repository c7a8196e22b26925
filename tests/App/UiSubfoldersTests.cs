using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.MainUI.Adaptor;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using com.ootii.Messages;
using Hotfix.Standard;
using Hotfix.Standard.UI.Collection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Tips = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>The helpers of the UI subfolder job tests.</summary>
    internal static class UiSubfoldersKit
    {
        public static Hotfix.Custom.Adaptor.MainUIServiceAdaptor MainUI => (Hotfix.Custom.Adaptor.MainUIServiceAdaptor)Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.MetaCore.Adaptor.AdaptorMgr>.Inst.Get<IMainUIServiceAdaptor>();

        /// <summary>The hot-update behaviour that the prefab of an open window carries (hosted on the placeholder as the prefab holds it).</summary>
        public static T Behaviour<T>(GameObject window) => window.GetComponent<T>();

        /// <summary>The object in slot i of a hosted behaviour's ExtralDatas.</summary>
        public static GameObject Slot(object behaviour, int i) =>
            ((Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour)behaviour).BaseMono.ExtralDatas[i].parama.gameObject;

        public static void Click(object behaviour, int slot) => Slot(behaviour, slot).GetComponent<Button>().onClick.Invoke();

        public static string Text(object behaviour, int slot) => Slot(behaviour, slot).GetComponent<Text>().text;

        /// <summary>Waits for the window to open and gives it.</summary>
        public static GameObject Opened(string path, int frames = 5)
        {
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window(path)) != null, frames), path);
            return window;
        }

        /// <summary>Calls over the game connection made since a point, and the server's part in answering them.</summary>
        public sealed class ServerCalls
        {
            private readonly int sent = NetworkManager.Instance.Sent.Count;

            public IEnumerable<NetworkCall> Since => NetworkManager.Instance.Sent.Skip(sent);

            /// <summary>Waits for the interaction request (a server text command) that starts so.</summary>
            public NetworkCall Command(string start, int frames = 10)
            {
                NetworkCall found = null;
                Assert.True(AppFixture.RunUntil(() => (found = Commands(start).FirstOrDefault()) != null, frames), start);
                return found;
            }

            public IEnumerable<NetworkCall> Commands(string start) =>
                Since.Where(c => c.Name == "SendInteractionRequest" && ((string)c.Args[1]).StartsWith(start, StringComparison.Ordinal));
        }

        /// <summary>Closes the windows opened since the scene began, and destroys the named ones so that the next test loads them anew.</summary>
        public sealed class Windows : IDisposable
        {
            private readonly HashSet<GameObject> before = new HashSet<GameObject>(UIManager.Instance.Opened);
            private readonly string[] paths;

            public Windows(params string[] paths) => this.paths = paths;

            public void Dispose()
            {
                EngineLoop.RunFrames(2);
                foreach (var w in UIManager.Instance.Opened.ToArray())
                {
                    if (w != null && !before.Contains(w)) UIManager.Instance.Close(w);
                }
                foreach (string path in paths)
                {
                    foreach (var ui in new[] { UIManager.Instance.GetPanel(path), UIManager.Instance.GetWindow(path) })
                    {
                        if (ui != null) Object.Destroy(ui.gameObject);
                    }
                }
                EngineLoop.RunFrame();
            }
        }
    }

    /// <summary>The collection screen, opened through the main UI adaptor as the app's menu opens it.</summary>
    [Collection("App")]
    public class UiCollectionTests
    {
        private const string Panel = "UI/Collection/CollectionPanel.prefab";
        private readonly AppFixture app;

        public UiCollectionTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>Two tabs of config, items in the backpack, and the manager's tables put back afterwards.</summary>
        private sealed class Scene : IDisposable
        {
            public readonly CollectionData Tabs = new CollectionData();
            public readonly CollectionItemsData Items = new CollectionItemsData();
            public readonly UiSubfoldersKit.ServerCalls Server = new UiSubfoldersKit.ServerCalls();
            private readonly UiSubfoldersKit.Windows windows = new UiSubfoldersKit.Windows(Panel, "UI/Collection/CollectionRewardPanel.prefab",
                "UI/Collection/CollectionTipWindow.prefab", "UI/Collection/CollectionAddConfirmWindow.prefab", "UI/Collection/CollectionDetailPanel.prefab");
            private readonly (CollectionData, CollectionItemsData, GameObject) saved;
            private readonly ConfigManager config = (ConfigManager)Zion.Instance.MainConfig;
            private readonly List<PackItemZData> pack = BackpackDataManager.Instance.GetDataList(7);

            public Scene()
            {
                var m = CollectionManager.Inst;
                saved = (m.collectionData, m.collectionItemsData, m._collectionPanel);
                (m.collectionData, m.collectionItemsData) = (null, null);
                Tabs.tabDatas.Add(new CollectionTabData
                {
                    tabId = 1, tabName = "Shells",
                    rewardDatas = new[]
                    {
                        new CollectionRewardData { collectionRequireCount = 1, rewardItemData = new[] { (9001L, 2) } },
                        new CollectionRewardData { collectionRequireCount = 3, rewardItemData = new[] { (9001L, 5), (9002L, 1) } },
                    },
                });
                Tabs.tabDatas.Add(new CollectionTabData { tabId = 2, tabName = "Stones", rewardDatas = new[] { new CollectionRewardData { collectionRequireCount = 2 } } });
                Items.datas.Add(new CollectionItemData { collectionItemId = 101, name = "Conch", desc = "a conch", tabId = 1, associatedItemId = 501, associatedItemRequireCount = 1, canArrive = true });
                Items.datas.Add(new CollectionItemData { collectionItemId = 102, name = "Pearl", tabId = 1, associatedItemId = 502, associatedItemRequireCount = 2 });
                Items.datas.Add(new CollectionItemData { collectionItemId = 103, name = "Scallop", tabId = 1, associatedItemId = 503, associatedItemRequireCount = 1 });
                Items.datas.Add(new CollectionItemData { collectionItemId = 201, name = "Jade", tabId = 2, associatedItemId = 601, associatedItemRequireCount = 1, resourcePath = "Collection/Jade.png" });
                config.SetConfig(Tabs);
                config.SetConfig(Items);
                pack.Add(new PackItemZData { staticId = 503, count = 1 });
                pack.Add(new PackItemZData { staticId = 502, count = 1 });
            }

            /// <summary>Opens the screen as the menu does, with the server's reply to the refresh.</summary>
            public CollectionPanel Open(string reply = "[{\"group_id\":1,\"reward_done\":[],\"list\":[{\"id\":101,\"time\":1700000000}]}]")
            {
                UiSubfoldersKit.MainUI.OpenCollectionPanel();
                var panel = UiSubfoldersKit.Behaviour<CollectionPanel>(UiSubfoldersKit.Opened(Panel));
                Server.Command("#explore_coll_get_all 0").Reply(NetworkErrorCode.NetworkSuccess, reply);
                return panel;
            }

            public CollectionItem Tile(CollectionPanel panel, string name) =>
                UiSubfoldersKit.Slot(panel, 2).transform.parent.GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>(true)
                    .Select(h => h.DllClass).OfType<CollectionItem>().First(t => UiSubfoldersKit.Text(t, 1) == name);

            public void Dispose()
            {
                windows.Dispose();
                var m = CollectionManager.Inst;
                (m.collectionData, m.collectionItemsData, m._collectionPanel) = saved;
                config.SetConfig(new CollectionData());
                config.SetConfig(new CollectionItemsData());
                pack.Clear();
            }
        }

        [Fact]
        public void OpenCollectionPanel_AsksTheServer_MarksCollectedItems_AndShowsTheNextRewardTier()
        {
            using var scene = new Scene();
            var props = BackPackConfigManager.Instance.MainConfig.GetConfig<BackpackTypeConfig>().Items;
            props["9001"] = new BackpackItemsDetailsConfig { ItemName = "Pearl Dust", IconUrl = "icons/9001.png" };
            var panel = scene.Open();
            props.Remove("9001");

            Assert.Equal("Pearl Dust", UiSubfoldersKit.Slot(panel, 16).transform.Find("Name").GetComponent<Text>().text);
            Assert.Equal("2", UiSubfoldersKit.Slot(panel, 16).transform.Find("Bottom/Text_Count").GetComponent<Text>().text);
            Assert.Equal(CollectionItemStatus.Collected, scene.Items.datas[0].status);
            Assert.Equal("未收藏: 1/2", UiSubfoldersKit.Text(scene.Tile(panel, "Pearl"), 6));
            Assert.Equal("点击收藏: 1/1", UiSubfoldersKit.Text(scene.Tile(panel, "Scallop"), 7));
            Assert.Equal(1, scene.Tabs.tabDatas[0].collectedCount);
            Assert.Equal("Shells藏品收集", UiSubfoldersKit.Text(panel, 19));
            Assert.Equal("0", UiSubfoldersKit.Text(panel, 9));
            Assert.True(UiSubfoldersKit.Slot(panel, 12).activeSelf);
            Assert.True(UiSubfoldersKit.Slot(panel, 13).GetComponent<Button>().interactable);
        }

        [Fact]
        public void TabToggle_ShowsThatTabsGrid_RecoloursTheLabels_AndShowsItsRewardTier()
        {
            using var scene = new Scene();
            var panel = scene.Open();
            Transform tabs = UiSubfoldersKit.Slot(panel, 1).transform;

            tabs.GetChild(1).GetComponent<Toggle>().isOn = true;

            Assert.Equal("Stones藏品收集", UiSubfoldersKit.Text(panel, 19));
            Assert.Equal("2", UiSubfoldersKit.Text(panel, 9));
            Assert.Equal(Color.white, tabs.GetChild(0).Find("Text").GetComponent<Text>().color);
            Assert.NotEqual(Color.white, tabs.GetChild(1).Find("Text").GetComponent<Text>().color);
            var grids = UiSubfoldersKit.Slot(panel, 2).transform.parent.Cast<Transform>().Where(t => t.name.StartsWith("ExtralData2(")).ToArray();
            Assert.Equal(new[] { false, true }, grids.Select(g => g.gameObject.activeSelf));
        }

        [Fact]
        public void OpenListButton_OpensTheRewardPanel_WithOneRowPerTier()
        {
            using var scene = new Scene();
            var panel = scene.Open("[{\"group_id\":1,\"reward_done\":[1],\"list\":[{\"id\":101,\"time\":1}]}]");

            UiSubfoldersKit.Click(panel, 4);

            var rewards = UiSubfoldersKit.Behaviour<CollectionRewardPanel>(UiSubfoldersKit.Opened("UI/Collection/CollectionRewardPanel.prefab"));
            var rows = UiSubfoldersKit.Slot(rewards, 2).GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>(true)
                .Select(h => h.DllClass).OfType<CollectionRewardItem>().ToArray();
            Assert.Equal(new[] { true, false }, rows.Select(r => UiSubfoldersKit.Slot(r, 1).GetComponent<Toggle>().isOn));
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(2, 3).Select(i => UiSubfoldersKit.Slot(rows[1], i).activeSelf));
            Assert.Equal("5", UiSubfoldersKit.Slot(rows[1], 2).transform.Find("Bottom/Text_Count").GetComponent<Text>().text);

            // Reopened with the row template inactive, as the prefab holds it: each row is filled all the same.
            UiSubfoldersKit.Slot(rewards, 1).SetActive(false);
            UiSubfoldersKit.Click(rewards, 0);
            UiSubfoldersKit.Click(panel, 4);
            EngineLoop.RunFrames(2);
            rows = UiSubfoldersKit.Slot(rewards, 2).GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>(true)
                .Select(h => h.DllClass).OfType<CollectionRewardItem>().ToArray();
            Assert.Equal(new[] { true, false }, rows.Select(r => UiSubfoldersKit.Slot(r, 1).GetComponent<Toggle>().isOn));
        }

        [Theory]
        [InlineData(NetworkErrorCode.Success, true, "2")]
        [InlineData(NetworkErrorCode.ERROR_PROHIBITED, false, "0")]
        public void GetRewardButton_ClaimsTheTier_AndOnSuccessShowsTheNext(NetworkErrorCode code, bool received, string remaining)
        {
            using var scene = new Scene();
            var panel = scene.Open();

            UiSubfoldersKit.Click(panel, 13);
            Assert.False(UiSubfoldersKit.Slot(panel, 13).GetComponent<Button>().interactable);
            scene.Server.Command("#explore_coll_reward 1 1").Reply(code, "");

            Assert.Equal(received, scene.Tabs.tabDatas[0].rewardDatas[0].isReceived);
            Assert.Equal(remaining, UiSubfoldersKit.Text(panel, 9));
            UiSubfoldersKit.Click(panel, 20);
            Assert.Equal("当前无法领取奖励", Tips.Shown.Last());
        }

        [Fact]
        public void HelpButton_OpensTheTipWindow_WhoseCloseButtonClosesIt()
        {
            using var scene = new Scene();
            var panel = scene.Open();

            UiSubfoldersKit.Click(panel, 21);
            var tip = UiSubfoldersKit.Opened("UI/Collection/CollectionTipWindow.prefab");
            tip.transform.Find("Close").GetComponent<Button>().onClick.Invoke();

            Assert.False(tip.activeSelf);
        }

        [Fact]
        public void NotObtainedTile_Clicked_IsHighlightedAlone_AndTellsItIsNotObtained()
        {
            using var scene = new Scene();
            var panel = scene.Open();
            var pearl = scene.Tile(panel, "Pearl");
            var scallop = scene.Tile(panel, "Scallop");

            UiSubfoldersKit.Click(scallop, 5);
            UiSubfoldersKit.Click(pearl, 3);

            Assert.Equal("尚未获得本收藏品", Tips.Shown.Last());
            Assert.True(UiSubfoldersKit.Slot(pearl, 8).activeSelf);
            Assert.False(UiSubfoldersKit.Slot(scallop, 8).activeSelf);
        }

        [Fact]
        public void InPackTile_Confirmed_AddsItToTheCollection_AndBroadcastsIt()
        {
            using var scene = new Scene();
            using var added = new MainLogicShellKit.Heard("OnCollectionAdded");
            var panel = scene.Open();
            var scallop = scene.Tile(panel, "Scallop");

            UiSubfoldersKit.Click(scallop, 5);
            var confirm = UiSubfoldersKit.Behaviour<CollectionAddConfirmWindow>(UiSubfoldersKit.Opened("UI/Collection/CollectionAddConfirmWindow.prefab"));
            Assert.Equal("Collection_Add_Confirm", UiSubfoldersKit.Text(confirm, 1));
            UiSubfoldersKit.Click(confirm, 2);
            scene.Server.Command("#explore_coll_add 103").Reply(NetworkErrorCode.NetworkSuccess, "");

            Assert.Equal(CollectionItemStatus.Collected, scene.Items.datas[2].status);
            Assert.True(UiSubfoldersKit.Slot(scallop, 4).activeSelf);
            Assert.Equal(103L, added.Messages.Single().Data);
            Assert.Equal(2, scene.Tabs.tabDatas[0].collectedCount);
        }

        // A refused add leaves the item in the pack and tells so.
        [Fact]
        public void InPackTile_AddRefused_TellsItFailed()
        {
            using var scene = new Scene();
            var panel = scene.Open();
            var scallop = scene.Tile(panel, "Scallop");

            UiSubfoldersKit.Click(scallop, 5);
            UiSubfoldersKit.Click(UiSubfoldersKit.Behaviour<CollectionAddConfirmWindow>(UiSubfoldersKit.Opened("UI/Collection/CollectionAddConfirmWindow.prefab")), 2);
            scene.Server.Command("#explore_coll_add 103").Reply(NetworkErrorCode.ERROR_PROHIBITED, "");

            Assert.Equal("加入收藏失败", Tips.Shown.Last());
            Assert.Equal(CollectionItemStatus.InPack, scene.Items.datas[2].status);
        }

        /// <summary>Clicks the collected Conch tile and gives the details panel that opens.</summary>
        private static CollectionDetailPanel Details(Scene scene, CollectionPanel panel)
        {
            UiSubfoldersKit.Click(scene.Tile(panel, "Conch"), 4);
            return UiSubfoldersKit.Behaviour<CollectionDetailPanel>(UiSubfoldersKit.Opened("UI/Collection/CollectionDetailPanel.prefab"));
        }

        [Fact]
        public void CollectedTile_OpensTheDetails_InPlaceOfTheList_AndTheZoomButtonsToggleTheBigPicture()
        {
            using var scene = new Scene();
            var panel = scene.Open();

            var details = Details(scene, panel);

            Assert.Null(AppFixture.Window(Panel));
            Assert.Equal(("Conch", "a conch"), (UiSubfoldersKit.Text(details, 7), UiSubfoldersKit.Text(details, 12)));
            Assert.Equal(string.Format("{0:yyyy/MM/dd HH:mm}", DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime), UiSubfoldersKit.Text(details, 10));
            Assert.True(UiSubfoldersKit.Slot(details, 2).GetComponent<Button>().interactable);
            UiSubfoldersKit.Click(details, 1);
            Assert.Equal((true, false), (UiSubfoldersKit.Slot(details, 5).activeSelf, UiSubfoldersKit.Slot(details, 0).activeSelf));
            UiSubfoldersKit.Click(details, 6);
            Assert.Equal((false, true), (UiSubfoldersKit.Slot(details, 5).activeSelf, UiSubfoldersKit.Slot(details, 0).activeSelf));
        }

        [Fact]
        public void DetailsReturnButton_ClosesTheDetails_AndReopensTheList()
        {
            using var scene = new Scene();
            var panel = scene.Open();
            var details = Details(scene, panel);

            UiSubfoldersKit.Click(details, 0);

            Assert.False(details.gameObject.activeSelf);
            Assert.Same(panel.gameObject, AppFixture.Window(Panel));
        }

        [Fact]
        public void DetailsGoToButton_ClosesTheDetails_AndAsksToTeleportToTheItem()
        {
            using var scene = new Scene();
            var details = Details(scene, scene.Open());

            UiSubfoldersKit.Click(details, 2);

            Assert.False(details.gameObject.activeSelf);
            scene.Server.Command("#explore_coll_trans 101");
        }

        [Fact]
        public void CollectionIdAndResourcePath_AreLookedUpInTheConfig()
        {
            using var scene = new Scene();
            var m = CollectionManager.Inst;

            Assert.Equal((102L, 103L, 0L), (m.GetCollectionId(502UL), m.GetCollectionId(new List<ulong> { 999, 503, 502 }), m.GetCollectionId(new List<ulong> { 999 })));
            Assert.Equal(("Collection/Jade.png", "", ""), (m.GetResourcePath("201"), m.GetResourcePath("999"), m.GetResourcePath("")));
        }

        // I10
        [Fact]
        public void PhotoFrameEditorsCollectionData_RefreshesFromTheServer_ThenTellsTheEditor()
        {
            using var scene = new Scene();
            using var loaded = new MainLogicShellKit.Heard("OnCollectionDataLoaded");

            Hotfix.Standard.UI.Interactive.WallFrameMgr.Inst.GetCollectionData();
            Assert.Empty(loaded.Messages);
            scene.Server.Command("#explore_coll_get_all 0").Reply(NetworkErrorCode.NetworkSuccess, "[{\"group_id\":2,\"reward_done\":[2],\"list\":[{\"id\":201,\"time\":5}]}]");

            Assert.Single(loaded.Messages);
            Assert.Equal(CollectionItemStatus.Collected, scene.Items.datas[3].status);
            Assert.True(scene.Tabs.tabDatas[1].rewardDatas[0].isReceived);
        }

        [Theory]
        [InlineData(101, true)]
        [InlineData(103, false)]
        [InlineData(999, false)]
        public void CheckIsInPack_RefreshesFromTheServer_ThenTellsWhetherTheItemIsCollected(long id, bool collected)
        {
            using var scene = new Scene();
            CollectionManager.Inst.InitConfigData();
            bool? got = null;

            CollectionManager.Inst.CheckIsInPack(id, b => got = b);
            Assert.Null(got);
            scene.Server.Command("#explore_coll_get_all 0").Reply(NetworkErrorCode.NetworkSuccess, "[{\"group_id\":1,\"reward_done\":[],\"list\":[{\"id\":101,\"time\":5}]}]");

            Assert.Equal(collected, got);
        }

        // A failed refresh still calls back, with what was known before.
        [Fact]
        public void CheckIsInPack_RefreshFailed_CallsBackWithTheKnownState()
        {
            using var scene = new Scene();
            CollectionManager.Inst.InitConfigData();
            scene.Items.datas[1].status = CollectionItemStatus.Collected;
            var got = new List<bool>();

            CollectionManager.Inst.CheckIsInPack(102, got.Add);
            CollectionManager.Inst.CheckIsInPack(101, got.Add);
            foreach (var call in scene.Server.Commands("#explore_coll_get_all 0").ToList()) call.Reply(NetworkErrorCode.ERROR_PROHIBITED, "");

            Assert.Equal(new[] { true, false }, got);
        }
    }
}

namespace Tests.App
{
    using Hotfix.Standard.UI;
    using Hotfix.Standard.UI.Interactive;
    using static MainLogicShellKit;

    /// <summary>The interaction prompts (I2–I4) opened by their objects' triggers, and WallFrameMgr (I5–I13).</summary>
    [Collection("App")]
    public class UiInteractiveTests
    {
        private readonly AppFixture app;

        public UiInteractiveTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The prompt that the object's trigger opens when the player's feet walk in.</summary>
        private static BaseInteractionPanel Prompt(BaseInteractiveObj target, Collider feet, string prefab)
        {
            target.OnTriggerEnter(feet);
            var panel = UiSubfoldersKit.Behaviour<BaseInteractionPanel>(UiSubfoldersKit.Opened(prefab));
            EngineLoop.RunFrame();
            return panel;
        }

        private static Collider Feet() => new GameObject("Feet") { tag = "SelfPlayer" }.AddComponent<CapsuleCollider>();

        /// <summary>The scene's object announced to the interaction manager, which adds its behaviour.</summary>
        private static T Placed<T>(InteractiveObj kind)
        {
            var go = new GameObject(kind.ToString());
            Hotfix.Standard.Utils.Send(kind.ToString(), go);
            return go.GetComponent<T>();
        }

        private static void Remove(params object[] behaviours)
        {
            foreach (var b in behaviours) Object.Destroy(((Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour)b).gameObject);
            EngineLoop.RunFrame();
        }

        // I2
        [Fact]
        public void ChairTrigger_OpensItsPrompt_WhoseButtonSeatsThePlayer_LeavingStandsUp_AndCloseInteractionPanelHidesIt()
        {
            var self = Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model;
            var avatar = self ?? (Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = new GameObject("Self").AddComponent<Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel>());
            var chair = Placed<Chair40>(InteractiveObj.InteractiveObj_Chair40);
            var feet = Feet();
            try
            {
                var panel = Prompt(chair, feet, "UI/InteractionPanel.prefab");
                UiSubfoldersKit.Click(panel, 0);
                Assert.True(chair.IsOn);
                Assert.Same(chair.transform, avatar.SitPoint);
                Assert.Null(AppFixture.Window("UI/InteractionPanel.prefab"));

                chair.OnTriggerExit(feet);
                Assert.Equal(Baidu.Meta.MCK.AvatarLogic.PlayerAnimationState.PLAYER_STAND, avatar.State);
                panel = Prompt(chair, feet, "UI/InteractionPanel.prefab");
                MessageDispatcher.SendMessage("CloseInteractionPanel");
                Assert.False(panel.gameObject.activeSelf);
            }
            finally
            {
                chair.OnTriggerExit(feet);
                avatar.PlayerDoAction(Baidu.Meta.MCK.AvatarLogic.PlayerAnimationState.PLAYER_IDLE);
                Baidu.Meta.MCK.AvatarLogic.SelfAvatarModel.Model = self;
                Object.Destroy(feet.gameObject);
                Remove(chair);
            }
        }

        // I3
        [Fact]
        public void CabinetPrompt_OpensTheCabinetEditor_AndItsButtonShrinksWhilePressed()
        {
            var cabinet = (CabinetComponent)Layer.Host("Hotfix.Standard.UI.CabinetComponent", "Cabinet").Unity.DllClass;
            cabinet.cabinetObj = cabinet.gameObject;
            cabinet.cameraRoot = new GameObject("CameraRoot");
            cabinet.OpenInteractionUI(cabinet.gameObject);
            var panel = (BaseInteractionPanel)UiSubfoldersKit.Opened("UI/CabinetComponentInteractionPanel.prefab").GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass;
            EngineLoop.RunFrame();
            using var windows = new UiSubfoldersKit.Windows("UI/CabinetEditPanel.prefab");
            try
            {
                UiSubfoldersKit.Click(panel, 0);
                UiSubfoldersKit.Opened("UI/CabinetEditPanel.prefab");
                Assert.Same(cabinet, Hotfix.Standard.Singleton<Hotfix.Standard.SCComponent.SCManager>.Inst.InteractCabinet);

                var listener = UiSubfoldersKit.Slot(panel, 0).GetComponent<UIEventListener>();
                listener.OnPointerDown(null);
                EngineLoop.RunFrames(12);
                Assert.Equal(Vector3.one * 0.95f, listener.transform.localScale);
                listener.OnPointerUp(null);
                EngineLoop.RunFrames(12);
                Assert.Equal(Vector3.one, listener.transform.localScale);
            }
            finally
            {
                Hotfix.Standard.Singleton<Hotfix.Standard.SCComponent.SCManager>.Inst.QuitCabinetEditMode();
                Object.Destroy(cabinet.cameraRoot);
                Remove(panel, cabinet);
            }
        }

        /// <summary>A photo wall in the scene (it registers itself as the board) with frame 1 of style 3, two pictures at most.</summary>
        private sealed class Wall : IDisposable
        {
            public readonly WallFrame Board = Placed<WallFrame>(InteractiveObj.InteractiveObj_WallFrame);
            public readonly UiSubfoldersKit.ServerCalls Server = new UiSubfoldersKit.ServerCalls();
            private readonly List<PersonalPhotoFrameInfo> frames = WallFrameMgr.Inst.PersonalPhotoFrameList;
            private readonly Func<string, string, (int, string)> reply;
            private readonly AppFixture app;

            public Wall(AppFixture app)
            {
                this.app = app;
                reply = app.Server.Reply;
                var styles = new Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameConfig();
                styles.config.Add(new Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameStyle { id = 3, pic_num = 2, model_path = "PhotoFrame/Style3.prefab" });
                ((ConfigManager)Zion.Instance.MainConfig).SetConfig(styles);
                WallFrameMgr.Inst.PersonalPhotoFrameList = new List<PersonalPhotoFrameInfo>();
            }

            public void Dispose()
            {
                app.Server.Reply = reply;
                var m = WallFrameMgr.Inst;
                if (m.CurPhotoFrameObject != null) Object.Destroy(m.CurPhotoFrameObject);
                (m.PersonalPhotoFrameList, m.CurPhotoFrameObject, m.PhotoFrameBoard) = (frames, null, null);
                m.Clear();
                ((ConfigManager)Zion.Instance.MainConfig).SetConfig(new Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameConfig());
                Remove(Board);
            }
        }

        // I4
        [Fact]
        public void PhotoWallTrigger_InTheOwnCopy_OpensItsPrompt_WhichOpensTheFrameManager_AndReportsTheInteraction()
        {
            using var wall = new Wall(app);
            WallFrameMgr.Inst.PersonalPhotoFrameList.Add(new PersonalPhotoFrameInfo { id = 1, style = 3, pic = new List<PhotoMaterailInfo>() });
            var network = NetworkManager.Instance;
            var copies = (network.CurSpaceCopyId, network.MySpaceCopyId);
            (network.CurSpaceCopyId, network.MySpaceCopyId) = (5, 5);
            var feet = Feet();
            int uploads = Report.Instance.Uploads.Count;
            GameObject modelPanel = null;
            try
            {
                var panel = Prompt(wall.Board, feet, "UI/InteractPhotoFrame.prefab");
                UiSubfoldersKit.Click(panel, 0);

                modelPanel = UiSubfoldersKit.Opened("UI/PhotoFrameModelPanel.prefab");
                Assert.True(AppFixture.RunUntil(() => Report.Instance.Uploads.Count > uploads, 5));
                var upload = Report.Instance.Uploads.Last();
                Assert.Equal(("photo_frame", "1"), (upload["event"], upload["action"]));
                Assert.Contains("\"id\":1,\"style\":3", (string)upload["data"]);
            }
            finally
            {
                UIManager.Instance.Close(modelPanel);
                Object.Destroy(modelPanel);
                wall.Board.OnTriggerExit(feet);
                (network.CurSpaceCopyId, network.MySpaceCopyId) = copies;
                Object.Destroy(feet.gameObject);
            }
        }

        // I5
        [Theory]
        [InlineData("LeaveSpace")]
        [InlineData("LeaveWorld")]
        public void LeavingASpaceOrWorld_ClearsThePhotoCache(string type)
        {
            WallFrameMgr.Inst.PersonalPhotoFrameTextureCache["m1"] = new Texture2D(2, 2);

            GlobalData.SendCoreEvent(type);

            Assert.Empty(WallFrameMgr.Inst.PersonalPhotoFrameTextureCache);
        }

        private static string SpaceParams(string frame) =>
            Newtonsoft.Json.JsonConvert.SerializeObject(new { AllVars = new Dictionary<string, string> { ["personal_copy.pic_frame_1"] = frame } });

        // I6
        [Fact]
        public void SpaceParamPush_PlacesTheStylesModelOnTheWall_AndAsksForEachPicturesSource()
        {
            using var wall = new Wall(app);
            app.Server.Reply = (path, body) => (404, "");
            const string frame = "{\"id\":1,\"style\":3,\"pic\":[{\"index\":1,\"material_id\":\"m7\"},{\"index\":2,\"nft_info\":\"55,asset-9\"},{\"index\":3,\"material_id\":\"m8\"}]}";

            GlobalData.SendCoreEvent("SpaceParamChangeUpd", SpaceParams(frame));

            Assert.Equal(new[] { 1, 2 }, WallFrameMgr.Inst.CurPhotoFrameInfo.pic.Select(p => p.index));
            Assert.True(AppFixture.RunUntil(() => WallFrameMgr.Inst.CurPhotoFrameObject != null, 5));
            Assert.Equal(("PhotoFrame/Style3.prefab", wall.Board.transform), (WallFrameMgr.Inst.CurPhotoFrameObject.name, WallFrameMgr.Inst.CurPhotoFrameObject.transform.parent));
            Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Any(r => r.Query.Contains("material_id=m7")) && app.Server.Requests.Any(r => r.Query.Contains("asset_id=asset-9")), 100));
            Assert.DoesNotContain(app.Server.Requests, r => r.Query.Contains("material_id=m8"));
        }

        // I6: a push without AllVars, without this frame, or of an unknown style changes nothing on the wall.
        [Theory]
        [InlineData("{\"Other\":1}")]
        [InlineData("{\"AllVars\":{\"personal_copy.pic_frame_2\":\"{}\"}}")]
        public void SpaceParamPush_WithoutThisFrame_ChangesNothing(string push)
        {
            using var wall = new Wall(app);

            GlobalData.SendCoreEvent("SpaceParamChangeUpd", push);
            EngineLoop.RunFrames(3);

            Assert.Empty(WallFrameMgr.Inst.PersonalPhotoFrameList);
            Assert.Null(WallFrameMgr.Inst.CurPhotoFrameObject);
        }

        // I7
        [Fact]
        public void ReqSetPhoto_SendsTheFramesPictures_ThenTheUpdateRedrawsTheWall()
        {
            using var wall = new Wall(app);
            WallFrameMgr.Inst.PersonalPhotoFrameList.Add(new PersonalPhotoFrameInfo { id = 1, style = 9, pic = new List<PhotoMaterailInfo>() });
            var pics = new List<PhotoMaterailInfo> { new PhotoMaterailInfo { index = 1, collection_id = "201" } };
            NetworkErrorCode? got = null;

            WallFrameMgr.Inst.ReqSetPhoto(new PhotoFrameSaveInfo { style = "3", pic = pics }, (code, msg) => got = code);
            wall.Server.Command("#personal_copy_pic_frame_set 1 {\"style\":\"3\",\"pic\":[{\"index\":1,\"material_id\":null,\"collection_id\":\"201\"").Reply(NetworkErrorCode.Success, "");
            Assert.Equal(NetworkErrorCode.Success, got);

            WallFrameMgr.Inst.UpdatePersonalPhotoFrameInfo(new PersonalPhotoFrameInfo { id = 1, style = 3, pic = pics });
            Assert.Equal(3, WallFrameMgr.Inst.CurPhotoFrameInfo.style);
            Assert.True(AppFixture.RunUntil(() => WallFrameMgr.Inst.CurPhotoFrameObject != null, 5));
        }

        // I8 (no caller in the layer): the style request it would send.
        [Fact]
        public void ReqPhotoFrameStyle_SendsTheFramesNewStyle()
        {
            var calls = new UiSubfoldersKit.ServerCalls();

            WallFrameMgr.Inst.ReqPhotoFrameStyle(5, null);

            Assert.Equal("#personal_copy_pic_frame_style 1 5", calls.Command("#personal_copy_pic_frame_style").Args[1]);
        }

        // I9
        [Fact]
        public void GetPhotoAlbumData_KeepsThePhotos_AndTellsTheEditor()
        {
            using var loaded = new Heard("OnPhotoAlbumData");
            var saved = WallFrameMgr.Inst.PhotoAlbumList;
            int pending = Baidu.Meta.MCK.CameraShoot.PhotoDefine.PendingMaterialLists.Count;
            try
            {
                WallFrameMgr.Inst.GetPhotoAlbumData();

                Assert.Equal("GetMaterialList ALL 20 0", Baidu.Meta.MCK.CameraShoot.PhotoDefine.Calls.Last());
                var list = new Baidu.Meta.MCK.RestApi.Protocol.UserMaterialList();
                list.list.Add(new Baidu.Meta.MCK.RestApi.Protocol.UserMaterial { material_id = "p1", material_type = 1 });
                list.list.Add(new Baidu.Meta.MCK.RestApi.Protocol.UserMaterial { material_id = "v1", material_type = 2 });
                Baidu.Meta.MCK.CameraShoot.PhotoDefine.PendingMaterialLists[pending](0, new Baidu.Meta.MCK.RestApi.Protocol.UserMaterialListResponse { data = list });

                Assert.Equal(new[] { "p1" }, WallFrameMgr.Inst.PhotoAlbumList.Select(m => m.material_id));
                Assert.Single(loaded.Messages);
            }
            finally
            {
                WallFrameMgr.Inst.PhotoAlbumList = saved;
            }
        }

        // I11
        [Fact]
        public void GetNFTCollectionData_KeepsThePictureOfEachNftWithOne()
        {
            var nfts = Baidu.Meta.MCK.BackPack.BackpackDataManager.Instance.GetDataList(3);
            nfts.Add(new PackItemZData { nId = 31, NFTCfg = new Baidu.Meta.MCK.Config.Define.BackPack.PropNFTConfig { pictureUrl = "http://nft/31.png" } });
            nfts.Add(new PackItemZData { nId = 32, NFTCfg = new Baidu.Meta.MCK.Config.Define.BackPack.PropNFTConfig() });
            nfts.Add(new PackItemZData { nId = 33 });
            try
            {
                WallFrameMgr.Inst.GetNFTCollectionData();

                Assert.Equal(new Dictionary<ulong, string> { [31] = "http://nft/31.png" }, WallFrameMgr.Inst.nftPictureUrls);
            }
            finally
            {
                nfts.Clear();
                WallFrameMgr.Inst.nftPictureUrls.Clear();
            }
        }

        // I12
        [Theory]
        [InlineData("/thumbnail.png", "/thumb.png", "/list.png", "/thumbnail.png")]
        [InlineData("", "/thumb.png", "/list.png", "/thumb.png")]
        [InlineData(null, null, "/list.png", "/list.png")]
        public void GetThumbImg_DownloadsTheFirstThumbnailGiven(string thumbnail, string thumb, string list, string fetched)
        {
            string id = Guid.NewGuid().ToString("N");
            string Url(string path) => path == null ? null : path == "" ? "" : app.Server.Url + "/" + id + path;
            bool called = false;

            WallFrameMgr.Inst.GetThumbImg(new Baidu.Meta.MCK.RestApi.Protocol.UserMaterial { material_id = id, thumbnail_img_url = Url(thumbnail), thumb_img_url = Url(thumb), list_img_url = Url(list) }, t => called = true);

            Assert.True(AppFixture.RunUntil(() => called, 200));
            Assert.Equal(new[] { "/" + id + fetched }, app.Server.Requests.Where(r => r.Path.StartsWith("/" + id)).Select(r => r.Path));
        }

        // I13
        [Fact]
        public void SetPhotoImageList_FillsTheStyleSlotsFromTheCacheOnly()
        {
            var texture = new Texture2D(4, 2);
            WallFrameMgr.Inst.PersonalPhotoFrameTextureCache["m1"] = texture;
            var group = Layer.Host("Hotfix.Standard.UI.PhotoFrameStyleGroup", "UI/PhotoFrameStyle.prefab");
            var info = new PersonalPhotoFrameInfo { id = 1, pic = new List<PhotoMaterailInfo> { new PhotoMaterailInfo { index = 1, material_id = "m1" }, new PhotoMaterailInfo { index = 2, material_id = "m2" } } };
            try
            {
                WallFrameMgr.Inst.SetPhotoImageList(group.Go, info);

                var items = group.Go.GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>(true).Select(h => h.DllClass).OfType<PhotoFrameStyleItem>().ToArray();
                Assert.Single(items, i => UiSubfoldersKit.Slot(i, 0).GetComponent<Image>().sprite?.texture == texture);
                Assert.Single(items, i => UiSubfoldersKit.Slot(i, 0).GetComponent<Image>().sprite != null);
            }
            finally
            {
                WallFrameMgr.Inst.Clear();
                Object.Destroy(group.Go);
            }
        }
    }
}

namespace Tests.App
{
    using Baidu.Meta.MCK.World.Protocol.Defines;
    using Hotfix.Standard.UI.ISV;
    using static MainLogicShellKit;

    /// <summary>The co-creation building's floor list (S1–S5), opened by the transfer NPC's manager call.</summary>
    [Collection("App")]
    public class UiIsvTests
    {
        private const string Panel = "UI/ISV/IsvPanel.prefab";
        private const string List = "{\"data\":{\"list\":[{\"project_name\":\"Seaside Gallery\",\"floor\":12,\"spaceId\":7001,\"defaultSpaceId\":\"7001\",\"size\":3145728},{\"project_name\":\"Moon\",\"floor\":13,\"spaceId\":7002,\"defaultSpaceId\":\"7002\",\"background_png_url\":\"x\"}]}}";
        private readonly AppFixture app;

        public UiIsvTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>A transfer NPC with a building function and a plain one; the manager's list, floor and server reply put back afterwards.</summary>
        private sealed class Scene : IDisposable
        {
            public readonly NetworkTransferNPC Npc = new GameObject("IsvNpc").AddComponent<NetworkTransferNPC>();
            public readonly List<ClientFunction> Functions = new List<ClientFunction>
            {
                new ClientFunction { Type = "trans", Name = "hall", TriggerType = "TransNpc" },
                new ClientFunction { Type = "trans_isv", Name = "isv", TriggerType = "TransNpc" },
            };
            public readonly UiSubfoldersKit.ServerCalls Server = new UiSubfoldersKit.ServerCalls();
            private readonly UiSubfoldersKit.Windows windows = new UiSubfoldersKit.Windows(Panel);
            private readonly int floor = PlayerPrefs.GetInt("ISV_currentFloor");
            private readonly Func<string, string, (int, string)> reply;
            private readonly AppFixture app;
            private GameObject shown;

            public Scene(AppFixture app, string list = List)
            {
                this.app = app;
                reply = app.Server.Reply;
                app.Server.Reply = (path, body) => path.EndsWith("/isv_list") ? (200, list) : reply(path, body);
                IsvUIManager.Inst.datas = new List<Baidu.Meta.MCK.Config.Define.ISV.IsvItemData>();
                IsvUIManager.Inst.currentFloor = 1;
                // The manager listens to the space entries (whose data is the space id) from its creation on;
                // the scene takes its listener away again, as before the first scene there was none.
                MessageDispatcher.RemoveListener("NewCoreEvent", IsvUIManager.Inst.OnCoreEvent, true);
                MessageDispatcher.AddListener("NewCoreEvent", IsvUIManager.Inst.OnCoreEvent, true);
            }

            /// <summary>The list part of the window (IsvShowPanel, on a child of its prefab), once its cells are laid out.</summary>
            public object ShowPanel(GameObject window)
            {
                shown = window;
                EngineLoop.RunFrames(3);
                return Scripts.Single(s => s.GetType().Name == "IsvShowPanel");
            }

            private IEnumerable<object> Scripts => shown.GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().Select(h => h.DllClass);

            public IsvItemUi[] Cells => Scripts.OfType<IsvItemUi>().Where(c => c.info != null).ToArray();

            public void Dispose()
            {
                windows.Dispose();
                app.Server.Reply = reply;
                IsvUIManager.Inst.datas = new List<Baidu.Meta.MCK.Config.Define.ISV.IsvItemData>();
                IsvUIManager.Inst.currentFloor = floor;
                IsvUIManager.Inst.vrClickData = null;
                MessageDispatcher.RemoveListener("NewCoreEvent", IsvUIManager.Inst.OnCoreEvent, true);
                Object.Destroy(Npc.gameObject);
            }
        }

        // S1
        [Fact]
        public void OpenPanel_LoadsTheBuildingOnce_WithTheExitFirst_AndShowsACellPerFloor()
        {
            using var scene = new Scene(app);
            int requests = app.Server.Requests.Count;

            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            var window = UiSubfoldersKit.Opened(Panel, 100);
            scene.ShowPanel(window);

            Assert.Equal("?client_type=" + Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win, app.Server.Last("/project/isv_list").Query);
            var cells = scene.Cells;
            Assert.Equal(new[] { "大厦出口", "Seasi...", "Moon" }, cells.Select(c => c.nameText.text));
            Assert.Equal(new[] { "01层", "12层", "13层" }, cells.Select(c => c.layersText.text));
            Assert.Equal(new[] { true, false, false }, cells.Select(c => c.firstFloorObj.activeSelf));
            Assert.Equal("3.0MB", cells[1].downloadSizeText.text);
            Assert.Equal("0", cells[2].personText.text);

            IsvUIManager.Inst.ClosePanel();
            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            UiSubfoldersKit.Opened(Panel);
            Assert.Single(app.Server.Requests.Skip(requests), r => r.Path.EndsWith("/isv_list"));
        }

        // S2
        [Fact]
        public void CloseEvent_ClosesTheList_AndLeavingBeforeItLoadsOpensNothing()
        {
            using var scene = new Scene(app);
            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            var window = UiSubfoldersKit.Opened(Panel, 100);

            window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass.OnUIEventListener("ISVSHOWPANEL_CLOSE", window);
            Assert.False(window.activeSelf);

            IsvUIManager.Inst.datas.Clear();
            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            IsvUIManager.Inst.ClosePanel();
            EngineLoop.RunFrames(60);
            Assert.False(window.activeSelf);
        }

        // S1: a list the server refuses opens nothing, and the next visit asks again.
        [Fact]
        public void OpenPanel_ListRefused_OpensNothing_AndAsksAgainNextTime()
        {
            using var scene = new Scene(app, "not json");
            int requests = app.Server.Requests.Count;
            app.Server.Reply = (path, body) => (500, "busy");

            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Count > requests, 100));
            EngineLoop.RunFrames(20);
            Assert.Null(AppFixture.Window(Panel));

            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Skip(requests).Count(r => r.Path.EndsWith("/isv_list")) == 2, 100));
        }

        // S3
        [Theory]
        [InlineData(1, "#TransNpc isv 7001", 12)]
        [InlineData(0, "#TransNpc hall ", 1)]
        public void CellClick_ClosesTheList_AndTransfersToThatFloor(int cell, string command, int floor)
        {
            using var scene = new Scene(app);
            IsvUIManager.Inst.currentFloor = 5;
            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            var window = UiSubfoldersKit.Opened(Panel, 100);
            scene.ShowPanel(window);

            var target = scene.Cells[cell];
            target.OnUIEventListener("ISV_ITEM_CLICK", target.gameObject);

            Assert.False(window.activeSelf);
            Assert.Equal(command, scene.Server.Command("#TransNpc").Args[1]);
            Assert.Equal(floor, PlayerPrefs.GetInt("ISV_currentFloor"));
        }

        // S3: the floor the player is on only tells so.
        [Fact]
        public void CellClick_OnTheCurrentFloor_OnlyTellsSo()
        {
            using var scene = new Scene(app);
            IsvUIManager.Inst.currentFloor = 12;
            IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
            var window = UiSubfoldersKit.Opened(Panel, 100);
            scene.ShowPanel(window);

            scene.Cells[1].OnUIEventListener("ISV_ITEM_CLICK", window);

            Assert.Equal("您当前正在共创⼤堂", Tips.Shown.Last());
            Assert.True(window.activeSelf);
            Assert.Empty(scene.Server.Commands("#"));
        }

        // S4
        [Fact]
        public void OnTheHeadset_ACellClickMarksItAndEnablesConfirm_WhichTransfers()
        {
            using var scene = new Scene(app);
            int platform = Hotfix.DllMain.curPlatform;
            Hotfix.DllMain.curPlatform = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR;
            try
            {
                IsvUIManager.Inst.OpenPanel(scene.Npc, scene.Functions);
                var window = UiSubfoldersKit.Opened(Panel, 100);
                var show = (Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour)scene.ShowPanel(window);
                var confirm = UiSubfoldersKit.Slot(show, 3).GetComponent<UnityEngine.UI.Button>();
                var cells = scene.Cells;
                Assert.False(confirm.interactable);

                cells[2].OnUIEventListener("ISV_ITEM_CLICK", cells[2].gameObject);
                Assert.True(confirm.interactable);
                Assert.Equal(new[] { false, false, true }, cells.Select(c => c.mengban.activeSelf));
                Assert.True(window.activeSelf);

                show.OnUIEventListener("ISV_ITEM_VR_CLICK", window);
                Assert.Equal("#TransNpc isv 7002", scene.Server.Command("#TransNpc").Args[1]);
                Assert.False(window.activeSelf);
            }
            finally
            {
                Hotfix.DllMain.curPlatform = platform;
            }
        }

        // S5
        [Fact]
        public void EnterSpace_SetsTheCurrentFloorOfThatSpace_OrTheFirst()
        {
            using var scene = new Scene(app);
            IsvUIManager.Inst.Load(null);
            Assert.True(AppFixture.RunUntil(() => IsvUIManager.Inst.datas.Count == 3, 100));

            GlobalData.SendCoreEvent("EnterSpace", 7002UL);
            Assert.Equal(13, IsvUIManager.Inst.currentFloor);
            GlobalData.SendCoreEvent("EnterSpace", 999UL);
            Assert.Equal(1, IsvUIManager.Inst.currentFloor);
        }
    }
}

namespace Tests.App
{
    using Baidu.Meta.MCK.Config.Define.ZiWU;
    using Baidu.Meta.MCK.World.Protocol.Defines;
    using Hotfix.Standard.UI.ZiWU;
    using static MainLogicShellKit;

    /// <summary>The ZiWU floor-teleport panel (Z1–Z3), opened by its NPC's trigger.</summary>
    [Collection("App")]
    public class UiZiWUTests
    {
        private const string Panel = "UI/ZiWU/ZiWuPanel.prefab";

        /// <summary>Two floors in the config, the NPC in the scene with its functions; all put back afterwards.</summary>
        private sealed class Scene : IDisposable
        {
            public readonly XRBehaviourHost Npc = Layer.Host("Hotfix.Standard.UI.ZiWU.ZiWUTransNpc", "ZiWUNpc");
            public readonly UiSubfoldersKit.ServerCalls Server = new UiSubfoldersKit.ServerCalls();
            private readonly UiSubfoldersKit.Windows windows = new UiSubfoldersKit.Windows(Panel);
            private readonly List<ZiWUFloorData> floors = Zion.Instance.MainConfig.GetConfig<ZiWUFloorDataList>().datas;
            private readonly string saved = PlayerPrefs.GetString("ZiWU_Trans_Data");

            public Scene()
            {
                floors.Add(new ZiWUFloorData { floorIndex = 3, showName = "Tea House", ShowNameColor = "FF0000", transType = "TransNpc", transName = "floor3" });
                floors.Add(new ZiWUFloorData { floorIndex = 9, ShowFloorIndexStr = "Roof", showName = "Roof Garden", transType = "TransNpc", transName = "roof" });
                Npc.Go.GetComponent<NetworkObject>().ReceiveClientFunctions(new List<ClientFunction> { new ClientFunction { Name = "floor3", TriggerType = "TransNpc" } });
            }

            public ZiWUPanel Enter()
            {
                Npc.Unity.DllClass.OnTriggerEnter(null);
                var panel = UiSubfoldersKit.Behaviour<ZiWUPanel>(UiSubfoldersKit.Opened(Panel));
                EngineLoop.RunFrames(2);
                return panel;
            }

            public ZiWUFloorDetail[] Rows(ZiWUPanel panel) => UiSubfoldersKit.Slot(panel, 3).GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>()
                .Select(h => h.DllClass).OfType<ZiWUFloorDetail>().ToArray();

            public void Dispose()
            {
                windows.Dispose();
                floors.Clear();
                PlayerPrefs.SetString("ZiWU_Trans_Data", saved);
                Object.Destroy(Npc.Go);
            }
        }

        // Z1
        [Fact]
        public void NpcTriggerEnter_OpensThePanel_WithARowPerFloor_AndLeavingClosesIt()
        {
            using var scene = new Scene();

            var panel = scene.Enter();

            var rows = scene.Rows(panel);
            Assert.Equal(new[] { ("3", "Tea House"), ("Roof", "Roof Garden") }, rows.Select(r => (UiSubfoldersKit.Text(r, 0), UiSubfoldersKit.Text(r, 1))));
            Assert.Equal(new Color(1, 0, 0, 1), UiSubfoldersKit.Slot(rows[0], 1).GetComponent<Text>().color);
            scene.Npc.Unity.DllClass.OnTriggerExit(null);
            Assert.False(panel.gameObject.activeSelf);
        }

        // Z2
        [Fact]
        public void CloseButton_ClosesThePanel()
        {
            using var scene = new Scene();
            var panel = scene.Enter();

            UiSubfoldersKit.Click(panel, 1);
            Assert.False(panel.gameObject.activeSelf);
        }

        // Z3
        [Fact]
        public void RowClick_ClosesThePanel_SavesTheTripAndAsksTheNpcForItsFloor()
        {
            using var scene = new Scene();
            var panel = scene.Enter();
            var rows = scene.Rows(panel);

            UiSubfoldersKit.Click(rows[1], 2);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Equal("#TransNpc roof", scene.Server.Command("#TransNpc").Args[1]);
            Assert.Equal("{\"start\":" + ZiWUFloorData.rooftopIndex + ",\"end\":9}", PlayerPrefs.GetString("ZiWU_Trans_Data"));
        }

        // Z1: the open message carries the NPC and its functions; anything else opens the panel without an NPC, so a transfer then sends nothing.
        [Fact]
        public void OpenMessage_WithoutTheNpc_OpensThePanelButTransfersNothing()
        {
            using var scene = new Scene();

            MessageDispatcher.SendMessageData(ZiWUMsg.OpenZiWUPanel.ToString(), new List<object> { "only one" });
            UiSubfoldersKit.Opened(Panel);
            MessageDispatcher.SendMessageData(ZiWUMsg.ZiWUTransfer.ToString(), Zion.Instance.MainConfig.GetConfig<ZiWUFloorDataList>().datas[0]);

            EngineLoop.RunFrames(2);
            Assert.Empty(scene.Server.Commands("#"));
        }
    }
}

namespace Tests.App
{
    using Hotfix.Standard.UI.Bracelet;
    using static MainLogicShellKit;

    /// <summary>The wristband panels (B1–B5), hosted on their prefabs; the app's UI events press their buttons.</summary>
    [Collection("App")]
    public class UiBraceletTests
    {
        // B1
        [Theory]
        [InlineData("BraceletConfirm", "confirm")]
        [InlineData("BraceletCancel", "cancel")]
        public void TwoButtonPrompt_CallsTheChosenAnswer_ThenGoesAway(string button, string answer)
        {
            var host = Layer.Host("Hotfix.Standard.UI.Bracelet.GeneralBraceletYesNoPanel", "UI/GeneralBraceletYesNoPanel.prefab");
            var panel = (GeneralBraceletYesNoPanel)host.Unity.DllClass;
            var answers = new List<string>();
            panel.onClickConfirm = () => answers.Add("confirm");
            panel.onClickCancel = () => answers.Add("cancel");

            panel.OnUIEventListener(button, host.Go);
            EngineLoop.RunFrame();

            Assert.Equal(new[] { answer }, answers);
            Assert.True(host.Go == null);
        }

        // B2
        [Fact]
        public void OneButtonPrompt_CallsTheConfirm_ThenGoesAway_AndIgnoresOtherEvents()
        {
            var host = Layer.Host("Hotfix.Standard.UI.Bracelet.GeneralBraceletYesPanel", "UI/GeneralBraceletYesPanel.prefab");
            var panel = (GeneralBraceletYesPanel)host.Unity.DllClass;
            int confirmed = 0;
            panel.onClickConfirm = () => confirmed++;

            panel.OnUIEventListener("BraceletCancel", host.Go);
            EngineLoop.RunFrame();
            Assert.True(host.Go != null);
            panel.OnUIEventListener("BraceletConfirm", host.Go);
            EngineLoop.RunFrame();

            Assert.Equal(1, confirmed);
            Assert.True(host.Go == null);
        }

        // B3
        [Fact]
        public void BackToSpawn_ConfirmAsksTheStartPointAndMovesThere_CancelCloses()
        {
            var host = Layer.Host("Hotfix.Standard.UI.Bracelet.VR_BackBornPanel", "UI/VR_BackBornPanel.prefab");
            var calls = new UiSubfoldersKit.ServerCalls();
            var origin = Baidu.VR.Player.Instance.trackingOriginTransform;
            var before = (origin.position, origin.eulerAngles);
            try
            {
                host.Unity.DllClass.OnUIEventListener("BackBorn_Confirm", host.Go);
                calls.Command("#get_space_start_pos").Reply(NetworkErrorCode.Success, "{\"x\":1,\"y\":2,\"z\":3,\"dx\":0,\"dy\":90,\"dz\":0}");
                Assert.Equal(new Vector3(1, 2, 3), origin.position);
                Assert.True(host.Go != null);

                host.Unity.DllClass.OnUIEventListener("BackBorn_Cancel", host.Go);
                EngineLoop.RunFrame();
                Assert.True(host.Go == null);
            }
            finally
            {
                (origin.position, origin.eulerAngles) = before;
            }
        }

        // B4
        [Fact]
        public void MarqueeTips_OnTheHeadset_ShowsTitleAndMessageOnTheWristband_ScrollingUntilThreeWraps()
        {
            var bracelet = UIManager.Instance.braceletUI;
            int messages = bracelet.Messages.Count;
            int platform = Hotfix.DllMain.curPlatform;
            Hotfix.DllMain.curPlatform = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR;
            try
            {
                UiSubfoldersKit.MainUI.ShowMarqueeTips("News", "Hello", 5);
                Assert.True(AppFixture.RunUntil(() => bracelet.Messages.Count > messages, 5));
                GameObject window = bracelet.Messages.Last();
                var marquee = window.GetComponent<VR_MarqueePupWindow>();
                EngineLoop.RunFrame();

                Assert.Equal("News:Hello", UiSubfoldersKit.Text(marquee, 2));
                Transform text = UiSubfoldersKit.Slot(marquee, 0).transform;
                float x = text.localPosition.x;
                EngineLoop.RunFrame();
                Assert.Equal(x - 4f, text.localPosition.x, 3);
                Assert.True(AppFixture.RunUntil(() => window == null, 1000));
            }
            finally
            {
                Hotfix.DllMain.curPlatform = platform;
                bracelet.Messages.RemoveRange(messages, bracelet.Messages.Count - messages);
            }
        }

        // B4: off the headset no banner is made.
        [Fact]
        public void MarqueeTips_OffTheHeadset_ShowsNothing()
        {
            int messages = UIManager.Instance.braceletUI.Messages.Count;

            UiSubfoldersKit.MainUI.ShowMarqueeTips("News", "Hello", 5);
            EngineLoop.RunFrames(3);

            Assert.Equal(messages, UIManager.Instance.braceletUI.Messages.Count);
        }

        // B5
        [Fact]
        public void FriendButton_ShowsApply_ThenItsEventsShowAndHideTheirViews()
        {
            var host = Layer.Host("Hotfix.Standard.UI.Bracelet.ApplyforFriendBtn", "ApplyforFriendBtn");
            var button = host.Unity.DllClass;
            try
            {
                Assert.Equal((true, false), (host.Slot(0).gameObject.activeSelf, host.Slot(2).gameObject.activeSelf));
                host.Slot(1).gameObject.SetActive(false);
                host.Slot(3).gameObject.SetActive(false);

                Assert.False(button.OnUIEventListener("applyfor", host.Go));
                Assert.True(host.Slot(1).gameObject.activeSelf);
                button.OnUIEventListener("removeFriend", host.Go);
                Assert.True(host.Slot(3).gameObject.activeSelf);
                button.OnUIEventListener("secondConfirm", host.Go);
                Assert.False(host.Slot(3).gameObject.activeSelf);
                button.OnUIEventListener("removeFriend", host.Go);
                button.OnUIEventListener("cancelConfirm", host.Go);
                Assert.False(host.Slot(3).gameObject.activeSelf);
                Assert.True(button.OnUIEventListener("other", host.Go));
            }
            finally
            {
                Object.Destroy(host.Go);
            }
        }
    }
}

namespace Tests.App
{
    using Hotfix.Standard.UI.Common;
    using static MainLogicShellKit;

    /// <summary>The common widgets (K1, K2), hosted on their prefabs.</summary>
    [Collection("App")]
    public class UiCommonTests
    {
        // K1
        [Fact]
        public void ExpandableText_ShowsAOneLinePreview_AndItsButtonsExpandAndPackIt()
        {
            var parent = new GameObject("List");
            parent.AddComponent<RectTransform>();
            parent.AddComponent<VerticalLayoutGroup>();
            var go = Object.Instantiate(Resources.Load<GameObject>("ExpandableText"), parent.transform);
            var unity = go.AddComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>();
            unity.scriptClassName = "Hotfix.Standard.UI.Common.ExpandableText";
            EngineLoop.RunFrame();
            var host = new XRBehaviourHost(unity);
            var text = (ExpandableText)host.Unity.DllClass;
            string full = "A long line\nof text " + new string('x', 60);
            try
            {
                text.SetText(full);
                Assert.Equal("A long lineof text " + new string('x', 31) + "...", host.Slot(0).GetComponent<Text>().text);
                Assert.Equal((true, false), (host.Slot(1).gameObject.activeSelf, host.Slot(2).gameObject.activeSelf));

                host.Slot(1).GetComponent<Button>().onClick.Invoke();
                Assert.Equal(full, host.Slot(0).GetComponent<Text>().text);
                Assert.True(host.Go.GetComponent<ContentSizeFitter>().enabled);
                Assert.Equal((false, true), (host.Slot(1).gameObject.activeSelf, host.Slot(2).gameObject.activeSelf));

                host.Go.GetComponent<RectTransform>().sizeDelta = new Vector2(929, 300);
                host.Slot(2).GetComponent<Button>().onClick.Invoke();
                Assert.EndsWith("...", host.Slot(0).GetComponent<Text>().text);
                Assert.False(host.Go.GetComponent<ContentSizeFitter>().enabled);

                text.SetText("short");
                Assert.Equal(("short", false, false), (host.Slot(0).GetComponent<Text>().text, host.Slot(1).gameObject.activeSelf, host.Slot(2).gameObject.activeSelf));
            }
            finally
            {
                Object.Destroy(parent);
            }
        }

        // K2
        [Fact]
        public void RadioButtonGroup_ShowsOneSelectedBackground_FindsButtonsByName_AndAClickCallsItsItem()
        {
            var host = Layer.Host("Hotfix.Standard.UI.Common.RadioButtonComponent", "RadioButtons");
            var group = (RadioButtonComponent)host.Unity.DllClass;
            var items = Enumerable.Range(1, 3).Select(i => (RadioButtonItem)host.Slot(i).GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass).ToArray();
            try
            {
                group.ShowItemExclusive("ExtralData2");
                Assert.Equal(new[] { false, true, false }, items.Select(i => UiSubfoldersKit.Slot(i, 0).GetComponent<Image>().enabled));

                int picked = 0;
                items[2].onSeclect = () => picked++;
                Button third = group.GetRadioBtnByName("ExtralData3");
                third.onClick.Invoke();
                Assert.Equal(1, picked);
                Assert.Same(host.Slot(3).GetComponent<Button>(), third);
                Assert.Null(group.GetRadioBtnByName("missing"));
            }
            finally
            {
                Object.Destroy(host.Go);
            }
        }
    }
}

namespace Tests.App
{
    using Baidu.Meta.MCK.Config.Define;
    using Baidu.Meta.MCK.MetaCore.Message;
    using static MainLogicShellKit;

    /// <summary>The nickname window, hosted on its prefab and opened by the app.</summary>
    [Collection("App")]
    public class UiRoleTests
    {
        /// <summary>The window on a player named Old; the roles put back afterwards.</summary>
        private sealed class Scene : IDisposable
        {
            public readonly XRBehaviourHost Window;
            public readonly UiSubfoldersKit.ServerCalls Server = new UiSubfoldersKit.ServerCalls();
            public readonly Heard Disabled = new Heard("ConferenceDisableAWSD");
            private readonly Role[] roles = Hotfix.DllMain.roles;

            public Scene()
            {
                Hotfix.DllMain.roles = new[] { new Role { name = "Old" } };
                Window = Layer.Host("Hotfix.Standard.UI.Role.ChangeName", "UI/ChangeName.prefab");
                UIManager.Instance.Open(Window.Go);
            }

            public InputField Input => Window.Slot(3).GetComponent<InputField>();
            public string Tips => Window.Slot(5).GetComponent<Text>().text;

            public void Next(string name)
            {
                Input.text = name;
                Window.Slot(2).GetComponent<Button>().onClick.Invoke();
            }

            /// <summary>The server's answer to the name check that the window asks through InternalRpc (the second check: the first is the CheckUserName message's).</summary>
            public void Answer(int code, string message)
            {
                NetworkCall check = null;
                Assert.True(AppFixture.RunUntil(() => (check = Server.Since.Where(c => c.Name == "CheckUserName").Skip(1).FirstOrDefault()) != null, 20));
                check.Reply((NetworkErrorCode)code, message);
                EngineLoop.RunFrames(2);
            }

            public void Dispose()
            {
                Disabled.Dispose();
                UIManager.Instance.Close(Window.Go);
                Object.Destroy(Window.Go);
                EngineLoop.RunFrame();
                Hotfix.DllMain.roles = roles;
            }
        }

        [Fact]
        public void Next_WithANewValidName_ChecksIt_ThenChangesTheRole()
        {
            using var scene = new Scene();
            using var enabled = new Heard("ConferenceEnableAWSD");
            Assert.Equal("Old", scene.Input.text);
            Assert.Single(scene.Disabled.Messages);

            scene.Next("Ann2");
            Assert.Equal("Ann2", scene.Server.Since.First(c => c.Name == "CheckUserName").Args[0]);
            scene.Answer(0, "");

            Assert.False(scene.Window.Go.activeSelf);
            Assert.Single(enabled.Messages);
            var change = scene.Server.Since.Single(c => c.Name == "ChangeRole");
            Assert.Equal("Ann2", change.Args[0]);
            change.Reply(NetworkErrorCode.OK, "");
            Assert.Equal("Ann2", Hotfix.DllMain.roles[0].name);
            Assert.Equal("昵称修改成功", Tips.Shown.Last());
        }

        [Fact]
        public void Next_ARefusedRoleChange_KeepsTheName()
        {
            using var scene = new Scene();
            scene.Next("Ann2");
            scene.Answer(0, "");
            scene.Server.Since.Single(c => c.Name == "ChangeRole").Reply(NetworkErrorCode.ERROR_PROHIBITED, "");
            Assert.Equal(("Old", "CREATE_NAME_ERROR1"), (Hotfix.DllMain.roles[0].name, Tips.Shown.Last()));
        }

        // A refused name marks its sensitive characters red.
        [Fact]
        public void Next_SensitiveName_MarksItsCharactersRed()
        {
            using var scene = new Scene();

            scene.Next("BadXyz");
            scene.Answer(1038, "[Bad]");

            Assert.True(scene.Window.Go.activeSelf);
            Assert.Equal("<color=red>B</color><color=red>a</color><color=red>d</color>Xyz", scene.Input.text);
            Assert.Equal("createname_sensitiveInfo", scene.Tips);
            Assert.Equal("CREATE_NAME_ERROR1", Tips.Shown.Last());
        }

        // The name rules before any check is asked.
        [Theory]
        [InlineData("Old", "昵称未修改！", null, "Old", false)]
        [InlineData("A", null, "createname_nameLengthNotEnough", "A", true)]
        [InlineData("", "CREATE_NAME_ERROR2", "createname_tips", "", true)]
        [InlineData("ab#c", null, "createname_specialChar", "ab<color=red>#</color>c", true)]
        public void Next_NameRules(string name, string tip, string tips, string shown, bool open)
        {
            using var scene = new Scene();
            int shownTips = Tips.Shown.Count;

            scene.Next(name);
            EngineLoop.RunFrames(10);

            Assert.Equal(tip, Tips.Shown.Skip(shownTips).LastOrDefault());
            if (tips != null) Assert.Equal(tips, scene.Tips);
            Assert.Equal((shown, open), (scene.Input.text, scene.Window.Go.activeSelf));
            Assert.Empty(scene.Server.Since.Where(c => c.Name == "CheckUserName"));
        }

        // No answer within 8 s closes the window and offers a retry that reopens it.
        [Fact]
        public void Next_WithoutAnAnswerIn8Seconds_OffersToRetry()
        {
            using var scene = new Scene();

            var before = UIManager.Instance.Opened.ToList();
            scene.Next("Ann2");
            EngineLoop.RunFrames(380);
            Assert.True(scene.Window.Go.activeSelf);
            GameObject retry = null;
            Assert.True(AppFixture.RunUntil(() => (retry = AppFixture.Window("UI/ServiceRetaining.prefab")) != null && !before.Contains(retry), 60));
            Assert.False(scene.Window.Go.activeSelf);

            var remind = retry.GetComponent<CommonRemindWindow>();
            Assert.Equal(("温馨提示", RemindWindowType.OnlyConfirm), (remind.titleText.text, remind.Type));
            remind.confirmBtn.onClick.Invoke();
            Assert.True(scene.Window.Go.activeSelf);
            Assert.False(retry.activeSelf);
            Object.Destroy(retry);
        }

        [Fact]
        public void RandomButtonFillsANameFromTheTable_AndClearEmptiesIt()
        {
            var table = Zion.Instance.MainConfig.GetConfig<RandomNameData>();
            (table.prefix, table.symbol, table.suffix) = (new List<string> { "Blue" }, new List<string> { "_" }, new List<string> { "Fox" });
            using var scene = new Scene();
            try
            {
                scene.Window.Slot(1).GetComponent<Button>().onClick.Invoke();
                Assert.Equal("Blue_Fox", scene.Input.text);

                scene.Window.Unity.DllClass.OnUIEventListener("Clear", scene.Window.Go);
                Assert.Equal("", scene.Input.text);
                Assert.Equal("createname_tips", scene.Tips);
            }
            finally
            {
                (table.prefix, table.symbol, table.suffix) = (null, null, null);
            }
        }
    }
}

namespace Tests.App
{
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>The gift centre's QR code on PC (G1): the app's OpenGiftCenter message, the code's own address reached through the process's HTTP proxy.</summary>
    [Collection("App")]
    public class UiSettingsTests
    {
        private const string Window = "UI/GiftCenter.prefab";

        /// <summary>A local HTTP proxy: records each request (its absolute URL and body) and answers with the reply given.</summary>
        private sealed class Proxy : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly IWebProxy saved = System.Net.Http.HttpClient.DefaultProxy;
            public readonly System.Collections.Concurrent.ConcurrentQueue<(string Url, string Body)> Requests = new System.Collections.Concurrent.ConcurrentQueue<(string, string)>();

            public Proxy(int status, string reply)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add($"http://*:{port}/");
                listener.Start();
                System.Net.Http.HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{port}");
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        Requests.Enqueue((context.Request.RawUrl, new System.IO.StreamReader(context.Request.InputStream).ReadToEnd()));
                        context.Response.StatusCode = status;
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                        await context.Response.OutputStream.WriteAsync(bytes);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                System.Net.Http.HttpClient.DefaultProxy = saved;
                listener.Stop();
            }
        }

        /// <summary>Turns frames until the condition holds, for at most 10 s of real time (the request runs on its own thread).</summary>
        private static bool Wait(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 10)
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(2);
            }
            return condition();
        }

        private static GameObject OpenGiftCenter()
        {
            MessageDispatcher.SendMessage("OpenGiftCenter");
            return UiSubfoldersKit.Opened(Window);
        }

        // G1
        [Fact]
        public void OpenGiftCenter_OnPC_PostsForTheQRCode_ShowsIt_AndKeepsIt()
        {
            string png = Convert.ToBase64String(new Texture2D(3, 2).EncodeToPNG());
            using var proxy = new Proxy(200, "{\"data\":{\"base64_str\":\"data:image/png;base64," + png + "\"}}");
            using var windows = new UiSubfoldersKit.Windows(Window);

            var window = OpenGiftCenter();
            Image code = window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().ExtralDatas[0].parama.GetComponent<Image>();
            Assert.True(Wait(() => code.sprite != null));

            var (url, body) = proxy.Requests.Single();
            Assert.Equal("http://qrcode.example/qrcode/api/v1/qrcode/genqrcode", url);
            Assert.StartsWith("{\"src_str\":\"https://vr.example/product/app\",\"force\":1,\"parameters\":{\"base64_en\":1,\"qrcode_level\":\"H\"", body);
            Assert.Equal((3, 2), (code.sprite.texture.width, code.sprite.texture.height));

            window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass.OnUIEventListener("Close", window);
            Assert.False(window.activeSelf);
            OpenGiftCenter();
            EngineLoop.RunFrames(20);
            Assert.Single(proxy.Requests);
        }

        // G1: a refused request or a reply without data leaves the code empty, and the next opening asks again.
        [Theory]
        [InlineData(500, "busy")]
        [InlineData(200, "{\"error\":1}")]
        public void OpenGiftCenter_WithoutACode_AsksAgainNextTime(int status, string reply)
        {
            using var proxy = new Proxy(status, reply);
            using var windows = new UiSubfoldersKit.Windows(Window);

            var window = OpenGiftCenter();
            Assert.True(Wait(() => proxy.Requests.Count == 1));
            System.Threading.Thread.Sleep(100);
            EngineLoop.RunFrames(5);
            Assert.Null(window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().ExtralDatas[0].parama.GetComponent<Image>().sprite);

            window.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass.OnUIEventListener("Close", window);
            OpenGiftCenter();
            Assert.True(Wait(() => proxy.Requests.Count == 2));
            System.Threading.Thread.Sleep(100);
        }
    }
}

namespace Tests.App
{
    using Baidu.Meta.MCK.AvatarLogic;
    using static MainLogicShellKit;

    /// <summary>The avatar preview of the integrated panels (A1, A2), reached through the main UI adaptor as the app's panel calls it.</summary>
    [Collection("App")]
    public class UiIntegratedPanelsTests
    {
        // A1, A2
        [Theory]
        [InlineData("{\"avatar_id\":100001}", "standardRoot", AvatarStyle.Generic, AvatarGender.Male)]
        [InlineData("{\"avatar_id\":3}", "specialModelRoot", AvatarStyle.Special, AvatarGender.Female)]
        public void OnPanelOpen_ShowsThePlayersModelBesideTheUI_ThenResetParentAndDisableRestoreIt(string transfiguration, string shown, AvatarStyle style, AvatarGender gender)
        {
            var me = GlobalData.Instance.Me;
            var saved = (me.transfiguration, me.AvatarStaticId, me.faces, UIManager.Instance.mCanvas);
            var specials = Baidu.Meta.MCK.MetaCore.Singleton<ClothingPropsManager>.Inst.specialCharacterData.avatars;
            specials.AddRange(Enumerable.Range(0, 4).Select(i => new SpecialCharacter { avatarType = (int)AvatarStyle.Special }));
            (me.transfiguration, me.AvatarStaticId, me.faces) = (transfiguration, 8, "{\"face\":1}");
            var canvas = UIManager.Instance.mCanvas = new GameObject("Canvas").AddComponent<Canvas>();
            var panel = Layer.Host("Hotfix.Standard.UI.IntegratedPanels.IntegratedPanel_ShowAvatar", "IntegratedPanel");
            try
            {
                UiSubfoldersKit.MainUI.ShowAvatarOnPanelOpen(panel.Go);
                var preview = (Hotfix.Standard.UI.IntegratedPanels.IntegratedPanel_ShowAvatar)panel.Unity.DllClass;
                var roots = new[] { preview.standardModelRoot, preview.specialModelRoot };
                Assert.True(AppFixture.RunUntil(() => roots.Any(r => r.gameObject.activeSelf), 20));

                Transform root = roots.Single(r => r.gameObject.activeSelf);
                Assert.Equal(shown, root.name);
                var model = root.GetComponentInChildren<AvatarModelBase>();
                Assert.StartsWith($"Avatar_{style}_{gender}", model.name);
                Assert.Equal("{\"face\":1}", model.Faces);
                Assert.Equal((RenderMode.WorldSpace, LayerMask.NameToLayer("ModelRT")), (canvas.renderMode, canvas.gameObject.layer));
                Assert.Same(model.GetModelCamera(), canvas.worldCamera);
                Assert.Null(root.parent);

                // A later preview of another style or gender makes and shows its own model
                (me.transfiguration, me.AvatarStaticId) = ("{\"avatar_id\":100001}", 9);
                UiSubfoldersKit.MainUI.ShowAvatarOnPanelOpen(panel.Go);
                Assert.True(AppFixture.RunUntil(() => preview.standardModelRoot.gameObject.activeSelf, 20));
                Assert.Contains(preview.standardModelRoot.GetComponentsInChildren<AvatarModelBase>(), m => m.name.StartsWith("Avatar_Generic_Female"));

                UiSubfoldersKit.MainUI.ShowAvatarResetParent(panel.Go);
                Assert.All(roots, r => Assert.Same(panel.Go.transform, r.parent));
                panel.Go.SetActive(false);
                Assert.Equal((RenderMode.ScreenSpaceOverlay, null), (canvas.renderMode, canvas.worldCamera));
            }
            finally
            {
                specials.Clear();
                (me.transfiguration, me.AvatarStaticId, me.faces, UIManager.Instance.mCanvas) = saved;
                CurAvatarModels.ClearAll();
                Object.Destroy(panel.Go);
                Object.Destroy(canvas.gameObject);
                foreach (var root in new[] { "standardRoot", "specialModelRoot" }.Select(GameObject.Find).Where(r => r != null)) Object.Destroy(root);
                EngineLoop.RunFrame();
            }
        }
    }
}

namespace Tests.App
{
    using Baidu.Meta.MCK.Config.Define;
    using Baidu.Meta.MCK.World.Protocol.Defines;
    using Hotfix.Standard.Mansion;
    using Hotfix.Standard.NPC;

    /// <summary>The mansion portal (M1–M3): the entrance and its NPC on the scene object, entered by the player's trigger.</summary>
    [Collection("App")]
    public class UiMansionTests
    {
        private const string Panel = "UI/MansionPanel.prefab";
        private readonly AppFixture app;

        public UiMansionTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The portal object with its NPC and entrance behaviours, the NPC's first function of the given type.</summary>
        private sealed class Portal : IDisposable
        {
            public readonly GameObject Go = Object.Instantiate(Resources.Load<GameObject>("MansionPortal"));
            public readonly GameObject Player = new GameObject("Feet") { tag = "SelfPlayer" };
            public readonly UiSubfoldersKit.ServerCalls Server = new UiSubfoldersKit.ServerCalls();
            private readonly Func<string, string, (int, string)> reply;
            private readonly AppFixture app;
            public string List = "{\"data\":[{\"project_name\":\"North Hall\",\"defaultSpaceId\":\"88\"},{\"project_name\":\"South Hall\",\"defaultSpaceId\":\"89\"}]}";

            public Portal(AppFixture app, string type)
            {
                this.app = app;
                reply = app.Server.Reply;
                app.Server.Reply = (path, body) => path.EndsWith("/isv_list") ? (200, List) : reply(path, body);
                Player.AddComponent<CapsuleCollider>();
                Go.AddComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().scriptClassName = typeof(TransMansionNpc).FullName;
                Go.AddComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().scriptClassName = typeof(MansionEntrance).FullName;
                EngineLoop.RunFrames(2);
                Npc.NetObj.ReceiveClientFunctions(new List<ClientFunction> { new ClientFunction { Type = type, Name = "mansion", TriggerType = "TransNpc" } });
            }

            public TransMansionNpc Npc => Go.GetComponents<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>()[0].DllClass as TransMansionNpc;
            public void Enter() => Npc.OnTriggerEnter(Player.GetComponent<Collider>());
            public void Leave() => Npc.OnTriggerExit(Player.GetComponent<Collider>());

            public void Dispose()
            {
                app.Server.Reply = reply;
                var panel = GameObject.Find(Panel + "(Clone)") ?? UIManager.Instance.Opened.FirstOrDefault(w => w != null && w.name.StartsWith(Panel));
                UIManager.Instance.Close(panel);
                Object.Destroy(panel);
                Object.Destroy(Go);
                Object.Destroy(Player);
                EngineLoop.RunFrame();
            }
        }

        /// <summary>The rows that the panel's list made from the list data.</summary>
        private static MansionItemUI[] Rows(MansionPanel panel) => UiSubfoldersKit.Slot(panel, 0).GetComponentsInChildren<MansionItemUI>();

        // M1, M2
        [Fact]
        public void IsvPortal_ListsTheSpacesEachVisit_AndAPickedSpaceTransfersThere()
        {
            using var portal = new Portal(app, "trans_isv");

            portal.Enter();
            var window = UiSubfoldersKit.Opened(Panel, 100);
            var panel = window.GetComponent<MansionPanel>();
            Assert.StartsWith("?client_type=", app.Server.Last("/project/isv_list").Query);
            Assert.Equal(new[] { "North Hall", "South Hall" }, Rows(panel).Select(r => UiSubfoldersKit.Text(r, 1)));
            var south = Rows(panel)[1];

            panel.OnUIEventListener("EnterSpace", south.gameObject);
            Assert.Equal("#TransNpc mansion 89", portal.Server.Command("#TransNpc").Args[1]);
            Assert.False(window.activeSelf);

            portal.List = "{\"data\":[{\"project_name\":\"East Hall\",\"defaultSpaceId\":\"90\"}]}";
            portal.Enter();
            Assert.True(AppFixture.RunUntil(() => window.activeSelf && Rows(panel).Length == 1 && UiSubfoldersKit.Text(Rows(panel)[0], 1) == "East Hall", 100));
            Assert.Same(window, UIManager.Instance.Opened.Single(w => w != null && w.name.StartsWith(Panel)));
            panel.OnUIEventListener("EnterSpace", Rows(panel)[0].gameObject);
            Assert.Equal("#TransNpc mansion 90", portal.Server.Commands("#TransNpc").Last().Args[1]);
        }

        // M1: a space set by the app is entered once without a list; a copy portal transfers at once.
        [Theory]
        [InlineData("trans_isv", true, "#TransNpc mansion 4321")]
        [InlineData("trans_copy", false, "#TransNpc mansion")]
        public void Portal_TransfersWithoutAList(string type, bool preset, string command)
        {
            var saved = (Hotfix.DllMain.flutterSetSpaceId, Hotfix.DllMain.flutterInitSpaceId);
            (Hotfix.DllMain.flutterSetSpaceId, Hotfix.DllMain.flutterInitSpaceId) = (preset, 4321);
            using var portal = new Portal(app, type);
            try
            {
                portal.Enter();

                Assert.Equal(command, portal.Server.Command("#TransNpc").Args[1]);
                Assert.False(Hotfix.DllMain.flutterSetSpaceId);
                EngineLoop.RunFrames(5);
                Assert.Null(AppFixture.Window(Panel));
            }
            finally
            {
                (Hotfix.DllMain.flutterSetSpaceId, Hotfix.DllMain.flutterInitSpaceId) = saved;
            }
        }

        // M3
        [Fact]
        public void List_ClosesByItsButton_OrWhenThePlayerLeaves()
        {
            using var portal = new Portal(app, "trans_isv");
            portal.Enter();
            var window = UiSubfoldersKit.Opened(Panel, 100);

            UiSubfoldersKit.Click(window.GetComponent<MansionPanel>(), 1);
            Assert.False(window.activeSelf);

            portal.Enter();
            Assert.True(AppFixture.RunUntil(() => window.activeSelf, 100));
            portal.Leave();
            Assert.False(window.activeSelf);

            // Walking through before the list comes: the late list stays closed
            int asked = app.Server.Requests.Count;
            portal.Enter();
            portal.Leave();
            Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Count > asked, 100));
            EngineLoop.RunFrames(10);
            Assert.False(window.activeSelf);
        }
    }
}

namespace Tests.App
{
    using System.Reflection;
    using Hotfix.Standard.UI;

    /// <summary>The activity boards of the big world (W1–W4) and their prompt (I1), placed by InteractiveMngr on the app's board messages.</summary>
    [Collection("App")]
    public class UiActivityBoardTests
    {
        private const string List = "{\"code\":0,\"data\":[{\"activity_id\":1,\"activity_name\":\"Lantern Fair\",\"thumbnail_url\":\"http://img/1.png\",\"associated_place\":\"5,1,2,3\"},{\"activity_id\":2,\"activity_name\":\"Boat Race\",\"thumbnail_url\":\"http://img/2.png\"}]}";
        private readonly AppFixture app;

        public UiActivityBoardTests(AppFixture app)
        {
            this.app = app;
        }

        private static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

        /// <summary>The board spot of the scene, the board the manager places on it (its prefab carrying the board class), the list served.</summary>
        private sealed class Board : IDisposable
        {
            public readonly GameObject Spot = new GameObject("BoardSpot");
            public readonly GameObject Feet = new GameObject("Feet") { tag = "SelfPlayer" };
            public GameObject Go;
            private readonly Func<string, string, (int, string)> reply;
            private readonly AppFixture app;

            public Board(AppFixture app, string message, string prefab)
            {
                this.app = app;
                reply = app.Server.Reply;
                app.Server.Reply = (path, body) => path.EndsWith("/activity_list/list") ? (200, List) : reply(path, body);
                Feet.AddComponent<CapsuleCollider>();
                _ = Hotfix.Standard.Singleton<InteractiveMngr>.Inst; // the start builds it (DllMain.StartUp, branch jobs12); here at the latest
                MessageDispatcher.SendMessageData(message, Spot);
                Assert.True(AppFixture.RunUntil(() => Spot.transform.childCount > 0, 5));
                Go = Spot.transform.GetChild(0).gameObject;
                Assert.Equal(prefab, Go.name);
                EngineLoop.RunFrame();
            }

            public Hotfix.Standard.UI.BaseInteractiveObj Script => (Hotfix.Standard.UI.BaseInteractiveObj)Go.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass;
            public Image[] Images => (Image[])Field(Script, "images");
            public bool Loaded() => AppFixture.RunUntil(() => Images != null, 100);

            public void Dispose()
            {
                app.Server.Reply = reply;
                Script?.OnTriggerExit(Feet.GetComponent<Collider>());
                Object.Destroy(Spot);
                Object.Destroy(Feet);
                EngineLoop.RunFrame();
            }
        }

        // W1
        [Theory]
        [InlineData("InteractiveObj_HotEventsBoard", "UI/HotEventsDisplayBoard.prefab", "HotEventsBoard", "hot_events")]
        [InlineData("InteractiveObj_PopularRecommendationBoard", "UI/PopularRecommendationDisplayBoard.prefab", "PopularRecommendationBoard", "popular_recommendations")]
        public void Board_LoadsItsActivities_AndCrossFadesThemEveryFiveSeconds(string message, string prefab, string board, string type)
        {
            using var scene = new Board(app, message, prefab);

            Assert.Equal(board, scene.Script.GetType().Name);
            Assert.True(scene.Loaded());
            Assert.Equal("?type_desc=" + type, app.Server.Last("/activity_list/list").Query);
            var images = scene.Images;
            Assert.Equal(new[] { "http://img/1.png", "http://img/2.png" }, images.Select(i => i.sprite.name));
            Assert.Equal(new[] { true, false }, images.Select(i => i.gameObject.activeSelf));
            Assert.False(((GameObject)Field(scene.Script, "loadingImage")).activeSelf);

            EngineLoop.RunFrames(251);
            Assert.True(images[1].gameObject.activeSelf);
            Assert.True(images[1].color.a < 1f);
            EngineLoop.RunFrames(55);
            Assert.Equal((false, true, 1f), (images[0].gameObject.activeSelf, images[1].gameObject.activeSelf, images[1].color.a));

            scene.Go.SetActive(false);
            EngineLoop.RunFrame();
            Assert.Null(scene.Images);
            Assert.True(images[0] == null);
        }

        // W2, I1, W3
        [Fact]
        public void PlayerNearTheBoard_GetsThePrompt_WhoseButtonOpensTheDetails_AndLeavingClosesIt()
        {
            using var scene = new Board(app, "InteractiveObj_HotEventsBoard", "UI/HotEventsDisplayBoard.prefab");
            Assert.True(scene.Loaded());

            scene.Script.OnTriggerEnter(scene.Feet.GetComponent<Collider>());
            var prompt = UiSubfoldersKit.Opened("UI/ActivityBoardInteractionPanel.prefab");
            var promptScript = prompt.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass;
            EngineLoop.RunFrame();
            var button = (Button)Field(promptScript, "vierDetailBtn");
            button.onClick.Invoke();

            var details = UiSubfoldersKit.Opened("mobile/UI/ActivityBoardDetailPanel.prefab");
            var panel = details.GetComponent<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().DllClass;
            Assert.True(AppFixture.RunUntil(() => ((Text)Field(panel, "activitNameText")).text == "Lantern Fair", 5));
            Assert.Equal("热门活动", ((Text)Field(panel, "titleText")).text);
            Assert.False(button.gameObject.activeSelf);

            scene.Script.OnTriggerExit(scene.Feet.GetComponent<Collider>());
            Assert.True(prompt == null || !prompt.activeSelf);
            UIManager.Instance.Close(details);
            Object.Destroy(details);
        }

        // W4
        [Fact]
        public void OnTheHeadset_GazingAtTheBoardFromNearby_ShowsTheDetailsBesideIt_OnceMade()
        {
            int platform = Hotfix.DllMain.curPlatform;
            Hotfix.DllMain.curPlatform = Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.VR;
            var player = Baidu.VR.Player.Instance.transform;
            Vector3 at = player.position;
            try
            {
                using var scene = new Board(app, "InteractiveObj_HotEventsBoard", "UI/HotEventsDisplayBoard.prefab");
                Assert.True(scene.Loaded());
                var gaze = scene.Go.transform.Find("Bg").GetComponent<TeleportEventListener>();
                player.position = scene.Go.transform.position + new Vector3(10, 0, 0);
                gaze.onHoverEnter(default);
                EngineLoop.RunFrames(3);
                Assert.Null(Field(scene.Script, "detailPanelObj"));

                player.position = scene.Go.transform.position + new Vector3(2, 0, 0);
                gaze.onHoverEnter(default);
                GameObject details = null;
                Assert.True(AppFixture.RunUntil(() => (details = (GameObject)Field(scene.Script, "detailPanelObj")) != null, 5));
                Assert.Equal(("UI/ActivityBoardDetailPanel.prefab", scene.Spot.transform), (details.name, details.transform.parent));
                details.SetActive(false);
                gaze.onHoverEnter(default);
                Assert.True(details.activeSelf);
            }
            finally
            {
                player.position = at;
                Hotfix.DllMain.curPlatform = platform;
            }
        }
    }
}

namespace Tests.App
{
    using Hotfix.Standard.BigWorld.Scene;

    /// <summary>The meeting-hall cutscene (W5) as the hall's loading calls SceneMeetingTransfer.</summary>
    [Collection("App")]
    public class UiMeetingTimelineTests
    {
        /// <summary>The player's avatar (the animator the cutscene clones) and the world and space, put back afterwards.</summary>
        private sealed class Scene : IDisposable
        {
            public readonly GameObject Avatar = new GameObject("PlayerAvatar");
            private readonly (WorldInfo, Space) saved = (GlobalData.Instance.CurWorld, GlobalData.Instance.CurSpace);

            public Scene()
            {
                Avatar.AddComponent<Animator>();
                Avatar.transform.SetParent(Baidu.VR.Player.Instance.transform, false);
                GlobalData.Instance.CurWorld = new WorldInfo { bigWorldSpaceId = 100 };
                GlobalData.Instance.CurSpace = new Space { id = 7 };
            }

            public SceneMeetingTimeline Timeline()
            {
                GameObject go = null;
                Assert.True(AppFixture.RunUntil(() => (go = GameObject.Find("LoadMeetTimeline.prefab")) != null, 5));
                return go.GetComponent<SceneMeetingTimeline>();
            }

            public void Dispose()
            {
                (GlobalData.Instance.CurWorld, GlobalData.Instance.CurSpace) = saved;
                Object.Destroy(Avatar);
                var left = GameObject.Find("LoadMeetTimeline.prefab");
                if (left != null) Object.Destroy(left);
                EngineLoop.RunFrame();
            }
        }

        private static Transform Slot(SceneMeetingTimeline timeline, int i) => UiSubfoldersKit.Slot(timeline, i).transform;

        // W5
        [Fact]
        public void Enter_PlacesTheAvatarsCloneAtTheAnchor_SwitchesCamerasAsTheShotRuns_AndCompleteEndsIt()
        {
            using var scene = new Scene();

            SceneMeetingTransfer.Get().PrepareEnter();
            var timeline = scene.Timeline();
            EngineLoop.RunFrame();

            Assert.Equal("PlayerAvatar(Clone)", Slot(timeline, 3).GetChild(0).name);
            Assert.Same(Slot(timeline, 1), Slot(timeline, 0).parent);
            Assert.Equal(Vector3.one * 1000, timeline.transform.localPosition);
            EngineLoop.RunFrames(60);
            Assert.Same(Slot(timeline, 2), Slot(timeline, 0).parent);
            var director = Slot(timeline, 4).GetComponent<UnityEngine.Playables.PlayableDirector>();
            EngineLoop.RunFrames(150);
            Assert.InRange(director.time, 1, 3.9);

            SceneMeetingTransfer.Get().CompleteEnter();
            EngineLoop.RunFrame();
            Assert.True(timeline.gameObject == null);
        }

        // W5: the exit waits for the big world, then plays the end of the shot from 4.5 s and ends a second later.
        [Fact]
        public void Exit_WaitsForTheBigWorld_ThenPlaysTheEnd_AndEndsASecondLater()
        {
            using var scene = new Scene();

            SceneMeetingTransfer.Get().PrepareExit();
            var timeline = scene.Timeline();
            EngineLoop.RunFrame();
            Assert.Same(Slot(timeline, 2), Slot(timeline, 0).parent);

            SceneMeetingTransfer.Get().CompleteExit();
            EngineLoop.RunFrames(120);
            Assert.True(timeline.gameObject != null);
            GlobalData.Instance.CurSpace = new Space { id = 100 };
            var director = Slot(timeline, 4).GetComponent<UnityEngine.Playables.PlayableDirector>();
            Assert.True(AppFixture.RunUntil(() => director.time >= 4.5, 60));
            Assert.Same(Slot(timeline, 1), Slot(timeline, 0).parent);
            Assert.True(AppFixture.RunUntil(() => timeline.gameObject == null, 60));
        }
    }
}
