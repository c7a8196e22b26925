/*
 * Drives a scrolling list of download projects taken from ZoneDownload_UIManager, and shows a
 * placeholder object when that list is empty. Setup runs once, from whichever of Awake, Start or
 * OnEnable comes first. It registers the panel with the manager, binds child objects by index,
 * configures the list renderer per platform and subscribes to messages. Each later enable rebinds
 * the children and refreshes the list, but only once the renderer reports it has initialized. The
 * close button and the go-to message both close the panel, and only the button also calls the
 * manager's GoOnDown.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class ZoneDownloadPanel : ScrollViewPanel<ProjectData>
    {
        /// <summary>
        /// Lets _iniObj's setup, including listener registration, run only once even though three
        /// lifecycle methods call it; without it the handlers would be subscribed again on each
        /// call.
        /// </summary>
        private bool _ini = false;

        //zh:在组件App中的游戏对象
        //en:Game object in the component app
        private GameObject _nothing;

        //zh:在组件App中的游戏对象
        //en:Game object in the component app
        private GameObject _downloadDynamicList;

        //zh:在组件App中的游戏对象
        //en:Game object in the component app
        private GameObject _ScrollBar;

        //zh:在组件App中的游戏对象
        //en:Game object in the component app
        private GameObject _closeBtn;

        //zh:列表渲染
        //en:List rendering
        private DynamicInfinityListRenderer _renderList;


        public const string ZONEDOWNLOADPANEL_CLOSE = "ZONEDOWNLOADPANEL_CLOSE";


        //zh:初始化
        //en:Initialization
        private void _iniObj()
        {
            if (_ini) return;
            Singleton<ZoneDownload_UIManager>.Inst.DownLoadPanel = this;
            m_dataList = Singleton<ZoneDownload_UIManager>.Inst.projs;
            // Children are fetched by fixed index: 0 placeholder, 1 list, 2 scroll bar, 3 item
            // template, 4 close button, so this order must match the component app's binding.
            _nothing = Utils.Get(0, this);
            _downloadDynamicList = Utils.Get(1, this);
            _ScrollBar = Utils.Get(2, this);
            m_Item = Utils.Get(3, this);
            _closeBtn = Utils.Get(4, this);

            var renderer = _downloadDynamicList
                .GetComponent<DynamicInfinityListRenderer>();
            // Both branches configure the same renderer and item template; only the numeric layout
            // values passed to SetParam differ between XR and other platforms.
            if (DllMain.curPlatform == (int)Platform.XR)
            {
                SetParam(renderer, m_Item, false,
                794f, 110f, 0f, 9f, 1);
            }
            else
            {
                SetParam(renderer, m_Item, false,
                2288,221,0,18,1);
            }


            _renderList = renderer;
            // The third argument is a callback that sets the placeholder from the list count and
            // refreshes the UI.
            InitRendererList(null, null, () =>
            {
                ToggleNothing(m_dataList.Count == 0);
                RefreshUI();
            });
            
            MsgRegister();
            // Set last, so if an earlier step throws, the next lifecycle call retries the whole
            // setup.
            _ini = true;
        }

        public override void Awake()
        {
            _iniObj();
        }


        public override void Start()
        {
            _iniObj();
        }
        
        
        public void DoEnable()
        {
            try
            {
                // Covers OnEnable running before Awake; the lookups below then repeat on every
                // enable, while the close button is fetched only in _iniObj.
                _iniObj();
            
                _nothing = Utils.Get(0, this);
                _downloadDynamicList = Utils.Get(1, this);
                _ScrollBar = Utils.Get(2, this);
                m_Item = Utils.Get(3, this);

                DynamicInfinityListRenderer dynamicInfinityListRenderer=_downloadDynamicList
                    .GetComponent<DynamicInfinityListRenderer>();
                // Returns without refreshing while the renderer has not finished initializing.
                if (!dynamicInfinityListRenderer.mHasInited)
                {
                    return;
                }
                // Reads the manager's projs again so the count check and refresh use its current
                // value.
                m_dataList = Singleton<ZoneDownload_UIManager>.Inst.projs;
                ToggleNothing(m_dataList.Count == 0);
                RefreshUI();
            }
            catch (Exception e)
            {
                // The error is logged with message and stack trace and not rethrown, so nothing
                // propagates out of OnEnable.
                LoggerUtils.LogError("@ZoneDownloadPanel DoEnable Error!"+e.Message+",detail:"+e.StackTrace);
            }

        }

        public  override  void OnEnable()
        {
           DoEnable();
        }
        public override void OnDestroy()
        {
            // Removes the same handlers MsgRegister added, so messages no longer reach a destroyed
            // panel.
            MsgUnRegister();
        }

        //zh:消息监听和 事件绑定
        //en:Message listening and event binding
        private void MsgRegister()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(DownLoadMsg.BTN_GOTO.ToString(), OnGoTo);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(DownLoadMsg.TASK_INFO_MODIFY.ToString(), OnDataListModify);
            _closeBtn.GetComponent<Button>().onClick.AddListener(ClosePanel);
        }

        private void MsgUnRegister()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(DownLoadMsg.BTN_GOTO.ToString(), OnGoTo);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(DownLoadMsg.TASK_INFO_MODIFY.ToString(), OnDataListModify);
            _closeBtn.GetComponent<Button>().onClick.RemoveListener(ClosePanel);
        }

        private void OnGoTo(IMessage rMessage)
        {
            //zh: 关闭界面
            //en:close interface
            BaseMono.gameObject.Close();
        }

        private void OnDataListModify(IMessage rMessage)
        {
            // Only the placeholder is updated on a task change; RefreshUI is not called here.
            ToggleNothing(m_dataList.Count == 0);
        }

        //zh:设置是否显示无内容
        //en:Set whether to display no content
        public void ToggleNothing(bool isShow)
        {
            // The null-conditional avoids an exception if this runs before _nothing has been
            // bound.
            _nothing?.SetActive(isShow);
        }

        public void ClosePanel()
        {
            BaseMono.gameObject.Close();
            // Unlike OnGoTo, closing through the button also calls GoOnDown on the manager.
            ZoneDownload_UIManager.Inst.GoOnDown();
        }

        protected void OnItemClick(string EventType, GameObject go)
        {
        }
    }
}
