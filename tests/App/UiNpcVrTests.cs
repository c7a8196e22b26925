using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.NPC;
using Hotfix.Standard.UI.NPC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Tips = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>The NPC's VR items: the collect card, the conversation and the long text that the NPC UI root loads on VR.</summary>
    [Collection("App")]
    public class UiNpcVrTests
    {
        private readonly AppFixture app;

        public UiNpcVrTests(AppFixture app)
        {
            this.app = app;
            UiNpcWorld.Spawn(app);
        }

        /// <summary>Runs the action as the VR app on an NPC UI root loaded on VR, then loads the 2D root back.</summary>
        private static void OnVr(Action action)
        {
            try
            {
                CustomAdaptorsKit.OnPlatform(LoggerUtils.RuntimePlatform.VR, () =>
                {
                    ReloadRoot();
                    action();
                });
            }
            finally
            {
                ReloadRoot();
            }
        }

        /// <summary>The app's start message clears the NPC UI (NPCManagerObjct); the NPC's next item loads the root anew on the platform now set.</summary>
        private static void ReloadRoot()
        {
            UiNpcWorld.Settle();
            GameObject root = NPCUIManager.Inst.nPCUIObject;
            UiNpcWorld.Npc.gameObject.SetActive(false);
            com.ootii.Messages.MessageDispatcher.SendMessage(Baidu.Meta.MCK.Friend.LogicMsg.ON_START.ToString());
            UiNpcWorld.Npc.gameObject.SetActive(true);
            Assert.True(AppFixture.RunUntil(() => NPCUIManager.Inst.nPCUIObject != root && NPCUIManager.Inst.IsLoadPrefabEnd));
            UiNpcWorld.Badge();
        }

        /// <summary>The server's client functions for the NPC: its server name and, for a collect, the duration in ms.</summary>
        private static void Functions(NetworkObject npc, string name, string param) =>
            npc.ReceiveClientFunctions(new List<ClientFunction> { new ClientFunction { Name = name, Action = "collect", ActionParam = param } });

        // Walking into an NPC whose collider-and-click function names a command (NpcScene's Ada: "c1") shows its card;
        // holding the button sends the command and counts the collect down; letting go, or moving, stops it; a gaze press
        // sends again and the server's end resets the card.
        [Fact]
        public void VrCard_HoldToCollect_ReleaseStops_GazePressEndsByTheServer()
        {
            OnVr(() =>
            {
                using var ada = new NpcScene(app, 5, 7090);
                Functions(ada.Net, "Tree", "x 3 1500");
                UiNpcWorld.Trigger(true, ada.Net);
                NPCPickUpVR card = null;
                Assert.True(AppFixture.RunUntil(() => (card = UnityEngine.Object.FindObjectsOfType<XRBehaviourUnity>().Select(h => h.DllClass).OfType<NPCPickUpVR>()
                    .FirstOrDefault(c => c.nowNPC == ada.Npc)) != null));
                Assert.Equal("Ada", UiNpcWorld.Slot(card, 4).GetComponent<Text>().text);
                Text seconds = UiNpcWorld.Slot(card, 1).GetComponent<Text>();
                GameObject countDown = UiNpcWorld.Slot(card, 0).parent.gameObject;

                int sent = NetworkManager.Instance.Sent.Count;
                var press = UiNpcWorld.Slot(card, 2).GetComponent<EventTrigger>();
                press.OnPointerDown(new PointerEventData());
                Assert.NotNull(UiNpcWorld.Request(sent, "c1"));
                Assert.Equal(("1.5s", true), (seconds.text, countDown.activeSelf));
                EngineLoop.RunFrames(90);
                Assert.Equal(("0.0s", 1f), (seconds.text, UiNpcWorld.Slot(card, 0).GetComponent<Image>().fillAmount));

                int tips = Tips.Shown.Count;
                press.OnPointerUp(new PointerEventData());
                Assert.NotNull(UiNpcWorld.Request(sent, "#collect_stop"));
                Assert.Equal("采集中断", Tips.Shown.Skip(tips).Single());
                Assert.False(countDown.activeSelf);

                sent = NetworkManager.Instance.Sent.Count;
                ada.Npc.tlpEvent.onTriggerDown(Teleport.GazeType.GazeLeft);
                Assert.NotNull(UiNpcWorld.Request(sent, "c1"));
                com.ootii.Messages.MessageDispatcher.SendMessage("UserManualMove");
                Assert.NotNull(UiNpcWorld.Request(sent, "#collect_stop"));
                Assert.Equal((false, false), (countDown.activeSelf, card.IsPoint));
                ada.Npc.tlpEvent.onTriggerDown(Teleport.GazeType.GazeLeft);
                Assert.True(countDown.activeSelf);
                GlobalData.SendCoreEvent("InteractionUpd", "$collect_end 7090 0", true);
                Assert.Equal((false, false), (countDown.activeSelf, card.IsPoint));

                UiNpcWorld.Trigger(false, ada.Net);
                Assert.True(AppFixture.RunUntil(() => card.nowNPC == null));
            });
        }

        // The VR conversation pages the lines by Next, lists the options as buttons; a choice sends the client command,
        // and "0" accepted closes it; leaving the area sends "0" unasked.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VrConversation_PagesLines_AChoiceSendsTheClientCommand_LeavingSendsZero(bool leave)
        {
            OnVr(() =>
            {
                Functions(UiNpcWorld.Net, "Ann", "");
                UiNpcWorld.Net.ReceiveInteractionUpd("$condition_dialog " + UiNpcTests.Dialog);
                NPCUIItemConversationsVR conversation = null;
                Assert.True(AppFixture.RunUntil(() => (conversation = UiNpcWorld.Item<NPCUIItemConversationsVR>()) != null));
                Text line = UiNpcWorld.Slot(conversation, 0).GetComponent<Text>();
                Assert.Equal("Hello", line.text);

                UiNpcWorld.Slot(conversation, 1).GetComponent<Button>().onClick.Invoke();
                Assert.Equal("Welcome", line.text);
                int sent = NetworkManager.Instance.Sent.Count;
                if (leave)
                {
                    UiNpcWorld.SetVar("npc.interaction_distance", "-1");
                    Assert.True(AppFixture.RunUntil(() => UiNpcWorld.Request(sent, "#client_cmd Ann 0") != null, 20));
                    UiNpcWorld.SetVar("npc.interaction_distance", "");
                }
                else
                {
                    var option = UiNpcWorld.Slot(conversation, 2).GetComponentsInChildren<Button>().Single();
                    Assert.Equal("Tell me more", option.GetComponentInChildren<Text>().text);
                    option.onClick.Invoke();
                }
                UiNpcWorld.Request(sent, "#client_cmd Ann 0").Reply(NetworkErrorCode.OK, "");
                Assert.True(AppFixture.RunUntil(() => conversation.nowNPC == null && !conversation.gameObject.activeSelf));
                Functions(UiNpcWorld.Net, null, "");
            });
        }

        // Without options, Next after the last line asks for the next node; a refusal keeps the line, an accepted
        // node other than "0" clears the panel without closing it.
        [Fact]
        public void VrConversation_NextAfterTheLastLine_AsksForTheNextNode()
        {
            OnVr(() =>
            {
                Functions(UiNpcWorld.Net, "Ann", "");
                UiNpcWorld.Net.ReceiveInteractionUpd("$condition_dialog {\"dialog\":{\"text_list\":[\"ud1\"],\"next_id\":\"5\"}}");
                NPCUIItemConversationsVR conversation = null;
                Assert.True(AppFixture.RunUntil(() => (conversation = UiNpcWorld.Item<NPCUIItemConversationsVR>()) != null));
                Button next = UiNpcWorld.Slot(conversation, 1).GetComponent<Button>();
                next.onClick.Invoke();
                int sent = NetworkManager.Instance.Sent.Count;
                next.onClick.Invoke();
                var asked = UiNpcWorld.Request(sent, "#client_cmd Ann 5");
                asked.Reply(NetworkErrorCode.NetworkErrorCode_MSG_NPCInteractive, "");
                Assert.Equal("Welcome", UiNpcWorld.Slot(conversation, 0).GetComponent<Text>().text);
                asked.Reply(NetworkErrorCode.OK, "");
                Assert.True(string.IsNullOrEmpty(UiNpcWorld.Slot(conversation, 0).GetComponent<Text>().text));
                EngineLoop.RunFrames(3);
                Assert.Same(UiNpcWorld.Npc, conversation.nowNPC);
                Functions(UiNpcWorld.Net, null, "");
            });
        }

        // The long-text variable shows the VR long text collapsed; Next expands it; close, or leaving the area, hands it back collapsed.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VrLongText_NextExpands_CloseOrLeavingHandsItBack(bool leave)
        {
            OnVr(() =>
            {
                UiNpcWorld.SetVar("npc.long_dialog.text_id", "ul1");
                NPCUIItemLongTextVR text = null;
                Assert.True(AppFixture.RunUntil(() => (text = UiNpcWorld.Item<NPCUIItemLongTextVR>()) != null));
                Assert.Equal("A long story", UiNpcWorld.Slot(text, 1).GetComponent<Text>().text);
                GameObject next = UiNpcWorld.Slot(text, 0).gameObject, detail = UiNpcWorld.Slot(text, 3).gameObject;
                Assert.Equal((true, false), (next.activeSelf, detail.activeSelf));

                UiNpcWorld.Slot(text, 0).GetComponent<Button>().onClick.Invoke();
                Assert.Equal((false, true), (next.activeSelf, detail.activeSelf));
                if (leave) UiNpcWorld.SetVar("npc.interaction_distance", "-1");
                else UiNpcWorld.Slot(text, 2).GetComponent<Button>().onClick.Invoke();
                Assert.True(AppFixture.RunUntil(() => text.nowNPC == null, 20));
                Assert.Equal((true, false), (next.activeSelf, detail.activeSelf));
                UiNpcWorld.SetVar("npc.interaction_distance", "");
                UiNpcWorld.SetVar("npc.long_dialog.text_id", "");
            });
        }
    }
}
