/*
 * Switches the photo UI between display 0 and editor 1.
 */
namespace Hotfix.Standard.UI
{
    public enum PhotoUIMode
    {
        Display,           // 展示模式
        Editor,            // 编辑模式
    }
}
