/*
 * Internal interface giving implementers a settable selected flag.
 */
namespace Hotfix.Standard.Core
{
    interface ISelect
    {
        bool selected { get; set; }
    }
}
