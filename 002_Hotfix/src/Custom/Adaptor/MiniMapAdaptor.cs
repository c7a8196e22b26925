/*
 * Connects a MiniMap to the shortcut-key messages and builds its 2D task markers. OnAwake and
 * OnDestroy must come in pairs so that the "ShortcutKey_Map_Show" listener is removed with the
 * same map.ShowMapPanel handler it was added with. Clicking the minimap goes through
 * ShortcutKeysManager with the Map key instead of calling the map itself.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Config.Define.Task;
using Baidu.Meta.MCK.Task;
using Baidu.Meta.MCK.NavMap.UI;
using com.ootii.Messages;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.UI;
using Baidu.Meta.MCK.NavMap.Adaptor;

namespace Hotfix.Custom.Adaptor
{
    public class MiniMapAdaptor : IMiniMapAdaptor
    {
        public void OnAwake(MiniMap map)
        {
            MessageDispatcher.AddListener("ShortcutKey_Map_Show", map.ShowMapPanel);
        }

        public void OnDestroy(MiniMap map)
        {
            MessageDispatcher.RemoveListener("ShortcutKey_Map_Show", map.ShowMapPanel);
        }

        public bool CheckSpaceMapEnable(MiniMap map)
        {
            // The map argument is ignored; the result depends only on the current space config.
            return CheckSpaceConfig.curInfo.spaceMap.enable;
        }

        //地图上的任务（起点&终点）
        public void OnCalcMapTaskLayer(MiniMap map)
        {
            if (DllMain.curPlatform == PlatformPath.VR) return;

            Button mTaskButton = Hotfix.Standard.Utils.GetT(0, map).Find("tasktemplate").GetComponent<Button>(); //地图上拿到的任务按钮

            var navTasks = TaskUIManager.Instance.GetNaviTask();

            foreach (var item in navTasks)
            {
                //实例化按钮
                Button taskButton = GameObject.Instantiate(mTaskButton, mTaskButton.transform.parent, false);
                Hotfix.Standard.Utils.SetActive(taskButton, true);
                //将按钮上的文字置空
                taskButton.GetComponentInChildren<Text>().text = "";

                // Uses the same projection as the large map. A task 10 units east of spaceCenetr
                // at mapScale 0.5 sits 5 units to the right on the panel.
                Vector3 npos = (TaskUIManager.Instance.GetNaviPos(item.Value) - map.spaceData.spaceCenetr) * map.mapScale;
                taskButton.transform.localPosition = new Vector3(npos.x, npos.z, 0);

                taskButton.transform.localRotation = Quaternion.identity;
                taskButton.transform.localScale = Vector3.one;

                var selected = taskButton.transform.Find("selected");
                if (selected == null) continue;
                Hotfix.Standard.Utils.SetActive(selected, false);
            }

            // Hidden last so that only the clones, each activated in the loop, stay visible.
            mTaskButton.gameObject.SetActive(false);
        }

        public void OnClickMiniMapBtn(MiniMap map)
        {
            ShortcutKeysManager.ShowingWindow(ShortcutKeysManager.KeyType.Map);
        }
    }
}
