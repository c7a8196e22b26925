/*
 * QUADRATIC is an alias of Lerp, so both equal 1 and compare equal.
 */
namespace Hotfix.Standard
{
	public enum LoadingType
	{
        Normal = 0,

        Lerp = 1,

        QUADRATIC = Lerp
    }
}
