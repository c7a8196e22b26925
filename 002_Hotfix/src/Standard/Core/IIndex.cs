/*
 * Gives implementing objects a readable and writable integer index.
 */
namespace Hotfix.Standard.Core
{
    public interface IIndex
    {
        int index { get; set; }
    }
}
