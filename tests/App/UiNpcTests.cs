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
            "\"config_detail\":{\"function\":{\"ColliderCFunction\":\"EnterConversations&interaction_request,#talk\"}}}]}";
        private static NetworkObject net;

        public static NetworkObject Net => net;
        public static NPCObject Npc => net.GetComponent<NPCObject>();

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
                new CheckNpcInfo(Space);
                var message = new InstantiateNPCMessage { staticId = 501, instanceId = 7001 };
                message.info.Id = 7001;
                bool done = false;
                message.onComplete = () => done = true;
                NPCManager.Inst.OnReceiveData(message);
                Assert.True(AppFixture.RunUntil(() => done && NPCUIManager.Inst.IsLoadPrefabEnd));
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

        public static Transform Slot(GameObject window, int i) => window.GetComponent<XRBehaviourUnity>().ExtralDatas[i].parama;

        public static string Text(GameObject window, int i) => Slot(window, i).GetComponent<Text>().text;

        /// <summary>The interaction requests sent since the given count.</summary>
        public static NetworkCall Request(int from, string command) =>
            NetworkManager.Instance.Sent.Skip(from).LastOrDefault(c => c.Name == "SendInteractionRequest" && (string)c.Args[1] == command);

        public static void Click(Component listener) => listener.GetComponent<UIEventListener>().OnPointerClick(new PointerEventData());

        /// <summary>Pushes a branching conversation and waits until its 2D window shows and the camera has turned.</summary>
        public static GameObject Conversation(string json)
        {
            Net.ReceiveInteractionUpd("$condition_dialog " + json);
            GameObject window = null;
            Assert.True(AppFixture.RunUntil(() => (window = AppFixture.Window("UI/Conversations.prefab")) != null));
            EngineLoop.RunFrames(2);
            AppFixture.RunUntil(() => NPCUIManager.Inst.CanInteractDialogue);
            return window;
        }

        public static List<UIEventListener> Options(GameObject window) =>
            window.GetComponentsInChildren<UIEventListener>().Where(l => l.gameObject.activeSelf).ToList();
    }

    /// <summary>The NPC's 2D windows (J1, J2, J22–J24): conversation, consent, AI chat entry.</summary>
    [Collection("App")]
    public class UiNpcTests
    {
        private const string Dialog = "{\"dialog\":{\"text_list\":[\"d1\"],\"next_id\":\"5\"},\"option\":[{\"id\":\"0\",\"text_id\":\"o1\"}]}";
        private readonly AppFixture app;

        public UiNpcTests(AppFixture app)
        {
            this.app = app;
            UiNpcWorld.Spawn(app);
        }

        // J22
        [Fact]
        public void J22_ConditionDialogPush_ShowsPagedLines_ThenAChosenOptionIsSent_AndIdZeroCloses()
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
    }
}
