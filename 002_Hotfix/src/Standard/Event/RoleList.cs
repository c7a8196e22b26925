namespace Hotfix.Standard.Event
{
    /// <summary>
    /// The role list as the game server sends it (RoleEvent.OnGetRoleList).
    /// </summary>
    public class RoleList
    {
        public Role[] list;
    }

    public class Role
    {
        public string name;
        public int gender;
        public ulong staticid;
        public bool expire;
    }
}
