/*
 * Names photo sources, with None as the default value 0.
 */
namespace Hotfix.Standard.UI.Interactive
{
    public enum PhotoType
    {
        None,
        Album,
        Collection,
        NFT
    }
}
