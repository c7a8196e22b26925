using System.Linq;
using Baidu.Meta.MCK.Avatar.Create.Adaptor;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.Meta.MCK.SCSceneLoader.Protocol;
using Baidu.VR.Zion.Global.Message;
using com.ootii.Messages;
using Hotfix.Standard.SCComponent;
using Hotfix.Standard.UI;
using UnityEngine;
using Xunit;
using Catch = Tests.App.UtilsMngrTests.Catch;
using Layer = Tests.App.MainLogicShellKit.Layer;
using Tips = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>The avatar-naming report (D72, D73), the scene components of the personal space (E74–E82) and the behaviours the app hosts by class name (F85, F86).</summary>
    [Collection("App")]
    public class CoreEventsComponentsTests
    {
        private readonly AppFixture app;

        public CoreEventsComponentsTests(AppFixture app)
        {
            this.app = app;
        }

        private static SCManager Manager => Hotfix.Standard.Singleton<SCManager>.Inst;
        private static SCSceneManagerService Scene => (SCSceneManagerService)Baidu.APPFramework.ServiceManager.Get<ISCSceneManagerService>();
        private static System.Collections.Hashtable LastReport => Report.Instance.Uploads.Last();

        // D72, D73: entering and naming report whether the role is the first, as the naming page and the message set it (the reset keeps it)
        [Fact]
        public void NamingStep_ReportsWhetherTheRoleIsTheFirst()
        {
            var adaptor = Baidu.Meta.MCK.MetaCore.Singleton<Baidu.Meta.MCK.MetaCore.Adaptor.AdaptorMgr>.Inst.Get<IAvatarCreateServiceAdaptor>();
            var param = Hotfix.Standard.Singleton<Hotfix.DataUpload.DataUploadMngr>.Inst.AvatarParam;
            bool was = param.IsFirstCreate;
            try
            {
                adaptor.OnCreateNameLoadComplete(true);
                adaptor.AvatarChooseGender_Start();
                Assert.True(AppFixture.RunUntil(() => (string)LastReport["1001"] == "1", 5));
                Assert.Equal("1", (string)LastReport["1004"]);
                adaptor.CraeteName_OnClickNext_OnCheckUserName();
                Assert.True(AppFixture.RunUntil(() => (string)LastReport["1001"] == "2", 5));
                Assert.Equal(("avatar", "1", ""), ((string)LastReport["event"], (string)LastReport["1004"], (string)LastReport["1005"]));
                MessageDispatcher.SendMessageData("SetAvatarParamFirstCreate", false);
                adaptor.CraeteName_OnClickNext_OnCheckUserName();
                Assert.True(AppFixture.RunUntil(() => (string)LastReport["1004"] == "2", 5));
            }
            finally
            {
                param.IsFirstCreate = was;
            }
        }

        // E74, E76: a backpack component is placed near the player, its object announced, the props panel closed; leaving the space drops the scene service until the next use
        [Fact]
        public void UseProp_PlacesTheComponent_AndAnnouncesItsObject()
        {
            var service = typeof(SCManager).GetField("SCMService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            GlobalData.SendCoreEvent("LeaveSpace");
            Assert.Null(service.GetValue(Manager));
            var panel = Hotfix.Standard.Singleton<Baidu.Meta.MCK.BackPack.PropUIManager>.Inst.UIPropsPanel;
            panel.IsOpen = true;
            using var created = new Catch("EVENT_CREATE_OBJ");
            var item = new PackItemZData { cfg = new Baidu.Meta.MCK.Config.Define.BackPack.BackpackItemsDetailsConfig { Component_ID = "sc-74" } };
            MessageDispatcher.SendMessageData("SCManagerUseProp", new Args1 { arg1 = item });
            Assert.False(panel.IsOpen);
            Assert.Same(Scene, service.GetValue(Manager));
            var add = Scene.Pending.Last(p => p.name == "AddComponent");
            Assert.Equal("sc-74", add.componentId);
            var go = new GameObject("sc-74");
            go.AddComponent<SCComponentObject>().InstanceID = "i-74";
            add.callback.DynamicInvoke(0, go);
            var announced = (Args2)created.Data.Single();
            Assert.Equal(("i-74", (object)go), ((string)announced.arg1, announced.arg2));
            Object.Destroy(go);
        }

        /// <summary>A cabinet of the scene as the app's component object hosts it, with its object id known to the scene service.</summary>
        private static (GameObject Go, CabinetComponent Cabinet) Cabinet(string objId)
        {
            var host = Layer.Host("Hotfix.Standard.UI.CabinetComponent", "Cabinet-" + objId);
            var cabinet = (CabinetComponent)host.Unity.DllClass;
            cabinet.cabinetObj = host.Go;
            cabinet.cameraRoot = new GameObject("root-" + objId);
            cabinet.cameraRoot.transform.SetParent(host.Go.transform);
            cabinet.ComponentObjId = objId;
            return (host.Go, cabinet);
        }

        // E75: on scene load the cabinet links of the copy are fetched and kept by component object
        [Fact]
        public void SceneLoad_FetchesTheCabinetLinksOfTheCopy()
        {
            var network = NetworkManager.Instance;
            ulong copy = network.CurSpaceCopyId;
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.Contains("association") ? (200, "{\"error_code\":\"suc0000\",\"data\":{\"association_config\":{\"components\":[{\"id\":\"obj-75\",\"itemStaticId\":\"\",\"itemId\":\"n75\",\"itemType\":\"NFT\",\"model\":{\"windows\":\"w.glb\"}}]}}}") : saved(path, body);
            network.CurSpaceCopyId = 0;
            try
            {
                MessageDispatcher.SendMessageData("sceneLoadCompleteMessage", null);
                AppFixture.RunUntil(() => false, 5);
                network.CurSpaceCopyId = 75;
                Assert.True(AppFixture.RunUntil(() => Manager.AssociationConfigDic.ContainsKey("obj-75"), 300));
                var item = Manager.AssociationConfigDic["obj-75"];
                Assert.Equal(("n75", CabinetItemType.NFT, "w.glb"), (item.nId, item.type, item.windowsUrl));
                Assert.Equal("?copy_id=75", app.Server.Last("/association/query").Query);
            }
            finally
            {
                network.CurSpaceCopyId = copy;
                app.Server.Reply = saved;
                Manager.AssociationConfigDic.Clear();
            }
        }

        // E77, E78: saving or deleting a component reports it with its backpack item; deleting a cabinet saves the links
        [Theory]
        [InlineData("userSaveSceneSuccessMessage", "1")]
        [InlineData("userDeleteSceneSuccessMessage", "2")]
        public void ComponentSavedOrDeleted_IsReportedWithItsItem(string message, string op)
        {
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/association/save") ? (200, "{\"error_code\":\"suc0000\"}") : path.EndsWith("/get_by_component_id") ? (200, "{\"code\":0,\"data\":{\"id\":770}}") : saved(path, body);
            var (cabinetHost, _) = Cabinet("obj-77");
            Manager.AssociationConfigDic["obj-77"] = new CabinetItemData { nId = "n77" };
            int tips = Tips.Shown.Count;
            try
            {
                int reports = Report.Instance.Uploads.Count;
                MessageDispatcher.SendMessageData(message, new Args2 { arg1 = "sc-77", arg2 = "obj-77" });
                Assert.True(AppFixture.RunUntil(() => Report.Instance.Uploads.Count > reports, 300));
                Assert.Equal(("personal_space_component", op, "sc-77", "770", "n77"), ((string)LastReport["event"], (string)LastReport["op"], (string)LastReport["component_id"], (string)LastReport["item_id"], (string)LastReport["n_id"]));
                if (op == "2")
                {
                    Assert.True(AppFixture.RunUntil(() => Tips.Shown.Skip(tips).Contains("保存成功"), 300));
                    Assert.Contains("\"id\":\"obj-77\"", app.Server.Last("/association/save").Body);
                }
            }
            finally
            {
                app.Server.Reply = saved;
                Object.Destroy(cabinetHost);
                Manager.AssociationConfigDic.Clear();
            }
        }

        // E79, E80, E82: the cabinet's action opens the edit panel with its model camera; a drag turns it; close ends the mode
        [Fact]
        public void CabinetAction_OpensTheEditPanel_DragTurns_CloseEndsTheMode()
        {
            var (cabinetHost, cabinet) = Cabinet("obj-79");
            var pivot = new GameObject("pivot-79").transform;
            cabinet.cameraRoot.transform.SetParent(pivot);
            try
            {
                var before = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.ToList();
                using var exceptions = new UtilsMngrTests.Exceptions();
                cabinet.DoAction();
                AppFixture.RunUntil(() => false, 5);
                Assert.True(exceptions.Logged.Count == 0, string.Join("\n", exceptions.Logged));
                var window = CoreEventsRpcTests.NewWindow("UI/CabinetEditPanel.prefab", before);
                Assert.NotNull(window);
                Assert.Equal(LayerMask.NameToLayer("ModelRT"), cabinet.cabinetObj.layer);
                Camera camera = Manager.ModelCamera;
                Assert.NotNull(camera);
                Assert.Same(camera.targetTexture, window.transform.Find("Model").GetComponent<UnityEngine.UI.RawImage>().texture);

                window.transform.Find("Model").GetComponent<Baidu.Meta.MCK.UI.UIDragHandler>().onDrag(new UnityEngine.EventSystems.PointerEventData { delta = new Vector2(200, 0) });
                Assert.Equal(10f, pivot.eulerAngles.y, 3);

                window.transform.Find("CloseBtn").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.DoesNotContain(window, Baidu.Meta.MCK.UI.UIManager.Instance.Opened);
                Assert.Equal(LayerMask.NameToLayer("Default"), cabinet.cabinetObj.layer);
                Assert.Null(Manager.ModelCamera);
                Assert.Null(Manager.InteractCabinet);
            }
            finally
            {
                Object.Destroy(cabinetHost);
                Object.Destroy(pivot.gameObject);
            }
        }

        // E81: the souvenir chosen in the panel is saved as the cabinet's link; the same one again is only "已保存"
        [Fact]
        public void CabinetSave_PostsTheChosenSouvenir_ThenTellsItIsSaved()
        {
            var (cabinetHost, cabinet) = Cabinet("obj-81");
            var souvenir = new PackItemZData { nId = 810, staticId = 81, count = 1, cfg = new Baidu.Meta.MCK.Config.Define.BackPack.PropItemConfig { SubType = 8, ItemName = "cup" } };
            var tab = Baidu.Meta.MCK.BackPack.BackpackDataManager.Instance.GetDataList(1);
            tab.Add(souvenir);
            var saved = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/association/save") ? (200, "{\"error_code\":\"suc0000\"}") : saved(path, body);
            int tips = Tips.Shown.Count;
            try
            {
                var before = Baidu.Meta.MCK.UI.UIManager.Instance.Opened.ToList();
                cabinet.DoAction();
                var window = CoreEventsRpcTests.NewWindow("UI/CabinetEditPanel.prefab", before);
                var item = window.transform.Find("SouvenirContent").GetChild(0);
                item.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                var place = window.transform.Find("Place").GetComponent<UnityEngine.UI.Button>();
                place.onClick.Invoke();
                Assert.True(AppFixture.RunUntil(() => Tips.Shown.Skip(tips).Contains("保存成功"), 300));
                string body = app.Server.Last("/association/save").Body;
                Assert.Contains("{\"id\":\"obj-81\",\"itemStaticId\":\"81\",\"itemId\":\"810\",\"itemType\":\"Souvenir\"", body);
                place.onClick.Invoke();
                Assert.Equal("已保存", Tips.Shown.Last());
                window.transform.Find("CloseBtn").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            }
            finally
            {
                app.Server.Reply = saved;
                tab.Remove(souvenir);
                Object.Destroy(cabinetHost);
                Manager.AssociationConfigDic.Clear();
            }
        }

        // F85: the taxi bridge hands the scene object to the app's own taxi controller with its slots and data
        [Fact]
        public void Taxi_HandsTheObjectToTheAppsTaxiController()
        {
            var host = Layer.Host("Hotfix.Standard.Taxi.TaxiController", "Taxi");
            var meta = host.Go.GetComponent<Baidu.Meta.MCK.NavMap.Taxi.TaxiController>();
            Assert.NotNull(meta);
            Assert.Equal(host.Unity.ExtralDatas.Count, meta.ExtralDatas.Count);
            Assert.Same(host.Slot(0), meta.ExtralDatas[0].parama);
            Assert.True(host.Go.activeSelf);
            Object.Destroy(host.Go);
        }

        // F86: the anti-distortion parameters reach the renderer of the first slot until the object goes
        [Fact]
        public void ShaderParams_ReachTheRendererOfTheFirstSlot()
        {
            var host = Layer.Host("Hotfix.Standard.Wigwam.PassFloat4ToShader", "Wigwam");
            var renderer = host.Slot(0).GetComponent<MeshRenderer>();
            var block = new MaterialPropertyBlock();
            MessageDispatcher.SendMessageData("ChangeShaderParams", new Vector4(1, 2, 3, 4));
            renderer.GetPropertyBlock(block);
            Assert.Equal(new Vector4(1, 2, 3, 4), block.GetVector("_AntiDistortionParams"));

            Object.Destroy(host.Go);
            EngineLoop.RunFrame();
            MessageDispatcher.SendMessageData("ChangeShaderParams", new Vector4(5, 6, 7, 8));
            renderer.GetPropertyBlock(block);
            Assert.Equal(new Vector4(1, 2, 3, 4), block.GetVector("_AntiDistortionParams"));
        }
    }
}
