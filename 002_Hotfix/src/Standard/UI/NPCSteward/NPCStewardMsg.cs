/*
 * Holds string message keys for steward NPC events and commands, and the four steward states.
 */
namespace Hotfix.Standard.UI.NPCSteward
{
    public static class NPCStewardMsg
    {
        public const string NPCStewardStateChanged = "NPCStewardStateChanged";

        public const string TriggerNPCMsg = "TriggerNPCMsg";

        public const string ExploreToRewardStateMsg = "ExploreToRewardStateMsg";

        /// <summary>
        /// The key text is written "ShowCDStateMsg", so match on the string value and not on the
        /// constant name.
        /// </summary>
        public const string ShowCdStateMsg = "ShowCDStateMsg";

        public const string ShowExploreStateMsg = "ShowExploreStateMsg";

        public const string ShowNormalStateMsg = "ShowNormalStateMsg";

        public const string SendAssistCmd = "SendAssistCmd";

        public const string AssistCmdFailed = "AssistCmdFailed";

        public const string SendGetAssistRewardCmd = "SendGetAssistRewardCmd";
    }

    /// <summary>
    /// Values 0 to 3 are explicit, so reordering the members keeps their numbers.
    /// </summary>
    public enum StewardState
    {
        Normal = 0,
        Cd = 1,
        Explore = 2,
        Reward = 3
    }
}
