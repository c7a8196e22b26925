/*
 * Fills a reward panel for a finished NPC steward exploration: the event title, one summary line
 * per action, reward slots with counts, postcard toggles with a large card image, and buttons tied
 * to a collection entry. UpdateUI is the entry point and can be called again on the same panel; it
 * clears the indices and sprite list, then builds the card toggles before the rewards, because
 * postcard load callbacks write into toggleTransItems and cardImage. Reward counts from the
 * actions and the location are summed per item id, and each id's config arrives through a callback
 * that fills the next free slot and may load a card sprite. collectionItemId, derived from the
 * reward ids, is shared by the exit button, the pack check and the OnCollectionAdded listener,
 * which lives from Awake to OnDestroy.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.Config.Define.Npc;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using com.ootii.Messages;
using Hotfix.Standard.UI.Collection;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.NPCSteward
{
    public class AssistReward : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        /// <summary>
        /// Large card display; fetched once in InitCardToggleGroup and kept across fills.
        /// </summary>
        private Image cardImage;
        private BackpackTypeConfig backpackTypeConfig;
        /// <summary>
        /// Set in InitRewardsInfo from the full set of reward ids; read by the exit button,
        /// CheckIsInPack and OnCollectionAdded.
        /// </summary>
        private long collectionItemId;
        private Toggle currentToggle = null;
        /// <summary>
        /// Card1..CardN slots; null until the first fill, which InitCardToggleGroup uses to add
        /// toggle listeners only once.
        /// </summary>
        private List<Transform> toggleTransItems;

        #region 初始化数据
        /// <summary>
        /// Next free reward slot and next free card toggle; both are advanced inside config and
        /// asset callbacks, not in loops.
        /// </summary>
        private int currPropIndex = 0;
        private int currCardIndex = 0;
        /// <summary>
        /// Card sprites in load-completion order; entry i is shown by toggle Card{i+1}.
        /// </summary>
        private List<Sprite> currentCardList = new List<Sprite>();
        public event Action OnCloseBtnCallback;

        public override void Awake()
        {
            // Registered for the panel's whole life, so collection changes update the buttons even
            // between fills.
            MessageDispatcher.AddListener("OnCollectionAdded", OnCollectionAdded);
        }

        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener("OnCollectionAdded", OnCollectionAdded);
        }

        /// <summary>
        /// Each Init step reads the manager state at call time, so calling this again rebuilds the
        /// panel for the current explore_info.
        /// </summary>
        public void UpdateUI()
        {
            // Fetched before InitRewardsInfo, which needs it in InitItemsInfo.
            backpackTypeConfig = Baidu.VR.Singleton<BackPackConfigManager>.Instance.MainConfig.GetConfig<BackpackTypeConfig>();
            ResetData();
            InitEventTitle();
            InitCloseBtn();
            InitActionSummaryText();
            InitCardToggleGroup();
            InitRewardsInfo();
        }

        private void ResetData()
        {
            // Without this a refill would write past the previous fill's slots and show the
            // previous sprites.
            currPropIndex = 0;
            currCardIndex = 0;
            currentCardList.Clear();
        }
        /// <summary>
        /// 初始化事件标题
        /// </summary>
        private void InitEventTitle()
        {
            Text title = Utils.Get(0, this).GetComponent<Text>();
            // With no explore_info the title keeps whatever text it had.
            if (Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info != null)
            {
                AssistStewardEventItem config = Singleton<NpcStewardManager>.Inst.NpcExploreConfig.GetEventItem(Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info.event_id);
                title.text = config.Title;
            }
        }
        /// <summary>
        /// 初始化关闭按钮
        /// </summary>
        private void InitCloseBtn()
        {
            Button closeBtn = Utils.Get(1, this).GetComponent<Button>();
            // Clearing first keeps repeated UpdateUI calls from stacking handlers, so one click
            // fires the callback once.
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() =>
            {
                OnCloseBtnCallback?.Invoke();
            });
        }
        /// <summary>
        ///  初始化行为总结文字
        /// </summary>
        private void InitActionSummaryText()
        {
            Text actionSummary = Utils.Get(2, this).GetComponent<Text>();
            // Returns before assigning, so with no explore_info the previous summary stays.
            if (Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info == null)
                return;
            List<ActionInfo> actions = Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info.action;
            // Each action whose config has a non-empty Summary adds that text plus CRLF; unknown
            // ids and empty summaries add nothing, e.g. summaries A and B give "A\r\nB\r\n".
            string summary = "";
            foreach (ActionInfo info in actions)
            {
                AssistStewardActionItem config = Singleton<NpcStewardManager>.Inst.NpcExploreConfig.GetActionItem(info.id);
                if (config != null && !Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(config.Summary))
                    summary += (config.Summary + "\r\n");
            }
            actionSummary.text = summary;
        }
        /// <summary>
        /// 初始化奖励物
        /// </summary>
        private void InitRewardsInfo()
        {
            GameObject itemGroup = Utils.Get(3, this);
            int itemCount = itemGroup.transform.childCount;
            List<Transform> items = new List<Transform>();
            // Slots are looked up by name Item1..ItemN, N being the child count, and all hidden;
            // only slots that receive a reward are shown again.
            for (int i = 1; i <= itemCount; i++)
            {
                Transform item = itemGroup.transform.Find(string.Format("Item{0}", i));
                Utils.SetActive(item, false);
                items.Add(item);
            }
            // Item id to total count; e.g. two actions giving item 5 twice and three times plus a
            // location giving it once leave 5 -> 6.
            Dictionary<long, int> data = new Dictionary<long, int>();
            NPCExplore config = Singleton<NpcStewardManager>.Inst.NpcExploreConfig;
            //行为奖励数据
            if (Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info != null)
            {
                List<ActionInfo> actions = Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info.action;
                foreach (ActionInfo info in actions)
                {
                    AssistStewardActionItem config1 = config.GetActionItem(info.id);
                    if (config1 != null)
                    {
                        Dictionary<long, int> data1 = config1.GetRewardData();
                        foreach (var item in data1)
                        {
                            // A repeated id adds to the existing count instead of taking a new
                            // entry.
                            if (data.ContainsKey(item.Key))
                                data[item.Key] += item.Value;
                            else
                                data.Add(item.Key, item.Value);
                        }
                    }
                }
            }
            //地点奖励数据
            if (Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info != null)
            {
                // Location rewards merge into the same totals as action rewards.
                string locationId = Singleton<NpcStewardManager>.Inst.StewardStateInfo.explore_info.location_id;
                AssistStewardLocationItem config1 = config.GetLocationItem(locationId);
                if (config1 != null)
                {
                    Dictionary<long, int> data1 = config1.GetRewardData();
                    foreach (var item in data1)
                    {
                        if (data.ContainsKey(item.Key))
                            data[item.Key] += item.Value;
                        else
                            data.Add(item.Key, item.Value);
                    }
                }
            }
            // Ids in dictionary enumeration order, passed as a whole to GetCollectionId.
            List<ulong> itemsId = new List<ulong>();
            //收集奖励物
            foreach (var item in data)
            {
                itemsId.Add((ulong)item.Key);
                InitItemsInfo(item, items);
            }
            // Depends only on the ids, not on whether their config callbacks have run yet.
            collectionItemId = Singleton<CollectionManager>.Inst.GetCollectionId(itemsId);
            InitCollectionInfo();
        }

        /// <summary>
        /// 初始化奖励物信息
        /// </summary>
        private void InitItemsInfo(KeyValuePair<long, int> itemData, List<Transform> items)
        {
            // The id is passed as a string; an id missing from the config is logged and gets no
            // slot, so the following rewards take the slots in callback order.
            backpackTypeConfig.GetItemsConfig(itemData.Key.ToString(), (src, itemConfig) =>
            {
                if (itemConfig == null)
                {
                    LoggerUtils.LogError(string.Format("@Assist Reward Error, {0} not exist in BackpackTypeConfig, source : {1}!", itemData.Key, src));
                }
                else
                {
                    InitPropItemIcon(itemData, items, itemConfig);
                    InitPostcard(itemConfig);
                }
            });
        }

        private void InitPropItemIcon(KeyValuePair<long, int> itemData, List<Transform> items, BackpackItemsDetailsConfig itemConfig)
        {
            // Rewards beyond the number of slots are not shown.
            if (currPropIndex >= items.Count)
                return;
            // Post-increment takes the current slot and moves the index on for the next callback.
            Transform item = items[currPropIndex++];
            Utils.SetActive(item, true);
            Image icon = item.Find("Icon").GetComponent<Image>();
            Text count = item.Find("Num").GetComponent<Text>();
            count.text = itemData.Value.ToString();
            Utils.SetPropIcon(icon, itemConfig);
        }

        private void InitPostcard(BackpackItemsDetailsConfig itemConfig)
        {
            PropItemConfig propItemConfig = itemConfig as PropItemConfig;
            if (propItemConfig != null)
            {
                // Only prop items with this SubType get a postcard; the sprite is loaded from the
                // address in EquipTypeConnection.
                if (propItemConfig.SubType == 9)
                {
                    // Completion can come later than this method returns, so the index check and
                    // increment happen inside the callback; toggles, labels and currentCardList
                    // all follow completion order and stay aligned.
                    InternalAddressable.LoadAssetAsync<Sprite>(itemConfig.EquipTypeConnection).Completed += (AsyncOperationHandle<Sprite> result) =>
                    {
                        if (currCardIndex >= toggleTransItems.Count)
                            return;
                        Transform toggleTrans = toggleTransItems[currCardIndex];
                        Utils.SetActive(toggleTrans, true);
                        Text label = (toggleTrans.Find("Label")).GetComponent<Text>();
                        label.text = itemConfig.ItemName;
                        currentCardList.Add(result.Result);
                        // The first sprite to arrive is shown, matching Card1, which
                        // InitCardToggleGroup switched on.
                        if (currCardIndex == 0)
                            cardImage.sprite = result.Result;
                        currCardIndex++;
                    };
                }
            }
        }

        private void InitCardToggleGroup()
        {
            GameObject itemGroup = Utils.Get(5, this);
            // Card slots are hidden here and shown only as postcard sprites finish loading.
            int itemCount = itemGroup.transform.childCount;
            // The panel is reused: the toggles' listeners are added at its first fill only.
            bool firstFill = toggleTransItems == null;
            toggleTransItems = new List<Transform>();
            for (int i = 1; i <= itemCount; i++)
            {
                Transform item = itemGroup.transform.Find(string.Format("Card{0}", i));
                Toggle toggle = item.GetComponent<Toggle>();
                // Each fill switches the first toggle on and highlights it again, greying the one
                // picked last.
                if (i == 1)
                {
                    // On later fills this can raise onValueChanged, whose handler makes Card1
                    // current and calls UpdateCardInfo, which returns because currentCardList was
                    // just cleared.
                    toggle.isOn = true;
                    UpdateToggleTextColor(toggle);
                    currentToggle = toggle;
                }
                if (firstFill)
                    toggle.onValueChanged.AddListener((isOn) =>
                    {
                        ClickToggleItem(isOn, toggle);
                    });
                Utils.SetActive(item, false);
                toggleTransItems.Add(item);
            }
            // Looked up only once; later fills reuse the stored image.
            if (cardImage == null)
                cardImage = Utils.Get(4, this).GetComponent<Image>();
        }
        private void UpdateCardInfo()
        {
            // The card index comes from the toggle name, e.g. "Card3" -> "3" -> index 2; a card
            // whose sprite has not loaded yet leaves the image unchanged.
            string str = currentToggle.name.Substring( "Card".Length);
            int index = int.Parse(str) - 1;
            if (index >= currentCardList.Count)
                return;
            Sprite card = currentCardList[index];
            cardImage.sprite = card;
        }

        private void InitCollectionInfo()
        {
            Button exitBtn = Utils.Get(6, this).GetComponent<Button>();
            Button addToCollectionBtn = Utils.Get(7, this).GetComponent<Button>();
            Button openCollectionBtn = Utils.Get(8, this).GetComponent<Button>();

            // Handlers are cleared before adding so refills don't stack them.
            exitBtn.onClick.RemoveAllListeners();
            exitBtn.onClick.AddListener(() =>
            {
                OnCloseBtnCallback?.Invoke();
                // Sends the request for this panel's collection id after closing; the response is
                // not used.
                Singleton<CollectionManager>.Inst.SendTransReq(collectionItemId, delegate (NetworkErrorCode code, string msg)
                {
                });

            });
            addToCollectionBtn.onClick.RemoveAllListeners();
            // Both buttons open the collection panel; only their visibility differs.
            addToCollectionBtn.onClick.AddListener(OnClickOpenCollection);
            openCollectionBtn.onClick.RemoveAllListeners();
            openCollectionBtn.onClick.AddListener(OnClickOpenCollection);
            Singleton<CollectionManager>.Inst.CheckIsInPack(collectionItemId, (isCollected) =>
            {
                // Unity's overloaded equality makes this true once the component is destroyed, so
                // a late reply changes nothing.
                if (this == null)
                    return;
                Utils.SetActive(addToCollectionBtn, !isCollected);
                Utils.SetActive(openCollectionBtn, isCollected);
            });
        }

        private void OnClickOpenCollection()
        {
            Singleton<CollectionManager>.Inst.OpenCollectionPanel();
        }

        private void OnCollectionAdded(IMessage msg)
        {
            Button addToCollectionBtn = Utils.Get(7, this).GetComponent<Button>();
            Button openCollectionBtn = Utils.Get(8, this).GetComponent<Button>();
            // Looks the current collection id up in the manager's data: status Get shows the open
            // button, any other status or no entry shows the add button.
            var item = Singleton<CollectionManager>.Inst.collectionItemsData.datas.Find(obj => obj.collectionItemId == collectionItemId);
            if (item != null)
            {
                Utils.SetActive(addToCollectionBtn, !(item.status == CollectionItemStatus.Get));
                Utils.SetActive(openCollectionBtn, item.status == CollectionItemStatus.Get);
            }
            else
            {
                Utils.SetActive(addToCollectionBtn, true);
                Utils.SetActive(openCollectionBtn, false);
            }
        }

        private void ClickToggleItem(bool isOn, Toggle toggle)
        {
            // isOn is not read; a call for the toggle that is already current does nothing,
            // otherwise it is highlighted, stored and its card shown.
            if (toggle != currentToggle)
            {
                UpdateToggleTextColor(toggle);
                currentToggle = toggle;
                UpdateCardInfo();
            }
        }
        /// <summary>
        /// The parameter shadows the field; callers assign the field afterwards, so
        /// this.currentToggle here is still the previously selected toggle, which is greyed before
        /// the new one is coloured.
        /// </summary>
        private void UpdateToggleTextColor(Toggle currentToggle)
        {
            Color32 nomalColor = new Color32(196, 196, 196, 255);
            Color32 seletedColor = new Color32(6, 238, 250, 255);
            if (this.currentToggle != null)
                SetLabelColor(this.currentToggle, nomalColor);
            SetLabelColor(currentToggle, seletedColor);
        }

        internal static void SetLabelColor(Toggle toggle, Color color)
        {
            // A toggle without a Label child is left unchanged.
            Transform label = toggle.transform.Find("Label");
            if (label != null)
            {
                Text text = label.GetComponent<Text>();
                text.color = color;
            }
        }
        #endregion
    }
}
