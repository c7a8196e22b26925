/*
 * Defines NPC kinds, dialog presentation types and NPC function events, plus a delegate that takes
 * an integer id.
 */
namespace Hotfix.Standard.NPC
{
    public enum NPCType
    {
        none = 0,
        Avatar = 1,
        ThirdAvatar = 2,
        TransNpc = 3,
        CollectNPC = 4,
    }

    public delegate void GetUrl(int id);
    public enum EnDialogType : int
    {
        None,
        CharacterAttributes,//人物对话泡泡
        AirBubbles,//空气泡泡
        LongText,//长文本对话
        Conversations,//对话
        ShowNPCInfo,//展示NPC的信息
        /// <summary>
        /// Max is 6, one past the last dialog type.
        /// </summary>
        Max,
    }

    public enum NpcFuncType : int
    {
        Enable,//激活
        Disable,//释放
        TriggerEnter,//触发进入
        TriggerExit,//触发离开
        Click,
    }
}
