/*
 * Shows the download state of one space as an icon that turns to face the player. The space id is
 * the first token of the first function's Param. SpaceManager.CheckUpdate turns it into a project
 * id, and that project's data is drawn. Download messages then redraw the icon while their project
 * id matches CurDownloadData. Setup is lazy, so RefreshUI and IniSpaceInfo can be called before
 * Awake.
 */
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using Baidu.VR.Zion.Internal;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using MsgUtils = Baidu.Meta.MCK.MetaCore.Utils;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 空间下载状态，目前为NPC服务，修改时注意更改
    /// </summary>
    public class SpaceDownloadStatus : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        private GameObject _fail;
        private GameObject _pause;
        private Image _downloadImg;
        private Transform _player;
        /// <summary>
        /// Zero means the project is not yet known; IniSpaceInfo looks it up only while it stays
        /// zero.
        /// </summary>
        private long _projectId = 0;
        private long _spaceId = 0;
        /// <summary>
        /// _iniObj is called from Awake, Update and RefreshUI, and this flag makes only the first
        /// call do the setup and message registration.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Both message handlers do nothing until RefreshUI has set this, and they act only when
        /// the message's projectId matches it.
        /// </summary>
        public ProjectData CurDownloadData;
        public List<ClientFunction> FunctionList;

        public override void Awake()
        {
            _iniObj();
        }

        private void _iniObj()
        {
            if (!_initialized)
            {
                // Indices 0, 1 and 2 give the progress image, the pause icon and the fail icon
                // that RefreshUI switches on and off.
                _downloadImg = Utils.Get(0, this).GetComponent<Image>();
                _pause = Utils.Get(1, this);
                _fail = Utils.Get(2, this);
                _player = Singleton2<Player>.Instance.trackingOriginTransform;
                MsgRegisger();
                _initialized = true;
            }
        }

        public override void Update()
        {
            _iniObj();
            //if obj close player, obj rotate to player
            if ((_player.position - transform.position).sqrMagnitude < 20 * 20)
            {
                //图标永远对着玩家
                Vector3 target = new Vector3(_player.transform.position.x, transform.position.y, _player.transform.position.z);
                transform.LookAt(target);
            }
        }

        public override void OnDestroy()
        {
            // Removes the same six handlers MsgRegisger added, so messages no longer reach this
            // object once it is destroyed.
            MsgUnRegisger();
        }

        protected void MsgUnRegisger()
        {
            MsgUtils.BeRemoved(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), _onRefresh);
            MsgUtils.BeRemoved(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), _onRefresh);
            MsgUtils.BeRemoved(DownLoadMsg.DOWNLOAD_FAIL.ToString(), _onRefresh);
            MsgUtils.BeRemoved(DownLoadMsg.BTN_TASK_PAUSE.ToString(), _onRefresh);
            MsgUtils.BeRemoved(DownLoadMsg.BTN_AFFIRM_DELETE.ToString(), _onDelete);
            MsgUtils.BeRemoved(DownLoadMsg.ZONE_DOWNLOADING.ToString(), _onRefresh);
        }

        protected void MsgRegisger()
        {
            MsgUtils.OnReceive(DownLoadMsg.DOWNLOAD_TRIGGER.ToString(), _onRefresh);
            MsgUtils.OnReceive(DownLoadMsg.DOWNLOAD_SUCCESS.ToString(), _onRefresh);
            MsgUtils.OnReceive(DownLoadMsg.DOWNLOAD_FAIL.ToString(), _onRefresh);
            MsgUtils.OnReceive(DownLoadMsg.BTN_TASK_PAUSE.ToString(), _onRefresh);
            // Only the delete confirmation goes to _onDelete; every other message redraws through
            // _onRefresh.
            MsgUtils.OnReceive(DownLoadMsg.BTN_AFFIRM_DELETE.ToString(), _onDelete);
            MsgUtils.OnReceive(DownLoadMsg.ZONE_DOWNLOADING.ToString(), _onRefresh);
        }

        private void _onDelete(IMessage rMessage)
        {
            DownloadItem item = ((DownloadItem)rMessage.Data);
            if (item == null || CurDownloadData == null)
            {
                return;
            }
            if (item.info.projectId == CurDownloadData.projectId)
            {
                // Zeroing both sizes gives a fill of zero. Close then hides the icon, whatever
                // state RefreshUI just drew.
                CurDownloadData.curSize = 0;
                CurDownloadData.totalSize = 0;
                IniSpaceInfo(FunctionList);
                RefreshUI(item.info);
                Close();
            }
        }

        private void _onRefresh(IMessage rMessage)
        {
            ProjectData data = ((ProjectData)rMessage.Data);
            if (data == null || CurDownloadData == null)
            {
                return;
            }
            if (data.projectId == CurDownloadData.projectId)
            {
                IniSpaceInfo(FunctionList);
                RefreshUI(data);
            }
        }

        public void RefreshUI(ProjectData data)
        {
            _iniObj();
            if (data == null)
            {
                return;
            }
            CurDownloadData = data;
            // A total of zero would divide by zero, so the fill is cleared instead. For example,
            // 30 of 120 gives a fill of 0.25.
            if (CurDownloadData.totalSize == 0)
            {
                _downloadImg.fillAmount = 0;
            }
            else
            {
                double r = (double)CurDownloadData.curSize / CurDownloadData.totalSize;
                _downloadImg.fillAmount = (float)r;
            }
            // The progress image shows for ACTIVE or DOWNLOAD, the pause icon for WAIT and the
            // fail icon for FAIL.
            _downloadImg.SetActive(CurDownloadData.status == DownLoadStatus.ACTIVE || CurDownloadData.status == DownLoadStatus.DOWNLOAD);
            _pause.SetActive(CurDownloadData.status == DownLoadStatus.WAIT);
            _fail.SetActive(CurDownloadData.status == DownLoadStatus.FAIL);
            // ACTIVE is drawn grey and every other state orange.
            _downloadImg.color = CurDownloadData.status != DownLoadStatus.ACTIVE ? new Color(254 / 255f, 171 / 255f, 46 / 255f) : new Color(160 / 255f, 167 / 255f, 174 / 255f);
            // The whole icon is hidden for SUCCESS, ASK and DEFAULT, and shown for any other
            // state.
            gameObject.SetActive(CurDownloadData.status != DownLoadStatus.SUCCESS && CurDownloadData.status != DownLoadStatus.ASK && CurDownloadData.status != DownLoadStatus.DEFAULT);
        }

        public void IniSpaceInfo(List<ClientFunction> functionList)
        {
            if (functionList == null)
            {
                LoggerUtils.LogError("@SpaceDownloadStatus IniSpaceInfo error, functionList == null");
                return;
            }

            this.FunctionList = functionList;
            // If the callback returns project id 0, _projectId stays 0, so the next call tries the
            // lookup again.
            if (_projectId == 0)
            {
                try
                {
                    if (functionList.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(functionList[0].Param))
                        {
                            // The first space-separated token is taken as the space id; for
                            // example, "1024 x" gives 1024. If parsing fails, the error is logged
                            // and _spaceId keeps its old value.
                            var msgs = functionList[0].Param.Split(' ');
                            if (msgs.Length > 0)
                            {
                                _spaceId = long.Parse(msgs[0]);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    LoggerUtils.LogError("TransNpc::_getProjId long parse error:" + e.ToString());
                }
                if (_spaceId == 0)
                {
                    return;
                }
                // The callback stores the project id and draws the project only if
                // SpaceManager.projItems has an entry for it; otherwise it logs the missing id.
                SpaceManager.CheckUpdate(_spaceId, (projectId, needUpdate, updateSize, totalSize) =>
                  {
                      _projectId = projectId;
                      if (_projectId == 0)
                      {
                          return;
                      }
                      if (SpaceManager.projItems.ContainsKey(_projectId))
                      {
                          RefreshUI(SpaceManager.projItems[_projectId]);
                      }
                      else
                      {
                          LoggerUtils.Log(string.Format("TransNpc::IniSpaceStatus CheckUpdate obj:{0},projectid: {1} not exist!", gameObject.name, _projectId));
                      }
                  });
            }
        }


        public void Close()
        {
            // Only the object is hidden; the message handlers stay registered, so a later message
            // can show it again through RefreshUI.
            gameObject.SetActive(false);
        }
    }
}
