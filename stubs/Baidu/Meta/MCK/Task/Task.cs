// Stand-in of the app's Task module: the task UI manager (navigable tasks) and the task buttons on the map.
using System.Collections.Generic;
using UnityEngine;
using TaskData = Baidu.Meta.MCK.Config.Define.Task.TaskData;

namespace Baidu.Meta.MCK.Task
{
    public class TaskConfigManager : Baidu.Meta.MCK.Config.ModuleConfigManager
    {
    }

    /// <summary>The tasks that can be navigated to, with their positions.</summary>
    public class TaskUIManager
    {
        public static TaskUIManager Instance { get; } = new TaskUIManager();

        public TaskData CurNaviTask { get; set; }
        public Dictionary<ulong, TaskData> NaviTasks { get; } = new Dictionary<ulong, TaskData>();
        public Dictionary<ulong, Vector3> NaviPositions { get; } = new Dictionary<ulong, Vector3>();

        public Dictionary<ulong, TaskData> GetNaviTask() => NaviTasks;
        public Vector3 GetNaviPos(TaskData task) => task != null && NaviPositions.TryGetValue(task.id, out var p) ? p : Vector3.zero;
    }

    /// <summary>A task icon on the map.</summary>
    public class TaskButton : MonoBehaviour
    {
        public ulong tId;
        public Vector3 Position { get; private set; }
        public string Title { get; private set; }
        public string Content { get; private set; }

        public void InitPOI(ulong taskId, Vector3 pos, int[] layerLevel, Camera camera, float fontSize, float fontFactor, string title, string content, Vector3 npos)
        {
            tId = taskId;
            Position = pos;
            Title = title;
            Content = content;
        }
    }

    /// <summary>The detail window of a task.</summary>
    public class TaskDetail : MonoBehaviour
    {
        public TaskData Task { get; private set; }
        public void RefreshUI(TaskData task) => Task = task;
    }
}
