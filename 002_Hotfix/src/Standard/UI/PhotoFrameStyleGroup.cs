/*
 * Style UI with three photo slots. Show asks WallFrameMgr to fill the slots from the current frame
 * info. SetUIMode either freezes the slots for display or wires their clicks into a
 * single-selection scheme.
 */
using System.Collections.Generic;

namespace Hotfix.Standard.UI
{
    public class PhotoFrameStyleGroup : PhotoFrameStyleBase
    {
        private List<PhotoFrameStyleItem> styleItemList = new List<PhotoFrameStyleItem>();
        private const int BINDER_COUNT = 3;

        private PhotoFrameStyleItem lastSelectedItem;

        public override void Awake()
        {
            // Binds exactly ExtralDatas 0 to 2; clearing first keeps the list at three items if
            // Awake runs again.
            this.styleItemList.Clear();
            for (var i = 0; i < BINDER_COUNT; i++)
            {
                var item = this.BaseMono.ExtralDatas[i].parama.GetComponent<PhotoFrameStyleItem>();
                this.styleItemList.Add(item);
            }
        }

        public override void Show()
        {
            Singleton<Interactive.WallFrameMgr>.Inst.SetPhotoImageList(this.BaseMono.gameObject, Singleton<Interactive.WallFrameMgr>.Inst.CurPhotoFrameInfo);
        }

        public override void SetUIMode(PhotoUIMode mode)
        {
            if (mode == PhotoUIMode.Display)
            {
                foreach (var item in this.styleItemList)
                {
                    item.SetUISelected(false);
                    item.OnSelectItemEvent = null;
                }
                this.lastSelectedItem = null;
            }
            else
            {
                foreach(var item in this.styleItemList)
                {
                    item.OnSelectItemEvent = this.OnSelectItemEvent;
                }

                // Outside Display mode the first slot starts selected, so selectedIndex is 0 right
                // after the switch.
                this.OnSelectItemEvent(this.styleItemList[0], true);
            }
        }

        private void OnSelectItemEvent(PhotoFrameStyleItem item, bool selected)
        {
            // Clicking the slot that is already selected returns here; otherwise, e.g. moving from
            // slot 0 to slot 2 with selected true, slot 0 is set to false, selectedIndex becomes 2
            // and slot 2 is set to true.
            if (this.lastSelectedItem == item) return;

            this.lastSelectedItem?.SetUISelected(!selected);
            this.selectedItem = item;
            this.selectedIndex = this.styleItemList.FindIndex(q => q == item);
            this.selectedItem?.SetUISelected(selected);
            this.lastSelectedItem = selectedItem;
        }
    }
}
