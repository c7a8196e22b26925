namespace Hotfix.Standard.UI
{
    /// <summary>
    /// NFT类型
    /// </summary>
    public enum CabinetItemType
    {
        None,       // 没有格子
        Souvenir,   // 纪念品
        NFT         // NFT
    }
}
