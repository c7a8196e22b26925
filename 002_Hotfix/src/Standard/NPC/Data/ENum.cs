namespace Hotfix.Standard.NPC.Data
{
    /// <summary>
    /// AI交互状态机
    /// </summary>
    public enum AITalkState
    {
        None,//无状态
        Idle,//挂机状态
        Waiting,//等待问话状态
        Listening,//录音中状态
        ListeningEndWaitingAnswer,//录音结束等待回答中状态
        Answering,//播报状态
        Exit,//退出状态，退出后变成挂机状态
    }

    /// <summary>
    /// 采集NPC生命周期状态机
    /// </summary>
    public enum CollectLifeState
    {
        /// <summary>
        /// Declaration order sets the values, so Idle is zero and the default.
        /// </summary>
        Idle,//挂机状态
        Using,//使用中状态
        End,//使用结束待刷新状态
        Died//刷界面状态。出此状态后npc变成死亡状态
    }
}
