/*
 * Keeps a queue of downloadable zone projects and reports each status change as a message for the
 * download panel and the pop-up pins. On construction it asks for the network project list, then
 * the local list, sorts it, resumes the first DOWNLOAD or WAIT entry and registers its message
 * handlers. Download(ProjectData) either claims the single active slot _curDownloading, starting a
 * task plus a watchdog coroutine that fails it after seven seconds without progress, or marks the
 * project WAIT. Pause, success and failure messages all lead back into CheckNextToDownload, which
 * frees the slot and starts the next queued entry. StopAllDownload and the EnterSpace event pause
 * the active task, and a later CancelLoad event runs the stored stop callback. A small DynamicRect
 * class wraps a Unity Rect with an index for overlap tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.VR;
using com.ootii.Messages;
using DG.Tweening;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Utils = Baidu.Meta.MCK.UI.Utils;
using Baidu.VR.Zion.Global.Message;

namespace Hotfix.Standard.UI
{
 
    /// <summary>
    /// Created through Singleton, so the constructor runs once. The lists load asynchronously, so
    /// isInitSuccess and projs are not ready right after construction.
    /// </summary>
    public class ZoneDownload_UIManager: Singleton<ZoneDownload_UIManager>
    {
        private const string _panelPath = "UI/ZoneDownload/ZoneDownloadPanel.prefab";
        private ZoneDownloadPanel _downloadPanel;
        /// <summary>
        /// Set true inside the local-list callback, even when that callback reports an error code.
        /// It stays false if the network list request returns a nonzero error, because the local
        /// list is then never requested.
        /// </summary>
        public bool isInitSuccess { get; set; }
        public ZoneDownloadPanel DownLoadPanel {
            get => _downloadPanel;
            set => _downloadPanel = value;
        }

        /// <summary>
        /// Replaced as a whole in Init. Otherwise its entries are changed in place and persisted
        /// through SpaceManager.SaveLocalProjectData. Every lookup by projectId is a linear scan
        /// that stops at the first match.
        /// </summary>
        public List<ProjectData> projs = new List<ProjectData>();
        /// <summary>
        /// Set by the STARTTRANSNPC message and cleared by ResetData when the panel opens. While it
        /// is true, BTN_GOTO clears the new flag but refuses to navigate.
        /// </summary>
        public bool IsProtect = false;
        /// <summary>
        /// The single active-download slot. Download fills it when it is empty. CheckNextToDownload
        /// empties it once its status is no longer DOWNLOAD, and OnDelete empties it when the list
        /// is empty or the deleted item is the active one.
        /// </summary>
        private ProjectData _curDownloading = null;
        /// <summary>
        /// 言灵编辑器没有发送取消事件，保险起见加一个标志存储取消后的回调
        /// </summary>
        public bool CanGoOnDownLoad { get; set; } = true;

        /// <summary>
        /// Holds the callback passed to StopAllDownload while a real task is being stopped. It is
        /// run once and reset to null by the next CancelLoad event.
        /// </summary>
        private Action allStopEnd;
        private const string _topPinPath = "UI/ZoneDownload/Download_TopPin.prefab";

        /// <summary>
        /// Shared by every progress callback, so ZONE_DOWNLOADING is sent at most once per 0.1
        /// seconds across all tasks, not per task.
        /// </summary>
        private float LastTime = Time.time;

        public ZoneDownload_UIManager()
        {
            Init();

            // Both listeners are added here and removed in the finalizer. They live as long as
            // this object.
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent);
            
            MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent);
        }

        /// <summary>
        /// Reacts only to the CancelLoad type. A pending stop callback takes priority; without one,
        /// the event goes to GoOnDown.
        /// </summary>
        private void OnInternalCoreEvent(IMessage rMessage)
        {
            CoreEvent receiveMsg = (CoreEvent) rMessage.Data;
            if (receiveMsg.type == "CancelLoad")
            {
                LoggerUtils.Log($"LoadCancel Success old CanGoOnDownLoad={CanGoOnDownLoad}");
                if (allStopEnd != null)
                {
                    allStopEnd();
                    allStopEnd = null;
                }
                else
                {
                    GoOnDown();
                }
            }
        }

        /// <summary>
        /// Acts only while CanGoOnDownLoad is false. It resets the flag before sending
        /// DOWNLOAD_CANCEL, so a repeated CancelLoad sends nothing more.
        /// </summary>
        public void GoOnDown()
        {
            if (!CanGoOnDownLoad)
            {
                CanGoOnDownLoad = true;
                Utils.Send(DownLoadMsg.DOWNLOAD_CANCEL.ToString());
               
            }
           
        }

        ~ZoneDownload_UIManager()
        {
            MessageDispatcher.RemoveListener("NewCoreEvent", OnCoreEvent);
            MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent);
        }
        

        /// <summary>
        /// When the player enters a space, the active task is paused, persisted and announced. It
        /// is then passed to Download again while the slot still holds it.
        /// </summary>
        private void OnCoreEvent(IMessage rMessage)
        {
            CoreEvent receiveMsg = (CoreEvent)rMessage.Data;
            if (receiveMsg.type == "EnterSpace")
            {
                if (_curDownloading != null)
                {
                    var info = _curDownloading;
                    // A WAIT project never had a task started, so there is nothing to stop. Its
                    // status still becomes PAUSE below.
                    if (info.status != DownLoadStatus.WAIT)
                    {
                        SpaceManager.StopDownloadTask(info.projectId);
                    }

                    // Status is set before BTN_TASK_PAUSE is sent, so the CheckNextToDownload in
                    // that handler sees the project as no longer downloading.
                    info.status = DownLoadStatus.PAUSE;
                    Utils.Send(DownLoadMsg.BTN_TASK_PAUSE.ToString(), info);
                    Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), info);

                    SpaceManager.SaveLocalProjectData(info);
                    Download(info);
                    Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), info);
                }
            }
        }

        /// <summary>
        /// The callback may be null. It runs at once when nothing is active or the active item is
        /// only WAIT. Otherwise it is deferred until the CancelLoad event that follows
        /// StopDownloadTask.
        /// </summary>
        public void StopAllDownload(Action _onAllStopEnd)
        {
            if (_curDownloading != null)
            {
                var info = _curDownloading;
                if (info.status != DownLoadStatus.WAIT)
                {
                    // The callback is stored before the task is stopped, so a CancelLoad raised by
                    // the stop already finds it.
                    allStopEnd = _onAllStopEnd;
                    SpaceManager.StopDownloadTask(info.projectId);

                    info.status = DownLoadStatus.PAUSE;
                    Utils.Send(DownLoadMsg.BTN_TASK_PAUSE.ToString(), info);
                    Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), info);

                    SpaceManager.SaveLocalProjectData(info);
              
                    Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), info);
                
                }
                else
                {
                    if (_onAllStopEnd == null)
                    {
                    }
                    else 
                        _onAllStopEnd();
                }
            }
            else
            {
                if (_onAllStopEnd == null)
                {
                    
                }
                else 
                    _onAllStopEnd();
            }
            
        }


        /// <summary>
        /// Clears IsProtect and the delete flags, then sorts projs in place before the panel reads
        /// it. DownLoadPanel is assigned only in the open callback, once the prefab has loaded.
        /// </summary>
        public void OpenDownloadPanel()
        {
            ResetData();
            SortList(projs);
            Utils.OpenPanel(_panelPath, (ui)=>
            {
                DownLoadPanel = ui.gameObject.GetComponent<ZoneDownloadPanel>();
                DownLoadPanel.DoEnable();
            });
        }

        /// <summary>
        /// The calls are nested: the local list is fetched only after the network list succeeds.
        /// MsgRegister is called directly here, not from a callback, so the handlers are registered
        /// even when loading fails.
        /// </summary>
        private void Init()
        {
            isInitSuccess = false;
            SpaceManager.GetNetProjectList(delegate(int err, List<ProjectData> listAll)
            {
                if (err == 0)
                {
                    SpaceManager.GetLocalProjectList(delegate(int errorcode, List<ProjectData> list)
                    {
                        isInitSuccess = true;
                        if (errorcode == 0)
                        {
                            // The list from SpaceManager replaces projs, and any entries added
                            // before this callback are dropped.
                            projs = list;
                            SortList(projs);
                            // After sorting, this picks up the first entry left in DOWNLOAD or
                            // WAIT, so an interrupted queue resumes.
                            CheckNextToDownload();
                            
                            Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString());
                            if (DllMain.curSpaceId != DllMain.spaceBigWorldId)
                            {
                                SpaceManager.GetProjectInfo((long)DllMain.curSpaceId);
                            }
                        }
                        else
                        {
                            LoggerUtils.LogError($"@ZoneDownload_UIManager Init GetProjectListAll,GetProjectList Error {errorcode} ");
                        }
                    });
                }
            });

            MsgRegister();
        }

      
        /// <summary>
        /// True when any project is DOWNLOAD or WAIT. It is the same test as _isNextWaiting and as
        /// GetDownloadCount() &gt; 0.
        /// </summary>
        public bool IsDownloading()
        {
            
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].status == DownLoadStatus.DOWNLOAD || projs[i].status == DownLoadStatus.WAIT)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts projects whose isNew flag is set. The download-success callback sets that flag,
        /// and ClearNew, BTN_GOTO and OnDelete clear it.
        /// </summary>
        public int GetNewCount()
        {
            int count = 0;
            for (int i = 0; i < projs.Count; i++)
            {
                if (projs[i].isNew)
                {
                    count++;
                }
            }

            return count;
        }
        
        public int GetDownloadCount()
        {
            int count = 0;
            for (int i = 0; i < projs.Count; i++)
            {
                if (projs[i].status == DownLoadStatus.DOWNLOAD || projs[i].status == DownLoadStatus.WAIT)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns null when no project has the id.
        /// </summary>
        public ProjectData GetProjectData(long projectid)
        {
            return projs.Find(x => x.projectId == projectid);
        }

        /// <summary>
        /// DOWNLOAD_SUCCESS and DOWNLOAD_FAIL each get two handlers here: one advances the queue
        /// and one shows a pin.
        /// </summary>
        private void MsgRegister()
        {
            //名称监听
            Utils.OnReceive(DownLoadMsg.TASK_INFO_MODIFY.ToString(), (msg) =>
            {
                // Example: projs holds one new SUCCESS project and one WAIT project, so arg1 is 1,
                // arg2 is true, and both are forwarded as DownloadingStatus.
                Args2 para = new Args2();
                para.arg1 = GetNewCount();
                para.arg2 = IsDownloading();
                MessageDispatcher.SendMessageData("DownloadingStatus", para);
            });

            Utils.OnReceive(DownLoadMsg.BTN_GOTO.ToString(), (msg) =>
            {
                ProjectData proj = (ProjectData)msg.Data;

                if (proj == null)
                {
                    return;
                }

                // The new flag is cleared and saved before the protection check, so the badge goes
                // away even when navigation is refused.
                proj.isNew = false;

                SpaceManager.SaveLocalProjectData(proj);
                Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), proj);

                if (IsProtect)
                {
                    Utils.ShowTips("PlayerNaviTip1");
                    return;
                }
                
                // There are three routes: in a personal space the transfer manager handles it; in
                // any other space except the big world only a tip is shown; in the big world the
                // server is queried for transfer targets.
                if (DllMain.IsInPersonSpace)
                    Singleton<UI.NPCTrans.TransUIMgr>.Inst.GotoSpace(proj);
                else if (DllMain.curSpaceId != DllMain.spaceBigWorldId)
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips("副本内不支持导航");
                }
                else
                {
                    // Filled only inside the reply callback. If the request fails, it stays empty
                    // and the code falls through to map navigation.
                    List<long> gotoSpaceIdList = new List<long>();
                    //检测玩家位置
                    Player.Instance.GetComponentInChildren<NetworkAvatar>().SendInteractionRequest("#get_condition_trans_config",new Action<NetworkErrorCode, string>((status, message) => 
                    {
                        if (status == NetworkErrorCode.SUCCESS)
                        {
                            // Takes every run of digits in the reply as a space id. Example: a
                            // reply "a12,b34" yields 12 and 34.
                            Regex regex = new Regex(@"[0-9]+", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                            MatchCollection matches = regex.Matches(message);


                            foreach (Match match in matches)
                            {
                                gotoSpaceIdList.Add(Int64.Parse(match.Groups[0].Value));
                            }
                        }

                        // The first id in the project's spaceIdList that the server listed gets a
                        // conditional transfer. If none match, the player walks to exitPosition on
                        // the tiny map.
                        foreach (var id in proj.spaceIdList)
                        {
                            if (gotoSpaceIdList.Contains(id))
                            {
                                Player.Instance.GetComponentInChildren<NetworkAvatar>()
                                       .SendInteractionRequest($"#condition_transfer {id}");
                                return;
                            }
                        }

                        TinyMapManager.Inst.GoToDestination(proj.exitPosition);
                    }
                    ));

                    
                }

                // On VR, all UI is closed for each route except the protected one. This happens
                // right away, not after the server reply.
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    UIManager.Instance.CloseAllUI();
                }
            });


            // A pause frees the slot when it runs, because the paused item is no longer DOWNLOAD,
            // and the next queued item starts.
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(DownLoadMsg.BTN_TASK_PAUSE.ToString(), (msg) =>
            {
                ProjectData p = (ProjectData) msg.Data;

                CheckNextToDownload();
            });
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), (msg) =>
            {
               
                // The queue advances before TASK_INFO_MODIFY is sent, so listeners refreshing on
                // that message already see the next item's DOWNLOAD status.
                ProjectData p = (ProjectData) msg.Data;
                CheckNextToDownload();
                //所有数据状态改变，通知其他ui做数据刷新
                Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), p);
             
            });
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(DownLoadMsg.DOWNLOAD_FAIL.ToString(), (msg) =>
            {
              
                ProjectData p = (ProjectData) msg.Data;
             
                // A failed item is no longer DOWNLOAD, so CheckNextToDownload frees the slot and
                // moves on to the next queued entry.
                CheckNextToDownload();
                //所有数据状态改变，通知其他ui做数据刷新
                Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), p);
            });

            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(DownLoadMsg.BTN_AFFIRM_DELETE.ToString(), OnDelete);

            //气泡提示
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), _onTipsShow);
            // Success and failure pins share one handler with trigger pins. _onTipsShow uses the
            // message type to suppress some success pins.
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), _onTipsShow);
            Utils.OnReceive(DownLoadMsg.DOWNLOAD_FAIL.ToString(), _onTipsShow);

            
            //vr封盘
            Utils.OnReceive(Baidu.Meta.MCK.Friend.LogicMsg.STARTTRANSNPC.ToString(), _onStartTransNpc);
        }

        /// <summary>
        /// Remains set until ResetData runs on the next panel open.
        /// </summary>
        private void _onStartTransNpc(IMessage rMessage)
        {
            IsProtect = true;
        }

        //气泡提示
        private void _onTipsShow(IMessage rMessage)
        {
            // A success pin is skipped while any project is still DOWNLOAD or WAIT. In a chain of
            // queued downloads, this shows a success pin only once nothing remains queued.
            if (rMessage.Type == DownLoadMsg.DOWNLOAD_SUCCESS.ToString() && _isNextWaiting())
            {
                return;
            }
        
            var data = (ProjectData)rMessage.Data;
        
            // A new pin prefab is created for each message. data is captured before the async
            // load, so the pin shows the project from this message.
            Utils.InstantiateAsync(_topPinPath, (AsyncOperationHandle<GameObject> obj) =>
            {
                var g = obj.Result;
                g.GetComponent<DownloadTopPin>().RefreshUI(data);

                // On VR the pin goes to the bracelet message list; on other platforms it opens as
                // a normal UI.
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    UIManager.Instance.braceletUI.AddMessage(g);
                }
                else
                {
                    UIManager.Instance.Open(g);
                }
            
            });
        }


        private void CheckNavi(bool isEnd)
        {
        }


        /// <summary>
        /// Asks SpaceManager whether the project behind spaceId needs updating. Items that are
        /// queued, running or paused are left alone, and so is a SUCCESS project that is current.
        /// Any other item that needs an update gets a download prompt.
        /// </summary>
        public void CheckDownload(string name, long spaceId)
        {
            SpaceManager.CheckUpdate(spaceId, delegate(long projectId, bool needUpdate, long updateSize, long totalSize)
            {
                // A projectId of 0 means the space could not be matched to a project, so it is
                // only logged.
                if (projectId == 0)
                {
                    LoggerUtils.LogError($"@ZoneDownload_UIManager _onCheckDownload Error，副本配置不正确{projectId}未能查询:");
                }
                else
                {
                    // GetProjectStatus returns DEFAULT for a project not in projs, so a space
                    // never downloaded takes the default branch.
                    DownLoadStatus proState = GetProjectStatus(projectId);
                    
                    switch (proState)
                    {
                        case DownLoadStatus.PAUSE:
                        case DownLoadStatus.DOWNLOAD:
                        case DownLoadStatus.WAIT:
                            return;
                        case DownLoadStatus.SUCCESS:
                            if (!needUpdate)
                            {
                                return;
                            }
                            break;
                        case DownLoadStatus.DEFAULT:
                        case DownLoadStatus.FAIL:
                        default:
                            break;
                    }

                    // When needUpdate is false, nothing happens for any status. Example: a FAIL
                    // project that needs no update gets no prompt.
                    if (needUpdate)
                    {
                        if (DllMain.curPlatform == PlatformPath.VR)
                        {
                            Utils.SpaceDownload(projectId, updateSize, totalSize);
                        }
                        else
                        {
                            // This temporary ProjectData is not added to projs. It carries only
                            // the id, name, size and the ASK status for the prompt.
                            ProjectData projectData = new ProjectData();
                            projectData.projectId = projectId;
                            projectData.name = name;
                            projectData.totalSize = totalSize;
                            projectData.status = DownLoadStatus.ASK;
                            Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), projectData);
                        }
                    }
                    else
                    {
                      
                    }
                }
            });
        }

           /// <summary>
           /// The message carries a DownloadItem, not a ProjectData; its info field is the project
           /// to delete.
           /// </summary>
           private void OnDelete(IMessage rMessage)
        {
            var item = (DownloadItem)rMessage.Data;
            if (item == null)
            {
                return;
            }

            _downloadPanel?.Remove(item.info);
            // projs.Count is read after the panel's Remove call, and the same count decides
            // whether the slot is cleared.
            _downloadPanel.ToggleNothing(projs.Count == 0);
            if (projs.Count == 0)
            {
                _curDownloading = null;
            }

            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), item.info);
            
            item.info.isNew = false;
            
            // The next queued item starts only when the deleted project held the active slot.
            // Deleting a WAIT or paused item leaves the running task alone.
            if (_curDownloading != null && item.info.projectId == _curDownloading.projectId)
            {
               
                _curDownloading = null;
                CheckNextToDownload();
            }
            
           
            // The final status DEFAULT matches what GetProjectStatus returns for an unknown
            // project.
            SaveLocalProjectStatus(item.info, DownLoadStatus.DEFAULT);
            
        }
        
        
        /// <summary>
        /// The list is sorted in place and returned. SUCCESS entries go last, newest successTime
        /// first; all other entries go in ascending time, the first-start stamp. Example: D PAUSE
        /// time 3, A WAIT time 5, B SUCCESS successTime 9 and C SUCCESS successTime 12 sort to D,
        /// A, C, B.
        /// </summary>
        protected List<ProjectData> SortList(List<ProjectData> list)
        {
            list.Sort((x, y) =>
            {
                if (x.status.CompareTo(y.status) != 0)
                    if (x.status == DownLoadStatus.SUCCESS)
                        return 1;
                    else if (y.status == DownLoadStatus.SUCCESS)
                        return -1;
                    else
                        return x.time.CompareTo(y.time);
                    
                else if (x.status == DownLoadStatus.SUCCESS && y.status == DownLoadStatus.SUCCESS)
                    return y.successTime.CompareTo(x.successTime);
                else if (x.status == DownLoadStatus.WAIT && y.status == DownLoadStatus.WAIT)
                    return x.time.CompareTo(y.time);
                else
                    return x.time.CompareTo(y.time);
            });
            return list;
        }

        /// <summary>
        /// IsProtect is cleared before the player check, so it resets even when the per-project
        /// delete flags are not.
        /// </summary>
        protected void ResetData()
        {
            IsProtect = false;
            if (Player.Instance.transform == null)
            {
                return;
            }

            for (int i = 0; i < projs.Count; i++)
            {
                projs[i].isDeleteClicked = false;
            }
        }

        /// <summary>
        /// Checks only the first non-SUCCESS entry with the id. It returns false if that entry was
        /// triggered less than 100,000,000 ticks ago, which is 10 seconds at 100 ns per tick.
        /// Otherwise it re-stamps triggerTime and returns true. It also returns true when no entry
        /// matches, and item may be set even when the result is false.
        /// </summary>
        protected bool CheckDownloadedIn10Sec(long id, out ProjectData item)
        {
            int index = 0;
            item = null;

            for (var i = 0; i < projs.Count; i++)
            {
                if (id == projs[i].projectId && projs[i].status != DownLoadStatus.SUCCESS)
                {
                    item = projs[i];
                    if (DateTime.Now.Ticks - projs[i].triggerTime < 100000000)
                    {
                        return false;
                    }

                    projs[i].triggerTime = DateTime.Now.Ticks;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Example: the first call at time t stamps t and returns false, so the caller proceeds. A
        /// call 3 seconds later returns true without re-stamping, so the 10-second window counts
        /// from the last accepted trigger.
        /// </summary>
        private bool _isTriggerIn10Sec(ProjectData item)
        {
            if (item == null)
            {
                return false;
            }

            if (DateTime.Now.Ticks - item.triggerTime < 100000000)
            {
                return true;
            }

            item.triggerTime = DateTime.Now.Ticks;

            return false;
        }

        /// <summary>
        /// Returns the index of the first entry with the id, or -1.
        /// </summary>
        private int _checkProjectExist(long projectId)
        {
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].projectId == projectId)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only the first entry with the id is checked. A project that is absent counts as not
        /// downloaded.
        /// </summary>
        public bool IsProjectDownloaded(long projectId)
        {
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].projectId == projectId)
                {
                    return projs[i].status == DownLoadStatus.SUCCESS;
                }
            }

            return false;
        }

        public DownLoadStatus GetProjectStatus(long projectId)
        {
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].projectId == projectId)
                {
                    return projs[i].status;
                }
            }

            return DownLoadStatus.DEFAULT;
        }

        public bool IsProjectExist(long projectId)
        {
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].projectId == projectId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a space id to its project through SpaceManager.spaceItems, then checks for that
        /// project in projs. An unmapped space id gives false.
        /// </summary>
        public bool IsSpaceExist(long spaceId)
        {
            if (SpaceManager.spaceItems.ContainsKey(spaceId))
            {
                ProjectData proj = SpaceManager.spaceItems[spaceId];
                return IsProjectExist(proj.projectId);
            }

            return false;
        }

        /// <summary>
        /// For a project already in the list: DOWNLOAD or WAIT re-announces it, at most once per 10
        /// seconds; PAUSE, FAIL and SUCCESS go through TogglePauseDownload. DEFAULT, ASK and other
        /// statuses do nothing. An unknown id is first added locally. isPause true means mark it
        /// paused instead of starting it.
        /// </summary>
        public void Download(long projectId, bool isPause = false)
        {
            var index = _checkProjectExist(projectId);
            if (index != -1)
            {
                var info = projs[index];

                switch (info.status)
                {
                    case DownLoadStatus.DOWNLOAD:
                    case DownLoadStatus.WAIT:
                        if (!_isTriggerIn10Sec(info))
                        {
                            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), info);
                            //剔除暂停与idle实现点击上cell移动效果
                            Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), info);
                        }

                        break;
                    case DownLoadStatus.PAUSE:
                    case DownLoadStatus.FAIL:
                    case DownLoadStatus.SUCCESS:
                        TogglePauseDownload(info, isPause);
                        break;
                }
            }
            else
            {
                AddLocalAndDownload(projectId, isPause);
            }
        }

        /// <summary>
        /// The add is asynchronous, so existence is checked again in the callback before appending.
        /// A nonzero errorCode does nothing.
        /// </summary>
        private void AddLocalAndDownload(long projectId, bool isPause = false)
        {
            SpaceManager.AddLocalProject(projectId, delegate(int errorCode, ProjectData data)
            {
                if (errorCode == 0)
                {
                    int index = _checkProjectExist(projectId);
                    if (index == -1)
                    {
                        projs.Add(data);
                        Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), data);
                        TogglePauseDownload(data, isPause);
                    }
                    else
                    {
                        LoggerUtils.LogError(
                            $"@ZoneDownload_UIManager _addAndDownload error, {projectId} already exist!!");
                    }
                }
            });
        }

        /// <summary>
        /// true only sets and saves PAUSE; it does not call StopDownloadTask. false hands the
        /// project to Download, which may start it or mark it WAIT. Either way DOWNLOAD_TRIGGER
        /// follows.
        /// </summary>
        public void TogglePauseDownload(ProjectData data, bool pauseOrDownload)
        {
            if (data == null)
            {
               
                return;
            }

            if (pauseOrDownload)
            {
                data.status = DownLoadStatus.PAUSE;
                SpaceManager.SaveLocalProjectData(data);
            }
            else
            {
                Download(data);
            }
            
            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), data);
        }


        /// <summary>
        /// Clears isNew only on the first entry with the id. It refreshes the panel without
        /// re-sorting and sends TASK_INFO_MODIFY with no data.
        /// </summary>
        public void ClearNew(long projectId)
        {
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].projectId == projectId)
                {
                    projs[i].isNew = false;
                    SpaceManager.SaveLocalProjectData(projs[i]);
                     DownLoadPanel?.RefreshUI_NoSort();
                    Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString());
                    return;
                }
            }
        }
        
        
        /// <summary>
        /// 理应不会遇到下载stall情况，兜底七秒没进度则放弃下载（容错）
        /// </summary>
        private static int MaxWaitProgressTime => 7;

        /// <summary>
        /// There are three cases. If the slot is empty, the project takes it and a task plus a
        /// watchdog start. If the same project is already active, only the slot reference is
        /// replaced and no new task starts. If another project is active, this one becomes WAIT and
        /// waits for CheckNextToDownload.
        /// </summary>
        public void Download(ProjectData info)
        {
            if (_curDownloading == null)
            {
                //没有下载项目
                _curDownloading = info;
                var index = projs.IndexOf(info);
                if (index != -1)
                {
                    index = projs.IndexOf(info);
                    if (index != -1)
                    {
                        info.status = DownLoadStatus.DOWNLOAD;
                        // time is the queue order key in SortList. It is set only while still at
                        // its unset value near zero, so a restarted project keeps its original
                        // place.
                        if (info.time < 0.001)
                        {
                            info.time = DateTime.Now.Ticks;
                        }

                        info.triggerTime = DateTime.Now.Ticks;

                        Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), info);
                        //更新开始下载的状态
                        SpaceManager.SaveLocalProjectData(info);
                        DownLoadPanel?.RefreshUI_NoSort();

                    }

                    // Progress codes 0 and 3 are handled as success, 4 as failure, and any other
                    // code only as a progress tick. The callback updates the captured info, not
                    // its data parameter.
                    Action<int, ProjectData> _onProgress = delegate(int type, ProjectData data)
                    {
                        //下载成功
                        if (type == 0 || type == 3)
                        {
                            info.successTime = DateTime.Now.Ticks;
                            info.status = DownLoadStatus.SUCCESS;
                            info.isNew = true;
                            SpaceManager.SaveLocalProjectData(info);
                            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), info);
                            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.DOWNLOAD_SUCCESS_ID.ToString(), info.projectId, 0.1f);//初始化副本
                        }
                        //下载失败
                        else if (type == 4)
                        {
                            SaveLocalProjectStatus(info, DownLoadStatus.FAIL);
                            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.DOWNLOAD_FAIL.ToString(), info);
                        }

                        // Runs for every code, including success and failure, but only when more
                        // than 0.1 seconds have passed since the last tick from any task.
                        if (Time.time - LastTime > 0.1f)
                        {
                            LastTime = Time.time;
                            Utils.Send(DownLoadMsg.ZONE_DOWNLOADING.ToString(), info);
                        }
                    };
                    
                    SpaceManager.StartDownloadTask(info.projectId, _onProgress);
                    // Any earlier watchdog is stopped first so only one runs. Its retry path
                    // re-enters through Download(long).
                    Utils.TryStopZionCoroutine(ref _checkDownloadError);
                    _checkDownloadError = CheckDownloadError(info, _info => Download(_info.projectId));
                    Singleton2<Baidu.VR.Zion.Internal.ILRuntimeAddition.CoroutineZion>.Instance.StartCoroutine(_checkDownloadError);
                    return;
                }

                LoggerUtils.LogError($"@ZoneDownload_UIManager,Download Error, {info} not exist!");
            }
            else if (_curDownloading.projectId == info.projectId)
            {
                //相等情况

                _curDownloading = info;
            }
            else
            {
                    // The slot is held by another project, so this one is only saved as WAIT.
                    // CheckNextToDownload starts it once the slot frees.
                    SaveLocalProjectStatus(info, DownLoadStatus.WAIT);
                    
                    Utils.Send(DownLoadMsg.DOWNLOAD_WAIT.ToString(), info);
                    
                    Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.TASK_INFO_MODIFY.ToString(), info);
                    
                    _downloadPanel?.RefreshUI_NoSort();
            }
        }

        /// <summary>
        /// 兜底，stall断点处理
        /// </summary>
        private IEnumerator _checkDownloadError;

        /// <summary>
        /// Waits one frame, then checks once per frame. It ends when the status leaves DOWNLOAD.
        /// Growth of curSize or a downloadBusy flag resets the timer. Example: curSize stuck from
        /// Time.time 10.0 causes the failure on the first frame after 17.0.
        /// </summary>
        private IEnumerator CheckDownloadError(ProjectData info, Action<ProjectData> onRetry)
        {
            yield return null;
            long preSize = info.curSize;
            float preTime = Time.time;
            bool dealError = false;
            while (true)
            {
                if (info.status != DownLoadStatus.DOWNLOAD)
                {
                    break;
                }
                else
                {
                    float time = Time.time;
                    if (info.curSize > preSize || info.downloadBusy)
                    {
                        preSize = info.curSize;
                        preTime = time;
                    }
                    else if (time - preTime > MaxWaitProgressTime)
                    {
                        // Setting FAIL below ends the loop on the next frame anyway. dealError
                        // keeps a second dialog from opening within that same frame sequence.
                        if (!dealError) //防止后续没进度依旧不断弹窗
                        {
                            dealError = true;
                            SpaceManager.StopDownloadTask(info.projectId);

                            SaveLocalProjectStatus(info, DownLoadStatus.FAIL);
                            // DOWNLOAD_FAIL reaches the queue handler and the pin handler, so the
                            // next queued project starts while the dialog is still open.
                            Utils.Send(DownLoadMsg.DOWNLOAD_FAIL.ToString(), info);

                            //外层逻辑下载失败，这里还是交由入参的回调（弹窗操作）
                            Utils.ShowTwoChooseWindow("下载进度停滞",
                                "重新开始下载"+info.name+"吗？", "取消", () =>
                                {
                                }, "重试", () =>
                                {
                                    preSize = info.curSize;
                                    preTime = Time.time;
                                    dealError = false;

                                    // onRetry is Download(projectId), which for a FAIL project
                                    // goes through TogglePauseDownload and starts a new task and a
                                    // new watchdog, which the dialog leaves running.
                                    onRetry(info);
                                });
                        }
                    }
                    yield return null;
                }
            }

            Utils.TryStopZionCoroutine(ref _checkDownloadError);
        }

        /// <summary>
        /// Status is set in memory and persisted, but no message is sent; callers send their own.
        /// </summary>
        public void SaveLocalProjectStatus(ProjectData info, DownLoadStatus status)
        {
            info.status = status;
            SpaceManager.SaveLocalProjectData(info);
        }

        /// <summary>
        /// If the active project is no longer DOWNLOAD, the slot is freed. The first DOWNLOAD or
        /// WAIT entry in current list order then takes it. Example: after A succeeds in [A, B WAIT,
        /// C WAIT], B starts and C keeps waiting.
        /// </summary>
        private void CheckNextToDownload(bool isTrigger = true)
        {
            if (_curDownloading != null && _curDownloading.status != DownLoadStatus.DOWNLOAD)
            {
                _curDownloading = null;
            }

            if (_curDownloading != null)
            {
            }
            else
            {
                for (var i = 0; i < projs.Count; i++)
                {
                    if (projs[i].status == DownLoadStatus.DOWNLOAD || projs[i].status == DownLoadStatus.WAIT)
                    {
                        Download(projs[i]);
                        if (isTrigger)
                        {
                            Baidu.Meta.MCK.MetaCore.Utils.Send(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), projs[i]);
                        }
                        
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// True when any project is DOWNLOAD or WAIT, which is the same test as IsDownloading.
        /// </summary>
        private bool _isNextWaiting(bool isTrigger = true)
        {
            for (var i = 0; i < projs.Count; i++)
            {
                if (projs[i].status == DownLoadStatus.DOWNLOAD)
                {
                    return true;
                }
                
                if (projs[i].status == DownLoadStatus.WAIT)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a project that is already complete as SUCCESS with curSize equal to totalSize, only
        /// when the id is absent. It does not set isNew and sends no TASK_INFO_MODIFY.
        /// </summary>
        public void CheckAddDownloadedProject(ProjectData data)
        {
           int index = _checkProjectExist(data.projectId);
            if (index == -1)
            {
                data.curSize = data.totalSize;
                data.successTime = DateTime.Now.Ticks;
                data.triggerTime = DateTime.Now.Ticks;
                data.status = DownLoadStatus.SUCCESS;
                
                projs.Add(data);
                SpaceManager.SaveLocalProjectData(data);

                _downloadPanel?.RefreshUI_NoSort();
            }
        }
    }


    //动态创建物体检测区域
    public class DynamicRect{
        /// <summary>
        /// Built from x, y, width and height. It is never changed after construction.
        /// </summary>
        private Rect mRect;//碰撞方框
        /// <summary>
        /// A caller-supplied tag. Here it appears only in ToString.
        /// </summary>
        public int Index = 0;
        public DynamicRect(float x,float y,float width,float height,int index){
            Index = index;
            mRect = new Rect(x,y,width,height);
        }

        /// <summary>
        /// Compares the two wrapped Rects with Unity's Rect.Overlaps. Index plays no part in the
        /// result.
        /// </summary>
        public bool Overlaps(DynamicRect otherRect)
        {
            return mRect.Overlaps(otherRect.mRect);
        }

        public bool Overlaps(Rect otherRect)
        {
            return mRect.Overlaps(otherRect);
        }

      

        /// <summary>
        /// Prints the index and the rect's position and size, for example index:2,x:0,y:0,w:10,h:5.
        /// </summary>
        public override string ToString()
        {
            return $"index:{Index},x:{mRect.x},y:{mRect.y},w:{mRect.width},h:{mRect.height}";
        }
    }

}
