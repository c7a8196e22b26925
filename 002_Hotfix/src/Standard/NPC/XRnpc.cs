/*
 * Lazily created shared access point to the NPC and bubble-dialogue config tables, and a relay for
 * NPC like and image-url traffic. Incoming values are written into single shared fields and then
 * announced through static events that carry only the NPC id, so listeners must read the field
 * during the event. Outgoing requests go through callbacks registered per id for likes and
 * cancels, and through one shared callback for the url.
 */
namespace Hotfix.Standard.NPC
{
    using Baidu.APPFramework.Utility;
    using Baidu.Meta.MCK.Config.Define;
    using Baidu.Meta.MCK.Config.Define.Npc;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class XRnpc
    {
        /// <summary>
        /// Created on the first GetInstance call, when the constructor reads both config tables.
        /// </summary>
        static XRnpc instance;
        NPCData npcData;
        BubbleDialogData bubbleData;
        /// <summary>
        /// This field and the next three are shared by all NPC ids and hold only the last value set
        /// by their setter.
        /// </summary>
        public int intLikeNumber;//点赞数
        public bool canLike;//能否点赞
        public String strUrlImagel;//url
        public bool likeSuccess;//点赞是否成功标志位
        Dictionary<int, System.Action<int>> sendLike = new Dictionary<int, System.Action<int>>();//发送消息，给服务器获取点赞数量
        Dictionary<int, System.Action<int>> sendCancelLike = new Dictionary<int, System.Action<int>>();//取消点赞发送消息
        /// <summary>
        /// Only one url callback is kept, and each SetGetUrlMessage call replaces it.
        /// </summary>
        System.Action<int> getUrl;//获取url的消息发送

        public static XRnpc GetInstance()//单例库
        {
            if ( instance == null )
            {
                instance = new XRnpc();
            }
            return instance;
        }

        public static event GetUrl GetImageUrl;
        public static event GetUrl GetLikeNumber;
        public static event GetUrl GetCanLike;
        public static event GetUrl GiveALikeResult;

        public XRnpc() {
            //配置表
            npcData = Zion.Instance.MainConfig.GetConfig<NPCData>();
            bubbleData = Zion.Instance.MainConfig.GetConfig<BubbleDialogData>();
        }

        public NonPlayerData GetNpcData( int npcId ) {

            try
            {
                // Any exception from the lookup, such as a missing id, is logged and turned into
                // null.
                return npcData.NonPlayerDatas[ npcId ];
            }
            catch ( Exception )
            {
                LoggerUtils.LogError( "使用了表中没有的Id ：" + npcId );
                return null;
            }
        }
        public NpcBubble GetBubbleData( int id ) {

            try
            {
                return bubbleData.NpcBubbles[ id ];
            }
            catch ( Exception )
            {
                LoggerUtils.LogError( "使用了表中没有的Id ：" + id );
                return null;
            }
        }
        //获取点赞数报文
        public void SetLikeNumber( int id, int likeNumber ) {
            // The value is stored before the event fires so that handlers read the new count; with
            // no subscribers, the value is still stored.
            this.intLikeNumber = likeNumber;
            if ( GetLikeNumber != null ) {
                GetLikeNumber( id );
            }
        }

        public void SetCanLike( int id, bool canLike ) {
            this.canLike = canLike;
            if ( GetCanLike != null ) {
                GetCanLike( id );
            }
        }

        public void SetUrl( int id, string url ) {
            this.strUrlImagel = url;
            if ( GetImageUrl != null ) {
                GetImageUrl( id );
            }
        }
        //是否点赞成功报文
        public void SetGiveALikeResult( int id, bool success ) {
            this.likeSuccess = success;
            if ( GiveALikeResult != null ) {
                GiveALikeResult( id );
            }
        }

        /// <summary>
        /// The like and cancel setters keep one callback per NPC id; the Send methods call the one
        /// of the id they are given and do nothing for an id without one.
        /// </summary>
        public void SetLikeMessage( int id, System.Action<int> ac ) {
            // A second registration for the same id replaces the first.
            this.sendLike[ id ] = ac;
        }

        //发送给脚本自身点赞的消息
        public void SendLikeMessage( int id ) {
            if ( sendLike.TryGetValue( id, out var ac ) ) {
                ac( id );
            }
        }
        //发送取消点赞消息
        public void SendCancelLikeMessage( int id ) {
            if ( sendCancelLike.TryGetValue( id, out var ac ) ) {
                ac( id );
            }
        }
        //设置取消点赞消息
        public void SetCancleLikeMessage( int id, System.Action<int> ac ) {
            this.sendCancelLike[ id ] = ac;
        }
        //设置获取url消息
        public void SetGetUrlMessage( System.Action<int> ac ) {
            this.getUrl = ac;
        }

        //获取URL
        public void SendGetUrlMessage( int id ) {
            // Without a registered callback, the request is dropped.
            if ( getUrl != null ) {
                getUrl( id );
            }
        }
    }
}
