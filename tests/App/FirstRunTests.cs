using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// A new user's first run: another copy of the program (engine, app and layer with nothing set by the
    /// other tests, no intro mark), loaded in a load context of its own and started as host/ starts it.
    /// </summary>
    [Collection("App")]
    public class FirstRunTests
    {
        private readonly AppFixture app;

        public FirstRunTests(AppFixture app) => this.app = app;

        internal sealed class NewProgram : AssemblyLoadContext
        {
            private static readonly string[] Own = { "Stubs", "Hotfix", "Host", "BaiduStorageAws" };

            public NewProgram() : base("first run")
            {
                foreach (string name in Own)
                {
                    LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
                }
                Call("HostApp", "Start", Baidu.APPFramework.Utility.LoggerUtils.RuntimePlatform.Win, 0);
            }

            protected override Assembly Load(AssemblyName name) => Assemblies.FirstOrDefault(a => a.GetName().Name == name.Name);

            public Type Type(string name) => Assemblies.Select(a => a.GetType(name)).First(t => t != null);

            public object Call(string type, string method, params object[] args) => Type(type).GetMethod(method).Invoke(null, args);

            public object Static(string type, string member) =>
                (object)Type(type).GetProperty(member)?.GetValue(null) ?? Type(type).GetField(member).GetValue(null);

            /// <summary>Turns frames until the open window whose name starts with the path is there (or max frames).</summary>
            public dynamic Window(string path, int max = 300)
            {
                for (int i = 0; ; i++)
                {
                    dynamic ui = Static("Baidu.Meta.MCK.UI.UIManager", "Instance");
                    foreach (dynamic window in (IEnumerable)ui.Opened)
                    {
                        if (window != null && window.activeSelf && ((string)window.name).StartsWith(path, StringComparison.Ordinal))
                        {
                            return window;
                        }
                    }
                    if (i == max)
                    {
                        return null;
                    }
                    Call("UnityEngine.EngineLoop", "RunFrame");
                }
            }

            /// <summary>The hot-update behaviour that a window's host component holds.</summary>
            public dynamic Hosted(dynamic window) => window.GetComponent(Type("Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviourUnity"));
        }

        [Fact]
        public void FirstRun_PlaysTheIntro_PrivacyThenWelcome_BeforeThePermissionStep()
        {
            var program = new NewProgram();
            dynamic privacy = program.Window("UI/PrivacyProtection.prefab");
            Assert.NotNull(privacy);
            Assert.Null(program.Window("UI/ServiceRetaining.prefab", 0));

            privacy.GetComponent(program.Type("Baidu.Meta.MCK.UI.PrivacyProtection")).onAgreeClick.Invoke();
            dynamic welcome = program.Window("UI/WelcomeSpeech.prefab");
            Assert.NotNull(welcome);
            Assert.Null(program.Window("UI/ServiceRetaining.prefab", 0));

            dynamic lookAround = program.Hosted(welcome).ExtralDatas[3].parama;
            lookAround.GetComponent(program.Type("UnityEngine.UI.Button")).onClick.Invoke();
            Assert.NotNull(program.Window("UI/ServiceRetaining.prefab"));
            Assert.Null(program.Window("UI/WelcomeSpeech.prefab", 0));
            Assert.Equal(1, program.Call("UnityEngine.PlayerPrefs", "GetInt", "Initalize", 0));
        }

        [Fact]
        public void FirstBalconyEntryAfterTheStart_RunsTheLoginFlow_NotTheAvatarRedo()
        {
            var program = new NewProgram();
            program.Call("UnityEngine.EngineLoop", "RunFrames", 10);
            dynamic login = program.Call("Baidu.Meta.MCK.Login.ILoginService", "get_Service");
            Assert.Contains("Login", (System.Collections.Generic.IEnumerable<string>)login.Calls);
            Assert.False((bool)program.Static("Hotfix.DllMain", "forceBalcony"));
            var avatarCalls = (System.Collections.Generic.IEnumerable<string>)program.Type("Baidu.Meta.MCK.Avatar.Create.IAvatarCreateService")
                .GetField("Calls", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            Assert.DoesNotContain(avatarCalls, c => c.StartsWith("ChangeRole", StringComparison.Ordinal));
        }

        // The app's data tables (NPCSkin.json, DialoguesData.json, npc_<space>.json) as blank as the program starts: the first NPC still spawns
        [Fact]
        public void FirstNpcOfTheRun_SpawnsWithBlankDataTables()
        {
            var program = new NewProgram();
            var reply = app.Server.Reply;
            app.Server.Reply = (p, b) => p.EndsWith("npc_prefab/list", StringComparison.Ordinal) ? (200, NpcScene.Config) : reply(p, b);
            ((dynamic)program.Static("Baidu.Meta.MCK.MetaCore.GlobalData", "Instance")).CurSpace.id = ulong.Parse(NpcScene.Space);
            program.Call("Baidu.Meta.MCK.MetaCore.GlobalData", "SendCoreEvent", "EnterSpace", null, false);
            program.Call("UnityEngine.EngineLoop", "RunFrames", 10);
            dynamic message = Activator.CreateInstance(program.Type("Baidu.Meta.MCK.MetaCore.InstantiateNPCMessage"));
            (message.staticId, message.instanceId, message.info.Id) = (5UL, 77UL, 77UL);
            ((dynamic)program.Type("Hotfix.Standard.Singleton`1").MakeGenericType(program.Type("Hotfix.Standard.NPC.NPCManager")).GetProperty("Inst").GetValue(null)).OnReceiveData(message);
            dynamic network = program.Static("Baidu.Meta.MCK.MetaCore.NetworkSetting", "Instance");
            for (int i = 0; i < 300 && network.GetObject(77UL) == null; i++)
            {
                program.Call("UnityEngine.EngineLoop", "RunFrame");
            }
            app.Server.Reply = reply;
            Assert.NotNull(network.GetObject(77UL));
        }
    }
}
