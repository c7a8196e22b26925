// Stand-in of the app's hosting of hot-update behaviours: what both ILRuntime addition flavours share.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using BehaviourParamas = Baidu.VR.Zion.Internal.ILRuntimeAddition.BehaviourParamas;

namespace Baidu.VR.Zion
{
    /// <summary>Base class of the hot-update behaviours; the host forwards the engine's life cycle to it.</summary>
    public class XRBehaviourBase<TScript, THost> : IHostedScript
        where TScript : XRBehaviourBase<TScript, THost>
        where THost : XRBehaviourUnityBase<TScript, THost>
    {
        internal readonly ScriptState state = new ScriptState();

        public THost BaseMono { get; set; }
        public List<BehaviourParamas> ExtralDatas => BaseMono?.ExtralDatas;
        public GameObject gameObject => BaseMono == null ? null : BaseMono.gameObject;
        public Transform transform => BaseMono == null ? null : BaseMono.transform;
        public string name { get => gameObject?.name; set => gameObject.name = value; }
        public bool isActiveAndEnabled => BaseMono != null && BaseMono.isActiveAndEnabled;

        void IHostedScript.Attach(MonoBehaviour host) => BaseMono = (THost)host;

        public virtual void Awake() { }
        public virtual void OnEnable() { }
        public virtual void Start() { }
        public virtual void Update() { }
        public virtual void LateUpdate() { }
        public virtual void OnDisable() { }
        public virtual void OnDestroy() { }
        public virtual void OnTriggerEnter(Collider other) { }
        public virtual void OnTriggerExit(Collider other) { }
        public virtual void OnApplicationFocus(bool focus) { }
        public virtual void Init() { }
        public virtual bool OnUIEventListener(string EventType, GameObject go) => false;

        public T GetComponent<T>() => BaseMono.GetComponent<T>();
        public T GetComponentInChildren<T>() => BaseMono.GetComponentInChildren<T>();

        public Coroutine StartCoroutine(IEnumerator routine) => BaseMono.StartCoroutine(routine);
        public void StopCoroutine(Coroutine routine) => BaseMono?.StopCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => BaseMono?.StopCoroutine(routine);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => ScriptHostGlue.Invoke(this, state, BaseMono, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => ScriptHostGlue.CancelInvoke(state, BaseMono, methodName);

        public static T Instantiate<T>(T original) where T : Object => Object.Instantiate(original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Object.Instantiate(original, parent);
        public static void Destroy(Object obj) => Object.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Object.DestroyImmediate(obj);
        public static void DontDestroyOnLoad(Object target) => Object.DontDestroyOnLoad(target);
    }

    /// <summary>The host component: creates the class named by scriptClassName and forwards the life cycle to it.</summary>
    public class XRBehaviourUnityBase<TScript, THost> : MonoBehaviour, IScriptHost
        where TScript : XRBehaviourBase<TScript, THost>
        where THost : XRBehaviourUnityBase<TScript, THost>
    {
        public string scriptClassName;
        public TScript DllClass;
        public List<BehaviourParamas> ExtralDatas = new List<BehaviourParamas>();
        public string OtherData;

        object IScriptHost.Script => DllClass;
        ScriptState State => DllClass?.state ?? pending;
        ScriptState pending = new ScriptState();
        Type scriptType;
        bool missing;

        internal void Create(Type type)
        {
            if (DllClass != null || type == null)
            {
                return;
            }
            FillSlots();
            scriptType = type;
            var script = (TScript)ScriptHostGlue.Instantiate(type, this);
            script.state.hostAwake = pending.hostAwake;
            script.state.hostOn = pending.hostOn;
            DllClass = script;
            script.Init(); // once, on creation: BaseMono, its OtherData and slots are set
            ScriptHostGlue.CatchUp(DllClass, DllClass.state);
        }

        void Ensure()
        {
            if (DllClass == null && !missing && !string.IsNullOrEmpty(scriptClassName))
            {
                // A copy made by Instantiate creates the class its original hosted.
                Create(scriptType != null && scriptType.FullName == scriptClassName ? scriptType : ScriptHostGlue.Resolve(scriptClassName));
                missing = DllClass == null;
            }
            ScriptHostGlue.CatchUp(DllClass, State);
        }

        internal override void ResetCopy()
        {
            base.ResetCopy();
            DllClass = null;
            pending = new ScriptState();
        }

        void FillSlots() => ScriptHostGlue.FillSlots(gameObject, ExtralDatas, t => new BehaviourParamas { parama = t, paramaName = t.name });

        void Awake()
        {
            FillSlots();
            State.hostAwake = true;
            Ensure();
        }

        void OnEnable()
        {
            State.hostOn = true;
            Ensure();
        }

        void Start()
        {
            Ensure();
            ScriptHostGlue.Started(DllClass, State);
        }

        void Update()
        {
            ScriptHostGlue.Started(DllClass, State);
            if (DllClass != null && State.started)
            {
                DllClass.Update();
            }
        }

        void LateUpdate()
        {
            if (DllClass != null && State.started)
            {
                DllClass.LateUpdate();
            }
        }

        void OnDisable() => ScriptHostGlue.Disabled(DllClass, State);
        void OnDestroy() => ScriptHostGlue.Destroyed(DllClass, State);
        void OnTriggerEnter(Collider other) => DllClass?.OnTriggerEnter(other);
        void OnTriggerExit(Collider other) => DllClass?.OnTriggerExit(other);
        void OnApplicationFocus(bool focus) => DllClass?.OnApplicationFocus(focus);
    }
}
