/*
 * Three head-top display options with the fixed values 0, 1 and 2.
 */
namespace Hotfix.Standard
{
	public enum HeadTopShowType
	{
        Name = 0,

        Effect = 1,

        Firend = 2
    }
}
