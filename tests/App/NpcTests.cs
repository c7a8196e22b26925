using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Hotfix;
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Behavior;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static Tests.App.MainLogicShellKit;
using Object = UnityEngine.Object;
using Player = Baidu.VR.Player;
using Utils = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>
    /// The space 9101 whose NPC settings the server gives (CheckNpcInfo, as DllMain's per-space step runs it),
    /// and one NPC spawned in it from the server's instantiate message (NPCManager.OnReceiveData, as the app calls it).
    /// Dispose destroys the NPC and puts back the space and the server's reply.
    /// </summary>
    internal sealed class NpcScene : IDisposable
    {
        public const string Space = "9101";
        public const string Config = @"{""code"":0,""data"":[
{""id"":""5"",""name"":""Ada"",""show_name"":""true"",""prefab"":""NPC/Ada.prefab"",""tts_tone"":""7"",""ai_model_id"":""m1"",""ai_type"":""follow"",""audio_effects"":""a0,a1,a2,a3"",""type"":""bogus"",
 ""config_detail"":{""def_vars"":[{""name"":""usr.speed"",""string_var"":""3""},{""name"":""npc.long_dialog.text_id"",""string_var"":""d1""},{""name"":""n"",""long_var"":4},{""long_var"":1}],
  ""function"":{""ClickCFunction"":""npc.long_dialog.text_id|interaction_request,hello"",""ColliderCFunction"":""interaction_request,near"",""ColliderAndClickCFunction"":""EnterConversations&text,c1""}}},
{""id"":""6"",""name"":""Bob"",""prefab"":""NPC/Bob.prefab"",""type"":""TransNpc"",""config_detail"":{""function"":{""ColliderAndClickCFunction"":""go""}}},
{""id"":""7"",""name"":""Cy"",""prefab"":""NPC/Cy.prefab"",""config_detail"":{""function"":{""extra"":[""Hotfix.Standard.NPC.NPCLiveScreen""],""custom"":[""Dev.Script""],""ClickCFunction"":""usr.url.2dwebpage"",""EnterCFunction"":""trans_position,1,2,3""}}}]}";
        public const string Dialogues = @"[{""id"":""d1"",""text"":""Hello"",""anim_clip"":""wave""},{""id"":""c1"",""text"":""Hi there""},{""id"":""q1"",""text"":""Ask me"",""event"":""ai_tip""}]";
        private static bool loaded;
        private readonly AppFixture app;
        private readonly ulong space = GlobalData.Instance.CurSpace.id;
        private readonly Func<string, string, (int, string)> reply;
        private readonly List<GameObject> windows = UIManager.Instance.Opened.ToList();
        private readonly Vector3 origin = Baidu.VR.Singleton2<Player>.Instance.trackingOriginTransform.position;
        public readonly InstantiateNPCMessage Message;
        public GameObject Go;
        public global::NetworkObject Net => Go.GetComponent<global::NetworkObject>();
        public NPCObject Npc => Go.GetComponent<NPCObject>();

        /// <summary>The space's settings, loaded once as the per-space start-up step loads them.</summary>
        public static void Load(AppFixture app)
        {
            if (loaded) return;
            Addressables.Provide("NPCSkin.json", new TextAsset(@"[{""id"":3,""name"":""Skin3"",""prefab"":""NPC/Skin3.prefab"",""showEffect"":""Fx/Skin3"",""cmdReplaces"":""c1,c3""}]"));
            Addressables.Provide("DialoguesData.json", new TextAsset(Dialogues));
            var before = app.Server.Reply;
            app.Server.Reply = (p, b) => p.EndsWith("npc_prefab/list", StringComparison.Ordinal) ? (200, Config) : before(p, b);
            var step = new CheckNpcInfo(Space);
            Assert.True(AppFixture.RunUntil(step.IsDone));
            app.Server.Reply = before;
            loaded = true;
        }

        public NpcScene(AppFixture app, ulong staticId, ulong instanceId, bool skinChanged = false, int skin = 0)
        {
            this.app = app;
            reply = app.Server.Reply;
            Load(app);
            GlobalData.Instance.CurSpace.id = ulong.Parse(Space);
            bool done = false;
            Message = new InstantiateNPCMessage { staticId = staticId, instanceId = instanceId, skinChanged = skinChanged, onComplete = () => done = true };
            Message.info.Id = instanceId;
            Message.info.LocalSkinID = skin;
            Hotfix.Standard.Singleton<NPCManager>.Inst.OnReceiveData(Message);
            Assert.True(AppFixture.RunUntil(() => done));
            Go = NetworkSetting.Instance.GetObject(instanceId)?.gameObject;
            EngineLoop.RunFrames(3);
        }

        public string Animation => Go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0) is var state && state.IsName("talk") ? "talk"
            : new[] { "idle", "run", "walk", "wave", "talkloop", "talkspecial", "using", "end" }.FirstOrDefault(state.IsName);

        /// <summary>Whether a window of that path was opened (whatever it then did with itself).</summary>
        public static bool Opened(string path) => AppFixture.RunUntil(() => UIManager.Instance.Opened.Any(w => w != null && w.name == path), 10);

        public bool Shows(EnDialogType type) => NPCUIManager.Inst.IsAlreadyInUseDic(Npc, type);

        public static Collider Collider(string tag)
        {
            var go = new GameObject("collider") { tag = tag };
            return go.AddComponent<CapsuleCollider>();
        }

        public void Dispose()
        {
            if (Go != null)
            {
                NetworkSetting.Instance.Objects.Remove(Message.instanceId);
                NetworkSetting.Instance.Npcs.Remove(Message.instanceId);
                NetworkSetting.Instance.NetworkNpcs.RemoveAll(n => n.Info == Message.info);
                Object.Destroy(Go);
            }
            EngineLoop.RunFrames(2);
            foreach (var window in UIManager.Instance.Opened.Except(windows).ToList())
            {
                UIManager.Instance.Close(window);
            }
            NPCUIManager.Inst.CloseNPCDialogPanel();
            AppFixture.RunUntil(() => NPCUIManager.Inst.CanInteractDialogue, 100);
            CheckNpcInfo.ResetSpaceSkin(9101);
            GlobalData.Instance.CurSpace.id = space;
            Baidu.VR.Singleton2<Player>.Instance.trackingOriginTransform.position = origin;
            app.Server.Reply = reply;
        }
    }

    /// <summary>Standard/NPC jobs, each reached from the start or the app's entry.</summary>
    [Collection("App")]
    public class NpcTests
    {
        private readonly AppFixture app;

        public NpcTests(AppFixture app)
        {
            this.app = app;
        }

        private static Baidu.Meta.MCK.AIChat.Protocol.AIChatService AIChat => (Baidu.Meta.MCK.AIChat.Protocol.AIChatService)Baidu.APPFramework.ServiceManager.Get<Baidu.Meta.MCK.AIChat.Protocol.IAIChatService>();
        private static T Session<T>() => AIChat.Sessions.OfType<T>().Last();
        private static NPCManager Manager => Hotfix.Standard.Singleton<NPCManager>.Inst;
        private static IEnumerable<NetworkCall> Requests(int skip) => NetworkManager.Instance.Sent.Skip(skip).Where(c => c.Name == "SendInteractionRequest");

        // ---- A space's NPC settings ----

        [Fact]
        public void SpaceConfig_ParsesFieldsVarsAndCommandsFromTheServer()
        {
            NpcScene.Load(app);
            var ada = CheckNpcInfo.spaceNPCConf[NpcScene.Space]["5"];
            Assert.Equal(("Ada", "true", "7", "m1", NPCType.none), (ada.name, ada.show_name, ada.tts_tone, ada.ai_model_id, ada.nowNPCType));
            Assert.Equal(new[] { "a0", "a1", "a2", "a3" }, ada.audio_effects);
            Assert.Equal("3", ada.allVars["usr.speed"].Var);
            Assert.Equal(4L, ada.allVars["n"].Var);
            Assert.Equal(3, ada.allVars.Count);
            Assert.Equal("interaction_request,near", ada.allFunction["ColliderCFunction"]);
            var cy = CheckNpcInfo.spaceNPCConf[NpcScene.Space]["7"];
            Assert.Equal("Hotfix.Standard.NPC.NPCLiveScreen|Dev.Script", string.Join("|", cy.extra.Concat(cy.custom)));
            Assert.Equal(NPCType.TransNpc, CheckNpcInfo.spaceNPCConf[NpcScene.Space]["6"].nowNPCType);
        }

        [Fact]
        public void SpaceConfig_TheLocalFileComesFirstAndTheServerWins_AFailedAnswerStillFinishes_AFifthSoundIsLeftOut()
        {
            Addressables.Provide("npc_9102.json", new TextAsset(@"[{""id"":""1"",""name"":""Local""},{""id"":""2"",""name"":""Kept""}]"));
            var before = app.Server.Reply;
            try
            {
                app.Server.Reply = (p, b) => p.EndsWith("npc_prefab/list", StringComparison.Ordinal) ? (200, @"{""code"":0,""data"":[{""id"":""1"",""name"":""Server""}]}") : before(p, b);
                var step = new CheckNpcInfo("9102");
                Assert.True(AppFixture.RunUntil(step.IsDone));
                Assert.Equal("?space_id=9102", app.Server.Last("npc_prefab/list").Query);
                Assert.Equal(new[] { "Server", "Kept" }, CheckNpcInfo.spaceNPCConf["9102"].Values.Select(i => i.name));
                Assert.True(new CheckNpcInfo("9102").IsDone());

                app.Server.Reply = (p, b) => (500, "down");
                var failed = new CheckNpcInfo("9103");
                Assert.True(AppFixture.RunUntil(failed.IsDone));
                Assert.Empty(CheckNpcInfo.spaceNPCConf["9103"]);

                app.Server.Reply = (p, b) => (200, @"{""code"":0,""data"":[{""id"":""1""},{""id"":""2"",""audio_effects"":""a,b,c,d,e""},{""id"":""3""}]}");
                var fifthSound = new CheckNpcInfo("9104");
                Assert.True(AppFixture.RunUntil(fifthSound.IsDone));
                Assert.Equal(new[] { "1", "2", "3" }, CheckNpcInfo.spaceNPCConf["9104"].Keys);
                Assert.Equal(new[] { "a", "b", "c", "d" }, CheckNpcInfo.spaceNPCConf["9104"]["2"].audio_effects);
            }
            finally
            {
                app.Server.Reply = before;
            }
        }

        // ---- Spawn from the instantiate message ----

        [Fact]
        public void Spawn_BuildsTheNpcFromItsPrefabWithItsNetworkObjectAndVars()
        {
            using var heard = new Heard("NpcLoadComplete");
            using var scene = new NpcScene(app, 5, 7001);
            Assert.Equal("NPC/Ada.prefab", scene.Go.name.Replace("(Clone)", ""));
            Assert.Equal(("Ada", 5UL, 7001UL), (scene.Npc.Info.name, scene.Net.StaticId, scene.Net.Id));
            Assert.Equal("3", scene.Npc.GetVarString("usr.speed"));
            Assert.Same(scene.Message.info, NetworkSetting.Instance.GetNearbyNPC(7001));
            Assert.True(AppFixture.RunUntil(() => heard.Messages.Count > 0, 30));
            Assert.Equal(7001UL, heard.Messages[0].Data);
        }

        [Fact]
        public void Spawn_ExtraScriptsAreHostedByClassNameWithABaseNpc_AndAnUnknownNpcCompletesAtOnce()
        {
            using (var scene = new NpcScene(app, 7, 7002))
            {
                Assert.Null(scene.Go.GetComponents<Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity>().Select(h => h.DllClass).OfType<NPCObject>().FirstOrDefault());
                Assert.NotNull(scene.Go.GetComponent<NPCLiveScreen>());
                Assert.Equal("usr.url.2dwebpage", scene.Go.GetComponent<BaseNpc>().ClickCFunction);
                Assert.Contains(scene.Go.GetComponents<Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition.XRBehaviourUnity>(), h => h.scriptClassName == "Dev.Script");
            }
            using var unknown = new NpcScene(app, 404, 7003);
            Assert.Null(unknown.Go);
        }

        // ---- Switching interaction on ----

        [Fact]
        public void Working_OnApplyActiveFinishedOutsideTheBigWorld_OrWhenAllLayersLoadedInIt()
        {
            using var scene = new NpcScene(app, 5, 7004);
            var world = GlobalData.Instance.CurWorld;
            ulong bigWorld = world.bigWorldSpaceId;
            Manager.Reset();
            int sent = NetworkManager.Instance.Sent.Count;
            scene.Npc.OnClicked(default);
            Assert.Empty(Requests(sent));
            world.bigWorldSpaceId = 9101;
            MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
            Assert.False(Manager.IsWorking);
            MessageDispatcher.SendMessage(Baidu.Meta.MCK.InfiniteMap.InfiniteMapMessage.AllLayersLoaded.ToString());
            Assert.True(Manager.IsWorking);
            world.bigWorldSpaceId = bigWorld;
            Manager.Reset();
            MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
            Assert.True(Manager.IsWorking);
            scene.Npc.OnClicked(default);
            Assert.Contains(Requests(sent), c => (string)c.Args[1] == "hello");
        }

        // ---- Leaving a space, the scene unloading ----

        [Fact]
        public void LeaveSpace_ReleasesPooledEffectsAndSkinFlags_DestroyedPoolRootResetsTheManager()
        {
            using (var scene = new NpcScene(app, 5, 7005))
            {
                Manager.npcFactory.effPoolMgr.Add("Fx/Old", new Hotfix.Standard.NPC.Core.PoolItem(true, new GameObject("fx")));
                Manager.SkinLocalChangeBegin(7005);
                GlobalData.SendCoreEvent(CoreEventType.LeaveSpace.ToString());
                Assert.Null(Manager.npcFactory.effPoolMgr.Get("Fx/Old", out _));
                Assert.False(Manager.IsLocalChangeSkin(7005));
                Object.Destroy(GameObject.Find("NPCPool"));
                EngineLoop.RunFrame();
                Assert.Null(Manager.npcFactory);
                Assert.False(Manager.IsWorking);
            }
            MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
        }

        // ---- Nearby NPC update, skins reset on space info ----

        [Fact]
        public void NpcInfoUpd_RefeedsVarsAndClientFunctions_SpaceinfoDropsTheSkins()
        {
            using var scene = new NpcScene(app, 5, 7006);
            var info = new NpcInfo { Id = 7006 };
            info.Pool.AllVars["usr.speed"] = new VarObj("9", false, false, false);
            info.ClientFunctions.Add(new ClientFunction { Name = "Server Ada" });
            GlobalData.SendCoreEvent("NpcInfoUpd", info, true);
            Assert.Equal(("9", "Server Ada"), (scene.Npc.GetVarString("usr.speed"), scene.Npc.NPCServerName));

            Manager.ModifyInfoSkin(scene.Npc.Info, 3);
            Assert.Equal(("Skin3", "NPC/Skin3.prefab", "Ada"), (scene.Npc.Info.name, scene.Npc.Info.prefab, scene.Npc.Info.oriName));
            GlobalData.SendCoreEvent("Spaceinfo", new WorldSpaceInfo { spaceId = 9101 }, true);
            Assert.Equal(("Ada", "NPC/Ada.prefab", ""), (scene.Npc.Info.name, scene.Npc.Info.prefab, scene.Npc.Info.SkinID));
        }

        // ---- Collect start and end pushed by the server ----

        [Fact]
        public void CollectEnd_CapturedByOthersShowsTheTip_ShortPushesAreIgnored()
        {
            using var scene = new NpcScene(app, 5, 7009);
            int tips = Utils.Shown.Count;
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_end 5", true);
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_end 5 0", true);
            Assert.Equal(tips, Utils.Shown.Count);
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_end 5 " + (int)NetworkErrorCode.SCENE_CHARACTER_CAPTURED_ERROR, true);
            Assert.Equal("已被其他⽤户采集", Utils.Shown.Last());
        }

        // ---- Skin-change effect on enable, a local skin change ----

        [Fact]
        public void EnableNet_WithAChangedSkinPlaysItsEffectAtTheNpc_TurnsToThePlayerAfterALocalChange_AndRechecksTheSkinOnReconnect()
        {
            using var scene = new NpcScene(app, 5, 7007, true, 3);
            scene.Message.info.TransInfo.Position = new Vector3(4, 0, 0);
            Manager.SkinLocalChangeBegin(7007);
            var player = Baidu.VR.Singleton2<Player>.Instance.transform;
            var position = player.position;
            player.position = new Vector3(4, 0, 9);
            scene.Net.EnableNet(scene.Message);
            Assert.False(Manager.IsLocalChangeSkin(7007));
            ParticleSystem effect = null;
            Assert.True(AppFixture.RunUntil(() => (effect = Object.FindObjectsOfType<ParticleSystem>().FirstOrDefault(p => p.isPlaying && p.name == "Fx/Skin3")) != null, 10));
            Assert.Equal(new Vector3(4, 0, 0), effect.transform.position);
            EngineLoop.RunFrames(2);
            Assert.Equal(Vector3.forward, scene.Go.transform.forward);
            scene.Message.info.LocalSkinID = 0;
            scene.Net.EnableNet(null);
            Assert.Equal(("", "Ada"), (scene.Npc.Info.SkinID, scene.Npc.Info.name));
            player.position = position;
        }

        [Fact]
        public void SkinLocalChange_RefusesBubblesForTwoSeconds()
        {
            using var scene = new NpcScene(app, 5, 7008);
            Manager.SkinLocalChangeBegin(7008);
            Assert.False(NPCUIManager.Inst._ShowDialog(scene.Npc, EnDialogType.AirBubbles, null));
            EngineLoop.RunFrames(101);
            Assert.False(Manager.IsLocalChangeSkin(7008));
        }

        // ---- Engine transfer NPC ----

        [Fact]
        public void NetworkTransferNpc_PlayerEnteringSendsTheFirstFunction_OrTheHostsHook_OnlyThePlayerLeavingClosesTheFloorList()
        {
            using var scene = new NpcScene(app, 5, 7032);
            var go = new GameObject("portal");
            var portal = go.AddComponent<NetworkTransferNPC>();
            portal.ReceiveClientFunctions(new List<ClientFunction> { new ClientFunction { TriggerType = "trans", Name = "Hall" } });
            var player = Baidu.VR.Singleton2<Player>.Instance.gameObject.AddComponent<CapsuleCollider>();
            int sent = NetworkManager.Instance.Sent.Count;
            go.GetComponent<HotFixNetworkTransNPC>().OnTriggerEnter(player);
            Assert.Equal("#trans Hall", Requests(sent).Single().Args[1]);
            bool hooked = false;
            portal.OnEnter = () => hooked = true;
            go.GetComponent<HotFixNetworkTransNPC>().OnTriggerEnter(player);
            Assert.True(hooked);
            Assert.Single(Requests(sent));

            portal.OnEnter = null;
            portal.ReceiveClientFunctions(new List<ClientFunction> { new ClientFunction { Type = "trans_isv", TriggerType = "trans", Name = "isv" } });
            app.Server.Reply = (p, b) => (200, @"{""data"":{""list"":[{""project_name"":""Moon"",""floor"":2,""spaceId"":7002,""defaultSpaceId"":""7002""}]}}");
            go.GetComponent<HotFixNetworkTransNPC>().OnTriggerEnter(player);
            go.GetComponent<HotFixNetworkTransNPC>().OnTriggerExit(NpcScene.Collider("Other")); // another avatar leaves the trigger
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/ISV/IsvPanel.prefab") != null, 100));
            go.GetComponent<HotFixNetworkTransNPC>().OnTriggerExit(player);
            Assert.Null(AppFixture.Window("UI/ISV/IsvPanel.prefab"));
            Hotfix.Standard.UI.ISV.IsvUIManager.Inst.datas.Clear();
            Object.Destroy(player);
            Object.Destroy(go);
        }

        // ---- Clicking an NPC ----

        [Fact]
        public void Click_OpensTheLongTextAndSendsTheRequest_OutOfRangeOnlyTips()
        {
            using var scene = new NpcScene(app, 5, 7010);
            MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
            int sent = NetworkManager.Instance.Sent.Count;
            scene.Npc.tlpEvent.onTriggerClick(default);
            Assert.Equal("hello", Requests(sent).Single().Args[1]);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/NPC_LongText.prefab") != null, 10));

            scene.Net.ReceiveVarPool(new VarPool { AllVars = { ["npc.interaction_distance"] = new VarObj("1", false, false, false) } }, 0);
            scene.Go.transform.position = new Vector3(0, 0, 50);
            int tips = Utils.Shown.Count;
            scene.Npc.OnClicked(default);
            Assert.Single(Requests(sent));
            Assert.Equal(tips + 1, Utils.Shown.Count);
        }

        // ---- The trigger zone ----

        [Fact]
        public void Trigger_EnterSendsItsCommandsAndOpensTheDialogPanel_ExitGoesIdle()
        {
            using var scene = new NpcScene(app, 5, 7011);
            MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
            var trigger = scene.Go.GetComponent<NPCTriggerCollider>();
            var me = NpcScene.Collider("SelfPlayer");
            int sent = NetworkManager.Instance.Sent.Count;
            trigger.OnTriggerEnter(me);
            Assert.Equal(new[] { "near", "near" }, Requests(sent).Select(c => c.Args[1]));
            Assert.Equal("talk", scene.Animation);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/NPCDialogPanel.prefab") != null, 10));

            scene.Net.ReceiveVarPool(Media(("npc.interaction_angle", "10")), 0);
            var origin = Baidu.VR.Singleton2<Player>.Instance.trackingOriginTransform;
            var rotation = origin.rotation;
            scene.Go.transform.position = origin.position + Vector3.forward * 3;
            origin.forward = Vector3.back;
            trigger.OnTriggerEnter(NpcScene.Collider("Other"));
            Assert.Equal(2, Requests(sent).Count());
            origin.rotation = rotation;
            trigger.OnTriggerExit(NpcScene.Collider("Other"));
            EngineLoop.RunFrames(2);
            Assert.Equal("talk", scene.Animation);
            trigger.OnTriggerExit(me);
            EngineLoop.RunFrames(2);
            Assert.Equal("idle", scene.Animation);
            EngineLoop.RunFrames(30);
            Assert.Equal(2, Requests(sent).Count());
        }

        // ---- Var pool, server movement ----

        [Fact]
        public void VarPool_SetsSpeedMoveAnimationAndAngle_ThenMovesTowardTheServerPosition()
        {
            using var scene = new NpcScene(app, 5, 7012);
            var pool = new VarPool();
            pool.AllVars["usr.speed"] = new VarObj("2", false, false, false);
            pool.AllVars["usr.move.type"] = new VarObj("RUN", false, false, false);
            pool.AllVars["npc.interaction_angle"] = new VarObj("90", false, false, false);
            scene.Net.ReceiveVarPool(pool, 0);
            Assert.Equal(("run", 90f), (scene.Animation, scene.Npc.player2NpcAngles));

            scene.Net.ApplyTransform(scene.Go.transform.position + new Vector3(6, 0, 0), Quaternion.identity);
            EngineLoop.RunFrame();
            Assert.Equal(3f, scene.Net.LastTweenDuration);
        }

        // ---- Client functions ----

        [Fact]
        public void ClientFunctions_StoreNameAndCollectDuration_AndAFollowNpcAsksToFollowInPersonSpace()
        {
            using var scene = new NpcScene(app, 5, 7013);
            bool personal = GlobalData.Instance.CurSpace.isPersonal;
            GlobalData.Instance.CurSpace.isPersonal = true;
            int sent = NetworkManager.Instance.Sent.Count;
            scene.Net.ReceiveClientFunctions(new List<ClientFunction> { new ClientFunction { Name = "Tree", Action = "collect", ActionParam = "x 3 1500" } });
            GlobalData.Instance.CurSpace.isPersonal = personal;
            Assert.Equal(("Tree", 1.5f), (scene.Npc.NPCServerName, scene.Npc.CollectDuration));
            Assert.Equal("near", Requests(sent).Single().Args[1]);
        }

        [Theory]
        [InlineData("{\"orderindex\":2}", "", "{\"orderindex\":1}", "B")]
        [InlineData("{\"orderindex\":2}", "{\"orderindex\":3}", "{\"orderindex\":1}", "C")]
        public void ClientFunctions_SortedByOrderIndex_NoneCountsAsZero(string a, string b, string c, string first)
        {
            using var scene = new NpcScene(app, 6, 7031);
            scene.Net.ReceiveClientFunctions(new List<ClientFunction> { new() { Name = "A", ShowParams = a }, new() { Name = "B", ShowParams = b }, new() { Name = "C", ShowParams = c } });
            Assert.Equal(first, scene.Npc.NPCServerName);
        }

        // ---- Dialogs pushed by the server, disconnect, the name tag ----

        [Fact]
        public void InteractionUpd_BubbleShowsAndWaves_ReplayedWhenShownAgain_ConditionDialogOpensTheConversation()
        {
            using var scene = new NpcScene(app, 5, 7014);
            scene.Net.ReceiveInteractionUpd("$bubble_dialog d1");
            Assert.True(AppFixture.RunUntil(() => scene.Shows(EnDialogType.AirBubbles), 10));
            Assert.Equal("wave", scene.Animation);
            EngineLoop.RunFrames(25);
            scene.Go.SetActive(false);
            scene.Go.SetActive(true); // shown again, it replays its last state from the start
            Assert.Equal(("wave", 0f), (scene.Animation, scene.Go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime));
            scene.Net.ReceiveInteractionUpd("$bubble_dialog nope $bubble_dialog");
            scene.Net.ReceiveInteractionUpd(@"$condition_dialog {""dialog"":{""text_list"":[""c1"",""q1""]}}");
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/Conversations.prefab") != null, 10));
            NPCUIManager.Inst.NPCDialogueDeneration(scene.Npc, EnDialogType.Conversations);
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void NameTag_ShownOnlyForShowNameTrue_AndDroppedOnDisconnect()
        {
            using var bob = new NpcScene(app, 6, 7015);
            using var ada = new NpcScene(app, 5, 7016);
            Assert.True(ada.Shows(EnDialogType.CharacterAttributes));
            Assert.False(bob.Shows(EnDialogType.CharacterAttributes));
            GlobalData.SendCoreEvent("Disconnected", null, true);
            Assert.False(ada.Shows(EnDialogType.CharacterAttributes));
            ada.Go.SetActive(false);
            ada.Go.SetActive(true);
            Assert.True(AppFixture.RunUntil(() => ada.Shows(EnDialogType.CharacterAttributes), 10));
        }

        // ---- AI text chat, a voice question ----

        [Fact]
        public void AIChat_OpensASessionWithTheModel_AnswersAreSpokenAndReported()
        {
            using var scene = new NpcScene(app, 5, 7017);
            var results = new List<string>();
            var states = new List<Hotfix.Standard.NPC.Data.AITalkState>();
            scene.Npc.behaviorEventHandle += (msg, type) => results.Add(type + ":" + msg);
            scene.Npc.TalkingToNpc("TALKING", states.Add);
            var chat = Session<Baidu.Meta.MCK.AIChat.Protocol.SmartChatSession>();
            Assert.Equal(("m1", true), (chat.SkillId, chat.Started));
            scene.Npc.TalkingToNpc("Who are you?", states.Add);
            Assert.Equal(@"TextChat Who are you? {""npc_draw_check"":{""npc_id"":""7017"",""role_id"":""" + GlobalData.Instance.Me.NetworkId + @""",""model_id"":""m1"",""avatar_id"":""""}}", chat.Calls.Last());

            chat.Deliver(new() { Data = new() { TextResult = new() { Answer = "I am Ada" } } });
            Assert.StartsWith("Tts I am Ada 7 ", Session<Baidu.Meta.MCK.AIChat.Protocol.TtsSession>().Calls.Last());
            Assert.Contains(scene.Animation, new[] { "talkloop", "talkspecial" });
            chat.Deliver(new() { Data = new() { ImageResult = new() { Url = "http://img", TaskId = "t9" } } });
            chat.Deliver(new() { Error = new() { Code = "E1001" } });
            Localization.Texts["ai1002"] = "busy";
            chat.Deliver(new() { Error = new() { Code = "E1002" } });
            Localization.Texts.Remove("ai1002");
            scene.Npc.TalkingToNpc("CANCELREQUEST");
            scene.Npc.TalkingToNpc("ABORT", states.Add);
            Assert.Equal(new[] { "TYPE_TEXT:I am Ada", "TYPE_TEXT_DRAW:http://img|t9", "TYPE_RESULT_ERROR:" + DialogBehavior.MSG_RESULT_ERROR_TEXT, "TYPE_RESULT_ERROR:busy", "TYPE_CANCLE_RESULT:" + DialogBehavior.MSG_RESULT_ERROR_TEXT }, results);
            Assert.Equal(new[] { "Waiting", "ListeningEndWaitingAnswer", "Exit" }, states.Select(s => s.ToString()));
            Assert.Equal(new[] { "Start", "CancelChat", "Stop" }, chat.Calls.Where(c => !c.StartsWith("TextChat")));
        }

        [Fact]
        public void AIVoice_RecordsIntoTheRecognizer_PartialAndFinalTextsAreReported_TheFinalOneAsked()
        {
            using var scene = new NpcScene(app, 5, 7018);
            var results = new List<string>();
            scene.Npc.behaviorEventHandle += (msg, type) => results.Add(type + ":" + msg);
            var recorder = Baidu.VR.SingletonDontDestroy<Baidu.Meta.MCK.AIChat.Protocol.AudioRecordManager>.Instance;
            scene.Npc.TalkingToNpc("TALKING");
            scene.Npc.TalkingToNpc("INPUTTING_VOICE");
            var asr = Session<Baidu.Meta.MCK.AIChat.Protocol.AsrRealtimeSession>();
            Assert.Contains(Baidu.Meta.MCK.AIChat.Protocol.RecordSourceType.NPCRecorder, recorder.Recording);
            recorder.Deliver(Baidu.Meta.MCK.AIChat.Protocol.RecordDataType.OriginData, new byte[] { 1, 2 });
            asr.Deliver(new() { Data = new() { Result = "wh" } });
            scene.Npc.TalkingToNpc("INPUTTING_VOICE_DONE");
            Assert.Equal(("FinishAudio", 2), (asr.Calls.Last(), asr.Audio.Count));
            Assert.Empty(recorder.Recording);
            asr.Deliver(new() { Data = new() { Result = "what", EndOfAsr = true } });
            Assert.Equal(new[] { "TYPE_VIOCE_MIDDLE:wh", "TYPE_VIOCE_RESULT:what" }, results);
            Assert.StartsWith("TextChat what ", Session<Baidu.Meta.MCK.AIChat.Protocol.SmartChatSession>().Calls.Last());
            scene.Npc.TalkingToNpc("ABORT");
        }

        // ---- Chat history, saving a drawn image ----

        [Fact]
        public void History_AskedByPage_ParsedOrNull()
        {
            using var scene = new NpcScene(app, 5, 7019);
            const string page = @"{""error_code"":""suc0000"",""data"":{""total_count"":3,""page_count"":2,""cur_page"":2,""page_size"":2,""list"":[{""content"":""q"",""answer"":""a"",""created_time"":1700,""avatar_id"":""3""}]}}";
            app.Server.Reply = (p, b) => p.EndsWith("chat/history", StringComparison.Ordinal) ? (200, page) : (200, @"{""error_code"":""bad""}");
            Hotfix.Standard.NPC.Data.NPCTalkingHistoryData data = null;
            scene.Npc.GetNPCTalkingHistory(d => data = d, 2, 2);
            Assert.True(AppFixture.RunUntil(() => data != null));
            Assert.Equal("?npc_id=7019&page_size=2&cur_page=2", app.Server.Last("chat/history").Query);
            Assert.Equal((3, 2, "q", "a", 1700000UL, 3), (data.total_count, data.page_count, data.talkingDatas[0].content, data.talkingDatas[0].answer, data.talkingDatas[0].created_time, data.talkingDatas[0].avatar_id));
            bool called = false;
            app.Server.Reply = (p, b) => (200, @"{""error_code"":""bad""}");
            scene.Npc.GetNPCTalkingHistory(d => { called = true; data = d; });
            Assert.True(AppFixture.RunUntil(() => called));
            Assert.Null(data);
        }

        [Theory]
        [InlineData("suc0000", "")]
        [InlineData("err1002", "ai1002")]
        public void SaveImageProp_PostsTheTaskAndReportsTheCode(string code, string expected)
        {
            using var scene = new NpcScene(app, 5, 7020);
            app.Server.Reply = (p, b) => (200, @"{""error_code"":""" + code + @"""}");
            string result = null;
            scene.Npc.SaveImageProp(r => result = r, "t9");
            Assert.True(AppFixture.RunUntil(() => result != null));
            Assert.Equal(@"{""task_id"":""t9"",""npc_id"":""7020"",""role_id"":" + GlobalData.Instance.Me.NetworkId + ".0}", app.Server.Last("prop/create").Body);
            Assert.Equal(expected, result);
        }

        // ---- Speaking a line, collect life states ----

        [Fact]
        public void PlayAudio_StreamsTtsInTheNpcsTone_OrPlaysTheClip_AndReportsTheEnd()
        {
            using var scene = new NpcScene(app, 5, 7021);
            var results = new List<string>();
            scene.Npc.behaviorEventHandle += (msg, type) => results.Add(type);
            scene.Npc.PlayAudio(new Hotfix.Standard.NPC.Data.DialogueInfo { useTTS = true, text = "Hello" });
            var tts = Session<Baidu.Meta.MCK.AIChat.Protocol.TtsSession>();
            Assert.Equal("Tts Hello 7", string.Join(" ", tts.Calls.Last().Split(' ').Take(3)));
            tts.Deliver(new() { Data = new() { Index = 1, Data = new byte[] { 1 } } });
            tts.Deliver(new() { Data = new() { Index = -2, Data = new byte[] { 2 } } });
            EngineLoop.RunFrames(3);
            tts.Deliver(new() { Error = new() });
            Assert.Equal(new[] { "TYPE_TTS_FINISHED", "TYPE_TTS_ERROR" }, results);

            scene.Npc.PlayAudio(new Hotfix.Standard.NPC.Data.DialogueInfo { audio = "Audio/hi" });
            Assert.Equal("Stop", tts.Calls.Last());
            var source = scene.Go.GetComponent<AudioSource>();
            Assert.True(AppFixture.RunUntil(() => source.clip != null, 5));
            Assert.Equal("Audio/hi", source.clip.name);
            scene.Npc.StopAudio();
            Assert.Null(source.clip);
        }

        [Fact]
        public void LifeState_PlaysItsSoundAndAnimation_AndShowsOnlyItsChild()
        {
            using var scene = new NpcScene(app, 5, 7022);
            scene.Npc.ChangeLifeState(Hotfix.Standard.NPC.Data.CollectLifeState.Using);
            Assert.Equal("using", scene.Animation);
            Assert.True(AppFixture.RunUntil(() => scene.Go.GetComponent<AudioSource>().clip?.name == "a1", 5));
            Assert.Equal(new[] { false, true, false, false }, new[] { "Idle", "Using", "End", "Died" }.Select(n => scene.Go.transform.Find(n).gameObject.activeSelf));
        }

        // ---- Facing the NPC for a conversation ----

        [Fact]
        public void Conversation_ZoomsTheCameraOntoTheNpc_AndBack()
        {
            using var scene = new NpcScene(app, 5, 7023);
            using var zoomIn = new Heard("SwitchChatChangeCamera");
            using var zoomOut = new Heard("SwitchThirdPersonCamera");
            var camera = Baidu.VR.Singleton2<Player>.Instance.GetComponent<PlayerThirdCamera>().GetThirdCamera();
            scene.Go.transform.position = new Vector3(0, 0, 5);
            NPCUIManager.Inst.ChangeNPCRotationAndCamera(scene.Npc, true);
            Assert.Single(zoomIn.Messages);
            Assert.False(NPCUIManager.Inst.CanInteractDialogue);
            Assert.True(AppFixture.RunUntil(() => NPCUIManager.Inst.CanInteractDialogue, 100));
            Assert.Equal(40f, camera.fieldOfView);
            NPCUIManager.Inst.ChangeNPCRotationAndCamera(scene.Npc, false);
            Assert.Single(zoomOut.Messages);
            Assert.True(AppFixture.RunUntil(() => NPCUIManager.Inst.CanInteractDialogue, 100));
            Assert.Equal(60f, camera.fieldOfView);
        }

        // ---- The UI root, widgets, closing them, the AI talk window ----

        [Fact]
        public void Widgets_ShownFromThePreloadedPools_ClosedBackIntoThem_AiTalkReplacesTheNameTag()
        {
            using var scene = new NpcScene(app, 5, 7024);
            Assert.True(NPCUIManager.Inst.IsLoadPrefabEnd);
            Assert.StartsWith("Map3DNPCDialogRoot", NPCUIManager.Inst.nPCUIObject.name);
            NPCUIManager.Inst.NPCDialogueGestruction(scene.Npc, "d1", EnDialogType.AirBubbles);
            NPCUIManager.Inst.NPCDialogueGestruction(scene.Npc, "d1", EnDialogType.LongText);
            Assert.True(AppFixture.RunUntil(() => scene.Shows(EnDialogType.AirBubbles) && AppFixture.Window("UI/NPC_LongText.prefab") != null, 10));
            NPCUIManager.Inst.NPCDialogueDeneration(scene.Npc, EnDialogType.AirBubbles);
            EngineLoop.RunFrames(2);
            Assert.False(scene.Shows(EnDialogType.AirBubbles));

            NPCUIManager.Inst.EnterAITalk(scene.Npc);
            Assert.True(NPCUIManager.Inst.IsEnertAITalk);
            Assert.True(NpcScene.Opened("UI/NPC_AITalk.prefab"));
            typeof(NPCUIManager).GetProperty("IsEnertAITalk").SetValue(NPCUIManager.Inst, false);
            NPCUIManager.Inst.NPCDialogueDenerationAll(scene.Npc);
            EngineLoop.RunFrames(2);
            Assert.False(scene.Shows(EnDialogType.CharacterAttributes));
        }

        // ---- The dialog panel's entry (and the collect countdown on it), light-off and editor mode ----

        [Fact]
        public void DialogPanelEntry_SendsTheCommandAsTheSkinRemapsIt_RunsTheCollectCountdown_OrOpensTheTransferPanel()
        {
            using var ada = new NpcScene(app, 5, 7025);
            using var bob = new NpcScene(app, 6, 7026);
            MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
            Manager.ModifyInfoSkin(ada.Npc.Info, 3);
            var me = NpcScene.Collider("SelfPlayer");
            ada.Go.GetComponent<NPCTriggerCollider>().OnTriggerEnter(me);
            bob.Go.GetComponent<NPCTriggerCollider>().OnTriggerEnter(me);
            GameObject panel = null;
            Assert.True(AppFixture.RunUntil(() => (panel = AppFixture.Window("UI/NPCDialogPanel.prefab")) != null, 10));
            int sent = NetworkManager.Instance.Sent.Count;
            GameObject.Find("item_7025").GetComponent<UIEventListener>().OnPointerClick(null);
            Assert.Equal("c3", Requests(sent).Single().Args[1]);
            var slots = panel.GetComponent<XRBehaviourUnity>().ExtralDatas;
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_start 7025 3000", true);
            Assert.Equal(("3", true), (slots[3].parama.GetComponent<UnityEngine.UI.Text>().text, slots[2].parama.gameObject.activeSelf));
            Assert.Equal("using", ada.Animation);
            EngineLoop.RunFrames(151);
            Assert.Equal("0.0s", slots[3].parama.GetComponent<UnityEngine.UI.Text>().text);
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_end 7025 0", true);
            Assert.False(slots[2].parama.gameObject.activeSelf);
            GameObject.Find("item_7026").GetComponent<UIEventListener>().OnPointerClick(null);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/NPCTransPanel.prefab") != null, 10));
            Assert.Single(Requests(sent));
        }

        [Theory]
        [InlineData("PersonalSpaceLightOff", "PersonalSpaceLightOn")]
        [InlineData("InEditorMode", "ExitEditorMode")]
        public void DialogPanel_ClosedInLightOffAndEditorMode_ReopenedAfter(string off, string on)
        {
            using var scene = new NpcScene(app, 5, 7027);
            MessageDispatcher.SendMessage(off);
            Assert.True(NPCUIManager.Inst.IsNeedCloseDialogPanel);
            MessageDispatcher.SendMessage(on);
            Assert.False(NPCUIManager.Inst.IsNeedCloseDialogPanel);
        }

        // ---- The command-string BaseNpc ----

        [Fact]
        public void BaseNpc_EnterCommandsRunOnTheFirstPoolAndOnEachEnable()
        {
            using var scene = new NpcScene(app, 7, 7028);
            Assert.Equal(new Vector3(1, 2, 3), Baidu.VR.Singleton2<Player>.Instance.trackingOriginTransform.position);
            var npc = scene.Go.GetComponent<BaseNpc>();
            npc.EnterCFunction = "usr.animation.name,dance&interaction_request,hi&trans_position,x,0,0";
            int sent = NetworkManager.Instance.Sent.Count;
            scene.Net.ReceiveVarPool(new VarPool(), 0);
            Assert.Empty(Requests(sent));
            scene.Go.SetActive(false);
            scene.Go.SetActive(true);
            Assert.Equal("hi", Requests(sent).Single().Args[1]);
            Assert.True(scene.Go.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("dance"));
        }

        [Fact]
        public void BaseNpc_ClickOpensTheWebPageOfItsPool_NotWhileNavigating_OrOpensTheVideo()
        {
            using var scene = new NpcScene(app, 7, 7029);
            using var web = new Heard("NewOpenWeb");
            scene.Net.ReceiveVarPool(new VarPool { AllVars = { ["usr.url.2dwebpage"] = new VarObj("http://page", false, false, false), ["usr.media.uri"] = new VarObj("{}", false, false, false) } }, 0);
            var player = Baidu.VR.Singleton2<Player>.Instance.gameObject;
            var navigation = player.GetComponent<Baidu.Meta.MCK.NavMap.PlayerNaviController>() ?? player.AddComponent<Baidu.Meta.MCK.NavMap.PlayerNaviController>();
            var target = navigation.Target;
            navigation.Target = Vector3.one;
            scene.Go.GetComponent<TeleportEventListener>().onTriggerClick(default);
            Assert.Empty(web.Messages);
            navigation.Target = null;
            scene.Go.GetComponent<TeleportEventListener>().onTriggerClick(default);
            navigation.Target = target;
            Assert.StartsWith("http://page?timestamp=", ((OpenWeb)web.Messages.Single().Data).url);

            scene.Go.GetComponent<BaseNpc>().ClickCFunction = "usr.media.uri";
            scene.Go.GetComponent<TeleportEventListener>().onTriggerClick(default);
            Assert.True(NpcScene.Opened("UI/Video/PlayVideoWindow.prefab"));
        }

        [Fact]
        public void BaseNpc_TriggerCommandsRunOnlyForTheSelfPlayer()
        {
            using var scene = new NpcScene(app, 7, 7030);
            var npc = scene.Go.GetComponent<BaseNpc>();
            (npc.ColliderEnter, npc.ColliderExit) = ("interaction_request,in", "interaction_request,out&play_animation,a,b");
            int sent = NetworkManager.Instance.Sent.Count;
            npc.OnTriggerEnter(NpcScene.Collider("Other"));
            npc.OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            npc.OnTriggerExit(NpcScene.Collider("SelfPlayer"));
            Assert.Equal(new[] { "in", "out" }, Requests(sent).Select(c => c.Args[1]));
        }

        // ---- Screens, hosted by class name as the app's scene objects host them ----

        private static VarPool Media(params (string Key, object Value)[] vars)
        {
            var pool = new VarPool();
            foreach (var (key, value) in vars) pool.AllVars[key] = new VarObj(value, false, false, false);
            return pool;
        }

        [Fact]
        public void CurvedScreen_PlaysVideoAndLiveMuted_AndAsksTheImageFromItsAddress()
        {
            var host = Layer.Host("Hotfix.Standard.NPC.NPCCurvedScreen");
            var player = host.Slot(1).GetComponent<MediaPlayerCtrl>();
            host.Go.GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.media.type", "video"), ("usr.media.uri", "http://v.mp4")), 0);
            EngineLoop.RunFrames(2);
            Assert.Equal(("http://v.mp4", true), (player.m_strFileName, player.enabled));
            host.Go.GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.media.type", "image"), ("usr.media.uri", app.Server.Url + "/img/screen.png")), 0);
            Assert.True(AppFixture.RunUntil(() => app.Server.Last("/img/screen.png").Method == "GET", 100));
            Assert.Equal(("", false), (player.m_strFileName, player.enabled));
            Object.Destroy(host.Go);
        }

        [Fact]
        public void CurvedScreenX_ShowsTheCachedImage_PlaysVideo_AndClearsWhenDisabled()
        {
            var host = Layer.Host("Hotfix.Standard.NPC.NPCCurvedScreenX");
            var player = host.Slot(1).GetComponent<MediaPlayerCtrlX>();
            var material = host.Slot(3).GetComponent<Renderer>().material;
            host.Go.GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.media.type", "image"), ("usr.media.uri", app.Server.Url + "/img/x.png")), 0);
            Assert.True(AppFixture.RunUntil(() => material.GetTexture("_MainTex") != null, 100));
            host.Go.GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.media.type", "video"), ("usr.media.uri", "http://x.mp4")), 0);
            EngineLoop.RunFrames(3);
            Assert.Equal("http://x.mp4", player.url);
            Assert.Null(material.GetTexture("_MainTex"));
            host.Go.SetActive(false);
            Assert.Equal("", player.url);
            Object.Destroy(host.Go);
        }

        [Theory]
        [InlineData(-100, 100, "http://live")]
        [InlineData(100, 200, null)]
        public void LiveScreen_PlaysItsStreamOnlyInsideTheServerTimeWindow(int from, int to, string expected)
        {
            var host = Layer.Host("Hotfix.Standard.NPC.NPCLiveScreen");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            host.Go.GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.media.uri", @"{""original"":{""2160*2160"":""http://live""}}"), ("usr.media.type", "live"), ("usr.url.allowTime", $"{now + from},{now + to}")), 0);
            EngineLoop.RunFrames(3);
            Assert.Equal(expected, host.Go.GetComponent<MediaPlayerCtrlX>().url);
            Object.Destroy(host.Go);
        }

        [Fact]
        public void ConferenceScreen_ForwardsItsObjectsVarPool()
        {
            using var heard = new Heard(Baidu.Meta.MCK.World.Protocol.Defines.Defines.NPC_Wigwam);
            var host = Layer.Host("Hotfix.Standard.NPC.Conference.EasyMovieTexturePlayerController");
            var pool = Media(("usr.media.uri", "u"));
            host.Slot(0).GetComponent<global::NetworkObject>().ReceiveVarPool(pool, 0);
            Assert.Same(pool, heard.Messages.Single().Data);
            Object.Destroy(host.Go);
        }

        // ---- Transfer NPCs, hosted by class name ----

        private static (XRBehaviourHost Host, global::NetworkObject Net) Portal(string className, params ClientFunction[] functions)
        {
            var host = Layer.Host("Hotfix.Standard.NPC." + className);
            var net = host.Go.GetComponent<global::NetworkObject>();
            net.ReceiveClientFunctions(functions.ToList());
            return (host, net);
        }

        [Fact]
        public void PortalGate_RefusesUnsupportedPlatformsAndFarNavigation_OtherwiseEnters()
        {
            var (host, net) = Portal("TransNpc");
            var portal = host.Go.GetComponent<TransBaseNpc>();
            using var entered = new Heard("OnEnterTransNpc");
            net.ReceiveVarPool(Media(("trans_platform_available", "1,1,0,0,0")), 0);
            var open = UIManager.Instance.Opened.ToList();
            portal.OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            GameObject refused = null;
            Assert.True(AppFixture.RunUntil(() => (refused = UIManager.Instance.Opened.Except(open).FirstOrDefault(w => w != null && w.activeSelf && w.name.StartsWith("UI/ServiceRetaining.prefab"))) != null, 10));
            Assert.StartsWith("检测到该开发者发布的空间当前仅支持[VR][ANDROID]，", refused.GetComponent<CommonRemindWindow>().content.text);
            refused.GetComponent<CommonRemindWindow>().confirmBtn.onClick.Invoke();
            net.ReceiveVarPool(Media(("trans_platform_available", "0,0,0,1,0")), 0);
            var player = Baidu.VR.Singleton2<Player>.Instance.gameObject;
            var navigation = player.GetComponent<Baidu.Meta.MCK.NavMap.PlayerNaviController>() ?? player.AddComponent<Baidu.Meta.MCK.NavMap.PlayerNaviController>();
            var target = navigation.Target;
            navigation.Target = new Vector3(50, 0, 0);
            portal.OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            navigation.Target = target;
            portal.OnTriggerEnter(NpcScene.Collider("Other"));
            Assert.Empty(entered.Messages);
            portal.OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            Assert.Single(entered.Messages);
            Object.Destroy(host.Go);
        }

        [Fact]
        public void TransNpc_EnteringChecksTheTargetSpaceThenTransfers_TheReplyIsReported()
        {
            var (host, net) = Portal("TransNpc", new ClientFunction { Type = "trans", TriggerType = "trans", Name = "Hall", Param = "77 x" });
            var before = app.Server.Reply;
            app.Server.Reply = (p, b) => (500, "");
            using var started = new Heard("OnStartTransNpc");
            using var stopped = new Heard("OnStopTransNpc");
            int sent = NetworkManager.Instance.Sent.Count;
            host.Go.GetComponent<TransBaseNpc>().OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            Assert.True(AppFixture.RunUntil(() => Requests(sent).Any()));
            app.Server.Reply = before;
            Assert.Equal(77, host.Go.GetComponent<TransBaseNpc>().TransSpaceId);
            var call = Requests(sent).Single();
            Assert.Equal("#trans Hall", call.Args[1]);
            call.Reply(NetworkErrorCode.Success, "");
            Assert.Single(started.Messages);
            int tips = Utils.Shown.Count;
            call.Reply(NetworkErrorCode.PerformanceRspRoleMax, "");
            Assert.Equal("会议已满员，进入失败", Utils.Shown.Last());
            call.Reply(NetworkErrorCode.Timeout, "");
            Assert.Equal(2, stopped.Messages.Count);

            var quad = host.Go.transform.Cast<Transform>().Single(t => t.name == "UI/ZoneDownload/DownloadQuad.prefab");
            Assert.Equal((1.5f, false), (quad.position.y - host.Go.transform.position.y, quad.gameObject.activeSelf));
            Object.Destroy(host.Go);
        }

        [Fact]
        public void TransNpc_TheDeveloperSpacePortalRefusesAUserOffTheWhitelist()
        {
            var (host, net) = Portal("TransNpc", new ClientFunction { TriggerType = "trans", Name = "Dev" });
            net.StaticId = 1042;
            var open = UIManager.Instance.Opened.ToList();
            int sent = NetworkManager.Instance.Sent.Count;
            host.Go.GetComponent<TransBaseNpc>().OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            GameObject refused = null;
            Assert.True(AppFixture.RunUntil(() => (refused = UIManager.Instance.Opened.Except(open).FirstOrDefault(w => w != null && w.activeSelf && w.name.StartsWith("UI/ServiceRetaining.prefab"))) != null, 30));
            Assert.Equal("您没有权限进入该开发者空间", refused.GetComponent<CommonRemindWindow>().content.text);
            Assert.Empty(Requests(sent));
            refused.GetComponent<CommonRemindWindow>().confirmBtn.onClick.Invoke();
            Object.Destroy(host.Go);
        }

        [Fact]
        public void TransMultiNpc_OpensTheChooserOnEnter_ConfirmSendsTheChoiceOrRefusesTheClient()
        {
            var (host, net) = Portal("TransMultiNpc", new ClientFunction { TriggerType = "trans", Name = "A", TriggerParam = "x&trans_platform_available|0,0,0,1,0" });
            var portal = host.Go.GetComponent<TransBaseNpc>();
            portal.OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/TransMultiSpaceWindow.prefab")) != null, 10));
            int sent = NetworkManager.Instance.Sent.Count;
            window.GetComponent<XRBehaviourUnity>().ExtralDatas[3].parama.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("#trans A", Requests(sent).Single().Args[1]);
            portal.OnTriggerExit(NpcScene.Collider("SelfPlayer"));
            Assert.Null(AppFixture.Window("UI/TransMultiSpaceWindow.prefab"));
            portal.OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            portal.OnTriggerExit(NpcScene.Collider("SelfPlayer")); // left before the chooser has loaded
            EngineLoop.RunFrames(5);
            Assert.Null(AppFixture.Window("UI/TransMultiSpaceWindow.prefab"));
            Object.Destroy(host.Go);
        }

        [Fact]
        public void TransMeetingNpc_ParsesMeetingsByTime_AndTransfersToTheNamedHall()
        {
            var (host, net) = Portal("TransMeetingNpc",
                new ClientFunction { TriggerType = "trans", Name = "Late", Desc = "H2", TriggerParam = "time,300,400", WhiteList = "" },
                new ClientFunction { TriggerType = "trans", Name = "Early", Desc = "H1", TriggerParam = "time,100,200|500,600&trans_platform_available|0,0,0,1,0", WhiteList = "" },
                new ClientFunction { TriggerType = "trans", Name = "Bad", TriggerParam = "none" });
            var meeting = host.Go.GetComponent<TransMeetingNpc>();
            Assert.Equal(new[] { "H1:100", "H2:300", "H1:500" }, meeting.meetingItems.Select(m => m.destination + ":" + m.startTime));
            int sent = NetworkManager.Instance.Sent.Count;
            meeting.Transfer("H2");
            meeting.Transfer("H9");
            Assert.Equal("#trans Late", Requests(sent).Single().Args[1]);
            Object.Destroy(host.Go);
        }

        [Theory]
        [InlineData("trans_copy", false, "#trans Villa")]
        [InlineData("trans_isv", true, "#trans Villa 42")]
        public void MansionPortal_EnteringTransfersThroughTheEntrance(string type, bool presetSpace, string expected)
        {
            var (host, net) = Portal("TransMansionNpc", new ClientFunction { Type = type, TriggerType = "trans", Name = "Villa" });
            var entrance = host.Go.AddComponent<XRBehaviourUnity>();
            entrance.scriptClassName = "Hotfix.Standard.Mansion.MansionEntrance";
            EngineLoop.RunFrames(2);
            var flutter = (DllMain.flutterSetSpaceId, DllMain.flutterInitSpaceId);
            (DllMain.flutterSetSpaceId, DllMain.flutterInitSpaceId) = (presetSpace, 42);
            int sent = NetworkManager.Instance.Sent.Count;
            host.Go.GetComponent<TransBaseNpc>().OnTriggerEnter(NpcScene.Collider("SelfPlayer"));
            Assert.Equal(expected, Requests(sent).Single().Args[1]);
            Assert.False(DllMain.flutterSetSpaceId);
            (DllMain.flutterSetSpaceId, DllMain.flutterInitSpaceId) = flutter;
            Object.Destroy(host.Go);
        }

        // ---- Other scene behaviours, hosted by class name with the prefab's OtherData ----

        private static XRBehaviourUnity Hosted(string className, string otherData)
        {
            GameObject go = Object.Instantiate(Resources.Load<GameObject>(className));
            var host = go.AddComponent<XRBehaviourUnity>();
            (host.OtherData, host.scriptClassName) = (otherData, className);
            EngineLoop.RunFrame();
            return host;
        }

        [Fact]
        public void LocalNpc_ShowsWithinTwentyMetresOfTheCamera()
        {
            Hotfix.Standard.Zion.Instance.MainConfig.GetConfig<Baidu.Meta.MCK.Config.Define.Npc.NPCData>().NonPlayerDatas[901] = new Baidu.Meta.MCK.Config.Define.Npc.NonPlayerData();
            var host = Hosted("Hotfix.Standard.NPC.LocalNpc", "901");
            host.transform.position = Baidu.VR.Singleton2<Player>.Instance.GetComponent<PlayerThirdCamera>().GetThirdCamera().transform.position + new Vector3(0, 0, 30);
            EngineLoop.RunFrames(30);
            Assert.False(host.gameObject.activeSelf);
            host.transform.position -= new Vector3(0, 0, 15);
            EngineLoop.RunFrames(30);
            Assert.True(host.gameObject.activeSelf);
            Object.Destroy(host.gameObject);
        }

        [Fact]
        public void SpiderMan_PlayerEnteringPlaysTheShowAfterFourSeconds_HidingTheCanvasesUntilItEnds()
        {
            var host = Hosted("Hotfix.Standard.NPC.NPCSpiderMan", "swing");
            var feet = NpcScene.Collider("SelfPlayer");
            feet.transform.SetParent(Baidu.VR.Singleton2<Player>.Instance.transform);
            host.DllClass.OnTriggerEnter(feet);
            EngineLoop.RunFrames(195);
            Assert.True(host.ExtralDatas[1].parama.gameObject.activeSelf);
            EngineLoop.RunFrames(10);
            Assert.True(host.ExtralDatas[0].parama.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("swing"));
            Assert.False(host.ExtralDatas[1].parama.gameObject.activeSelf || host.ExtralDatas[2].parama.gameObject.activeSelf);
            EngineLoop.RunFrames(47 * 50);
            Assert.True(host.ExtralDatas[2].parama.gameObject.activeSelf);
            Object.Destroy(feet.gameObject);
            Object.Destroy(host.gameObject);
        }

        [Fact]
        public void PopoutScreenAndLikeButton_ClicksOpenTheirPages()
        {
            using var web = new Heard("NewOpenWeb");
            var popout = Layer.Host("Hotfix.Standard.NPC.PopoutScreenNpc");
            popout.Slot(0).GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.url.2dwebpage", "http://pop")), 0);
            popout.Slot(1).GetComponent<TeleportEventListener>().onTriggerClick(default);
            var like = Hosted("Hotfix.Standard.NPC.DianZan", "http://like");
            like.ExtralDatas[0].parama.GetComponent<TeleportEventListener>().onTriggerClick(default);
            Assert.Equal(2, web.Messages.Count);
            Assert.StartsWith("http://pop?timestamp=", ((OpenWeb)web.Messages[0].Data).url);
            Assert.Equal("http://like", ((OpenWeb)web.Messages[1].Data).url);
            Object.Destroy(popout.Go);
            Object.Destroy(like.gameObject);
        }

        [Fact]
        public void Poster_ShowsItsImageAndVotes_ThroughTheAppsHttpBridge()
        {
            using var http = new Heard("NewHTTP");
            var host = Layer.Host("Hotfix.Standard.NPC.PosterNpc");
            var npc = XRnpc.GetInstance();
            host.Slot(0).GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.url.develop_haibao_url", "http://poster.png"), ("usr.url.develop_vote_id", 12L)), 0);
            Assert.Equal("http://poster.png", npc.strUrlImagel);
            var count = (Baidu.Meta.MCK.MetaCore.Message.HTTP)http.Messages.Single().Data;
            Assert.EndsWith("content_detail?auto_id=12", count.url);
            count.response(0, @"{""code"":0,""data"":{""vote_num"":5,""voted"":false}}");
            Assert.Equal((5, false), (npc.intLikeNumber, npc.canLike));
            host.Slot(0).GetComponent<global::NetworkObject>().Id = 2;
            var other = Object.Instantiate(host.Go); // a second poster, id 2, woken last
            other.GetComponent<XRBehaviourUnity>().ExtralDatas[0].parama.GetComponent<global::NetworkObject>().ReceiveVarPool(Media(("usr.url.develop_vote_id", 34L)), 0);

            npc.SendLikeMessage(0);
            var vote = (Baidu.Meta.MCK.MetaCore.Message.HTTP)http.Messages.Last().Data;
            Assert.Equal(("POST", @"{""auto_id"":12}"), (vote.method, vote.param));
            Assert.EndsWith("/vote", vote.url);
            vote.response(0, @"{""code"":0}");
            Assert.Equal((6, true, true), (npc.intLikeNumber, npc.canLike, npc.likeSuccess));
            npc.SendCancelLikeMessage(0);
            ((Baidu.Meta.MCK.MetaCore.Message.HTTP)http.Messages.Last().Data).response(0, @"{""code"":7}");
            Assert.Equal((6, false), (npc.intLikeNumber, npc.likeSuccess));
            Object.Destroy(other);
            Object.Destroy(host.Go);
        }
    }
}
