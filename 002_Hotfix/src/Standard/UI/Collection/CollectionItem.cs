/*
 * Drives one cell of the collection grid. InitItem looks up its child objects by index, wires the
 * three buttons, shows the name and, for texture entries, an icon, then Refresh picks which of
 * three status views to show. Refresh also runs on every OnEnable but does nothing until InitItem
 * has finished. Clicks report the selection to collectionPanel when it is set, then either show a
 * tip, open a confirm window whose confirm sends an add request through CollectionManager, or open
 * the detail panel. The CollectionItemData reference is written to in place, so status and count
 * changes reach every holder of the same object.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionItem : XRBehaviour
    {
        /// <summary>
        /// Reference passed to InitItem; Refresh and the add flow write itemCount, status and
        /// getTime back into it.
        /// </summary>
        private CollectionItemData data;
        /// <summary>
        /// Guards Refresh, because OnEnable can run before InitItem, while every cached field is
        /// still null.
        /// </summary>
        private bool isInited;
        public CollectionPanel collectionPanel;

        private GameObject root;
        private Text itemNameText;
        private Image itemIconImg;

        private GameObject notCollected;
        private GameObject collected;
        private GameObject inPack;
        private GameObject selectedImg;

        private Button notCollectedBtn;
        private Button addToCollectionBtn;
        private Button collectedBtn;

        private Text notCollectedText;
        private Text inPackText;

        public override void OnEnable()
        {
            Refresh();
        }

        public void InitItem(CollectionItemData data)
        {
            // Children are fetched by fixed index, and the three buttons sit on the status
            // containers themselves, so each state view is also its own click target.
            root = Utils.Get(0, this);
            itemNameText = Utils.Get(1, this).GetComponent<Text>();
            itemIconImg = Utils.Get(2, this).GetComponent<Image>();
            notCollected = Utils.Get(3, this);
            collected = Utils.Get(4, this);
            inPack = Utils.Get(5, this);
            notCollectedBtn = notCollected.GetComponent<Button>();
            collectedBtn = collected.GetComponent<Button>();
            addToCollectionBtn = inPack.GetComponent<Button>();
            notCollectedText = Utils.Get(6, this).GetComponent<Text>();
            inPackText = Utils.Get(7, this).GetComponent<Text>();
            selectedImg = Utils.Get(8, this);
            // AddListener appends, so each further call to InitItem adds one more listener per
            // button.
            notCollectedBtn.onClick.AddListener(OnClickNotCollectedItem);
            addToCollectionBtn.onClick.AddListener(OnClickAddCollection);
            collectedBtn.onClick.AddListener(OnClickCollectedItem);

            root.SetActive(true);
            this.data = data;
            itemNameText.text = data.name;
            // Only texture-type entries load an icon; for other types the Image keeps whatever
            // sprite it already had.
            if (data.collectionType == (byte)CollectionType.Texture)
                InitIconImg(data.resourcePath);

            // Must be set before Refresh, or the guard at its top returns straight away.
            isInited = true;
            Refresh();
        }

        public void Refresh()
        {
            if (!isInited) return;
            // Collected items keep their stored count; other items re-read the backpack count,
            // then call data.GetItemCount().
            if (data.status != CollectionItemStatus.Collected)
            {
                data.itemCount = Baidu.Meta.MCK.BackPack.BackpackDataManager.Instance.GetItemNum(data.associatedItemId);
                data.GetItemCount();
            }
            SetStatus(data.status);
            // Only the two uncollected states show a count; for example, itemCount 2 and
            // associatedItemRequireCount 5 give "2/5" after the label.
            if (data.status == CollectionItemStatus.UnCollected)
            {
                notCollectedText.text = $"未收藏: {data.itemCount}/{data.associatedItemRequireCount}";
            }
            else if (data.status == CollectionItemStatus.InPack)
            {
                inPackText.text = $"点击收藏: {data.itemCount}/{data.associatedItemRequireCount}";
            }
        }

        private void InitIconImg(string path)
        {
            // The load is asynchronous: the icon stays unchanged until Completed fires, and the
            // detail panel gets whatever sprite is set at click time.
            UnityEngine.AddressableAssets.InternalAddressable.LoadAssetAsync<Sprite>(path).Completed += (result) => { itemIconImg.sprite = result.Result; };
        }

        private void SetStatus(CollectionItemStatus status)
        {
            // One view is active for each of the three statuses; a status equal to none of them
            // hides all three.
            collected.SetActive(status == CollectionItemStatus.Collected);
            notCollected.SetActive(status == CollectionItemStatus.UnCollected);
            inPack.SetActive(status == CollectionItemStatus.InPack);
        }

        public void SetSelected(bool isSelected)
        {
            selectedImg.SetActive(isSelected);
        }

        private void OnClickNotCollectedItem()
        {
            // Null-conditional, so without a panel the click still runs but nothing is
            // highlighted.
            collectionPanel?.SetSelected(this);
            Baidu.Meta.MCK.UI.Utils.ShowTips("尚未获得本收藏品");
        }

        private void OnClickAddCollection()
        {
            collectionPanel?.SetSelected(this);
            Utils.OpenWindow("UI/Collection/CollectionAddConfirmWindow.prefab", (ui) =>
            {
                var window = ui.gameObject.GetComponent<CollectionAddConfirmWindow>();
                window.InitWindow(data.name, data.associatedItemRequireCount);
                window.onConfirm = () =>
                {
                    // Disabled while the request is pending to block repeat submissions; both
                    // response branches turn it back on.
                    addToCollectionBtn.interactable = false;
                    CollectionManager.Inst.SendAddCollectionReq(data.collectionItemId, (code, msg) =>
                    {
                        if (code == NetworkErrorCode.NetworkSuccess)
                        {
                            addToCollectionBtn.interactable = true;
                            data.status = CollectionItemStatus.Collected;
                            // Integer division by 1000, e.g. 1234567 becomes 1234.
                            data.getTime = CommonInfo.currentTime / 1000;
                            SetStatus(CollectionItemStatus.Collected);
                            // The manager broadcasts the change and updates the open panel, which
                            // then reads the status set just above.
                            CollectionManager.Inst.OnCollectionAdded(data.collectionItemId);
                        }
                        else
                        {
                            addToCollectionBtn.interactable = true;
                            Baidu.Meta.MCK.UI.Utils.ShowTips("加入收藏失败");
                        }
                    });
                };
            }, false);
        }

        //已收藏的点击查看详细藏品信息
        private void OnClickCollectedItem()
        {
            collectionPanel?.SetSelected(this);
            Utils.OpenPanel("UI/Collection/CollectionDetailPanel.prefab", (ui) =>
            {
                // Closes the panel held by the manager, then hands the detail panel this item's
                // data and current icon.
                Utils.Close(CollectionManager.Inst._collectionPanel);
                ui.gameObject.GetComponent<CollectionDetailPanel>().InitPanel(data, itemIconImg.sprite);
            }, false);
        }
    }
}
