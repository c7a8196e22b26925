/*
 * Platform codes start at 1, so default(ZionPlatform), which is 0, matches no member.
 */
namespace Hotfix.Standard
{
	public enum ZionPlatform
	{
        VR = 1,

        ANDROID = 2,

        IOS = 3,

        WINDOWS = 4,

        OSX = 5
    }
}
