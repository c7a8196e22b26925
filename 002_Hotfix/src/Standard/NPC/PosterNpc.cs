/*
 * Drives a poster's like counter through HTTP requests and mirrors the results into the XRnpc
 * singleton under this poster's network id. Awake registers like and cancel handlers with XRnpc
 * and subscribes to variable-pool updates. A pool update can supply the poster URL, which is
 * forwarded to XRnpc. It can also supply a vote id, which rebuilds the shared JSON request body
 * and fetches the current count. Vote and CancelVote post that body, adjust the locally held count
 * by one on success, fire the matching callback, and always report the outcome to XRnpc. Both
 * requests use whatever body the most recent vote id produced.
 */
using Baidu.Meta.MCK;
using Newtonsoft.Json;
using System;
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using Baidu.APPFramework.Utility;
using Baidu.VR.LitJson;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.Meta.MCK.RestApi.Protocol;
using Unsafe.Standard;
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    public class PosterNpc : XRBehaviour
    {
        /// <summary>
        /// Id of this poster's network object, set in Awake.
        /// </summary>
        private int npcId;
        /// <summary>
        /// Seeded by GetVoteNum and then moved by ±1 on each successful vote or cancel; it is not
        /// refetched after a vote.
        /// </summary>
        private int initialLikeNum;
        private NetworkObject _obj;
        private TeleportEventListener teleportEventListenerLike;
        private TeleportEventListener teleportEventListenerCancelLike;

        private string PosterUrl;
        private string body;
        /// <summary>
        /// Shared by the POST body and the GET query, so both target the same vote item.
        /// </summary>
        private int autoId;

       
        /// <summary>
        /// Called from inside the HTTP response callback, after XRnpc has been updated.
        /// </summary>
        public Action onVoteSuccess;
        public Action onCancelVoteSuccess;
        public Action onVoteFailed;
        public Action onCancelFailed;

        public override void Awake()
        {
            _obj = BaseMono.ExtralDatas[0].parama.GetComponent<NetworkObject>();
            npcId = (int)_obj.Id;

            // Kept under this poster's id, so only a like message for this poster calls Vote on it.
            XRnpc.GetInstance().SetLikeMessage(npcId, id =>
            {
                Vote();
            });

            // Registered under the same id as the like handler, so both handlers are scoped to
            // this poster.
            XRnpc.GetInstance().SetCancleLikeMessage(npcId, id =>
            {
                CancelVote();
            });
            // Subscribed last, so npcId is already set when a pool update forwards the URL to
            // XRnpc.
            _obj.OnReceiveVarPool += OnReceiveVarPool;
        }

        private void _test()
        {
            autoId = 0;
            // 构建投票请求
            var responseData = new JsonData();
            responseData["auto_id"] = autoId;
            body = responseData.ToJson();
            GetVoteNum();
            Vote();
            CancelVote();
        }

        void OnReceiveVarPool(VarPool varPool, ulong timeStamp)
        {
            if (varPool.AllVars.TryGetValue("usr.url.develop_haibao_url", out VarObj varObjUrl))
            {
                if (varObjUrl != null && varObjUrl.Var is string)
                {
                    PosterUrl = (string)varObjUrl.Var;
                    XRnpc.GetInstance().SetUrl(npcId, PosterUrl);
                }
            }


            if (varPool.AllVars.TryGetValue("usr.url.develop_vote_id", out VarObj varObjVoteId))
            {
                if (varObjVoteId != null && varObjVoteId.Var is long)
                {
                    // The pool holds the id as a long, and it is narrowed to int here. A vote id
                    // of 42 yields the body {"auto_id":42} and the query ?auto_id=42.
                    autoId = (int)(long)varObjVoteId.Var;
                    // 构建投票请求
                    var responseData = new JsonData();
                    responseData["auto_id"] = autoId;
                    body = responseData.ToJson();
                    GetVoteNum();
                }
            }
        }

        public void Vote()
        {
            HTTP vote = new HTTP
            {
                url = HotfixHttpProtocol.VOTE,
                method = "POST",
                param = body,
                response = (errorCode, message) =>
                {
                    // Counts as voted only when the transport error code and the server's response
                    // code are both 0.
                    bool isVoted = false;

                    if (errorCode == 0)
                    {
                        var rsp = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                        if (rsp.code == 0)
                        {
                            isVoted = true;
                        }
                    }

                    if (isVoted)
                    {
                        // The count is adjusted locally instead of refetched, so a count of 10
                        // becomes 11.
                        initialLikeNum += 1;
                        XRnpc.GetInstance().SetLikeNumber(npcId, initialLikeNum);
                        // Set true after a like and false after a cancel, matching the voted flag
                        // that GetVoteNum reports.
                        XRnpc.GetInstance().SetCanLike(npcId, true);
                        onVoteSuccess?.Invoke();
                    }
                    else
                    {
                        onVoteFailed?.Invoke();
                    }
                    // Sent on both success and failure, so XRnpc always learns the outcome of the
                    // like attempt.
                    XRnpc.GetInstance().SetGiveALikeResult(npcId, isVoted);
                    
                }
            };

            MessageDispatcher.SendMessageData("NewHTTP", vote);
        }

        public void CancelVote()
        {
            HTTP vote = new HTTP
            {
                url = HotfixHttpProtocol.CANCLE_VOTE,
                method = "POST",
                param = body,
                response = (errorCode, message) =>
                {
                    bool isVoteCanceled = false;

                    if (errorCode == 0)
                    {
                        var rsp = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                        if (rsp.code == 0)
                        {
                            isVoteCanceled = true;
                        }
                    }

                    if (isVoteCanceled)
                    {
                        initialLikeNum -= 1;
                        XRnpc.GetInstance().SetLikeNumber(npcId, initialLikeNum);
                        XRnpc.GetInstance().SetCanLike(npcId, false);
                        onCancelVoteSuccess?.Invoke();
                    }
                    else
                    {
                        onCancelFailed?.Invoke();
                    }
                    // Reuses the like-result channel, so XRnpc receives cancel outcomes through
                    // the same call.
                    XRnpc.GetInstance().SetGiveALikeResult(npcId, isVoteCanceled);
                }
            };
            MessageDispatcher.SendMessageData("NewHTTP", vote);
        }

        
        public void GetVoteNum()
        {
            // Unlike Vote and CancelVote, this sends the id in the URL query and sends no body.
            string getVoteNumUrl = $"{HotfixHttpProtocol.GET_NUM_VOTES}?auto_id={autoId.ToString()}";
            HTTP getVotenum = new HTTP
            {
                url = getVoteNumUrl,
                method = "GET",
                response = (errorCode, message) =>
                {
                    if (errorCode == 0)
                    {
                        // 投票数据获取成功
                        VoteNumResponse rsp = JsonConvert.DeserializeObject<VoteNumResponse>(message);
                        // A non-zero server code is dropped without logging; only a success with
                        // missing data is logged.
                        if (rsp.code == 0)
                        {
                            if (rsp.data != null)
                            {
                                // 投票数量获取成功
                                initialLikeNum = (int)rsp.data.vote_num;
                                XRnpc.GetInstance().SetCanLike(npcId, rsp.data.voted);
                                XRnpc.GetInstance().SetLikeNumber(npcId, initialLikeNum);
                            }
                            else
                            {
                                LoggerUtils.LogError("投票数据获取失败: " + message);
                            }
                        }

                    }


                }
            };
             MessageDispatcher.SendMessageData("NewHTTP", getVotenum);
        }
    }
}
