/*
 * Numbers the developer custom functions explicitly from 0 to 6, so each value stays the same if
 * members are reordered.
 */
namespace Hotfix.Standard
{
	public enum DeveloperDIYFunc
	{
        DeveloperDIY_Button = 0,

        DeveloperDIY_VRTip = 1,

        DeveloperDIY_OpenPanel = 2,

        DeveloperDIY_OpenBackPack = 3,

        DeveloperDIY_HideMainUI = 4,

        DeveloperDIY_ShowTips = 5,

        DeveloperDIY_IsEdiotrMode = 6
    }
}
