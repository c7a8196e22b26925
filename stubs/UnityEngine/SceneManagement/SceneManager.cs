// Stand-in of the engine's scene manager: scenes are not written, a load completes on the next frame with an empty scene of that name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public string name => SceneManager.s_names.TryGetValue(m_Handle, out string n) ? n : null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject g in Life.SceneObjects())
            {
                if (g.transform.m_parent is null && g.m_sceneHandle == m_Handle)
                {
                    roots.Add(g);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        internal static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
        internal static readonly List<int> s_loaded = new List<int>();
        internal static int ActiveHandle;
        static int s_next;

        static SceneManager() => Reset();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Action activate = () =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (int h in s_loaded.ToArray())
                    {
                        Unload(h);
                    }
                }
                int handle = ++s_next;
                s_names[handle] = sceneName;
                s_loaded.Add(handle);
                if (mode == LoadSceneMode.Single)
                {
                    ActiveHandle = handle;
                }
                Life.Safe(() => sceneLoaded?.Invoke(new Scene(handle), mode));
                op.Complete();
            };
            EngineLoop.Post(() =>
            {
                op.progress = 0.9f;
                if (op.allowSceneActivation)
                {
                    activate();
                }
                else
                {
                    op.m_held = activate;
                }
            });
            return op;
        }

        static void Unload(int handle)
        {
            if (!s_loaded.Remove(handle))
            {
                return;
            }
            foreach (GameObject root in new Scene(handle).GetRootGameObjects())
            {
                Life.DestroyNow(root);
            }
        }

        internal static void Reset()
        {
            s_names.Clear();
            s_loaded.Clear();
            s_names[DontDestroyHandle] = "DontDestroyOnLoad";
            s_names[1] = "";
            s_loaded.Add(1);
            ActiveHandle = 1;
            s_next = 1;
        }
    }
}
