/*
 * Places a task marker on a 2D map for each navigable task, and does nothing on VR. The markers
 * are cloned from a "tasktemplate" button found under the transform that Utils.GetT(0, map)
 * returns. Each clone goes under the template's parent, has its text cleared, and is positioned
 * from the task's navigation point relative to the map's spaceCenetr, scaled by mapScale.
 */
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;

using Baidu.Meta.MCK.Config.Define.Task;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.Meta.MCK.NavMap.TinyMap;
using Baidu.Meta.MCK.Task;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.NavMap.UI;
using Baidu.Meta.MCK.NavMap.TransportSystem;
using UnityEngine.AddressableAssets;
using Baidu.Meta.MCK.NavMap.TransportSystem.Metro;
using Baidu.Meta.MCK.MainUI.Bracelet;
using Baidu.Meta.MCK.NavMap.Taxi;
using UnityEngine.Events;
using Baidu.Meta.MCK.Share;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.NavMap.Adaptor;
using Hotfix.Standard;
using Hotfix;
using Hotfix.Standard.UI;
using Hotfix.Core;

namespace Hotfix.Custom.Adaptor
{
    public class MapBaseAdaptor : IMapBaseAdaptor
    {
        //地图上的任务（起点&终点）
        public void OnCalcMapTaskLayer(MapBase map)
        {
            // On VR the template is left untouched and no clones are made.
            if (DllMain.curPlatform == Hotfix.Standard.PlatformPath.VR) return;

            Button mTaskButton = Hotfix.Standard.Utils.GetT(0, map).Find("tasktemplate").GetComponent<Button>(); //地图上拿到的任务按钮

            Dictionary<ulong, TaskData> navTasks = TaskUIManager.Instance.GetNaviTask();

            foreach (var item in navTasks)
            {
                //实例化按钮
                Button taskButton = GameObject.Instantiate(mTaskButton, mTaskButton.transform.parent, false);
                Hotfix.Standard.Utils.SetActive(taskButton, true);

                //将按钮上的文字置空
                taskButton.GetComponentInChildren<Text>().text = "";

                // World x/z becomes panel x/y and height is dropped. For example, a task at (110,
                // 5, 40) with spaceCenetr (100, 0, 20) and mapScale 2 gives localPosition (20, 40,
                // 0).
                Vector3 npos = (TaskUIManager.Instance.GetNaviPos(item.Value) - map.spaceData.spaceCenetr) * map.mapScale;
                taskButton.transform.localPosition = new Vector3(npos.x, npos.z, 0);

                taskButton.transform.localRotation = Quaternion.identity;
                taskButton.transform.localScale = Vector3.one;

                var selected = taskButton.transform.Find("selected");
                // A clone with no "selected" child is still kept; only the highlight reset is
                // skipped.
                if (selected == null)continue;

                Hotfix.Standard.Utils.SetActive(selected, false);
            }

            // The template is hidden only after the loop, so the clones, each switched on above,
            // are the only visible markers.
            mTaskButton.gameObject.SetActive(false);
        }
    }
}
