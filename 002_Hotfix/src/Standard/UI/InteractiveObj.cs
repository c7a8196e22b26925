/*
 * Identifies interactive scene objects by name.
 */
namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 交互物体的名称
    /// </summary>
    public enum InteractiveObj
    {
        InteractiveObj_Chair40,                 // 扫码发什么
        InteractiveObj_Chair40SwitchCamera,     // 扫码后摄像机拉近和拉远枚举
        InteractiveObj_HotEventsBoard,          // 热门活动主界面
        InteractiveObj_PopularRecommendationBoard,  // 流行推荐界面
        InteractiveObj_WallFrame,               // 照片墙交互物体名
        /// <summary>
        /// The explicit 5 matches the implicit position, so no value shifts.
        /// </summary>
        InteractiveObj_CabinetComponent = 5,    // nft柜子
        /// <summary>
        /// MaxNum is 6, the number of object names.
        /// </summary>
        InteractiveObj_MaxNum
    }
}
