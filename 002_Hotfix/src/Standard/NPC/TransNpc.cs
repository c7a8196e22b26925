/*
 * Trigger NPC that transfers the player to another space, first making sure the target space's
 * content is downloaded and, for StaticId 1042, that the user is on a whitelist. Entering parses
 * the target space id from the first function's Param and runs CheckSpaceDownloaded. That method
 * waits on the CheckConfig coroutine and then either transfers at once or starts a download, and
 * DownloadFinish transfers when that download ends. Transfer sends the interaction request, and
 * TransferCallback maps server error codes to tips and broadcasts whether the transfer started or
 * stopped.
 */
namespace Hotfix.Standard.NPC
{
    using Baidu.APPFramework.Native;
    using Baidu.APPFramework.Utility;
    using Baidu.Meta.MCK.Friend;
    using Baidu.Meta.MCK.MetaCore;
    using Baidu.Meta.MCK.NavMap;
    using Baidu.Meta.MCK.UI;
    using Baidu.Meta.MCK.World.Protocol.Defines;
    using com.ootii.Messages;
    using Hotfix.Standard.UI;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using Utils = Hotfix.Standard.Utils;

    public class TransNpc : TransBaseNpc
    {
        /// <summary>
        /// Project id reported by the latest update check. DownloadFinish transfers only when the
        /// finished download has this id.
        /// </summary>
        protected long projectID = 0;
        /// <summary>
        /// Latest value received from the var pool, copied into DllMain on entry.
        /// </summary>
        protected int trans_pop_agreement = 0;
        /// <summary>
        /// Passed to CheckWhitelist before the check runs, and searched by IsOnWhitelist for the
        /// user's number.
        /// </summary>
        protected List<long> whiteList = new List<long>();
        private GameObject _downloadQuadPrefab = null;
        /// <summary>
        /// Key is the download passed back to Download on resume, and Value is compared with free
        /// disk space in kilobytes. The default pair means there is nothing to resume.
        /// </summary>
        private KeyValuePair<long, long> downloadUnexpectedPause;// 网络中断而被动暂停的下载
        public override void Transfer() {
            if ( functionList != null && functionList.Count > 0 ) {
                // When the preset flag is set, the request becomes "#<TriggerType> <Name>
                // <flutterInitZoneId>" once, and both preset flags are cleared so that later
                // transfers send the plain request.
                if ( DllMain.flutterSetZoneId ) {
                    Baidu.Meta.MCK.MetaCore.Utils.Send( LogicMsg.transDoor.ToString(), 0f );//用于漫游状态计算等等
                    DllMain.flutterSetSpaceId = DllMain.flutterSetZoneId = false;
                    SendInteractionRequest( "#" + functionList[0].TriggerType + " " + functionList[0].Name + " " + DllMain.flutterInitZoneId.ToString(), TransferCallback );
                }
                else {
                    Baidu.Meta.MCK.MetaCore.Utils.Send( LogicMsg.transDoor.ToString(), 0f );//用于漫游状态计算等等
                    SendInteractionRequest( "#" + functionList[0].TriggerType + " " + functionList[0].Name, TransferCallback );
                }
            }
        }

        void TransferCallback( NetworkErrorCode networkErrorCode, string msg ) {
            switch ( networkErrorCode ) {
                // Success shows nothing here; the start message is sent below.
                case NetworkErrorCode.Success:
                    // 成功
                    break;
                // 会场未开场
                case NetworkErrorCode.RspError_30010044_Tag_InProgress:
                    Baidu.Meta.MCK.UI.Utils.ShowTips( "当前会场未到开放时间，请关注官方公布的会议时间" );
                    break;
                // 您没有本次活动的入场权限
                case NetworkErrorCode.RspError_30010101_SCPermissionNotInMeeting:
                    Baidu.Meta.MCK.UI.Utils.ShowTips( "您没有本次活动的入场权限" );
                    break;
                // 会议已满员，进入失败
                case NetworkErrorCode.PerformanceRspRoleMax:
                    Baidu.Meta.MCK.UI.Utils.ShowTips( "会议已满员，进入失败" );
                    break;
                // 您已被主持人移出会场
                case NetworkErrorCode.RspError_30010117_SCKickedByOperator:
                    Baidu.Meta.MCK.UI.Utils.ShowTips( "您已被主持人移出会场" );
                    break;
                // 无法进入，需要输入券码兑换道具
                case NetworkErrorCode.RspError_30010112_SCNeedToRedeemVoucherToExchangeProps:
                    Baidu.Meta.MCK.UI.Utils.ShowTips( "无法进入，需要输入券码兑换道具" );
                    break;
                case NetworkErrorCode.RspError_30010129_SCTransModelURLIsEmpty:
                    // The tip text for this code is looked up by the code's enum name.
                    Baidu.Meta.MCK.UI.Utils.ShowTips( Utils.GetText( NetworkErrorCode.RspError_30010129_SCTransModelURLIsEmpty.ToString() ) );
                    break;
                default:
                    // Unknown codes are only logged; OnStopTransNpc is sent once, after the switch.
                    LoggerUtils.LogError( $"TransferCallback 未知错误：{networkErrorCode}" );
                    break;
            }
            // Every outcome, unknown codes included, ends with exactly one of the two broadcasts.
            if ( networkErrorCode == NetworkErrorCode.Success ) {
                MessageDispatcher.SendMessage( MessageType.OnStartTransNpc.ToString() );//用于进场中圈计算等等
            }
            else {
                MessageDispatcher.SendMessage( MessageType.OnStopTransNpc.ToString() );//用于进场中圈计算等等
            }
        }

        IEnumerator CheckConfig( Action callback ) {
            // Only StaticId 1042 waits on the whitelist check. For other NPCs the callback runs at
            // once, inside StartCoroutine.
            if ( StaticId == 1042 ) {
                CheckWhitelist cwl = new CheckWhitelist( whiteList );
                yield return cwl;

            }
            callback.Invoke();
        }

        /// <summary>
        /// Where the platform allows the transfer, StaticId 1042 asks the whitelist on every call,
        /// apart from canTransfer; NPCs other than 1042 return canTransfer unchanged.
        /// </summary>
        protected virtual bool CheckWhiteListTransfer() {
            bool allowed = canTransfer;
            if ( allowed ) {
                if ( StaticId == 1042 ) {
                    allowed = IsOnWhitelist( whiteList );
                    if ( !allowed ) {
                        // The refusal window appears asynchronously, and the method returns false
                        // before it is shown.
                        InternalAddressable.InstantiateAsync( AssetsCenter.Instance.GetAssetsPath( "UI/ServiceRetaining.prefab" ), null, false, true ).Completed += ( obj ) => {
                            GameObject go = obj.Result;
                            CommonRemindWindow window = go.GetComponent<CommonRemindWindow>();
                            window.Init( "", $"您没有权限进入该开发者空间", RemindWindowType.WithoutCancelBtn, "", "确定", RemindWindowColor.Blue );
                            window.confirmBtn.onClick.AddListener( () => {
                                UIManager.Instance.Close( go );
                                Destroy( go );
                            } );
                            UIManager.Instance.Open( go );
                        };
                    }
                }
            }
            return allowed;
        }

        protected override void OnReceiveVarPool( VarPool varPool, ulong timeStamp ) {
            base.OnReceiveVarPool(varPool, timeStamp);
            VarObj varObi;
            // Only a long value is taken; a missing key or a value of another type keeps the
            // previous setting. The long is narrowed to int.
            if (varPool.AllVars.TryGetValue("trans_pop_agreement", out varObi) && varObi != null && (varObi.Var is long))
            {
                trans_pop_agreement = (int)(long)varObi.Var;
            }
        }

        protected override void OnReceiveClientFunction( List<ClientFunction> clientFunction ) {
            base.OnReceiveClientFunction(clientFunction);
            IniSpaceStatus( functionList );
        }

        void IniSpaceStatus( List<ClientFunction> functionList ) {
            // The quad is created only while the field is null, and the field is set in the
            // completion callback. The quad is parented to this NPC, raised 1.5 units in world
            // space, hidden, and given the function list captured at call time.
            if ( _downloadQuadPrefab == null ) {
                InternalAddressable.InstantiateAsync( "UI/ZoneDownload/DownloadQuad.prefab", null, false, true ).Completed += ( obj ) => {
                    _downloadQuadPrefab = obj.Result;
                    _downloadQuadPrefab.transform.SetParent( transform, false );
                    Vector3 oldPos = _downloadQuadPrefab.transform.position;
                    _downloadQuadPrefab.transform.position = new Vector3( oldPos.x, oldPos.y + 1.5f, oldPos.z );
                    _downloadQuadPrefab.gameObject.SetActive( false );
                    _downloadQuadPrefab.GetComponent<Hotfix.Standard.UI.SpaceDownloadStatus>()?.IniSpaceInfo( functionList );
                };
            }
        }

        protected override void OnEnterHandler() {
            // Reset on every entry, so a download that finishes from an earlier visit does not
            // trigger a transfer.
            playerEnter = false;
            if ( functionList != null && functionList.Count > 0 ) {
                // 如果小地图有设置id 跳转到指定的会场
                if ( TinyMapManager.Inst.getTinyMapState() == TinyMapManager.MapState.SetSpace ) {
                    // While the tiny map is in its SetSpace state, entry stops here.
                    return;
                }
                // 政务协议id
                DllMain.trans_pop_agreement = this.trans_pop_agreement;
                try {
                    // The first space-separated token of Param is the target space id; for
                    // example, Param "20001 x" gives 20001. An empty Param or a parse failure
                    // leaves TransSpaceId at its previous value.
                    if ( !string.IsNullOrEmpty( functionList[0].Param ) ) {
                        var param = functionList[0].Param.Split( ' ' );
                        if ( param.Length > 0 ) {
                            TransSpaceId = long.Parse( param[ 0 ] );
                        }
                    }
                }
                catch ( Exception e ) {
                    LoggerUtils.LogError( "TransNpc::OnTriggerEnter long parse error:" + e.ToString() );
                }
                CheckSpaceDownloaded( TransSpaceId );
            }
        }

        protected override void CheckSpaceDownloaded( long spaceId ) {
            // When the download manager reports it cannot go on, entry neither checks nor
            // transfers.
            if ( !Singleton<Hotfix.Standard.UI.ZoneDownload_UIManager>.Inst.CanGoOnDownLoad ) {
                return;
            }
            // The whitelist check runs inside the callback so that, for 1042, it sees the list
            // after CheckWhitelist has been awaited.
            StartCoroutine( CheckConfig( () => {
                if ( !CheckWhiteListTransfer() ) {
                    return;
                }
                //是spaceId转译的
                if ( functionList[ 0 ].Type == "trans" && spaceId != 0 ) {
                    // For a trans function with a non-zero space id, project id 0 transfers at
                    // once. An up-to-date project clears its new mark and transfers. A project
                    // that needs an update starts a download and waits for DownloadFinish.
                    Utils.ShowTips( "ZoneDownload_CheckBegin" );
                    SpaceManager.CheckUpdate( spaceId, ( projectId, needUpdate, updateSize, totalSize ) => {
                        LoggerUtils.Log( $"TransNpc::CheckUpdate projectId:{projectId} needUpdate:{needUpdate} updateSize:{updateSize} totalSize:{totalSize}" );
                        // Stored before branching so that DownloadFinish can match the finished
                        // project.
                        projectID = projectId;
                        // 找不到projectId: 不需要下载
                        if ( projectId == 0 ) {
                            Transfer();
                            return;
                        }
                        // 不需要更新
                        if ( !needUpdate ) {
                            Utils.ShowTips( "ZoneDownload_CheckEnd" );
                            Singleton<UI.ZoneDownload_UIManager>.Inst.ClearNew( projectId );
                            Transfer();
                            return;
                        }
                        // 需要更新
                        playerEnter = true;
                        // playerEnter is set just above so that DownloadFinish will transfer. The
                        // tip names the project when SpaceManager knows it.
                        if ( SpaceManager.projItems.ContainsKey( projectId ) ) {
                            var item = SpaceManager.projItems[ projectId ];
                            Utils.ShowTips( Utils.GetText( "ZoneDownload_DownloadingTip", item.name ) );
                        }
                        else {
                            Utils.ShowTips( Utils.GetText( "ZoneDownload_DownloadingTip", "" ) );
                        }
                        Utils.SpaceDownload( projectId, updateSize, totalSize );
                    } );
                }
                else {
                    // Other targets are still checked: if an update is pending, all downloads are
                    // stopped before transferring; otherwise the transfer is immediate.
                    SpaceManager.CheckUpdate( spaceId, ( projectId, needUpdate, updateSize, totalSize ) => {
                        if ( needUpdate ) {
                            Singleton<UI.ZoneDownload_UIManager>.Inst.StopAllDownload( () => {
                                Transfer();
                            } );
                        }
                        else {
                            Transfer();
                        }
                    } );
                }
            } ) );
        }

        /// <summary>
        /// Same flow as CheckSpaceDownloaded, but without the download-manager gate or the check
        /// tips. A target that is not a trans function with a space id transfers without any update
        /// check.
        /// </summary>
        protected void CheckSpaceDownloadedOld( long spaceId ) {
            StartCoroutine( CheckConfig( () => {
                if ( !CheckWhiteListTransfer() ) {
                    return;
                }
                //是spaceId转译的
                if ( functionList[ 0 ].Type == "trans" && spaceId != 0 ) {
                    SpaceManager.CheckUpdate( spaceId, ( projectId, needUpdate, updateSize, totalSize ) => {
                        LoggerUtils.Log( $"TransNpc::CheckUpdate projectId:{projectId} needUpdate:{needUpdate} updateSize:{updateSize} totalSize:{totalSize}" );
                        projectID = projectId;
                        // 找不到projectId: 不需要下载
                        if ( projectId == 0 ) {
                            Transfer();
                            return;
                        }
                        // 不需要更新
                        if ( !needUpdate ) {
                            Singleton<UI.ZoneDownload_UIManager>.Inst.ClearNew( projectId );
                            Transfer();
                            return;
                        }
                        // 需要更新
                        playerEnter = true;
                        if ( SpaceManager.projItems.ContainsKey( projectId ) ) {
                            var item = SpaceManager.projItems[ projectId ];
                            Utils.ShowTips( Utils.GetText( "ZoneDownload_DownloadingTip", item.name ) );
                        }
                        else {
                            Utils.ShowTips( Utils.GetText( "ZoneDownload_DownloadingTip", "" ) );
                        }
                        Utils.SpaceDownload( projectId, updateSize, totalSize );
                    } );
                }
                else {
                    Transfer();
                }
            } ) );
        }

        public override void OnApplicationFocus( bool focus ) {
            // A paused download resumes only on regaining focus, on a local-area connection, when
            // a pause was recorded, and when free space exceeds the recorded size. For example,
            // 2,097,152 from GetFreeDiskSpace gives 2048 KB, which resumes a pause recorded with
            // Value 1500.
            if ( !focus ) {
                return;
            }

            if ( Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork ) {
                return;
            }

            if ( default( KeyValuePair<long, long> ).Equals( downloadUnexpectedPause ) ) {
                return;
            }

            long sizeKb = DeviceInterface.Instance.GetFreeDiskSpace() / 1024;
            if ( sizeKb > downloadUnexpectedPause.Value ) {
                Singleton<Hotfix.Standard.UI.ZoneDownload_UIManager>.Inst.Download( downloadUnexpectedPause.Key, false );
            }
        }

        protected override void DownloadFinish( com.ootii.Messages.IMessage rMessage ) {
            var projId = (Int64)rMessage.Data;
            // Transfers only for the project this NPC checked, and only if the player's latest
            // entry started its download.
            if ( projectID == projId && playerEnter ) {
                Singleton<Hotfix.Standard.UI.ZoneDownload_UIManager>.Inst.ClearNew( projId );
                Transfer();
            }
        }

        bool IsOnWhitelist( List<long> list ) {
            // No current user, or no number from GetNAppealNO, counts as not whitelisted.
            if ( GlobalData.Instance.Me == null ) {
                LoggerUtils.LogError( "GlobalData.Instance.Me is null" );
                return false;
            }
            long ouid;
            if ( GlobalData.Instance.Me.GetNAppealNO( out ouid ) ){
                if ( list.Contains( ouid ) ) {
                    return true;
                }
                else {
                    return false;
                }
            }
            else {
                return false;
            }
        }
    }
}
