/*
 * Trigger enter is 0 and trigger exit is 1.
 */
namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 交互事件
    /// </summary>
    public enum InteractiveMsg
    {
        InteractiveMsg_OnTriggerEnter = 0,
        InteractiveMsg_OnTriggerExit
    }
}
