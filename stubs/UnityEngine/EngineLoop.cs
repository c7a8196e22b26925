// Stand-in of the engine's player loop and Time: one frame at a time, a fixed step of 0.02 s, run by the host or a test.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly ConcurrentQueue<Action> s_posts = new ConcurrentQueue<Action>();

        // Raised once per frame after Update and coroutines (tweens, delayed messages and asset loads hook here).
        internal static event Action Frame;

        // Runs 'action' on the next frame, on the loop's thread; callable from any thread.
        public static void Post(Action action) => s_posts.Enqueue(action);

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        // Work on other threads (HTTP requests, file reads) that the next frame waits for, so a run does
        // not outpace it and repeats the same way.
        static readonly List<System.Threading.Tasks.Task> s_background = new List<System.Threading.Tasks.Task>();

        internal static System.Threading.Tasks.Task Background(Func<System.Threading.Tasks.Task> work)
        {
            var task = System.Threading.Tasks.Task.Run(work);
            lock (s_background)
            {
                s_background.Add(task);
            }
            return task;
        }

        // The engine's main-thread context: an await begun in a frame resumes on a later frame of the loop.
        sealed class LoopContext : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state) => EngineLoop.Post(() => d(state));
        }

        static readonly LoopContext s_context = new LoopContext();

        public static void RunFrame()
        {
            var outer = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(s_context);
            try
            {
                RunFrameInContext();
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        static void RunFrameInContext()
        {
            System.Threading.Tasks.Task[] pending;
            lock (s_background)
            {
                pending = s_background.ToArray();
                s_background.Clear();
            }
            try
            {
                System.Threading.Tasks.Task.WaitAll(pending, TimeSpan.FromSeconds(60));
            }
            catch (AggregateException)
            {
            }
            Time.Advance();
            for (int n = s_posts.Count; n > 0 && s_posts.TryDequeue(out Action a); n--)
            {
                Life.Safe(a);
            }
            foreach (MonoBehaviour mb in Life.s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_on && !mb.m_started)
                {
                    mb.m_started = true;
                    Life.Call(mb, Life.M.Start);
                }
            }
            Life.Each(Life.M.Update);
            Life.RunCoroutines(false);
            if (Frame != null)
            {
                foreach (Action f in Frame.GetInvocationList())
                {
                    Life.Safe(f);
                }
            }
            Life.Each(Life.M.LateUpdate);
            Life.RunCoroutines(true);
            Life.RunDestroys();
            Input.Down.Clear();
        }
    }

    public static class Time
    {
        internal const float Step = 0.02f;
        internal static double s_time, s_unscaled;
        static int s_frame;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Step * timeScale;
        public static float unscaledDeltaTime => Step;
        public static float time => (float)s_time;
        public static float realtimeSinceStartup => (float)s_unscaled;
        public static int frameCount => s_frame;

        internal static void Advance()
        {
            s_frame++;
            s_time += 0.02 * timeScale;
            s_unscaled += 0.02;
        }
    }

    // The glue of the life cycle: the live objects, behaviours, coroutines and pending destroys.
    internal static class Life
    {
        internal enum M
        {
            Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
        }

        internal enum Wait
        {
            Frame, Seconds, EndOfFrame, Coroutine, Async,
        }

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double due)> s_destroys = new List<(Object, double)>();
        static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();
        static int s_stamp;

        internal static void Register(GameObject g) => s_objects.Add(g);
        internal static void Register(MonoBehaviour mb) => s_behaviours.Add(mb);

        internal static void Safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- reflection ----
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        internal static void Call(MonoBehaviour mb, M which)
        {
            if (!s_methods.TryGetValue(mb.GetType(), out MethodInfo[] ms))
            {
                ms = new MethodInfo[7];
                for (int i = 0; i < ms.Length; i++)
                {
                    ms[i] = FindMethod(mb.GetType(), ((M)i).ToString(), 0);
                }
                s_methods[mb.GetType()] = ms;
            }
            MethodInfo m = ms[(int)which];
            if (m != null)
            {
                Invoke(mb, m);
            }
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m)
        {
            try
            {
                if (m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator e && !mb.m_destroyed)
                {
                    mb.StartCoroutine(e);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Each(M which)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_on && mb.m_started)
                {
                    Call(mb, which);
                }
            }
        }

        // ---- activity ----
        internal static void Refresh(GameObject root)
        {
            foreach (GameObject g in root.transform.Subtree())
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        RefreshOne(mb);
                    }
                }
            }
        }

        // Awake once the object is active; OnEnable/OnDisable as 'active and enabled' changes; coroutines stop on deactivation.
        internal static void RefreshOne(MonoBehaviour mb)
        {
            if (mb.m_destroyed)
            {
                return;
            }
            GameObject go = mb.m_gameObject;
            if (!mb.m_awoken && go.activeInHierarchy)
            {
                mb.m_awoken = true;
                Call(mb, M.Awake);
                if (mb.m_destroyed)
                {
                    return;
                }
            }
            bool want = mb.m_awoken && mb.m_enabled && go.activeInHierarchy;
            if (want && !mb.m_on)
            {
                mb.m_on = true;
                Call(mb, M.OnEnable);
            }
            else if (!want && mb.m_on)
            {
                mb.m_on = false;
                Call(mb, M.OnDisable);
            }
            if (!go.activeInHierarchy)
            {
                mb.StopAllCoroutines();
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject g in s_objects.ToArray())
            {
                if (!g.m_destroyed && !g.transform.root.gameObject.m_asset)
                {
                    yield return g;
                }
            }
        }

        internal static List<object> FindAll(Type type, bool includeInactive)
        {
            var list = new List<object>();
            foreach (GameObject g in SceneObjects())
            {
                if (includeInactive || g.activeInHierarchy)
                {
                    g.FindAll(type, list);
                }
            }
            return list;
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object o, float t) => s_destroys.Add((o, Time.s_time + t));

        internal static void RunDestroys()
        {
            foreach (var (obj, due) in s_destroys.ToArray())
            {
                if (due <= Time.s_time + 1e-5)
                {
                    s_destroys.Remove((obj, due));
                    if (Object.Alive(obj))
                    {
                        DestroyNow(obj);
                    }
                }
            }
            s_objects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // OnDisable (if on), then OnDestroy (if awoken) for every behaviour; then everything is marked destroyed.
        internal static void DestroyNow(Object o)
        {
            if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            var comps = new List<Component>();
            List<GameObject> nodes = o is GameObject go ? go.transform.Subtree() : new List<GameObject>();
            foreach (GameObject g in nodes)
            {
                comps.AddRange(g.m_components);
            }
            if (o is Component one)
            {
                comps.Add(one);
            }
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour mb && mb.m_on && !mb.m_destroyed)
                {
                    mb.m_on = false;
                    Call(mb, M.OnDisable);
                }
            }
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed)
                {
                    mb.StopAllCoroutines();
                    if (mb.m_awoken)
                    {
                        mb.m_awoken = false;
                        Call(mb, M.OnDestroy);
                    }
                }
            }
            foreach (Component c in comps)
            {
                c.m_destroyed = true;
            }
            foreach (GameObject g in nodes)
            {
                g.m_destroyed = true;
            }
            if (o is GameObject root)
            {
                root.transform.m_parent?.m_children.Remove(root.transform);
                root.transform.m_parent = null;
            }
            else if (o is Component c1)
            {
                c1.m_gameObject.m_components.Remove(c1);
            }
            o.m_destroyed = true;
        }

        // ---- coroutines ----
        internal static void RunCoroutines(bool endOfFrame)
        {
            int stamp = ++s_stamp;
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && c.m_stamp < stamp && Ready(c, endOfFrame))
                {
                    Step(c);
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (endOfFrame || c.m_wait == Wait.EndOfFrame)
            {
                return endOfFrame && c.m_wait == Wait.EndOfFrame;
            }
            switch (c.m_wait)
            {
                case Wait.Frame:
                    return Time.frameCount > c.m_frame;
                case Wait.Seconds:
                    return Time.frameCount > c.m_frame && Time.s_time >= c.m_until - 1e-5;
                case Wait.Coroutine:
                    return ((Coroutine)c.m_waitOn).m_done;
                default:
                    return ((AsyncOperation)c.m_waitOn).isDone;
            }
        }

        // Runs a coroutine until its next wait; a yielded IEnumerator (custom yield instructions too) runs nested.
        internal static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                if (c.m_stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done)
                {
                    return;
                }
                if (!moved)
                {
                    c.m_stack.Pop();
                    continue;
                }
                object y = top.Current;
                c.m_frame = Time.frameCount;
                c.m_stamp = s_stamp;
                switch (y)
                {
                    case WaitForSeconds w:
                        c.m_wait = Wait.Seconds;
                        c.m_until = Time.s_time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_wait = Wait.EndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.m_done)
                        {
                            continue;
                        }
                        c.m_wait = Wait.Coroutine;
                        c.m_waitOn = other;
                        return;
                    case AsyncOperation op:
                        c.m_wait = Wait.Async;
                        c.m_waitOn = op;
                        return;
                    case IEnumerator nested:
                        c.m_stack.Push(nested);
                        continue;
                    default:
                        c.m_wait = Wait.Frame;
                        return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            foreach (Coroutine w in s_coroutines.ToArray())
            {
                if (!w.m_done && w.m_wait == Wait.Coroutine && w.m_waitOn == c)
                {
                    Step(w);
                }
            }
        }
    }
}
