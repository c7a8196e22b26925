// Stand-in of the app's friend module (Baidu.Meta.MCK.Friend): the logic message names, friend request answers and the VR panels of a request and of its answer.
using UnityEngine;

namespace Baidu.Meta.MCK.Friend
{
    public enum LogicMsg
    {
        ON_START,
        Restart,
        NPCRESTART,
        STARTTRANSNPC,
        transDoor,
        LeaveSpace,
        LeaveWorld,
        OnLeaveUI,
        DestroyBalconyWindow,
    }

    /// <summary>The answer to a friend request.</summary>
    public class FriendApplyAnswer
    {
    }

    /// <summary>The VR panel showing a friend request.</summary>
    public class VRFriendRequestPanel : MonoBehaviour
    {
        public Baidu.Meta.MCK.MetaCore.Friend friend;
    }

    /// <summary>The VR panel showing the answer to a friend request.</summary>
    public class VRFriendApplyResultPanel : MonoBehaviour
    {
        public FriendApplyAnswer apply;
    }
}
