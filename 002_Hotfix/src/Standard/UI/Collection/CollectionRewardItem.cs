/*
 * Shows one reward tier in the reward list: the required count, a toggle showing whether the
 * reward was claimed, and up to three item slots. Awake binds the text, the toggle and three slot
 * objects, so InitRewardItem has to run after Awake. Slots are hidden first and then filled per
 * entry; each icon loads through the backpack config callback, while the count and visibility are
 * set at once, so a slot shows before its icon arrives.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionRewardItem : XRBehaviour
    {
        private Text text;
        private Toggle toggle;
        private GameObject[] items;
        
        public override void Awake()
        {
            text = Utils.Get(0, this).GetComponent<Text>();
            toggle = Utils.Get(1, this).GetComponent<Toggle>();

            items = new GameObject[] { Utils.Get(2, this), Utils.Get(3, this), Utils.Get(4, this) };
        }

        public void InitRewardItem(CollectionRewardData data)
        {
            text.text = Utils.GetText("Collection_Require_Count", data.collectionRequireCount.ToString());
            // Shows the claim status; a received reward has its toggle on.
            toggle.isOn = data.isReceived;

            for (int i = 0; i < 3; i++)
            {
                items[i].SetActive(false);
            }

            // Each entry fills the slot with the same index, so at most three entries are
            // expected.
            for (int i = 0; i < data.rewardItemData.Length; i++)
            {
                var itemId = data.rewardItemData[i].Item1.ToString();
                // A per-iteration copy keeps the asynchronous callback on this slot rather than on
                // the loop's final index.
                int index = i;

                BackpackTypeConfig backpackTypeConfig =
                    BackPackConfigManager.Instance.MainConfig.GetConfig<BackpackTypeConfig>();
                backpackTypeConfig.GetItemsConfig(itemId, (src, itemConfig) =>
                {
                    // A missing config only logs; the slot still shows its count, with the icon
                    // left as it was.
                    if (itemConfig == null)
                    {
                        LoggerUtils.LogError(
                            $"@CollectionRewardPanel Reward Error, {itemId} not exist in BackpackTypeConfig, source : {src}!", "CollectionRewardPanel");
                        return;
                    }
                    
                    var img = items[index].transform.Find("Icon").GetComponent<Image>();
                    Utils.SetPropIcon(img, itemConfig);
                });
                
                items[i].transform.Find("Bottom").Find("Text_Count").GetComponent<Text>().text = data.rewardItemData[i].Item2.ToString();
                items[i].SetActive(true);
            }
        }
    }
}
