#region Using

using System;
using System.Collections.Generic;

#endregion

namespace Hotfix.Standard.NPC.Data
{
    /// <summary>
    /// One page of chat history; page fields describe the query, and talkingDatas holds the entries
    /// for cur_page.
    /// </summary>
    [Serializable]
    public class NPCTalkingHistoryData
    {
        /// <summary>
        ///     符合查询条件的总数量
        /// </summary>
        public int total_count;

        /// <summary>
        ///     符合查询条件的总页面数
        /// </summary>   
        public int page_count;

        /// <summary>
        ///     当前页面的页数
        /// </summary>
        public int cur_page;

        /// <summary>
        ///     单页面时间数量
        /// </summary>
        public int page_size;

        /// <summary>
        ///     对话数据列表
        /// </summary>
        public List<TalkingData> talkingDatas = new List<TalkingData>();
    }

    /// <summary>
    ///     对话数据
    /// </summary>
    [Serializable]
    public class TalkingData
    {
        /// <summary>
        ///     npc的静态ID
        /// </summary>
        public string npc_id;

        /// <summary>
        ///     用户发送的数据
        /// </summary>
        public string content;

        /// <summary>
        ///     npc的回复
        /// </summary>
        public string answer;

        /// <summary>
        ///     对话发生的时间，秒级时间戳
        /// </summary>
        public ulong created_time;

        /// <summary>
        ///     任务ID，这条对话发生在的任务
        /// </summary>
        public string task_id;

        /// <summary>
        ///     语料插图
        /// </summary>
        public string img_url;

        /// <summary>
        ///     npc的动态ID
        /// </summary>
        public int avatar_id;
    }
}
