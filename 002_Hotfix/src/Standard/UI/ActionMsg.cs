using System;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// Action UI 事件枚举
    /// </summary>
    public enum ActionMsg
    {
        ACTION_FIREWORK, // 释放烟花
        ACTION_LOVE, // 释放爱心
        ACTION_THUMPUP, // 点赞
    }
}
