/*
 * Gives TinyMapManager its task markers, navigation highlighting, task detail panels and sharing.
 * Init must run first: it stores the manager that every other member reads and subscribes to the
 * arrive-area, start-navigation and end-navigation task messages. InitTaskData rebuilds
 * module.taskButtonObjs by loading one button prefab per navigable task asynchronously, so the
 * list fills only as loads complete. The state is kept on the manager: navigatingTaskIcon and
 * navigatingTaskId mark the task being navigated to, and ShowTaskArea moves that into
 * taskAreaIcon, taskAreaId and taskIsOn once the area is reached.
 */
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.Meta.MCK.NavMap.TinyMap;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.UI;
using Baidu.Meta.MCK.NavMap.TransportSystem;
using UnityEngine.AddressableAssets;
using Baidu.Meta.MCK.NavMap.TransportSystem.Metro;
using Baidu.Meta.MCK.MainUI.Bracelet;
using Baidu.Meta.MCK.UI;
using System.Threading.Tasks;

using Baidu.Meta.MCK.Task;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Baidu.Meta.MCK.Share;
using ShareData = Baidu.Meta.MCK.Share.ShareManager;

namespace Hotfix.Custom.Adaptor
{
    public class TinyMapManagerAdaptor : ITinyMapManagerAdaptor
    {
        /// <summary>
        /// Set only by Init; members that read it before Init has run would dereference null.
        /// </summary>
        private TinyMapManager module;
        public void Init(TinyMapManager mgr)
        {
            module = mgr;
            _Init();
        }

        private void _Init()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(Baidu.Meta.MCK.Config.Define.Task.TaskMsg.ArriveArea.ToString(), OnArriveTaskArea, true);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(Baidu.Meta.MCK.Config.Define.Task.TaskMsg.StartNavi.ToString(), OnTaskNaviStart, true);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(Baidu.Meta.MCK.Config.Define.Task.TaskMsg.EndNavi.ToString(), OnTaskNaviEnd, true);
        }

        private void OnArriveTaskArea(IMessage rMessage)
        {
            ShowTaskArea();
        }

        private void OnTaskNaviStart(IMessage msg)
        {
            // msg.Data must be a TaskData, or this cast throws.
            Baidu.Meta.MCK.Config.Define.Task.TaskData taskData = (Baidu.Meta.MCK.Config.Define.Task.TaskData)msg.Data;

            // The old highlight is cleared before the search, so a task with no marker leaves
            // nothing highlighted and only a log line.
            module.HideNavigatingTask();
            foreach (GameObject taskObj in module.taskButtonObjs)
            {
                // The first marker whose TaskButton.tId matches wins, and the search stops there.
                if (taskData.id == taskObj.GetComponent<TaskButton>().tId)
                {
                    module.navigatingTaskIcon = taskObj;
                    module.navigatingTaskId = taskData.id;
                    module.ShowNavigatingTask();
                    return;
                }
            }
            LoggerUtils.Log("地图上无该任务");
        }

        /// <summary>
        /// 隐藏正在导航的图标
        /// </summary>
        private void OnTaskNaviEnd(IMessage msg)
        {
            module.HideNavigatingTask();
        }

        public void OnLoaded()
        {
            // Map sharing is enabled when the map loads and disabled when map mode ends; on VR
            // both steps are skipped.
            if (!ComMain.IsVR)
                ShareData.Inst.EnableMapShare(true);
        }

        public void OnEndMapMode()
        {
            if (DllMain.curPlatform != PlatformPath.VR)
                ShareData.Inst.EnableMapShare(false);
        }

        public void OnInitTinyManager()
        {
            // Rebuilds the markers hidden, while OnInitMapObjs rebuilds them visible.
            InitTaskData(false);
        }

        public void OnInitMapObjs()
        {
            InitTaskData(true);
        }

        public bool OnOpenPOI(IMessage rMessage)
        {
            // Data must hold the task id as a decimal string under key 0 and the UI path under key
            // 1; a missing key or a non-numeric id throws.
            Dictionary<int, string> pathParams = (Dictionary<int, string>)rMessage.Data;
            ulong Id = ulong.Parse(pathParams[0]);
            string uiName = pathParams[1];
            // Only the task-detail prefab path is handled here; returning false leaves every other
            // path to the caller.
            if (uiName == "vr/UI/Task/Map_TaskDetail.prefab")
            {
                // If no marker matches, selectedTaskIcon keeps its previous value.
                foreach (GameObject taskIcon in module.taskButtonObjs)
                {
                    if (taskIcon.GetComponent<TaskButton>().tId == Id)
                    {
                        module.selectedTaskIcon = taskIcon;
                        break;
                    }
                }

                // The panel opens after the async load, so the method returns true before the
                // panel exists.
                InternalAddressable.InstantiateAsync(uiName).Completed += (child) =>
                {
                    GameObject taskDetailObj = child.Result;
                    SpaceMap.currentSpaceId = module.spaceId;
                    SpaceMap.selectedAreaId = Id;

                    Singleton2<UIManager>.Instance.Open(taskDetailObj);

                    SpaceMap.currentSpaceId = module.spaceId;
                    SpaceMap.selectedAreaId = Id;
                    // Throws KeyNotFoundException if the task has left the navigable list by the
                    // time the load finishes.
                    Baidu.Meta.MCK.Config.Define.Task.TaskData taskData = TaskUIManager.Instance.GetNaviTask()[Id];
                    TaskDetail taskDetailComponent = taskDetailObj.GetComponent<TaskDetail>();
                    taskDetailComponent.RefreshUI(taskData);
                };
                return true;
            }
            return false;
        }

        private void InitTaskData(bool showIcon)
        {
            Dictionary<ulong, Baidu.Meta.MCK.Config.Define.Task.TaskData> navTasks = TaskUIManager.Instance.GetNaviTask();
            // A null dictionary stops the rebuild and leaves the old markers in place; an empty
            // one only warns, and the old markers are still destroyed.
            if (navTasks == null)
            {
                LoggerUtils.Log("可导航的任务列表不存在！");
                return;
            }
            if (navTasks.Count == 0)
            {
                LoggerUtils.LogWarning("没有可导航的任务");
            }

            // Old markers are destroyed and the list cleared so that repeated calls do not stack
            // duplicates.
            if (module.taskButtonObjs.Count > 0)
            {
                for (int i = 0; i < module.taskButtonObjs.Count; i++)
                    GameObject.Destroy(module.taskButtonObjs[i]);
                module.taskButtonObjs.Clear();
            }

            // The id is synced to the current navigation task only when one is already marked as
            // non-zero; with id 0 no marker is highlighted after the rebuild.
            if (TaskUIManager.Instance.CurNaviTask != null && module.navigatingTaskId != 0)
            {
                module.navigatingTaskId = TaskUIManager.Instance.CurNaviTask.id;
            }

            foreach (var data in navTasks)
            {
                Vector3 pos = TaskUIManager.Instance.GetNaviPos(data.Value);
                ulong taskId = data.Value.id;
                // Every marker gets the same five layer levels, from -2 to 2.
                int[] layerLevel = new int[] { -2, -1, 0, 1, 2 };
                string Name = data.Value.task_name;
                string Content = data.Value.task_aim;
                Vector3 npos = pos;

                //显示在小地图上按钮
                var taskData = data.Value;
                string path = AssetsCenter.Instance.GetAssetsPath("UI/Task/Map_TaskButton.prefab");

                // Loads complete independently, so markers join taskButtonObjs in completion
                // order, not dictionary order.
                InternalAddressable.InstantiateAsync(path).Completed += (obj) =>
                {
                    //设置挂点
                    GameObject taskIcon = obj.Result;

                    // Parented without keeping world position, then placed at the task's world
                    // navigation point and turned to module.initView.
                    taskIcon.transform.SetParent(module.tinyOject.transform, false);
                    taskIcon.transform.position = pos;
                    taskIcon.transform.eulerAngles = module.initView;

                    taskIcon.transform.Find("TinyNameBtn").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Clicks are ignored while a map navigation page instance exists.
                        if (BaiduMapNavigationPage.Instance != null)
                            return;

                        module.HideShareClickedLocationTips();
                        module.selectedTaskIcon = taskIcon;
                        string assetPath = AssetsCenter.Instance.GetAssetsPath("UI/Task/Map_TaskDetail.prefab");

                        InternalAddressable.InstantiateAsync(assetPath).Completed += (panel) =>
                        {
                            GameObject taskDetailObj = panel.Result;
                            Singleton2<UIManager>.Instance.Open(taskDetailObj);
                            TaskDetail taskDetailComponent = taskDetailObj.GetComponent<TaskDetail>();
                            taskDetailComponent.RefreshUI(data.Value);
                        };
                    });
                    // layerLevel, font settings and tinyCamera control how TaskButton shows the
                    // marker.
                    taskIcon.GetComponent<TaskButton>().InitPOI(taskId, pos, layerLevel, module.tinyCamera, module.pOIBaseFontSize, module.pOIBaseFontFactor, Name, Content, npos);

                    module.taskButtonObjs.Add(taskIcon);

                    //未显示任务栏
                    taskIcon.SetActive(showIcon);

                    //显示导航中
                    if (module.navigatingTaskId == taskData.id)
                    {
                        module.navigatingTaskIcon = taskIcon;
                        module.ShowNavigatingTask();
                    }

                    //到达区域
                    if (module.taskAreaId == taskData.id && module.taskIsOn)
                    {
                        module.navigatingTaskIcon = taskIcon;
                        ShowTaskArea();
                    }
                };
            }
        }

        private void ShowTaskArea()
        {
            // Guards against an arrive-area message arriving while no navigating marker is set,
            // for example before its load completes.
            if (module.navigatingTaskIcon == null)
            {
                LoggerUtils.Log("导航中的任务图标为空");
                return;
            }

            // Expects the marker to have a TinyNameBtn child with Text and Selected children, plus
            // a TaskArea child.
            Transform nameTran = module.navigatingTaskIcon.transform.Find("TinyNameBtn");
            Baidu.Meta.MCK.NavMap.Utils.SetActive(nameTran, false);
            nameTran.transform.Find("Text").gameObject.SetActive(false);
            nameTran.transform.Find("Selected").gameObject.SetActive(false);

            //显示图标
            Baidu.Meta.MCK.NavMap.Utils.SetActive(module.navigatingTaskIcon.transform.Find("TaskArea"), true);

            // Moves the marker from navigating state to area state: the navigating fields reset to
            // null and 0, and taskIsOn lets InitTaskData restore the area display after a rebuild.
            module.taskAreaIcon = module.navigatingTaskIcon;
            module.taskAreaId = module.taskAreaIcon.GetComponent<TaskButton>().tId;

            module.navigatingTaskIcon = null;
            module.navigatingTaskId = 0;

            module.taskIsOn = true;

            // If minimap is null, only the tiny map shows the area.
            module.minimap?.ShowTaskArea(module.taskAreaIcon.transform.position);
        }

        public void Http(string url, string method, string param, System.Action<int, string> callback, bool vrCookie = true)
        {
            // Hands the call straight to InternalRpc.Http with the same arguments.
            Hotfix.Core.InternalRpc.Http(url, method, param, callback, vrCookie);
        }

        public bool CheckClickMap()
        {
            if (!ShareData.Inst.MapShareAvaliable)
                return false;

            return true;
        }

        public void OnShareMapLocation(Vector3 position, long transCopyId = 0, Image img = null, string title = "")
        {
            // With an image the share carries the picture and title; without one it carries only
            // the position and transCopyId.
            if (img != null)
            {
                ShareData.Inst.ShareActivityPic(position, img, title, transCopyId);
            }
            else
            {
                ShareData.Inst.SharePosition(position, transCopyId);
            }
            //分享面板关闭时会回调
            ShareData.Inst.onCloseSharePanel = () =>
            {
                module.tinyMapPanel?.GetComponent<TinyMapPanel>().ShowButtons(true);
                module.LoadCameraView();
            };
        }

        public void OnShareClickedMapPosition()
        {
            // Shares the clicked target's world position with no copy id, so clickedTarget must be
            // set.
            ShareData.Inst.SharePosition(module.clickedTarget.transform.position);
            //分享面板关闭时会回调
            ShareData.Inst.onCloseSharePanel = () =>
            {
                module.tinyMapPanel?.GetComponent<TinyMapPanel>().ShowButtons(true);
                module.LoadCameraView();
            };
        }

        public void OnShareThirdView()
        {
            // The main UI and minimap are hidden for the shot, and the close callback below brings
            // both back.
            Baidu.Meta.MCK.MainUI.MainUI.Instance.hideMainUI(null);
            Baidu.Meta.MCK.MainUI.MainUI.Instance.hideMiniMap(null);
            ShareData.Inst.SharePosition(Player.Instance.transform.position);
            //分享面板关闭时会回调
            ShareData.Inst.onCloseSharePanel = () =>
            {
                Baidu.Meta.MCK.MainUI.MainUI.Instance.showMainUI(null);
                Baidu.Meta.MCK.MainUI.MainUI.Instance.showMiniMap(null);
            };
        }
    }
}
