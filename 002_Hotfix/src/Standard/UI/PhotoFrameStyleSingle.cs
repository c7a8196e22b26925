/*
 * Style UI with one photo slot, filled like the group style through WallFrameMgr; the slot is
 * deselected in Display mode and otherwise kept selected.
 */
namespace Hotfix.Standard.UI
{
    public class PhotoFrameStyleSingle : PhotoFrameStyleBase
    {
        public override void Awake()
        {
            this.selectedItem = this.BaseMono.ExtralDatas[0].parama.GetComponent<PhotoFrameStyleItem>();
        }

        public override void Show()
        {
            Singleton<Interactive.WallFrameMgr>.Inst.SetPhotoImageList(base.BaseMono.gameObject, Singleton<Interactive.WallFrameMgr>.Inst.CurPhotoFrameInfo);
        }

        public override void SetUIMode(PhotoUIMode mode)
        {
            if (mode == PhotoUIMode.Display)
            {
                this.OnSelectItemEvent(this.selectedItem, false);
                this.selectedItem.OnSelectItemEvent = null;
            }
            else
            {
                this.OnSelectItemEvent(this.selectedItem, true);
                // Any click reports true here, so although the button flips the slot's flag off,
                // the slot is set back to selected at once and cannot be cleared by clicking.
                this.selectedItem.OnSelectItemEvent = (item, selected) => this.OnSelectItemEvent(item, true);
            }
        }

        private void OnSelectItemEvent(PhotoFrameStyleItem item, bool selected)
        {
            item?.SetUISelected(selected);
        }
    }
}
