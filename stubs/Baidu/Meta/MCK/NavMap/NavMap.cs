// Stand-in of the app's NavMap module: the tiny map, the mini map, navigation, taxis and metro vehicles.
using System;
using System.Collections.Generic;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using UnityEngine;
using TaskData = Baidu.Meta.MCK.Config.Define.Task.TaskData;

namespace Baidu.Meta.MCK.NavMap
{
    public class NavMapConfigManager : Baidu.Meta.MCK.Config.ModuleConfigManager
    {
    }

    public static class PlatformPath
    {
        public const int VR = 1;
    }

    public static class Utils
    {
        public static void SetActive(Component target, bool active)
        {
            if (target != null)
            {
                target.gameObject.SetActive(active);
            }
        }
    }

    /// <summary>The big map of a space: task icons, the navigating task and the requested destinations.</summary>
    public class TinyMapManager
    {
        public enum MapState { None, SetSpace, SetArea }

        public static TinyMapManager Inst => Baidu.Meta.MCK.MetaCore.Singleton<TinyMapManager>.Inst;

        public MapState State { get; set; } = MapState.None;
        public List<GameObject> taskButtonObjs = new List<GameObject>();
        public GameObject navigatingTaskIcon;
        public ulong navigatingTaskId;
        public GameObject selectedTaskIcon;
        public GameObject taskAreaIcon;
        public ulong taskAreaId;
        public bool taskIsOn;
        public ulong spaceId;
        public GameObject tinyOject;
        public GameObject tinyMapPanel;
        public GameObject clickedTarget;
        public Vector3 initView;
        public Camera tinyCamera;
        public float pOIBaseFontSize = 1f;
        public float pOIBaseFontFactor = 1f;
        public Baidu.Meta.MCK.NavMap.UI.MiniMap minimap;
        public List<Vector3> Destinations { get; } = new List<Vector3>();
        public List<TaskData> CompletedTasks { get; } = new List<TaskData>();
        public bool NavigatingTaskShown { get; private set; }

        public MapState getTinyMapState() => State;
        /// <summary>Whether a route can be found; when not, GoToDestination starts nothing and gives false.</summary>
        public bool Reachable { get; set; } = true;
        public bool GoToDestination(Vector3 position, Action onArrived = null)
        {
            if (!Reachable)
            {
                return false;
            }
            Destinations.Add(position);
            return true;
        }
        public void OnTaskComplete(TaskData task) => CompletedTasks.Add(task);
        public void ShowNavigatingTask() => NavigatingTaskShown = true;
        public void HideNavigatingTask() => NavigatingTaskShown = false;
        public void HideShareClickedLocationTips() { }
        public void LoadCameraView() { }
    }

    /// <summary>The data of a space shown on a map.</summary>
    public class SpaceData
    {
        public Vector3 spaceCenetr;
    }

    public class MapBase : BaseXRBehaviour
    {
        public SpaceData spaceData = new SpaceData();
        public float mapScale = 1f;
    }

    /// <summary>The navigation area the player walks to.</summary>
    public class NavigationArea
    {
        public ulong areaId;
        public string name = "";
        public long transCopyId;
    }

    public class NavigationBase : BaseXRBehaviour
    {
        public static NavigationArea area;
    }

    /// <summary>The player's navigation: records the target it is given.</summary>
    public class PlayerNaviController : MonoBehaviour
    {
        public bool customResource = true;
        public Vector3? Target { get; set; }
        public bool AutoNaving { get; set; }
        public bool IsNaving() => Target.HasValue;
        public bool IsAutoNaving() => AutoNaving;
        public Vector3? GetTargetPos() => Target;
        public void StopNaviMove() => Target = null;
        public bool CanArrive(Vector3 position) => true;
    }
}

namespace Baidu.Meta.MCK.NavMap.UI
{
    public class MiniMap : Baidu.Meta.MCK.NavMap.MapBase
    {
        public Vector3? TaskArea { get; private set; }
        public bool PanelShown { get; private set; }
        public void ShowMapPanel(IMessage msg) => PanelShown = true;
        public void ShowTaskArea(Vector3 position) => TaskArea = position;
    }

    public class ActivityPage : BaseXRBehaviour { }

    public class BaiduMapNavigationPage : BaseXRBehaviour
    {
        public static BaiduMapNavigationPage Instance { get; set; }
    }
}

namespace Baidu.Meta.MCK.NavMap.TinyMap
{
    public class TinyMapPanel : MonoBehaviour
    {
        public bool ButtonsShown { get; private set; }
        public bool PanelShown { get; private set; } = true;
        public void HideMapPanel(IMessage msg) => PanelShown = false;
        public void ShowButtons(bool show) => ButtonsShown = show;
    }
}

namespace Baidu.Meta.MCK.NavMap.Taxi
{
    public class TaxiController : BaseXRBehaviour
    {
        public string startTime = "";
        public string endTime = "";
        public string startLocation = "";
        public string endLocation = "";
    }
}

namespace Baidu.Meta.MCK.NavMap.TransportSystem.Metro
{
    public class MetroVehicle : BaseXRBehaviour { }
}
