using System;
using System.Linq;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.MetaCore;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.App.MainLogicShellKit;
using Tips = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>The steward's entry: the app's state and area messages reach NpcStewardManager, which DllMain's start creates.</summary>
    [Collection("App")]
    public class UiNpcStewardTests : IDisposable
    {
        private const string Page = "UI/AssistSteward/AssistFunctionPage.prefab";

        public UiNpcStewardTests(AppFixture app)
        {
            MessageDispatcher.SendMessageData("TriggerNPCMsg", true);
        }

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private static GameObject State(string json)
        {
            MessageDispatcher.SendMessageData("NPCStewardStateChanged", json);
            GameObject page = null;
            Assert.True(AppFixture.RunUntil(() => (page = AppFixture.Window(Page)) != null));
            EngineLoop.RunFrame();
            return page;
        }

        private static Button Button(GameObject page, int slot) => UiNpcWorld.Slot(page, slot).GetComponent<Button>();

        private static bool Shown(GameObject page, int slot) => UiNpcWorld.Slot(page, slot).gameObject.activeSelf;

        // Leaving the space resets the steward: the page goes.
        public void Dispose()
        {
            MessageDispatcher.SendMessage(MetaCoreMsg.SwitchSpace.ToString());
            EngineLoop.RunFrames(2);
        }

        // Normal state shows the Explore button in the area; Explore asks the app to send the command; a failure shows its tip; out of the area it hides.
        [Fact]
        public void NormalState_ShowsExplore_WhichSendsTheAssistCommand()
        {
            using var normal = new Heard("ShowNormalStateMsg");
            using var command = new Heard("SendAssistCmd");
            GameObject page = State("{\"state\":\"normal\"}");
            Assert.Single(normal.Messages);
            Assert.Equal((true, false, false), (Shown(page, 1), Shown(page, 2), Shown(page, 3)));
            Button(page, 1).onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Single(command.Messages);
            MessageDispatcher.SendMessageData("AssistCmdFailed", "busy");
            Assert.Equal("busy", Tips.Shown.Last());
            MessageDispatcher.SendMessageData("TriggerNPCMsg", false); // leaving the area hides the items
            Assert.False(Shown(page, 1));
        }

        // In cd the gray button explains why, then after cd_finish the Explore button is back.
        [Fact]
        public void CdState_GrayButtonTellsWhy_ThenBackToNormal()
        {
            State("{\"state\":\"cd\",\"cd_finish\":" + (Now - 5) + "}"); // a cd already over: normal at once, and the next cd counts down
            using var cd = new Heard("ShowCDStateMsg");
            GameObject page = State("{\"state\":\"cd\",\"cd_finish\":" + (Now + 4) + "}");
            Assert.Single(cd.Messages);
            EngineLoop.RunFrames(120); // rechecked every 2 s
            Assert.Equal((false, true), (Shown(page, 1), Shown(page, 3)));
            Button(page, 3).onClick.Invoke();
            Assert.Equal("正在充电中，电量充满后才可进行探索", Tips.Shown.Last());
            EngineLoop.RunFrames(100);
            Assert.Equal((true, false), (Shown(page, 1), Shown(page, 3)));
        }

        // Exploring shows each action's text; the gray button says so; the avatar page hides the items.
        [Fact]
        public void ExploreState_ShowsTheActionText_AvatarPageHidesTheItems()
        {
            var config = Hotfix.Standard.Zion.Instance.MainConfig.GetConfig<Baidu.Meta.MCK.Config.Define.Npc.NPCExplore>();
            config.ActionItems["a1"] = new Baidu.Meta.MCK.Config.Define.Npc.AssistStewardActionItem { Desc = "Walking to the lake" };
            using var explore = new Heard("ShowExploreStateMsg");
            GameObject page = State("{\"state\":\"explore\",\"explore_info\":{\"finish_time\":" + (Now + 60) + ",\"action\":[{\"id\":\"a1\",\"time\":" + Now + "},{\"id\":\"a2\",\"time\":" + (Now + 30) + "}]}}");
            Assert.Single(explore.Messages);
            Assert.Equal("Walking to the lake", UiNpcWorld.Slot(page, 0).GetComponent<Text>().text);
            Assert.True(Shown(page, 3));
            Button(page, 3).onClick.Invoke();
            Assert.Equal("当前正在探索中", Tips.Shown.Last());

            MessageDispatcher.SendMessage(CustomizationAvatarMsg.EnterAvatarPage.ToString());
            Assert.False(Shown(page, 3));
            MessageDispatcher.SendMessage(CustomizationAvatarMsg.ExitAvatarPage.ToString());
            config.ActionItems.Remove("a1");
        }

        /// <summary>A finished exploration of event e1 with action a1; Claim pressed; the reward popup.</summary>
        private static GameObject Claim(Heard claim)
        {
            var config = Hotfix.Standard.Zion.Instance.MainConfig.GetConfig<Baidu.Meta.MCK.Config.Define.Npc.NPCExplore>();
            config.EventItems["e1"] = new Baidu.Meta.MCK.Config.Define.Npc.AssistStewardEventItem { Title = "Lake trip" };
            config.ActionItems["a1"] = new Baidu.Meta.MCK.Config.Define.Npc.AssistStewardActionItem { Summary = "Saw a duck" };
            using var reward = new Heard("ExploreToRewardStateMsg");
            GameObject page = State("{\"state\":\"explore\",\"explore_info\":{\"event_id\":\"e1\",\"finish_time\":" + (Now - 5) + ",\"action\":[{\"id\":\"a1\",\"time\":" + (Now - 60) + "}]}}");
            Assert.Single(reward.Messages);
            Assert.True(Shown(page, 2));
            MessageDispatcher.SendMessageData("TriggerNPCMsg", false);
            MessageDispatcher.SendMessageData("TriggerNPCMsg", true); // back in the area, Claim is drawn again
            Assert.True(Shown(page, 2));
            Button(page, 2).onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Single(claim.Messages);
            GameObject popup = null;
            Assert.True(AppFixture.RunUntil(() => (popup = AppFixture.Window("UI/AssistSteward/AssistReward.prefab")) != null));
            config.EventItems.Remove("e1");
            config.ActionItems.Remove("a1");
            return popup;
        }

        // A finished exploration shows Claim; Claim asks the app for the reward and opens the popup with the event and action summaries; close closes it.
        [Fact]
        public void FinishedExploration_ClaimOpensTheReward_CloseClosesIt()
        {
            using var claim = new Heard("SendGetAssistRewardCmd");
            GameObject popup = Claim(claim);
            Assert.Equal(("Lake trip", "Saw a duck\r\n"), (UiNpcWorld.Text(popup, 0), UiNpcWorld.Text(popup, 2)));
            Button(popup, 1).onClick.Invoke();
            Assert.Null(AppFixture.Window("UI/AssistSteward/AssistReward.prefab"));
            UnityEngine.Object.Destroy(popup);
        }

        // Exit closes the popup and asks the server to move the reward to the collection; add opens the collection.
        [Fact]
        public void Exit_SendsTheCollectionTransfer_AddOpensTheCollection()
        {
            using var claim = new Heard("SendGetAssistRewardCmd");
            GameObject popup = Claim(claim);
            Button(popup, 7).onClick.Invoke();
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/Collection/CollectionPanel.prefab") != null, 10));
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window("UI/Collection/CollectionPanel.prefab"));
            using var sync = new Heard("NewSyncObject");
            Button(popup, 6).onClick.Invoke();
            Assert.Null(AppFixture.Window("UI/AssistSteward/AssistReward.prefab"));
            Assert.Equal("#explore_coll_trans 0", ((Baidu.Meta.MCK.MetaCore.Message.SyncObject)sync.Messages[0].Data).cmd);
            UnityEngine.Object.Destroy(popup); // the next test gets a new one
        }
    }
}
