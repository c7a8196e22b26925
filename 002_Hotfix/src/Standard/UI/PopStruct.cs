/*
 * Bundles popup settings: button layout, texts, button labels, string arguments and two callbacks.
 */
using System;

namespace Hotfix.Standard.UI
{
    public enum PopTyp
    {
        POP_ONE_BUTTON,
        POP_TWO_BUTTON,
    }

    /// <summary>
    /// Assigning copies the fields, but the array and delegates stay shared.
    /// </summary>
    public struct PopObj
    {
        public PopTyp PopTyp;
        public string Title;
        public string Text;
        public Action CallBack;
        public Action CallBackOnCancel;//用户点击取消时的回调
        public string[] args;
        public string LeftBtnText;
        public string RightBtnText;
    }
}
