/*
 * Names six custom UI slots, adds aliases for left main UI positions, and pairs a slot with an
 * index and a GameObject.
 */
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public enum UserDefinedUI
    {
        UserDefinedUI_LeftTop,
        UserDefinedUI_LeftMiddle,
        UserDefinedUI_LeftBottom,
        UserDefinedUI_RightTop,
        UserDefinedUI_RightMiddle,
        UserDefinedUI_RightBottom,
        // The places of the left main UI, as the developer interface names them.
        LeftMainUIUp = UserDefinedUI_LeftTop,
        LeftMainUICenter = UserDefinedUI_LeftMiddle,
        LeftMainUIDown = UserDefinedUI_LeftBottom,
        /// <summary>
        /// This alias and LeftMainUIDown both equal UserDefinedUI_LeftBottom, value 2, so they
        /// compare equal.
        /// </summary>
        LeftMainUIBottom = UserDefinedUI_LeftBottom,
    }


    public struct UserDefinedBtnData
    {
        public UserDefinedUI type;
        public int index;
        public GameObject obj;
    }
}
