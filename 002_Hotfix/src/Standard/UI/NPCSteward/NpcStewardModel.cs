using JetBrains.Annotations;

namespace Hotfix.Standard.UI.NPCSteward
{
    
    /// <summary>
    /// 管家状态信息
    /// </summary>
    public class StewardStateInfo
    {
        /// <summary>
        /// 状态：normal/cd/explore
        /// </summary>
        public string state;
        /// <summary>
        /// 探索时的状态信息
        /// </summary>
        [CanBeNull]
        public ExploreInfo explore_info;
        /// <summary>
        /// 辅助抽奖后可以进行下一轮时间：时间戳（秒级）
        /// </summary>
        public long cd_finish;
    }

    /// <summary>
    /// 探索状态信息
    /// </summary>
    public class ExploreInfo
    {
        /// <summary>
        /// 当前事件ID
        /// </summary>
        public string event_id;
        /// <summary>
        /// act列表
        /// </summary>
        public System.Collections.Generic.List<ActionInfo> action;
        /// <summary>
        /// 当前探索事件位置ID，用于支持气泡框显示该位置
        /// </summary>
        public string location_id;
        /// <summary>
        /// 领取协助抽奖完成时间：时间戳（秒级）
        /// </summary>
        public long finish_time;
        
    }

    /// <summary>
    /// One step of an explore event. Its id is looked up in the NPCExplore config to find the
    /// description text.
    /// </summary>
    public class ActionInfo
    {
        public string id;
        /// <summary>
        /// 该act完成时间：时间戳（秒级）
        /// </summary>
        public long time;
    }

    /// <summary>
    /// 管家功能弹窗状态信息
    /// </summary>
    public class ActionStateInfo
    {
        public StewardState StewardState { get; set; }
        /// <summary>
        /// The id of the action currently shown; it is only read in the Explore state.
        /// </summary>
        public string Id { get; set; }
    }
}
