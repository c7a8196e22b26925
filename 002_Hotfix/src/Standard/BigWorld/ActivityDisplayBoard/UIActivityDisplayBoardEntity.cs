/*
 * Defines the activity board categories and the plain data record for one board entry.
 */
namespace Hotfix.Standard.BigWorld.ActivityDisplayBoard
{
    using Baidu.APPFramework.Utility;
    using UnityEngine;

    /// <summary>
    /// None comes last, after the two categories, so its value is 2.
    /// </summary>
    public enum ActivityBoardType
    {
        HotEvents,              // 热门活动
        PopularRecommendation,  // 热门推荐
        None,
    }

    /// <summary>
    /// Because this is a struct, every assignment copies all the fields. type is a plain int rather
    /// than ActivityBoardType.
    /// </summary>
    public struct ActivityBoardItemData
    {
        public int activityId;
        public string activityName;
        public string activityDesc;
        public string associatedItem;
        public string positionName;
        public string associatedStatus;
        public long startTime;
        public long endTime;
        public Vector3 associatedPlace;
        public int associatedSpaceId;
        public int type;
        public string thumbnailUrl;
        public int orderNum;
        public long updatedTime;
        public long createdTime;
    }
}
