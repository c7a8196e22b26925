// Stand-in of the app's hosting of hot-update behaviours: the shared glue of both XRBehaviourUnity hosts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Baidu.APPFramework;
using Baidu.APPFramework.Protocol;
using UnityEngine;

namespace Baidu.VR.Zion
{
    // What a host keeps about its hosted script; both hosts and both XRBehaviour classes go through here.
    internal sealed class ScriptState
    {
        internal bool hostAwake, hostOn, awake, on, started, destroyed;
        internal readonly List<(string name, Coroutine routine)> invokes = new List<(string, Coroutine)>();
    }

    internal interface IHostedScript
    {
        void Attach(MonoBehaviour host);
        void Awake();
        void OnEnable();
        void Start();
        void Update();
        void LateUpdate();
        void OnDisable();
        void OnDestroy();
        List<Internal.ILRuntimeAddition.BehaviourParamas> ExtralDatas { get; }
    }

    internal static class ScriptHostGlue
    {
        internal const int PlaceholderSlots = 32;

        [ModuleInitializer]
        internal static void Install()
        {
            ScriptHosting.Add = AddScript;
            ScriptHosting.Made = go =>
            {
                if (Holds.TryGetValue(go.name, out string held))
                {
                    AddScript(go, Resolve(held));
                }
            };
        }

        // AddComponent<SomeHotfixBehaviour>(): adds the host of the script's family and returns the script.
        static object AddScript(GameObject go, Type type)
        {
            if (go.IsPlaceholder)
            {
                type = Named(type, go.name) ?? type;
            }
            if (!type.IsAbstract && typeof(Internal.ILRuntimeAddition.XRBehaviour).IsAssignableFrom(type))
            {
                var host = go.AddComponent<Internal.ILRuntimeAddition.XRBehaviourUnity>();
                host.scriptClassName = type.FullName;
                host.Create(type);
                return host.DllClass;
            }
            if (!type.IsAbstract && typeof(DeveloperTool.ILRuntimeAddition.XRBehaviour).IsAssignableFrom(type))
            {
                var host = go.AddComponent<DeveloperTool.ILRuntimeAddition.XRBehaviourUnity>();
                host.scriptClassName = type.FullName;
                host.Create(type);
                return host.DllClass;
            }
            Debug.LogError($"AddComponent: {type.FullName} is not a hot-update behaviour that can be made");
            return null;
        }

        // A prefab asked for a base class hosts the subclass that its key names, as the prefab would (UI/NPC_LongText.prefab: ...LongText);
        // a class the key names already is hosted itself (Download_TopPin.prefab: DownloadTopPin, not its VRDownloadTopPin);
        // on the VR app the key's prefab is the VR one, which carries the VR class of that name (UI/Conversations.prefab: ...ConversationsVR).
        static Type Named(Type type, string key)
        {
            string stem = System.IO.Path.GetFileNameWithoutExtension(key ?? "");
            stem = stem.Substring(stem.LastIndexOf('_') + 1);
            Type vr = Baidu.APPFramework.Utility.App.IsVR && stem.Length > 0 ? Array.Find(type.Assembly.GetTypes(), t => t.IsSubclassOf(type) && t.Name.EndsWith(stem + "VR", StringComparison.Ordinal)) : null;
            if (vr != null) return vr;
            return stem.Length == 0 || type.Name.EndsWith(stem, StringComparison.Ordinal) ? null : Array.Find(type.Assembly.GetTypes(), t => t.IsSubclassOf(type) && t.Name.EndsWith(stem, StringComparison.Ordinal));
        }

        // What the app's prefabs hold where the rule above falls short: a key, or a hosted class's slots ("Class/0 1") or child
        // ("Class/Name", "Class/0/Name" under slot 0), → the class hosted there, or → the slot they sit under.
        static readonly Dictionary<string, string> Holds = new Dictionary<string, string>
        {
            ["UI/InteractionPanel.prefab"] = "Hotfix.Standard.UI.Interactive.Chair40InteractionPanel",
            ["UI/InteractPhotoFrame.prefab"] = "Hotfix.Standard.UI.Interactive.WallFrameInteractionPanel",
            ["UI/HotEventsDisplayBoard.prefab"] = "Hotfix.Standard.BigWorld.ActivityDisplayBoard.HotEventsBoard",
            ["UI/PopularRecommendationDisplayBoard.prefab"] = "Hotfix.Standard.BigWorld.ActivityDisplayBoard.PopularRecommendationBoard",
            ["Assets/MCKComponents/Scenes/Prefabs/Common/Balcony.prefab"] = "Hotfix.Standard.Balcony",
            ["UI/WelcomeSpeech.prefab"] = "Hotfix.Custom.UI.WelcomeSpeech.WelcomeSpeechWindow",
            ["UI/NPCTransPanel.prefab"] = "Hotfix.Standard.UI.NPCTrans.NPCUITranSpacePanel",
            ["Hotfix.Standard.UI.NPCTrans.NPCUITranSpacePanel/0"] = "Hotfix.Standard.UI.NPCTrans.NPCUITranSpaceItemUI",
            ["Hotfix.Standard.UI.ISV.IsvPanel/ShowPanel"] = "Hotfix.Standard.UI.ISV.IsvShowPanel",
            ["Hotfix.Standard.UI.ISV.IsvShowPanel/0"] = "Hotfix.Standard.UI.ISV.IsvItemUi",
            ["Hotfix.Standard.Mansion.MansionPanel/0/Item"] = "Hotfix.Standard.Mansion.MansionItemUI",
            ["Hotfix.Standard.UI.ZoneDownloadPanel/3"] = "Hotfix.Standard.UI.DownloadItem",
            ["Hotfix.Standard.UI.DownloadItem/10 11 12 13 14"] = "0",
            ["Hotfix.Standard.UI.DownloadItem/6 7 8 16"] = "3",
        };

        // A class hosted on a placeholder lays out and hosts what the table says its slots and children hold.
        static void Hold(GameObject go, string owner, List<Internal.ILRuntimeAddition.BehaviourParamas> slots)
        {
            foreach (var (key, held) in Holds)
            {
                if (!key.StartsWith(owner + "/", StringComparison.Ordinal))
                {
                    continue;
                }
                string[] at = key.Substring(owner.Length + 1).Split('/', 2);
                foreach (string part in at[0].Split(' '))
                {
                    Transform t = int.TryParse(part, out int i) ? slots[i].parama : go.transform.Find(part);
                    t = at.Length > 1 ? t.Find(at[1]) : t;
                    if (int.TryParse(held, out int under))
                    {
                        t.SetParent(slots[under].parama, false);
                    }
                    else if (t.gameObject.Find(typeof(IScriptHost)) == null) // a copy has it already
                    {
                        AddScript(t.gameObject, Resolve(held));
                    }
                }
            }
        }

        internal static Type Resolve(string className)
        {
            Type type = ServiceManager.Get<IInternalAssetsManager>()?.GetHotfixType(className);
            if (type == null)
            {
                Debug.LogError($"XRBehaviourUnity: no hot-update class {className}");
            }
            return type;
        }

        internal static object Instantiate(Type type, MonoBehaviour host)
        {
            object script = Activator.CreateInstance(type, true);
            ((IHostedScript)script).Attach(host);
            if (host.gameObject.IsPlaceholder)
            {
                Hold(host.gameObject, type.FullName, ((IHostedScript)script).ExtralDatas);
            }
            return script;
        }

        // The blank slots a host on a placeholder object offers (children of the host's object).
        internal static void FillSlots<TParam>(GameObject go, List<TParam> list, Func<Transform, TParam> make)
        {
            if (list.Count > 0 || !go.IsPlaceholder)
            {
                return;
            }
            for (int i = 0; i < PlaceholderSlots; i++)
            {
                // Each slot sits in a group of its own, so a slot's parent (a bar, a panel) is not the whole object.
                GameObject group = GameObject.Placeholder("ExtralDataGroup" + i);
                group.transform.SetParent(go.transform, false);
                GameObject slot = GameObject.Placeholder("ExtralData" + i);
                slot.transform.SetParent(group.transform, false);
                list.Add(make(slot.transform));
            }
        }

        // Brings the script up to the host's state (Awake, OnEnable once each).
        internal static void CatchUp(IHostedScript script, ScriptState s)
        {
            if (script == null || s.destroyed)
            {
                return;
            }
            if (s.hostAwake && !s.awake)
            {
                s.awake = true;
                Call(script, "Awake");
            }
            if (s.hostOn && s.awake && !s.on)
            {
                s.on = true;
                Call(script, "OnEnable");
            }
        }

        internal static void Started(IHostedScript script, ScriptState s)
        {
            CatchUp(script, s);
            if (script != null && s.on && !s.started)
            {
                s.started = true;
                Call(script, "Start");
            }
        }

        internal static void Disabled(IHostedScript script, ScriptState s)
        {
            s.hostOn = false;
            if (script != null && s.on)
            {
                s.on = false;
                Call(script, "OnDisable");
            }
        }

        internal static void Destroyed(IHostedScript script, ScriptState s)
        {
            if (script != null && s.awake && !s.destroyed)
            {
                s.destroyed = true;
                Call(script, "OnDestroy");
            }
        }

        // Invoke/InvokeRepeating of a hosted script: the named method of the script, run by a coroutine of its host.
        internal static void Invoke(object script, ScriptState s, MonoBehaviour host, string method, float time, float repeat)
        {
            MethodInfo m = Find(script, method);
            if (m == null || host == null)
            {
                Debug.LogError($"Trying to Invoke method: {script.GetType().Name}.{method} couldn't be called.");
                return;
            }
            s.invokes.Add((method, host.StartCoroutine(Invoking(script, m, time, repeat))));
        }

        // The host calls a script's life-cycle and invoked methods by name: the most derived one, even where it hides the base's.
        static MethodInfo Find(object script, string method)
        {
            MethodInfo m = null;
            for (Type t = script.GetType(); t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            return m;
        }

        static void Call(object script, string method) => Find(script, method).Invoke(script, BindingFlags.DoNotWrapExceptions, null, null, null);

        static IEnumerator Invoking(object script, MethodInfo m, float time, float repeat)
        {
            if (time > 0)
            {
                yield return new WaitForSeconds(time);
            }
            do
            {
                m.Invoke(script, null);
                if (repeat > 0)
                {
                    yield return new WaitForSeconds(repeat);
                }
            }
            while (repeat > 0);
        }

        internal static void CancelInvoke(ScriptState s, MonoBehaviour host, string method)
        {
            foreach (var (name, routine) in s.invokes.ToArray())
            {
                if (method == null || name == method)
                {
                    host?.StopCoroutine(routine);
                    s.invokes.Remove((name, routine));
                }
            }
        }
    }
}
