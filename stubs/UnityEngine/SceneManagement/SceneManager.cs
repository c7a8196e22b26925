// Stand-in of the engine's scenes: scenes are not written; objects are made in the one open scene, or moved to DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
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
        internal static int ActiveHandle;

        static SceneManager() => Reset();

        internal static void Reset()
        {
            s_names.Clear();
            s_names[DontDestroyHandle] = "DontDestroyOnLoad";
            s_names[1] = "";
            ActiveHandle = 1;
        }
    }
}
