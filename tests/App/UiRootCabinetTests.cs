using System;
using System.Linq;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.MetaCore;
using com.ootii.Messages;
using Hotfix.Standard.SCComponent;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Layer = Tests.App.MainLogicShellKit.Layer;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>The display cabinet of the personal space: its prompt, its stored item and its editor's lists.</summary>
    [Collection("App")]
    public class UiRootCabinetTests
    {
        private readonly AppFixture app;

        public UiRootCabinetTests(AppFixture app)
        {
            this.app = app;
        }

        private static SCManager Manager => Hotfix.Standard.Singleton<SCManager>.Inst;

        /// <summary>A cabinet of the scene as the app's component object hosts it, with a root for its item.</summary>
        private static CabinetComponent Cabinet(string objId)
        {
            var cabinet = (CabinetComponent)Layer.Host("Hotfix.Standard.UI.CabinetComponent", "Cabinet-" + objId).Unity.DllClass;
            cabinet.cabinetObj = cabinet.gameObject;
            cabinet.cameraRoot = new GameObject("CameraRoot-" + objId);
            cabinet.itemRoot = new GameObject("ItemRoot-" + objId);
            cabinet.itemRoot.transform.SetParent(cabinet.transform);
            cabinet.ComponentObjId = objId;
            return cabinet;
        }

        /// <summary>Sets the copy the player is in and their own copy; gives back a way to put them back.</summary>
        private static Action InCopy(ulong current, ulong mine)
        {
            var network = NetworkManager.Instance;
            var (was, wasMine) = (network.CurSpaceCopyId, network.MySpaceCopyId);
            (network.CurSpaceCopyId, network.MySpaceCopyId) = (current, mine);
            return () => (network.CurSpaceCopyId, network.MySpaceCopyId) = (was, wasMine);
        }

        // The player's entry waits for the copy to be known; only the owner's cabinet offers the editor; leaving takes the offer away
        [Theory]
        [InlineData(12UL, true)]
        [InlineData(13UL, false)]
        public void Entering_OffersTheEditorOnlyInYourOwnCopy_AndLeavingClosesTheOffer(ulong copy, bool offered)
        {
            var cabinet = Cabinet("obj-12");
            var me = NpcScene.Collider("SelfPlayer");
            var putBack = InCopy(0, 12);
            try
            {
                cabinet.OnTriggerEnter(me);
                AppFixture.RunUntil(() => false, 5);
                Assert.Null(cabinet.interactivePanel);
                NetworkManager.Instance.CurSpaceCopyId = copy;
                AppFixture.RunUntil(() => cabinet.interactivePanel != null, 10);
                Assert.Equal(offered, cabinet.interactivePanel != null && Baidu.Meta.MCK.UI.UIManager.Instance.Opened.Contains(cabinet.interactivePanel));
                cabinet.OnTriggerExit(me);
                Assert.Null(cabinet.interactivePanel);
                Assert.Null(Hotfix.Standard.Singleton<InteractiveMngr>.Inst.CurInteractiveObj);
            }
            finally
            {
                putBack();
                Hotfix.Standard.Singleton<InteractiveMngr>.Inst.CurInteractiveObj = null;
                Object.Destroy(cabinet.gameObject);
                Object.Destroy(cabinet.cameraRoot);
                Object.Destroy(me.gameObject);
                EngineLoop.RunFrame();
            }
        }

        // A cabinet taken away while the copy is not yet known offers nothing later, and its object is noted as removed
        [Fact]
        public void CabinetRemovedWhileWaiting_OffersNothing_AndIsNotedAsRemoved()
        {
            var cabinet = Cabinet("obj-12b");
            var me = NpcScene.Collider("SelfPlayer");
            var putBack = InCopy(0, 12);
            int opened = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.Count;
            try
            {
                cabinet.OnTriggerEnter(me);
                Object.Destroy(cabinet.gameObject);
                EngineLoop.RunFrame();
                NetworkManager.Instance.CurSpaceCopyId = 12;
                AppFixture.RunUntil(() => false, 10);
                Assert.Equal(opened, Baidu.Meta.MCK.UI.UIManager.Instance.Opened.Count);
                Assert.Null(cabinet.interactivePanel);
                Assert.DoesNotContain(cabinet, Manager.cabinetComponents);
                Assert.Contains("obj-12b", Manager.removedComponentObjIds);
            }
            finally
            {
                putBack();
                Hotfix.Standard.Singleton<InteractiveMngr>.Inst.CurInteractiveObj = null;
                Manager.removedComponentObjIds.Remove("obj-12b");
                Object.Destroy(cabinet.cameraRoot);
                Object.Destroy(me.gameObject);
            }
        }

        // After the scene loads, the owner's cabinet shows its item from the item's own config, a visitor's from the stored model
        // (an item the backpack tables do not know shows nothing, even with a stored model)
        [Theory]
        [InlineData(13UL, true, "Cabinet/Cup13.prefab")]
        [InlineData(14UL, true, "Cabinet/Vase13.prefab")]
        [InlineData(13UL, false, null)]
        public void SceneLoad_ShowsTheStoredItem_ByItemIdInYourOwnCopy_ElseFromTheStoredModel(ulong mine, bool known, string shown)
        {
            var items = Baidu.VR.Singleton<BackPackConfigManager>.Instance.MainConfig.GetConfig<BackpackTypeConfig>().Items;
            if (known)
            {
                items["131"] = new PropItemConfig { ItemName = "cup", ItemUrl = "[bundle],Cabinet/Cup13.prefab", SubType = 8 };
            }
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/association/query") ? (200, "{\"error_code\":\"suc0000\",\"data\":{\"association_config\":{\"components\":[{\"id\":\"obj-13\",\"itemStaticId\":\"131\",\"itemId\":\"1310\",\"itemType\":\"Souvenir\",\"model\":{\"bundle\":\"Cabinet/Vase13.prefab\"}}]}}}") : saved(path, body);
            var cabinet = Cabinet("obj-13");
            var putBack = InCopy(13, mine);
            try
            {
                MessageDispatcher.SendMessageData("sceneLoadCompleteMessage", null);
                Assert.True(AppFixture.RunUntil(() => cabinet.itemRoot.transform.childCount > 0, known ? 300 : 60) || shown == null);
                if (shown == null)
                {
                    Assert.True(Manager.AssociationConfigDic.ContainsKey("obj-13"));
                    Assert.Equal(0, cabinet.itemRoot.transform.childCount);
                    return;
                }
                Assert.StartsWith(shown, cabinet.itemRoot.transform.GetChild(0).name);
                Assert.Equal(mine == 13 ? ("131", "1310") : ("", ""), (cabinet.StaticId, cabinet.NId));
            }
            finally
            {
                putBack();
                app.Server.Reply = saved;
                items.Remove("131");
                Object.Destroy(cabinet.gameObject);
                Object.Destroy(cabinet.cameraRoot);
                Manager.AssociationConfigDic.Clear();
                EngineLoop.RunFrame();
            }
        }

        // With no collectible to show the editor asks for the collectible tables and lists them when they come; a cell shows its
        // details and time left; a souvenir without a limit says so, and placing it puts its model in the cabinet
        [Fact]
        public void Editor_ListsCollectiblesWhenTheirTablesCome_ShowsTheChosenItem_AndPlacesItsModel()
        {
            var nftCfg = new PropNFTConfig { ItemName = "鼎", Desc = "青铜鼎", highModelUrl = "http://127.0.0.1/ding.glb" };
            var nft = new PackItemZData { nId = 1400, staticId = 140, count = 1, limitTime = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 7200, cfg = nftCfg };
            var souvenir = new PackItemZData { nId = 1410, staticId = 141, count = 1, cfg = new PropItemConfig { SubType = 8, ItemName = "杯", Desc = "纪念杯", ItemUrl = "[bundle],Cabinet/Cup14.prefab" } };
            var (nfts, props) = (BackpackDataManager.Instance.GetDataList(3), BackpackDataManager.Instance.GetDataList(1));
            props.Add(souvenir);
            var cabinet = Cabinet("obj-14");
            var saved = app.Server.Reply;
            try
            {
                int downloads = NftConfigManager.Instance.Downloads;
                var before = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.ToList();
                cabinet.DoAction();
                var window = CoreEventsRpcTests.NewWindow("UI/CabinetEditPanel.prefab", before).transform;
                Assert.Equal(downloads + 1, NftConfigManager.Instance.Downloads);
                Assert.Equal(0, window.Find("NFTContent").childCount);

                nft.NFTCfg = nftCfg;
                nfts.Add(nft);
                MessageDispatcher.SendMessageData(PropMsg.GLB_NFT_REFRESH.ToString(), null);
                Assert.Equal(1, window.Find("NFTContent").childCount);
                window.Find("NFTToggle").GetComponent<Toggle>().isOn = true;
                Assert.Equal((true, false), (window.Find("NFTScrollView").gameObject.activeSelf, window.Find("SouvenirScrollView").gameObject.activeSelf));

                window.Find("NFTContent").GetChild(0).GetComponent<Button>().onClick.Invoke();
                Assert.True(window.Find("CabinetItemDetail").gameObject.activeSelf);
                Assert.Equal(("鼎", "青铜鼎"), (window.Find("BG/Name").GetComponent<Text>().text, window.Find("BG/Desc").GetComponent<Text>().text));
                string left = window.Find("BG/ExpireTime").GetComponent<Text>().text;
                Assert.Equal(Hotfix.Standard.Utils.GetCDShowTime(TimeSpan.FromSeconds(7199)).Substring(0, 2), left.Substring(0, 2));

                window.Find("SouvenirContent").GetChild(0).GetComponent<Button>().onClick.Invoke();
                Assert.Equal(Hotfix.Standard.Utils.GetText("Prop_NoLimitTime"), window.Find("BG/ExpireTime").GetComponent<Text>().text);
                window.Find("OutsideClick").GetComponent<Button>().onClick.Invoke();
                Assert.False(window.Find("CabinetItemDetail").gameObject.activeSelf);
                window.Find("Place").GetComponent<Button>().onClick.Invoke();
                Assert.True(window.Find("LoadStatus/Loading").gameObject.activeSelf);
                Assert.True(AppFixture.RunUntil(() => cabinet.itemRoot.transform.childCount > 0, 10));
                Assert.StartsWith("Cabinet/Cup14.prefab", cabinet.itemRoot.transform.GetChild(0).name);
                Assert.False(window.Find("LoadStatus/Loading").gameObject.activeSelf);

                // closed while the NFT's countdown runs, the countdown stops with it
                window.Find("NFTContent").GetChild(0).GetComponent<Button>().onClick.Invoke();
                string failed = null;
                Application.LogCallback got = (text, trace, type) => failed ??= text.StartsWith("DOTween") ? text : null;
                Application.logMessageReceived += got;
                window.Find("CloseBtn").GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrames(30);
                Application.logMessageReceived -= got;
                Assert.Null(failed);
            }
            finally
            {
                app.Server.Reply = saved;
                nfts.Remove(nft);
                props.Remove(souvenir);
                Object.Destroy(cabinet.gameObject);
                Object.Destroy(cabinet.cameraRoot);
                Manager.AssociationConfigDic.Clear();
                EngineLoop.RunFrame();
            }
        }

        // A collectible's model from the game's server: placed, a glTF file shows its nodes under the cabinet's item root; a file
        // that cannot be fetched or read (a model of another kind, a zip holding none) shows the load failure
        [Theory]
        [InlineData("/ding.glb", true)]
        [InlineData("/gone.glb", false)]
        [InlineData("/ding.fbx", false)]
        [InlineData("/ding.zip", false)]
        public void Editor_PlacesACollectibleWhoseModelIsAServedGltf_ElseShowsTheLoadFailure(string file, bool shown)
        {
            // a GLB of one node: header and JSON chunk (padded to 4 bytes), every byte below 0x80 so the UTF-8 reply keeps it
            const string json = "{\"asset\":{\"version\":\"2.0\"},\"nodes\":[{\"name\":\"ding\"}]}   ";
            string glb = $"glTF\u0002\0\0\0{(char)(20 + json.Length)}\0\0\0{(char)json.Length}\0\0\0JSON{json}";
            var nftCfg = new PropNFTConfig { ItemName = "鼎", highModelUrl = app.Server.Url + file };
            var nft = new PackItemZData { nId = 1420, staticId = 142, count = 1, cfg = nftCfg, NFTCfg = nftCfg };
            var nfts = BackpackDataManager.Instance.GetDataList(3);
            nfts.Add(nft);
            var cabinet = Cabinet("obj-15");
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path == "/ding.glb" ? (200, glb) : path == "/gone.glb" ? (404, "") : saved(path, body);
            try
            {
                var before = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.ToList();
                cabinet.DoAction();
                var window = CoreEventsRpcTests.NewWindow("UI/CabinetEditPanel.prefab", before).transform;
                window.Find("NFTContent").GetChild(0).GetComponent<Button>().onClick.Invoke();
                window.Find("Place").GetComponent<Button>().onClick.Invoke();
                Assert.True(AppFixture.RunUntil(() => !window.Find("LoadStatus/Loading").gameObject.activeSelf, 60));
                Assert.Equal((shown, !shown, 0f), (cabinet.itemRoot.transform.childCount > 0 && cabinet.itemRoot.transform.GetChild(0).GetChild(0).name == "ding", window.Find("LoadStatus/LoadFail").gameObject.activeSelf, cabinet.itemRoot.transform.localPosition.z));
                window.Find("CloseBtn").GetComponent<Button>().onClick.Invoke();
            }
            finally
            {
                app.Server.Reply = saved;
                nfts.Remove(nft);
                Object.Destroy(cabinet.gameObject);
                Object.Destroy(cabinet.cameraRoot);
                Manager.AssociationConfigDic.Clear();
                EngineLoop.RunFrame();
            }
        }

        private System.Collections.Generic.List<ProjectData> zones;

        /// <summary>The zone list as the main UI opens it, listing this zone first and the others after it (the manager's zones put back by CloseZones), and its row.</summary>
        private DownloadItem ZoneRow(ProjectData zone, params ProjectData[] others)
        {
            UiRootZoneDownloadTests.StartManager(app);
            var projs = Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst.projs;
            zones = projs.ToList();
            projs.Clear();
            projs.Add(zone);
            projs.AddRange(others);
            UiRootTests.MainUI.OpenDownloadPanel();
            GameObject panel = null;
            Assert.True(AppFixture.RunUntil(() => (panel = AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab")) != null, 20));
            EngineLoop.RunFrames(2);
            return panel.GetComponentsInChildren<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().Select(h => h.DllClass).OfType<DownloadItem>().Single(r => r.info == zone);
        }

        private void CloseZones()
        {
            var panel = AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab");
            if (panel != null) Baidu.Meta.MCK.UI.UIManager.Instance.Close(panel);
            if (zones != null)
            {
                var projs = Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst.projs;
                projs.Clear();
                projs.AddRange(zones);
            }
            EngineLoop.RunFrame();
        }

        private static Transform Slot(DownloadItem row, int i) => row.BaseMono.ExtralDatas[i].parama;

        // A zone row's delete, confirmed, takes the zone off the list and resets it, forgets it and deletes its downloaded files; the next zone stays
        [Fact]
        public void ZoneRow_ConfirmedDelete_TakesTheZoneOffTheList_ForgetsIt_AndDeletesItsFiles()
        {
            var zone = new ProjectData { projectId = 9103, name = "林间", totalSize = 1024, curSize = 1024, resourceDir = "wood", status = DownLoadStatus.SUCCESS, isNew = true };
            SpaceManager.projItems[9103] = zone;
            SpaceManager.AddLocalProject(9103, null);
            string dir = Baidu.VR.Zion.Internal.ILRuntimeAddition.PathUtils.GetPersistentDataPath("wood");
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "scene.bin"), "x");
            var next = new ProjectData { projectId = 9105, name = "湖畔", status = DownLoadStatus.SUCCESS, isNew = true };
            SpaceManager.projItems[9105] = next;
            SpaceManager.AddLocalProject(9105, null);
            try
            {
                var row = ZoneRow(zone, next);
                Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst.SaveLocalProjectStatus(zone, DownLoadStatus.SUCCESS);
                row.OnUIEventListener("Btn_Delete", row.gameObject);
                Assert.Equal((true, false), (Slot(row, 1).gameObject.activeSelf, Slot(row, 0).gameObject.activeSelf));
                row.OnUIEventListener("Btn_AffirmDelete", row.gameObject);
                Assert.DoesNotContain(zone, Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst.projs);
                Assert.Equal((DownLoadStatus.DEFAULT, false), (zone.status, zone.isNew));
                Assert.DoesNotContain(9103L, SpaceManager.localProjects);
                Assert.Equal("", PlayerPrefs.GetString("SpaceItem_9103"));
                Assert.True(AppFixture.RunUntil(() => !System.IO.Directory.Exists(dir), 60));
                Assert.Equal((true, true, true), (Hotfix.Standard.Singleton<ZoneDownload_UIManager>.Inst.projs.Contains(next), next.isNew, SpaceManager.localProjects.Contains(9105)));
            }
            finally
            {
                CloseZones();
                SpaceManager.projItems.Remove(9103);
                SpaceManager.localProjects.Remove(9103);
                SpaceManager.projItems.Remove(9105);
                SpaceManager.localProjects.Remove(9105);
            }
        }

        // A zone row's status change, as the download messages bring it, redraws its button (download while paused, pause while downloading)
        [Fact]
        public void ZoneRow_StatusChange_RedrawsItsButton()
        {
            var zone = new ProjectData { projectId = 9104, name = "溪谷", totalSize = 2048, curSize = 512, status = DownLoadStatus.PAUSE };
            try
            {
                var row = ZoneRow(zone);
                Transform buttons = Slot(row, 0);
                Assert.Equal((Slot(row, 10), true), (buttons.GetChild(buttons.childCount - 1), Slot(row, 10).gameObject.activeSelf));
                Hotfix.Standard.Utils.Send(DownLoadMsg.ZONE_DOWNLOADING.ToString(), new ProjectData { projectId = 9104, name = "溪谷", totalSize = 2048, curSize = 1024, status = DownLoadStatus.DOWNLOAD });
                Assert.Equal((Slot(row, 12), true, false), (buttons.GetChild(buttons.childCount - 1), Slot(row, 12).gameObject.activeSelf, Slot(row, 10).gameObject.activeSelf));
            }
            finally
            {
                CloseZones();
            }
        }
    }
}
