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

    /// <summary>The collection screen (C1–C14), opened through the main UI adaptor as the app's menu opens it.</summary>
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

        // C1
        [Fact]
        public void OpenCollectionPanel_AsksTheServer_MarksCollectedItems_AndShowsTheNextRewardTier()
        {
            using var scene = new Scene();
            var panel = scene.Open();

            Assert.Equal(CollectionItemStatus.Collected, scene.Items.datas[0].status);
            Assert.Equal("未收藏: 1/2", UiSubfoldersKit.Text(scene.Tile(panel, "Pearl"), 6));
            Assert.Equal("点击收藏: 1/1", UiSubfoldersKit.Text(scene.Tile(panel, "Scallop"), 7));
            Assert.Equal(1, scene.Tabs.tabDatas[0].collectedCount);
            Assert.Equal("Shells藏品收集", UiSubfoldersKit.Text(panel, 19));
            Assert.Equal("0", UiSubfoldersKit.Text(panel, 9));
            Assert.True(UiSubfoldersKit.Slot(panel, 12).activeSelf);
            Assert.True(UiSubfoldersKit.Slot(panel, 13).GetComponent<Button>().interactable);
        }

        // C2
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

        // C3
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
        }

        // C4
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

        // C5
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

        // C6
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

        // C7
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

        // C7: a refused add leaves the item in the pack and tells so.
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

        // C8, C9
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

        // C10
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

        // C11
        [Fact]
        public void DetailsGoToButton_ClosesTheDetails_AndAsksToTeleportToTheItem()
        {
            using var scene = new Scene();
            var details = Details(scene, scene.Open());

            UiSubfoldersKit.Click(details, 2);

            Assert.False(details.gameObject.activeSelf);
            scene.Server.Command("#explore_coll_trans 101");
        }

        // C12, C14
        [Fact]
        public void CollectionIdAndResourcePath_AreLookedUpInTheConfig()
        {
            using var scene = new Scene();
            var m = CollectionManager.Inst;

            Assert.Equal((102L, 103L, 0L), (m.GetCollectionId(502UL), m.GetCollectionId(new List<ulong> { 999, 503, 502 }), m.GetCollectionId(new List<ulong> { 999 })));
            Assert.Equal(("Collection/Jade.png", "", ""), (m.GetResourcePath("201"), m.GetResourcePath("999"), m.GetResourcePath("")));
        }

        // C13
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
    }
}
