namespace Hotfix.Standard.NPC.Core
{
    /// <summary>
    /// Internal is first and therefore the default value, zero.
    /// </summary>
    public enum EAssetMark
    {
        Internal,//内部资源
        Global,//全局资源
        Clone,//克隆出的资产
    }
}
