/*
 * Base for photo frame style UIs: holds the chosen item and its index, with empty Show, Hide and
 * SetUIMode for subclasses to override.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.UI
{
    public class PhotoFrameStyleBase : XRBehaviour
    {
        public PhotoFrameStyleItem selectedItem;
        public int selectedIndex;

        public virtual void Show()
        {
        }

        public virtual void Hide()
        {
        }

        public virtual void SetUIMode(PhotoUIMode mode)
        {
        }
    }
}
