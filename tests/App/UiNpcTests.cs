using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix;
using Hotfix.Standard.NPC;
using Hotfix.Standard.UI.NPC;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.App.MainLogicShellKit;
using Tips = Baidu.Meta.MCK.UI.Utils;

namespace Tests.App
{
    /// <summary>The NPC of these tests, spawned once as the app spawns one, and what the server does to it.</summary>
    internal static class UiNpcWorld
    {
        public const string Space = "9110";
        // The space's NPC list as the npc_prefab/list server gives it (CheckNpcInfo).
        private const string Config = "{\"code\":0,\"data\":[{\"id\":\"501\",\"name\":\"Ann\",\"title\":\"Guide\",\"show_name\":\"true\",\"prefab\":\"npc/ann\"," +
            "\"config_detail\":{\"function\":{\"ColliderCFunction\":\"EnterConversations&interaction_request,#talk\",\"ClickCFunction\":\"interaction_request,#wave\"," +
            "\"EnterCFunction\":\"npc.long_dialog.text_id\"}}},{\"id\":\"502\",\"name\":\"Gate\",\"type\":\"TransNpc\",\"prefab\":\"npc/gate\"," +
            "\"config_detail\":{\"function\":{\"ColliderCFunction\":\"EnterConversations&interaction_request,#gate\"}}}]}";
        private const string Skins = "[{\"id\":3,\"name\":\"Skin3\",\"prefab\":\"NPC/Skin3.prefab\",\"showEffect\":\"Fx/Skin3\",\"cmdReplaces\":\"c1,c3\"}]";
        private const string Dialogues = "[{\"id\":\"d1\",\"text\":\"Hello\",\"anim_clip\":\"wave\"},{\"id\":\"c1\",\"text\":\"Hi there\"},{\"id\":\"q1\",\"text\":\"Ask me\",\"event\":\"ai_tip\"}," +
            "{\"id\":\"ud1\",\"text\":\"Hello|Welcome\",\"use_tts\":\"true\"},{\"id\":\"uo1\",\"text\":\"Tell me more\"},{\"id\":\"uo2\",\"text\":\"Chat\",\"event\":\"aitalk\"}," +
            "{\"id\":\"uo3\",\"text\":\"New look\",\"event\":\"changeskin\"},{\"id\":\"uq1\",\"text\":\"Why?\",\"event\":\"ai_q\"},{\"id\":\"ug1\",\"text\":\"Ask me anything\",\"event\":\"aigreet\"}," +
            "{\"id\":\"ub1\",\"text\":\"Hi|Bye\",\"anim_clip\":\"wave\"},{\"id\":\"ub2\",\"face_icon\":\"face/smile\"},{\"id\":\"ul1\",\"text\":\"A long story\"}]";
        private static NetworkObject net;

        public static NetworkObject Net => net;
        public static NPCObject Npc => net.GetComponent<NPCObject>();
        public static NetworkObject Gate => Singleton2<NetworkSetting>.Instance.GetObject(7002);

        /// <summary>The space's NPC step (as the start runs it on EnterSpace), then the server's instantiate message through NPCManager.OnReceiveData.</summary>
        public static NetworkObject Spawn(AppFixture app)
        {
            if (net != null) return net;
            var reply = app.Server.Reply;
            ulong before = GlobalData.Instance.CurSpace.id;
            app.Server.Reply = (path, body) => path.EndsWith("npc_prefab/list") ? (200, Config) : reply(path, body);
            GlobalData.Instance.CurSpace.id = ulong.Parse(Space);
            try
            {
                // The app's dialogue and skin tables, shared with the other NPC tests (theirs and these), then the
                // NPC data read anew, as after a scene unload (NPCManagerObjct), so that these tables hold.
                Addressables.Provide("NPCSkin.json", new TextAsset(Skins));
                Addressables.Provide("DialoguesData.json", new TextAsset(Dialogues));
                NPCManager.Inst.Reset();
                Assert.True(AppFixture.RunUntil(new CheckNpcInfo(Space).IsDone));
                foreach (ulong id in new ulong[] { 501, 502 })
                {
                    var message = new InstantiateNPCMessage { staticId = id, instanceId = id + 6500 };
                    message.info.Id = id + 6500;
                    bool done = false;
                    message.onComplete = () => done = true;
                    NPCManager.Inst.OnReceiveData(message);
                    Assert.True(AppFixture.RunUntil(() => done && NPCUIManager.Inst.IsLoadPrefabEnd));
                }
                com.ootii.Messages.MessageDispatcher.SendMessage(RadioMsg.ApplyActiveFinished.ToString());
            }
            finally
            {
                app.Server.Reply = reply;
                GlobalData.Instance.CurSpace.id = before;
            }
            net = Singleton2<NetworkSetting>.Instance.GetObject(7001);
            EngineLoop.RunFrames(3);
            return net;
        }

        /// <summary>The NPC's overhead item of a kind (badge, bubble) that the NPC UI manager shows.</summary>
        public static T Item<T>() where T : NPCUIItemBase =>
            UnityEngine.Object.FindObjectsOfType<XRBehaviourUnity>().Select(h => h.DllClass).OfType<T>().FirstOrDefault(i => i.nowNPC == Npc);

        /// <summary>Waits while the camera turns back: no NPC item shows meanwhile. A window closed just before hands its NPC back a frame later, then turns it.</summary>
        public static void Settle()
        {
            EngineLoop.RunFrames(3);
            AppFixture.RunUntil(() => NPCUIManager.Inst.CanInteractDialogue);
        }

        /// <summary>The NPC's name badge, built anew by hiding and showing the NPC (its dialog behaviour hands all its items back, then shows the badge).</summary>
        public static NPCUIItemCharacterAttributes Badge()
        {
            Settle();
            Npc.gameObject.SetActive(false);
            Npc.gameObject.SetActive(true);
            NPCUIItemCharacterAttributes badge = null;
            Assert.True(AppFixture.RunUntil(() => (badge = Item<NPCUIItemCharacterAttributes>()) != null));
            EngineLoop.RunFrames(15);
            return badge;
        }

        /// <summary>The player walks into (or out of) the NPC's trigger.</summary>
        public static void Trigger(bool enter, NetworkObject npc = null)
        {
            var me = new GameObject("me") { tag = "SelfPlayer" }.AddComponent<CapsuleCollider>();
            var trigger = (npc ?? Net).GetComponentInChildren<NPCTriggerCollider>();
            if (enter) trigger.OnTriggerEnter(me); else trigger.OnTriggerExit(me);
            UnityEngine.Object.Destroy(me.gameObject);
        }

        /// <summary>The nearby-NPC list, opened by walking into the NPC's trigger; its button for the NPC.</summary>
        public static (GameObject Panel, UIEventListener Button) DialogPanel()
        {
            Trigger(true);
            GameObject panel = null;
            Assert.True(AppFixture.RunUntil(() => (panel = AppFixture.Window("UI/NPCDialogPanel.prefab")) != null));
            return (panel, panel.GetComponentsInChildren<UIEventListener>().Single(l => l.name == "item_7001"));
        }

        public static Transform Slot(NPCUIItemBase item, int i) => item.BaseMono.ExtralDatas[i].parama;

        public static void SetVar(string name, string value)
        {
            var pool = new VarPool();
            pool.AllVars[name] = new VarObj(value, true, false, false);
            Net.ReceiveVarPool(pool, 0);
        }

        public static Transform Slot(GameObject window, int i) => window.GetComponent<XRBehaviourUnity>().ExtralDatas[i].parama;

        public static string Text(GameObject window, int i) => Slot(window, i).GetComponent<Text>().text;

        /// <summary>The interaction requests sent since the given count.</summary>
        public static NetworkCall Request(int from, string command) =>
            NetworkManager.Instance.Sent.Skip(from).LastOrDefault(c => c.Name == "SendInteractionRequest" && (string)c.Args[1] == command);

        public static void Click(Component listener) => listener.GetComponent<UIEventListener>().OnPointerClick(new PointerEventData());

        /// <summary>Pushes a branching conversation and waits until its 2D window shows and the camera has turned.</summary>
        public static GameObject Conversation(string json)
        {
            Settle();
            Net.ReceiveInteractionUpd("$condition_dialog " + json);
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/Conversations.prefab")) != null));
            EngineLoop.RunFrames(2);
            AppFixture.RunUntil(() => NPCUIManager.Inst.CanInteractDialogue);
            return window;
        }

        public const string Consent = "HousekeeperUseAgree";
        public const string AiOption = "{\"dialog\":{\"text_list\":[\"ud1\",\"ug1\"]},\"option\":[{\"id\":\"12\",\"text_id\":\"uo2\"},{\"id\":\"13\",\"text_id\":\"uq1\"}]}";

        public static Baidu.Meta.MCK.AIChat.Protocol.SmartChatSession Chat =>
            ((Baidu.Meta.MCK.AIChat.Protocol.AIChatService)Baidu.APPFramework.ServiceManager.Get<Baidu.Meta.MCK.AIChat.Protocol.IAIChatService>())
                .Sessions.OfType<Baidu.Meta.MCK.AIChat.Protocol.SmartChatSession>().LastOrDefault();

        /// <summary>The AI chat window, entered from a conversation's "aitalk" option with the consent already given.</summary>
        public static (GameObject Window, GameObject Conversation) EnterAiTalk()
        {
            PlayerPrefs.SetString(Consent, "True");
            GameObject conversation = Conversation(AiOption);
            UiNpcWorld.Slot(conversation, 2).GetComponent<Button>().onClick.Invoke();
            int sent = NetworkManager.Instance.Sent.Count;
            Click(Options(conversation)[0]);
            Request(sent, "#talk 12").Reply(NetworkErrorCode.OK, "");
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/NPC_AITalk.prefab")) != null));
            EngineLoop.RunFrames(2);
            return (window, conversation);
        }

        /// <summary>The consent window, opened by a conversation's "aitalk" option without the consent.</summary>
        public static (GameObject Conversation, GameObject Consent) OpenConsent()
        {
            PlayerPrefs.SetString(Consent, "false");
            GameObject conversation = Conversation(AiOption);
            Slot(conversation, 2).GetComponent<Button>().onClick.Invoke();
            Click(Options(conversation)[0]);
            GameObject consent = null;
            Assert.True(AppFixture.RunUntil(() => (consent = AppFixture.Window("Assets/Prefabs/Mobile/UI/HousekeeperProtection.prefab")) != null));
            return (conversation, consent);
        }

        /// <summary>Drops the consent window: each opening adds its listeners to the window's buttons, so the next test gets a new one.</summary>
        public static void DropConsent(GameObject consent)
        {
            Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Close(consent);
            UnityEngine.Object.Destroy(consent);
        }

        /// <summary>Closes the conversation window.</summary>
        public static void CloseConversation(GameObject conversation)
        {
            conversation.GetComponent<NPCUIItemConversations>().Close();
        }

        public static Text Answer(GameObject window) => Slot(window, 3).GetComponent<ScrollRect>().content.GetComponent<Text>();

        /// <summary>The AI chat's answer, delivered by the app's chat session.</summary>
        public static void Reply(string answer) =>
            Chat.Deliver(new Baidu.Meta.MCK.AIChat.Protocol.AIResult<Baidu.Meta.MCK.AIChat.Protocol.SmartChatResult>
            {
                Data = new Baidu.Meta.MCK.AIChat.Protocol.SmartChatResult { TextResult = new Baidu.Meta.MCK.AIChat.Protocol.SmartChatTextResult { Answer = answer } },
            });

        /// <summary>An AI drawing delivered by the app's chat session: a picture file and its task id; the drawing window that shows it.</summary>
        public static GameObject Drawing(string taskId)
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uinpc_draw.png");
            System.IO.File.WriteAllBytes(file, new Texture2D(32, 18).EncodeToPNG());
            Chat.Deliver(new Baidu.Meta.MCK.AIChat.Protocol.AIResult<Baidu.Meta.MCK.AIChat.Protocol.SmartChatResult>
            {
                Data = new Baidu.Meta.MCK.AIChat.Protocol.SmartChatResult { ImageResult = new Baidu.Meta.MCK.AIChat.Protocol.SmartChatImageResult { Url = file, TaskId = taskId } },
            });
            GameObject draw = null;
            Assert.True(AppFixture.RunUntil(() => (draw = AppFixture.Window("UI/NPC_AIDraw.prefab")) != null && Slot(draw, 0).GetComponent<RawImage>().texture != null));
            return draw;
        }

        /// <summary>Leaves the AI chat by its leave button, closes the conversation under it and takes the consent back.</summary>
        public static void LeaveAiTalk(GameObject window, GameObject conversation = null)
        {
            Click(Slot(window, 4));
            if (conversation != null) CloseConversation(conversation);
            PlayerPrefs.SetString(Consent, "false");
        }

        public static List<UIEventListener> Options(GameObject window) =>
            window.GetComponentsInChildren<UIEventListener>().Where(l => l.gameObject.activeSelf).ToList();
    }

    /// <summary>The NPC's 2D windows: conversation, consent, AI chat entry.</summary>
    [Collection("App")]
    public class UiNpcTests
    {
        internal const string Dialog = "{\"dialog\":{\"text_list\":[\"ud1\"],\"next_id\":\"5\"},\"option\":[{\"id\":\"0\",\"text_id\":\"uo1\"}]}";
        private readonly AppFixture app;

        public UiNpcTests(AppFixture app)
        {
            this.app = app;
            UiNpcWorld.Spawn(app);
        }

        [Fact]
        public void ConditionDialogPush_ShowsPagedLines_ThenAChosenOptionIsSent_AndIdZeroCloses()
        {
            using var disable = new Heard("ConferenceDisableAWSD");
            using var enable = new Heard("ConferenceEnableAWSD");
            GameObject window = UiNpcWorld.Conversation(Dialog);
            Assert.Equal(("Ann", "Guide", "Hello"), (UiNpcWorld.Text(window, 0), UiNpcWorld.Text(window, 1), UiNpcWorld.Text(window, 5)));
            Assert.Single(disable.Messages);

            UiNpcWorld.Slot(window, 2).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Welcome", UiNpcWorld.Text(window, 5));
            var option = Assert.Single(UiNpcWorld.Options(window));
            Assert.Equal("Tell me more", option.GetComponentInChildren<Text>().text);

            int sent = NetworkManager.Instance.Sent.Count;
            UiNpcWorld.Click(option);
            UiNpcWorld.Request(sent, "#talk 0").Reply(NetworkErrorCode.OK, "");
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/Conversations.prefab") == null));
            Assert.Single(enable.Messages);
        }

        // Without consent the AI option opens the consent window; agreeing stores it, opens the AI chat and sends the option.
        [Fact]
        public void AiOptionWithoutConsent_AgreeStoresIt_OpensTheAiChatAndSendsTheOption_LeaveEndsTheSession()
        {
            int sent = NetworkManager.Instance.Sent.Count;
            var (conversation, consent) = UiNpcWorld.OpenConsent();
            Assert.Null(UiNpcWorld.Request(sent, "#talk 12"));

            UiNpcWorld.Slot(consent, 1).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("True", PlayerPrefs.GetString(UiNpcWorld.Consent, ""));
            Assert.Null(AppFixture.Window("Assets/Prefabs/Mobile/UI/HousekeeperProtection.prefab"));
            UiNpcWorld.DropConsent(consent);
            UiNpcWorld.Request(sent, "#talk 12").Reply(NetworkErrorCode.OK, "");
            GameObject talk = null;
            Assert.True(AppFixture.RunUntil(() => (talk = AppFixture.Window("UI/NPC_AITalk.prefab")) != null));
            EngineLoop.RunFrames(2);
            // The NPC's name, the AI greeting, its AI session started, the other AI lines as tip buttons.
            Assert.Equal(("Ann", "Ask me anything"), (UiNpcWorld.Text(talk, 0), UiNpcWorld.Answer(talk).text));
            Assert.True(UiNpcWorld.Chat.Started);
            Assert.Contains(talk.GetComponentsInChildren<Text>(), t => t.text == "Why?");

            using var enable = new Heard("ConferenceEnableAWSD");
            UiNpcWorld.LeaveAiTalk(talk, conversation);
            Assert.Null(AppFixture.Window("UI/NPC_AITalk.prefab"));
            Assert.False(UiNpcWorld.Chat.Started);
            Assert.NotEmpty(enable.Messages);
        }

        // Disagree (3) or close (2) only closes the consent window.
        [Theory]
        [InlineData(3)]
        [InlineData(2)]
        public void DisagreeOrClose_OnlyClosesTheConsent(int button)
        {
            int sent = NetworkManager.Instance.Sent.Count;
            var (conversation, consent) = UiNpcWorld.OpenConsent();
            UiNpcWorld.Slot(consent, button).GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Null(AppFixture.Window("Assets/Prefabs/Mobile/UI/HousekeeperProtection.prefab"));
            Assert.Null(AppFixture.Window("UI/NPC_AITalk.prefab"));
            Assert.Null(UiNpcWorld.Request(sent, "#talk 12"));
            Assert.Equal("false", PlayerPrefs.GetString(UiNpcWorld.Consent, ""));
            UiNpcWorld.DropConsent(consent);
            UiNpcWorld.CloseConversation(conversation);
        }

        // The agreement and privacy links: the Flutter page on phones (2, 3), a web-view window on PC (4), nothing elsewhere.
        [Theory]
        [InlineData(2, 4, "/agreement/housekeeper", null)]
        [InlineData(3, 5, "/agreement/housekeeper/privacy", null)]
        [InlineData(4, 4, "/agreement/housekeeper", "Assets/Prefabs/PC/UI/HousekeeperPrivacyWebView.prefab")]
        [InlineData(4, 5, "/agreement/housekeeper/privacy", "Assets/Prefabs/PC/UI/HousekeeperWebView.prefab")]
        [InlineData(1, 4, null, null)]
        public void AgreementLinks_OpenByPlatform(int platform, int button, string page, string webView)
        {
            int before = DllMain.curPlatform;
            int flutter = WebView.Opened.Count;
            var (conversation, consent) = UiNpcWorld.OpenConsent();
            DllMain.curPlatform = platform;
            try
            {
                UiNpcWorld.Slot(consent, button).GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrames(2);
            }
            finally
            {
                DllMain.curPlatform = before;
            }
            Assert.Equal(platform is 2 or 3 ? page : null, WebView.Opened.Skip(flutter).Select(u => u.Substring(u.IndexOf("/agreement"))).SingleOrDefault());
            if (webView != null)
            {
                GameObject web = AppFixture.Window(webView);
                Assert.EndsWith(page, web.GetComponent<Baidu.Vuplex.CommonWebView>().url);
                web.GetComponent<Baidu.Vuplex.CommonWebView>().closeClickEvent();
                Assert.Null(AppFixture.Window(webView));
            }
            UiNpcWorld.DropConsent(consent);
            UiNpcWorld.CloseConversation(conversation);
        }
    
        // A skin option marks the NPC's local skin change, sends the option and closes the panel at once.
        [Fact]
        public void ChangeSkinOption_MarksTheSkinChange_SendsTheOption_AndCloses()
        {
            GameObject window = UiNpcWorld.Conversation("{\"option\":[{\"id\":\"14\",\"text_id\":\"uo3\"}]}");
            int sent = NetworkManager.Instance.Sent.Count;
            UiNpcWorld.Click(UiNpcWorld.Options(window)[0]);
            Assert.True(NPCManager.Inst.IsLocalChangeSkin(7001));
            Assert.NotNull(UiNpcWorld.Request(sent, "#talk 14"));
            Assert.Null(AppFixture.Window("UI/Conversations.prefab"));
            NPCManager.Inst.SkinLocalChangeEnd(7001);
        }

        // A typed question goes to the chat session; the answer is typed out at 8 characters a second. Interrupt stops the typing.
        [Fact]
        public void TypedQuestion_IsAsked_TheAnswerTypesOut()
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            UiNpcWorld.Slot(talk, 12).GetComponent<InputField>().text = "hi there";
            UiNpcWorld.Slot(talk, 8).GetComponent<Button>().onClick.Invoke();
            Assert.StartsWith("TextChat hi there {\"npc_draw_check\":{\"npc_id\":\"7001\"", UiNpcWorld.Chat.Calls.Last());
            Assert.Equal("让我想想...", UiNpcWorld.Answer(talk).text);
            Assert.Equal("", UiNpcWorld.Slot(talk, 12).GetComponent<InputField>().text);

            UiNpcWorld.Reply("Sure thing");
            EngineLoop.RunFrames(25 + 63); // 0.5 s delay, then 10 characters at 8 a second
            Assert.Equal("Sure\u00A0thing", UiNpcWorld.Answer(talk).text);
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        [Fact]
        public void Interrupt_StopsTheTypingWhereItIs()
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            UiNpcWorld.Slot(talk, 12).GetComponent<InputField>().text = "hi";
            UiNpcWorld.Slot(talk, 8).GetComponent<Button>().onClick.Invoke();
            UiNpcWorld.Reply("One two three four");
            EngineLoop.RunFrames(25 + 50);
            UiNpcWorld.Click(UiNpcWorld.Slot(talk, 14));
            EngineLoop.RunFrames(100);
            Assert.Equal("One\u00A0two\u00A0", UiNpcWorld.Answer(talk).text);
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        // A tip button asks its question; while the answer is awaited another ask is refused with a tip.
        [Fact]
        public void TipButton_AsksItsQuestion_RefusedWhileWaiting()
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            var tip = talk.GetComponentsInChildren<Text>().First(t => t.text == "Why?").GetComponentInParent<UIEventListener>();
            UiNpcWorld.Click(tip);
            Assert.StartsWith("TextChat Why? ", UiNpcWorld.Chat.Calls.Last());
            int calls = UiNpcWorld.Chat.Calls.Count;
            UiNpcWorld.Click(tip);
            Assert.Equal(calls, UiNpcWorld.Chat.Calls.Count);
            Assert.Equal(NPCAITalkWindow.MSG_AITALK_PONDERING, Tips.Shown.Last());
            UiNpcWorld.Reply("Because");
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        // A bubble push plays its '|' parts, each 2 s + 0.2 s a character, then hands the bubble back.
        [Fact]
        public void BubblePush_PlaysEachPart_ThenHidesTheBubble()
        {
            UiNpcWorld.Settle();
            UiNpcWorld.Net.ReceiveInteractionUpd("$bubble_dialog ub1");
            NPCUIItemAirBubbles bubble = null;
            Assert.True(AppFixture.RunUntil(() => (bubble = UiNpcWorld.Item<NPCUIItemAirBubbles>()) != null));
            Text text = UiNpcWorld.Slot(bubble, 0).GetComponent<Text>();
            Assert.Equal("Hi", text.text);
            EngineLoop.RunFrames(125);
            Assert.Equal("Bye", text.text);
            Assert.True(AppFixture.RunUntil(() => bubble.nowNPC == null, 200));
        }

        // A bubble without text shows the face icon.
        [Fact]
        public void BubbleWithoutText_ShowsTheFaceIcon()
        {
            UiNpcWorld.Settle();
            UiNpcWorld.Net.ReceiveInteractionUpd("$bubble_dialog ub2");
            NPCUIItemAirBubbles bubble = null;
            Assert.True(AppFixture.RunUntil(() => (bubble = UiNpcWorld.Item<NPCUIItemAirBubbles>()) != null && UiNpcWorld.Slot(bubble, 2).GetComponent<Image>().sprite != null));
            Assert.Equal("face/smile", UiNpcWorld.Slot(bubble, 2).GetComponent<Image>().sprite.name);
            NPCUIManager.Inst.NPCDialogueDeneration(UiNpcWorld.Npc, EnDialogType.AirBubbles);
            EngineLoop.RunFrames(3);
        }

        // The name badge shows name and title; by distance: all within Distance − 5, the rank icon only up to Distance, nothing beyond (the rest left as it was).
        [Theory]
        [InlineData(5f, true, false, true)]
        [InlineData(12f, false, true, true)]
        [InlineData(20f, true, false, false)]
        public void NameBadge_ShowsByDistance(float distance, bool detail, bool icon, bool shown)
        {
            var badge = UiNpcWorld.Badge();
            Assert.Equal(("Ann", "Guide"), (UiNpcWorld.Slot(badge, 3).GetComponent<Text>().text, UiNpcWorld.Slot(badge, 1).GetComponent<Text>().text));
            Transform npc = UiNpcWorld.Npc.transform;
            Vector3 at = npc.position;
            npc.position = badge.Player.position + new Vector3(0, 0, distance);
            EngineLoop.RunFrames(15);
            (bool, bool, bool) seen = (UiNpcWorld.Slot(badge, 0).parent.gameObject.activeSelf, UiNpcWorld.Slot(badge, 2).gameObject.activeSelf, badge.gameObject.activeSelf);
            npc.position = at;
            EngineLoop.RunFrames(15);
            Assert.Equal((detail, icon, shown), seen);
        }

        // A click or gaze on the badge runs the NPC's click function.
        [Fact]
        public void BadgeClick_RunsTheNpcsClickFunction()
        {
            int sent = NetworkManager.Instance.Sent.Count;
            UiNpcWorld.Slot(UiNpcWorld.Badge(), 4).GetComponent<TeleportEventListener>().onTriggerClick(Teleport.GazeType.GazeLeft);
            Assert.NotNull(UiNpcWorld.Request(sent, "#wave"));
        }

        // The long-text variable opens the long text with name, title and text; its close button closes it.
        [Fact]
        public void LongTextVariable_OpensTheText_CloseButtonClosesIt()
        {
            UiNpcWorld.Settle();
            UiNpcWorld.SetVar("npc.long_dialog.text_id", "ul1");
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/NPC_LongText.prefab")) != null && UiNpcWorld.Text(window, 2) != ""));
            Assert.Equal(("Ann", "Guide", "A long story"), (UiNpcWorld.Text(window, 0), UiNpcWorld.Text(window, 1), UiNpcWorld.Text(window, 2)));
            UiNpcWorld.Slot(window, 3).GetComponent<Button>().onClick.Invoke();
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/NPC_LongText.prefab") == null));
            UiNpcWorld.SetVar("npc.long_dialog.text_id", "");
        }

        // Walking into the NPC's trigger lists it by name; a click sends its command; walking out empties and closes the list.
        [Fact]
        public void TriggerEnter_ListsTheNpc_ClickSendsItsCommand_ExitCloses()
        {
            var (panel, button) = UiNpcWorld.DialogPanel();
            Assert.Equal("Ann", button.GetComponentInChildren<Text>().text);
            int sent = NetworkManager.Instance.Sent.Count;
            UiNpcWorld.Click(button);
            Assert.NotNull(UiNpcWorld.Request(sent, "#talk"));
            UiNpcWorld.Trigger(false);
            Assert.False(panel.activeSelf);
        }

        // An NPC that leaves and comes back takes a free button, not that of another NPC still in range
        [Fact]
        public void AnNpcComingBack_KeepsTheOtherListed()
        {
            var (panel, _) = UiNpcWorld.DialogPanel();
            UiNpcWorld.Trigger(true, UiNpcWorld.Gate);
            UiNpcWorld.Trigger(false);
            UiNpcWorld.Trigger(true);
            var listed = panel.GetComponentsInChildren<UIEventListener>().Where(l => l.gameObject.activeSelf).Select(l => l.name);
            Assert.Equal(new[] { "item_7001", "item_7002" }, listed.OrderBy(n => n));
            UiNpcWorld.Trigger(false);
            UiNpcWorld.Trigger(false, UiNpcWorld.Gate);
        }

        // The server's collect start runs the countdown; a manual move sends the stop; the collect end hides the countdown.
        [Fact]
        public void CollectStart_CountsDown_ManualMoveSendsStop_CollectEndEnds()
        {
            var (panel, button) = UiNpcWorld.DialogPanel();
            UiNpcWorld.Click(button);
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_start 7001 3000", true);
            EngineLoop.RunFrames(76);
            Assert.Equal("1.5s", UiNpcWorld.Text(panel, 3));
            Assert.True(UiNpcWorld.Slot(panel, 2).gameObject.activeSelf);

            int sent = NetworkManager.Instance.Sent.Count;
            com.ootii.Messages.MessageDispatcher.SendMessage("UserManualMove");
            Assert.NotNull(UiNpcWorld.Request(sent, "#collect_stop"));
            GlobalData.SendCoreEvent("InteractionUpd", "$collect_end 7001 0", true);
            EngineLoop.RunFrames(2);
            Assert.False(UiNpcWorld.Slot(panel, 2).gameObject.activeSelf);
            UiNpcWorld.Trigger(false);
        }

        // The 3D map hides the list and shows it again.
        [Fact]
        public void TinyMap_HidesTheListAndShowsItAgain()
        {
            var (panel, _) = UiNpcWorld.DialogPanel();
            Transform list = panel.transform.GetChild(0);
            com.ootii.Messages.MessageDispatcher.SendMessage("Open3DTinyMap");
            Assert.False(list.gameObject.activeSelf);
            com.ootii.Messages.MessageDispatcher.SendMessage("Close3DTinyMap");
            Assert.True(list.gameObject.activeSelf);
            UiNpcWorld.Trigger(false);
        }

        // The app's reset-scene call asks the server for the space's start point and puts the player there.
        [Fact]
        public void ResetScene_PutsThePlayerAtTheSpacesStartPoint()
        {
            Transform origin = Baidu.VR.Player.Instance.trackingOriginTransform;
            (Vector3 position, Vector3 angles) = (origin.position, origin.eulerAngles);
            int sent = NetworkManager.Instance.Sent.Count;
            DllMain.ResetScene();
            UiNpcWorld.Request(sent, "#get_space_start_pos").Reply(NetworkErrorCode.Success, "{\"x\":1,\"y\":2,\"z\":3,\"dx\":0,\"dy\":90,\"dz\":0}");
            Assert.Equal((new Vector3(1, 2, 3), 90f), (origin.position, (float)Math.Round(origin.eulerAngles.y)));
            (origin.position, origin.eulerAngles) = (position, angles);
        }

        // An AI drawing opens the drawing window with the picture; saving it to the bag posts the task; close returns to the chat.
        [Theory]
        [InlineData("suc0000", "MSG_DRAW_SAVEINBAG")]
        [InlineData("err1002", "ai1002")]
        public void AiDrawing_ShowsThePicture_SaveInBagPostsTheTask(string code, string tip)
        {
            var reply = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/ai/smart/prop/create") ? (200, "{\"error_code\":\"" + code + "\"}") : reply(path, body);
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            GameObject draw = UiNpcWorld.Drawing("t9");
            Assert.Equal(32, UiNpcWorld.Slot(draw, 0).GetComponent<RawImage>().texture.width);
            UiNpcWorld.Slot(draw, 1).GetComponent<Button>().onClick.Invoke();
            Assert.True(AppFixture.RunUntil(() => Tips.Shown.LastOrDefault() == tip));
            app.Server.Reply = reply;
            Assert.Contains("\"task_id\":\"t9\"", app.Server.Last("/ai/smart/prop/create").Body);

            UiNpcWorld.Slot(draw, 4).GetComponent<Button>().onClick.Invoke();
            Assert.Null(AppFixture.Window("UI/NPC_AIDraw.prefab"));
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        // Saving and uploading, or downloading, writes the picture to the textures folder.
        [Theory]
        [InlineData(2, "MSG_DRAW_SAVEINGRAY")]
        [InlineData(3, null)]
        public void SaveAndUploadOrDownload_WriteThePicture(int button, string tip)
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            GameObject draw = UiNpcWorld.Drawing("t" + button);
            string file = System.IO.Path.Combine(PathUtils.TexturesFolderPath, "t" + button + ".png");
            System.IO.Directory.CreateDirectory(PathUtils.TexturesFolderPath); // the app's textures folder
            System.IO.File.Delete(file);
            int tips = Tips.Shown.Count;
            UiNpcWorld.Slot(draw, button).GetComponent<Button>().onClick.Invoke();
            Assert.True(System.IO.File.Exists(file));
            Assert.Equal(tip, Tips.Shown.Skip(tips).LastOrDefault());
            UiNpcWorld.Slot(draw, 4).GetComponent<Button>().onClick.Invoke();
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        // The history button fetches the first page (5 rows) and lists question and answer, spaces kept from wrapping; close slides back to the chat.
        [Fact]
        public void History_FetchesThePage_ListsQuestionAndAnswer_CloseReturnsToTheChat()
        {
            var reply = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/ai/smart/chat/history") ? (200, "{\"error_code\":\"suc0000\",\"data\":{\"total_count\":1,\"page_count\":1,\"cur_page\":1,\"page_size\":5," +
                "\"list\":[{\"npc_id\":\"7001\",\"content\":\"hi\",\"answer\":\"hello there\",\"created_time\":1700000000}]}}") : reply(path, body);
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            UiNpcWorld.Slot(talk, 19).GetComponent<Button>().onClick.Invoke();
            Transform history = UiNpcWorld.Slot(talk, 20);
            Assert.True(AppFixture.RunUntil(() => history.GetComponentsInChildren<Text>().Any(t => t.text == "hello\u00A0there")));
            app.Server.Reply = reply;
            Assert.Equal("?npc_id=7001&page_size=5&cur_page=1", app.Server.Last("/ai/smart/chat/history").Query);
            Assert.Contains(history.GetComponentsInChildren<Text>(), t => t.text == "hi");
            Assert.Contains(history.GetComponentsInChildren<Text>(), t => t.text == "我");

            history.GetComponent<XRBehaviourUnity>().ExtralDatas[1].parama.GetComponent<Button>().onClick.Invoke();
            Assert.False(history.gameObject.activeSelf);
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        /// <summary>The server pushes the transfer NPC's functions (destinations: spaces 88 and 89, whose project info the server gives).</summary>
        private void Destinations()
        {
            var reply = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/get") ? (200, "{\"code\":0,\"data\":{\"project_id\":" + (app.Server.Requests.Last().Query.Contains("=89") ? 89 : 88) + ",\"total_size\":3145728}}") : reply(path, body);
            UiNpcWorld.Gate.ReceiveClientFunctions(new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction>
            {
                new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Param = "88 x", Desc = "Lake|Special|A quiet lake", TriggerType = "trans", Name = "go" },
                new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Param = "89 x", Desc = "Hill||A green hill", TriggerType = "trans", Name = "go" },
            });
            Assert.True(AppFixture.RunUntil(() => app.Server.Last("/project/get").Query == "?space_id=89&client_type=" + DllMain.curPlatform));
            EngineLoop.RunFrames(5);
            app.Server.Reply = reply;
        }

        /// <summary>The transfer panel that the transfer NPC's button in the nearby-NPC list opens (its destinations pushed first); the requests' count at the click.</summary>
        private (XRBehaviourHost Panel, int Sent) TransPanel()
        {
            Destinations();
            UiNpcWorld.Trigger(true, UiNpcWorld.Gate);
            GameObject list = null, trans = null;
            Assert.True(AppFixture.RunUntil(() => (list = AppFixture.Window("UI/NPCDialogPanel.prefab")) != null));
            int sent = NetworkManager.Instance.Sent.Count;
            UiNpcWorld.Click(list.GetComponentsInChildren<UIEventListener>().Single(l => l.name == "item_7002"));
            Assert.True(AppFixture.RunUntil(() => (trans = AppFixture.Window("UI/NPCTransPanel.prefab")) != null, 10));
            EngineLoop.RunFrames(3);
            return (new XRBehaviourHost(trans.GetComponent<XRBehaviourUnity>()), sent);
        }

        private static void Close(XRBehaviourHost panel)
        {
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(panel.Go);
            UnityEngine.Object.Destroy(panel.Go);
            UiNpcWorld.Trigger(false, UiNpcWorld.Gate);
        }

        // The panel's detail button opens the download manager, whose go button in a personal space goes to the
        // destination of that project, or tells that it cannot.
        [Theory]
        [InlineData(88, "#trans go 88", null)]
        [InlineData(99, null, "不能前往此副本")]
        public void DownloadManager_GoesToTheTransferDestination(long project, string command, string tip)
        {
            var (panel, _) = TransPanel();
            panel.Unity.DllClass.OnUIEventListener("LOOK_DETAIL", null);
            Assert.True(AppFixture.RunUntil(() => AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab") != null, 10));
            bool personal = GlobalData.Instance.CurSpace.isPersonal;
            GlobalData.Instance.CurSpace.isPersonal = true;
            int sent = NetworkManager.Instance.Sent.Count, tips = Tips.Shown.Count;
            Baidu.Meta.MCK.MetaCore.Utils.Send(Hotfix.Standard.UI.DownLoadMsg.BTN_GOTO.ToString(), new Hotfix.Standard.UI.ProjectData { projectId = project });
            GlobalData.Instance.CurSpace.isPersonal = personal;
            Assert.Equal(command != null, UiNpcWorld.Request(sent, command ?? "-") != null);
            Assert.Equal(tip, Tips.Shown.Skip(tips).LastOrDefault());
            Baidu.Meta.MCK.UI.UIManager.Instance.Close(AppFixture.Window("UI/ZoneDownload/ZoneDownloadPanel.prefab"));
            Close(panel);
        }

        // A destination whose description is its name alone is kept: the download manager's go button in a personal space goes there.
        [Fact]
        public void TransferNpc_ADestinationDescribedByItsNameAlone_IsKept()
        {
            using var other = new NpcScene(app, 6, 7092);
            var reply = app.Server.Reply;
            app.Server.Reply = (path, body) => path.EndsWith("/project/get") ? (200, "{\"code\":0,\"data\":{\"project_id\":89,\"total_size\":3145728}}") : reply(path, body);
            int asked = app.Server.Requests.Count;
            other.Net.ReceiveClientFunctions(new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction> { new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Param = "89 x", Desc = "Sea", TriggerType = "trans", Name = "sea" } });
            Assert.True(AppFixture.RunUntil(() => app.Server.Requests.Skip(asked).Any(r => r.Path.EndsWith("/project/get"))));
            EngineLoop.RunFrames(5);
            bool personal = GlobalData.Instance.CurSpace.isPersonal;
            GlobalData.Instance.CurSpace.isPersonal = true;
            int sent = NetworkManager.Instance.Sent.Count;
            Baidu.Meta.MCK.MetaCore.Utils.Send(Hotfix.Standard.UI.DownLoadMsg.BTN_GOTO.ToString(), new Hotfix.Standard.UI.ProjectData { projectId = 89 });
            GlobalData.Instance.CurSpace.isPersonal = personal;
            Assert.NotNull(UiNpcWorld.Request(sent, "#trans sea 89"));
        }

        // The transfer NPC's functions become destinations (project info from the server); its panel shows the first
        // one's name, description and package size; travelling needs the package, then sends the function's command.
        [Fact]
        public void TransferNpc_DestinationsFromItsFunctions_PanelShowsTheFirst_ProgressThenTravel()
        {
            var (panel, _) = TransPanel();
            Assert.Equal(("Lake", "A quiet lake"), (panel.Slot(11).GetComponent<Text>().text, panel.Slot(19).GetComponent<Text>().text));
            Assert.Equal("进入该副本需下载地图包(约3MB）", panel.Slot(8).GetComponent<Text>().text);

            int sent = NetworkManager.Instance.Sent.Count;
            panel.Unity.DllClass.OnUIEventListener("GOTO_SPACE", null);
            Assert.Null(UiNpcWorld.Request(sent, "#trans go 88"));

            // The download's progress reaches the panel; once downloaded, travel goes.
            var project = new Hotfix.Standard.UI.ProjectData { projectId = 88, status = Hotfix.Standard.UI.DownLoadStatus.DOWNLOAD, totalSize = 3145728, curSize = 1572864 };
            Baidu.Meta.MCK.MetaCore.Utils.Send(Hotfix.Standard.UI.DownLoadMsg.ZONE_DOWNLOADING.ToString(), project);
            Assert.Equal("空间下载中：50%", panel.Slot(9).GetComponent<Text>().text);
            project.status = Hotfix.Standard.UI.DownLoadStatus.SUCCESS;
            Baidu.Meta.MCK.MetaCore.Utils.Send(Hotfix.Standard.UI.DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), project);
            panel.Unity.DllClass.OnUIEventListener("GOTO_SPACE", null);
            Assert.NotNull(UiNpcWorld.Request(sent, "#trans go 88"));
            Close(panel);
        }

        // The personal-space tab visits a space by its id; a refused visit, the space one is in, or no id each tells so.
        [Theory]
        [InlineData("123", "#personal_copy_visit 123", "进入空间失败")]
        [InlineData("77", null, "您正在此空间")]
        [InlineData("", null, "请输入正确的空间ID")]
        public void PersonalSpaceTab_VisitsBySpaceId(string id, string command, string tip)
        {
            var (panel, _) = TransPanel();
            ulong copy = NetworkManager.Instance.CurSpaceCopyId;
            NetworkManager.Instance.CurSpaceCopyId = 77;
            panel.Unity.DllClass.OnUIEventListener("PERSON_SPACE_CLICK", null);
            panel.Slot(14).GetComponent<InputField>().text = id;
            int sent = NetworkManager.Instance.Sent.Count;
            panel.Unity.DllClass.OnUIEventListener("GOTO_PERSON", null);
            UiNpcWorld.Request(sent, command ?? "-")?.Reply(NetworkErrorCode.Success, "full");
            Assert.Equal(tip, Tips.Shown.Last());
            NetworkManager.Instance.CurSpaceCopyId = copy;
            Close(panel);
        }

        // A click on the answer while it types shows it whole at once.
        [Fact]
        public void ClickOnTheTypingAnswer_ShowsItWhole()
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            UiNpcWorld.Slot(talk, 12).GetComponent<InputField>().text = "hi";
            UiNpcWorld.Slot(talk, 8).GetComponent<Button>().onClick.Invoke();
            UiNpcWorld.Reply("One two three four");
            EngineLoop.RunFrames(35);
            UiNpcWorld.Slot(talk, 3).GetComponent<EventTrigger>().OnPointerClick(new PointerEventData());
            Assert.Equal("One\u00A0two\u00A0three\u00A0four", UiNpcWorld.Answer(talk).text);
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        // Holding the record button starts the speech session; the partial and final transcripts show; release finishes; the final text is asked.
        [Fact]
        public void HoldToTalk_TranscriptShows_TheFinalTextIsAsked()
        {
            var device = Baidu.APPFramework.Native.DeviceInterface.Instance;
            bool granted = device.Granted.Contains(Baidu.APPFramework.Native.PermissionType.kAudio);
            device.Granted.Add(Baidu.APPFramework.Native.PermissionType.kAudio);
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            var record = UiNpcWorld.Slot(talk, 6).GetComponent<EventTrigger>();
            record.OnPointerDown(new PointerEventData());
            var asr = ((Baidu.Meta.MCK.AIChat.Protocol.AIChatService)Baidu.APPFramework.ServiceManager.Get<Baidu.Meta.MCK.AIChat.Protocol.IAIChatService>())
                .Sessions.OfType<Baidu.Meta.MCK.AIChat.Protocol.AsrRealtimeSession>().Last();
            Assert.True(asr.Started);
            asr.Deliver(new Baidu.Meta.MCK.AIChat.Protocol.AIResult<Baidu.Meta.MCK.AIChat.Protocol.AsrResult> { Data = new Baidu.Meta.MCK.AIChat.Protocol.AsrResult { Result = "what is" } });
            Assert.Equal("what is", UiNpcWorld.Slot(talk, 17).GetComponentInChildren<Text>().text);
            record.OnPointerUp(new PointerEventData());
            Assert.Contains("FinishAudio", asr.Calls);
            asr.Deliver(new Baidu.Meta.MCK.AIChat.Protocol.AIResult<Baidu.Meta.MCK.AIChat.Protocol.AsrResult> { Data = new Baidu.Meta.MCK.AIChat.Protocol.AsrResult { Result = "what is it", EndOfAsr = true } });
            Assert.StartsWith("TextChat what is it ", UiNpcWorld.Chat.Calls.Last());
            UiNpcWorld.Reply("A lake");
            if (!granted) device.Granted.Remove(Baidu.APPFramework.Native.PermissionType.kAudio);
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }

        // A transfer NPC in the list opens the transfer panel instead of sending its command; a row click shows that space's detail.
        // Its functions pushed again after another transfer NPC's, the panel lists its own destinations.
        [Fact]
        public void TransferNpcInTheList_OpensTheTransferPanel_WhoseRowClickShowsThatSpace()
        {
            Destinations();
            using (var other = new NpcScene(app, 6, 7091))
            {
                other.Net.ReceiveClientFunctions(new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction> { new Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction { Param = "x", TriggerType = "trans", Name = "go" } });
            }
            var (panel, sent) = TransPanel();
            Assert.Null(UiNpcWorld.Request(sent, "#gate"));
            var rows = panel.Go.GetComponentsInChildren<XRBehaviourUnity>().Select(h => h.DllClass).Where(c => c.GetType().Name == "NPCUITranSpaceItemUI").ToArray();
            Assert.Equal(2, rows.Length);
            foreach (var (row, name, detail) in new[] { (rows[1], "Hill", "A green hill"), (rows[0], "Lake", "A quiet lake") })
            {
                row.OnUIEventListener("TRANS_NPC_CLICK", row.gameObject);
                Assert.Equal((name, detail), (panel.Slot(11).GetComponent<Text>().text, panel.Slot(19).GetComponent<Text>().text));
            }
            Close(panel);
        }

        // The restart message, or the NPC's leaving (its items handed back), also leaves the AI chat and ends its session.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RestartOrTheNpcLeaving_LeavesTheAiChat(bool restart)
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            if (restart) com.ootii.Messages.MessageDispatcher.SendMessage(Baidu.Meta.MCK.Friend.LogicMsg.NPCRESTART.ToString());
            else UiNpcWorld.Trigger(false);
            Assert.Null(AppFixture.Window("UI/NPC_AITalk.prefab"));
            Assert.False(UiNpcWorld.Chat.Started);
            if (restart) UiNpcWorld.CloseConversation(conversation);
            PlayerPrefs.SetString(UiNpcWorld.Consent, "false");
        }

        // With no options, Next after the last line asks for the next node once; a refused request keeps the panel on its line.
        [Fact]
        public void NextAfterTheLastLine_AsksForTheNextNodeOnce_ARefusalKeepsThePanel()
        {
            GameObject window = UiNpcWorld.Conversation("{\"dialog\":{\"text_list\":[\"ud1\"],\"next_id\":\"5\"}}");
            Button next = UiNpcWorld.Slot(window, 2).GetComponent<Button>();
            next.onClick.Invoke();
            int sent = NetworkManager.Instance.Sent.Count;
            next.onClick.Invoke();
            var asked = NetworkManager.Instance.Sent.Skip(sent).Where(c => c.Name == "SendInteractionRequest").ToList();
            Assert.Equal("#talk 5", (string)Assert.Single(asked).Args[1]);
            asked[0].Reply(NetworkErrorCode.NetworkErrorCode_MSG_NPCInteractive, "");
            Assert.Equal("Welcome", UiNpcWorld.Text(window, 5));
            Assert.NotNull(AppFixture.Window("UI/Conversations.prefab"));
            asked[0].Reply(NetworkErrorCode.OK, "");
            UiNpcWorld.CloseConversation(window);
        }

        // An answer with neither text nor picture, or no answer within 30 s (the request is then cancelled), shows the apology.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnEmptyAnswerOrNoneIn30Seconds_ShowsTheApology(bool timeout)
        {
            var (talk, conversation) = UiNpcWorld.EnterAiTalk();
            UiNpcWorld.Slot(talk, 12).GetComponent<InputField>().text = "hi";
            UiNpcWorld.Slot(talk, 8).GetComponent<Button>().onClick.Invoke();
            if (timeout) EngineLoop.RunFrames(1501);
            else UiNpcWorld.Chat.Deliver(new Baidu.Meta.MCK.AIChat.Protocol.AIResult<Baidu.Meta.MCK.AIChat.Protocol.SmartChatResult> { Data = new Baidu.Meta.MCK.AIChat.Protocol.SmartChatResult() });
            Assert.Equal("我刚刚开小差了，不好意思……能再说一遍吗", UiNpcWorld.Answer(talk).text);
            Assert.Equal(timeout, UiNpcWorld.Chat.Calls.Contains("CancelChat"));
            UiNpcWorld.LeaveAiTalk(talk, conversation);
        }
}
}
