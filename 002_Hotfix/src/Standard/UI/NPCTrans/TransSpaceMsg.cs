namespace Hotfix.Standard.UI.NPCTrans
{
    /// <summary>
    /// 传送空间的系列枚举的集合
    /// </summary>
    public enum TransSpaceMsg
    {
        TRANS_SPACE, // 传送空间的全部信息
        TRANS_ENTERCLICK, // 传送空间的进入正在点击
        TRANS_DISCLICK, // 传送空间的离开正在点击
        LOAD_STATE_CHANGE, // 传送空间的加载状状态改变
    }
}
