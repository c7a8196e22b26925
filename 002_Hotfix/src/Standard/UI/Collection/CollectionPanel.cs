/*
 * Builds the collection screen: a row of tab toggles taken from CollectionManager's tab data, one
 * item list per tab, and a reward area for the selected tab. Awake binds children by Utils.Get
 * slot and wires the buttons. Start registers the panel with CollectionManager, builds the tabs at
 * once from the tab data it already holds, and waits for GetCollectionData's callback before
 * grouping items by tabId, building the lists and filling the reward area.
 * selectedSecondaryTabIndex, rewardIndex and minTargetCollectCount are shared by RefreshRewardTab,
 * the icon coroutine, OnCollectionAdded and the reward claim. Each CollectionItem gets a reference
 * back to this panel, and SetSelected and OnCollectionAdded are public.
 */
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionPanel : XRBehaviour
    {
        // 颜色配置
        private Color selectedColor = new Color(0.023f, 0.933f, 0.98f);
        /// <summary>
        /// Translucent white for the claim button's label while not enough items are collected.
        /// </summary>
        private Color disabledColor = new Color(1f, 1f, 1f, 0.4f);

        // 通用组件
        private GameObject primaryTab;
        /// <summary>
        /// Parent of the tab toggles; OnClickSecondaryTabItem recolours labels by child index, so
        /// child i is treated as tab i.
        /// </summary>
        private Transform secondaryTab;
        private GameObject secondaryTabItemPrefab;

        /// <summary>
        /// One toggle per tab, in the same order as collectionTabDatas.
        /// </summary>
        private GameObject[] tabItems;

        /// <summary>
        /// Template that is cloned once per tab under its own parent; collectionItemsRoots[i] is
        /// the list for tab i.
        /// </summary>
        private GameObject collectionItemsRootPrefab;
        private GameObject[] collectionItemsRoots;

        private GameObject collectionItemPrefab;

        private Text collectedCountText;
        
        /// <summary>
        /// Shown while the selected tab still has an unclaimed reward; allDoneRoot is shown when
        /// none is left, which includes a tab with no rewards.
        /// </summary>
        private GameObject toDoRoot;
        private GameObject allDoneRoot;
        private Image fill;
        private Text remainCountText;
        private Text targetCountText;

        private Text rewardTitleText;

        private GameObject rewardPanel;
        private GameObject rewardsRoot;

        /// <summary>
        /// Three fixed reward slots filled by index, so each reward is expected to have at most
        /// three item entries.
        /// </summary>
        private GameObject[] rewardItems;
        
        private Button getRewardBtn;
        private Button rewardUnavaliableBtn;
        private Button openListBtn;

        private Button closeBtn;
        
        private Button openTipBtn;
        
        // 内部数值
        private int secondaryTabItemCount = 0;
        private int selectedSecondaryTabIndex = 0;
        /// <summary>
        /// Lowest requirement among the selected tab's unclaimed rewards; RefreshRewardTab resets
        /// it to a large sentinel before each scan, and the claim request sends it.
        /// </summary>
        private int minTargetCollectCount = 999999;
        /// <summary>
        /// Index in the selected tab's rewardDatas of the reward that minTargetCollectCount came
        /// from, or -1 when no reward was picked.
        /// </summary>
        private int rewardIndex;

        private List<CollectionTabData> collectionTabDatas;
        /// <summary>
        /// Entry j holds the items whose tabId equals that of tab j.
        /// </summary>
        private List<CollectionItemData>[] collectionItemDatas;

        /// <summary>
        /// The single highlighted item, or null before the first selection.
        /// </summary>
        private CollectionItem selectedItem;
        
        public override void Awake()
        {
            primaryTab = Utils.Get(0, this);
            secondaryTab = Utils.Get(1, this).transform;
            secondaryTabItemPrefab = Utils.Get(15, this);
            
            collectionItemsRootPrefab = Utils.Get(2, this);
            collectionItemPrefab = Utils.Get(3, this);
            openListBtn = Utils.Get(4, this).GetComponent<Button>();
            
            collectedCountText = Utils.Get(5, this).GetComponent<Text>();

            toDoRoot = Utils.Get(6, this);
            allDoneRoot = Utils.Get(7, this);

            fill = Utils.Get(8, this).GetComponent<Image>();
            remainCountText = Utils.Get(9, this).GetComponent<Text>();
            targetCountText = Utils.Get(10, this).GetComponent<Text>();

            rewardsRoot = Utils.Get(11, this);
            rewardPanel = Utils.Get(12, this);
            // Slots 16, 17 and 18 become reward slots 0, 1 and 2, in that order.
            rewardItems = new GameObject[] { Utils.Get(16, this), Utils.Get(17, this), Utils.Get(18, this) };
            
            rewardTitleText = Utils.Get(19, this).GetComponent<Text>();
            getRewardBtn = Utils.Get(13, this).GetComponent<Button>();
            rewardUnavaliableBtn = Utils.Get(20, this).GetComponent<Button>();
            openTipBtn = Utils.Get(21, this).GetComponent<Button>();
            closeBtn = Utils.Get(14, this).GetComponent<Button>();

            openListBtn.onClick.AddListener(OnClickOpenList);
            closeBtn.onClick.AddListener(OnClickClose);
            getRewardBtn.onClick.AddListener(OnClickGetReward);
            rewardUnavaliableBtn.onClick.AddListener(OnClickUnableGetReward);
            openTipBtn.onClick.AddListener(OnClickOpenTip);
        }

        public override void Start()
        {
            // OnDestroy clears this reference again.
            Singleton<CollectionManager>.Inst._collectionPanel = this.gameObject;

            // Tabs are built from data already loaded; InitCollectionItems reuses the tab count
            // and list captured here, so the tab data must be present before Start.
            InitSecondaryTab();
            // Hidden until the data callback has filled the reward area, so stale text is not
            // shown.
            rewardPanel.SetActive(false);

            // 接口拿到数据之后，初始化Item, 并且刷新Tab
            Singleton<CollectionManager>.Inst.GetCollectionData(() =>
            {
                InitCollectionItems();
                RefreshRewardTab();
                
                rewardPanel.SetActive(true);

                // Runs on the CoroutineZion singleton and reloads the reward icons one second
                // later.
                Baidu.VR.Singleton2<CoroutineZion>.Instance.StartCoroutine(RefreshRewardIcon());
            });
        }
        
        public override void OnDestroy()
        {
            Singleton<CollectionManager>.Inst._collectionPanel = null;
        }

        private void InitSecondaryTab()
        {
            collectionTabDatas = Singleton<CollectionManager>.Inst.collectionData.tabDatas;
            secondaryTabItemCount = collectionTabDatas.Count;
            // Tab 0 starts selected, both in label colour and in toggle state.
            tabItems = new GameObject[secondaryTabItemCount];
            for (int i = 0; i < secondaryTabItemCount; i++)
            {
                // 实例化二级tab
                tabItems[i] = GameObject.Instantiate(secondaryTabItemPrefab);
                
                // The tab prefab needs a child named "Text" and a Toggle component.
                Text textComp = tabItems[i].transform.Find("Text").GetComponent<Text>();
                textComp.text = collectionTabDatas[i].tabName;
                textComp.color = i == 0 ? selectedColor : Color.white;
                
                tabItems[i].transform.SetParent(secondaryTab);
                tabItems[i].SetActive(true);
                SetDefaultPos(tabItems[i].transform);
                
                Toggle toggle = tabItems[i].GetComponent<Toggle>();
                // isOn is set before the listener is added, so the first selection does not call
                // OnClickSecondaryTabItem while collectionItemsRoots is still null.
                toggle.isOn = i == 0;

                // A copy is taken because the for-loop variable is shared by every closure;
                // without it, all tabs would see the final value.
                int index = i;
                toggle.onValueChanged.AddListener(isOn =>
                {
                    // A toggle turning off is ignored, so a switch of tabs refreshes only once.
                    if (isOn)
                    {
                        selectedSecondaryTabIndex = index;
                        OnClickSecondaryTabItem();
                    }
                });
            }
        }

        private void InitCollectionItems()
        {
            collectionItemsRoots = new GameObject[secondaryTabItemCount];
            collectionItemDatas = new List<CollectionItemData>[secondaryTabItemCount];

            for (int i = 0; i < secondaryTabItemCount; i++)
            {
                collectionItemDatas[i] = new List<CollectionItemData>();
            }
            
            var allItemsData = Singleton<CollectionManager>.Inst.collectionItemsData.datas;
            // 分组
            for (int i = 0; i < allItemsData.Count; i++)
            {
                for (int j = 0; j < secondaryTabItemCount; j++)
                {
                    if (allItemsData[i].tabId == collectionTabDatas[j].tabId)
                    {
                        collectionItemDatas[j].Add(allItemsData[i]);
                        break;
                    }
                    else
                    { 
                        // 不完整，添加时输出调试log
                        if (j == secondaryTabItemCount - 1)
                        {
                            LoggerUtils.LogError($"Collection Item id: {allItemsData[i].collectionItemId} name: {allItemsData[i].name} tabId {allItemsData[i].tabId} doesn't exist in tab group", "CollectionPanel");
                        }
                    }
                }
            }

            for (int i = 0; i < secondaryTabItemCount; i++)
            {
                // Writes the grouped item count back onto the tab data.
                collectionTabDatas[i].totalItemCount = collectionItemDatas[i].Count;

                // Each clone is placed under the template's parent at the template's local
                // position, with rotation and scale reset.
                collectionItemsRoots[i] = GameObject.Instantiate(collectionItemsRootPrefab);
                collectionItemsRoots[i].transform.SetParent(collectionItemsRootPrefab.transform.parent);
                collectionItemsRoots[i].transform.localPosition = collectionItemsRootPrefab.transform.localPosition;
                collectionItemsRoots[i].transform.localRotation = Quaternion.identity;
                collectionItemsRoots[i].transform.localScale = Vector3.one;
                // Items go under child 0 of child 0 of the root, so the root template must have
                // that nesting.
                var content = collectionItemsRoots[i].transform.GetChild(0).GetChild(0);

                for (int j = 0; j < collectionItemDatas[i].Count; j++)
                {
                    GameObject item = GameObject.Instantiate(collectionItemPrefab);
                    item.transform.SetParent(content);
                    SetDefaultPos(item.transform);

                    var data = collectionItemDatas[i][j];
                    var comp = item.GetComponent<CollectionItem>();
                    comp.InitItem(data);

                    comp.collectionPanel = this;
                    item.SetActive(true);
                }
                
                // Only tab 0's list is shown at first, matching the toggle that starts on.
                collectionItemsRoots[i].SetActive(i == 0);
                collectionItemsRoots[i].transform.localScale = Vector3.one;
            }
        }

        private void RefreshRewardTab()
        {
            var rewardDatas = collectionTabDatas[selectedSecondaryTabIndex].rewardDatas;

            // Picks the unclaimed reward with the smallest requirement, and the strict comparison
            // keeps the earlier one on a tie. With requirements [5 already received, 10, 8], the
            // result is minTargetCollectCount 8 and rewardIndex 2.
            minTargetCollectCount = 99999;
            // Stays true when every reward is received or the tab has no rewards.
            var isCollectionDone = true;
            rewardIndex = -1;
            for (int i = 0; i < rewardDatas.Length; i++)
            {
                if (!rewardDatas[i].isReceived)
                {
                    // 不是全部都完成
                    isCollectionDone = false;
                    if (rewardDatas[i].collectionRequireCount < minTargetCollectCount)
                    { 
                        minTargetCollectCount = rewardDatas[i].collectionRequireCount;
                        rewardIndex = i;
                    }
                }
            }
            
            rewardTitleText.text = collectionTabDatas[selectedSecondaryTabIndex].tabName + "藏品收集";

            var curCollectedCount = collectionTabDatas[selectedSecondaryTabIndex].collectedCount;
            // The collected-count text is hidden on every refresh.
            collectedCountText.gameObject.SetActive(false);
            
            if (isCollectionDone)
            {
                allDoneRoot.SetActive(true);
                toDoRoot.SetActive(false);
            }
            else
            {
                allDoneRoot.SetActive(false);
                toDoRoot.SetActive(true);
                
                // Floored at zero: with a target of 8, collecting 3 leaves 5 and collecting 10
                // leaves 0.
                var remainCount = minTargetCollectCount - curCollectedCount < 0 ? 0 : minTargetCollectCount - curCollectedCount;
                remainCountText.text = remainCount.ToString();

                // The ratio is clamped to [0.01, 1]: 3 of 8 gives 0.375, and 0 collected still
                // shows a 0.01 sliver.
                fill.fillAmount = Mathf.Clamp((float)curCollectedCount / (float)minTargetCollectCount,0.01f, 1f);
                targetCountText.text = Utils.GetText("Collection_Require_Count", minTargetCollectCount.ToString()) + "可获得";

                // 刷新奖励图标
                for (int i = 0; i < 3; i++)
                {
                    rewardItems[i].SetActive(false);
                }
                // rewardIndex is only valid here if some unclaimed requirement is below the 99999
                // sentinel; Item1 is the item id and Item2 is the count.
                for (int i = 0; i < rewardDatas[rewardIndex].rewardItemData.Length; i++)
                {
                    var itemId = rewardDatas[rewardIndex].rewardItemData[i].Item1.ToString();
                    
                    var img = rewardItems[i].transform.Find("Icon").GetComponent<Image>();
                    var text = rewardItems[i].transform.Find("Name").GetComponent<Text>();
                    // The icon and name are filled in by LoadIcon's callback, while the count and
                    // visibility are set right away.
                    LoadIcon(itemId, img, text);
                    
                    rewardItems[i].transform.Find("Bottom").Find("Text_Count").GetComponent<Text>().text = rewardDatas[rewardIndex].rewardItemData[i].Item2.ToString();
                    rewardItems[i].SetActive(true);
                }
                
                // The same comparison drives three states: the claim button is enabled with a
                // white label only when collected is at or above the target; otherwise the
                // unavailable button is shown and the label is dimmed.
                getRewardBtn.interactable = minTargetCollectCount - curCollectedCount <= 0;
                Utils.SetActive(rewardUnavaliableBtn, minTargetCollectCount - curCollectedCount > 0);
                getRewardBtn.transform.Find("Text").GetComponent<Text>().color = minTargetCollectCount - curCollectedCount <= 0 ? Color.white : disabledColor;
            }
            
        }
        
        System.Collections.IEnumerator RefreshRewardIcon()
        {
            // The selected tab and rewardIndex are read after the wait, so a tab switch in that
            // second changes which icons are reloaded; names are not reloaded.
            yield return new WaitForSeconds(1);
            if (rewardIndex < 0)
                yield break;
            var rewardDatas = collectionTabDatas[selectedSecondaryTabIndex].rewardDatas;
            for (int i = 0; i < rewardDatas[rewardIndex].rewardItemData.Length; i++)
            {
                var itemId = rewardDatas[rewardIndex].rewardItemData[i].Item1.ToString();
                var img = rewardItems[i].transform.Find("Icon").GetComponent<Image>();
                LoadIcon(itemId, img);
            }
        }

        private void LoadIcon(string itemId, Image img, Text text = null)
        {
            // Looks up the item config by id string; on a null config it logs and leaves the image
            // and name unchanged, and the name is written only when a Text is passed.
            BackpackTypeConfig backpackTypeConfig = BackPackConfigManager.Instance.MainConfig.GetConfig<BackpackTypeConfig>();
            backpackTypeConfig.GetItemsConfig(itemId, (src, itemConfig) =>
            {
                if (itemConfig == null)
                {
                    LoggerUtils.LogError(
                        $"@CollectionRewardPanel Reward Error, {itemId} not exist in BackpackTypeConfig, source : {src}!", "CollectionRewardPanel");
                    return;
                }
                Utils.SetPropIcon(img, itemConfig);
                if (text != null)
                    text.text = itemConfig.ItemName;
            });
        }

        public void SetSelected(CollectionItem item)
        {
            // Clears the previous highlight first, so at most one item is highlighted; choosing
            // the same item again leaves it highlighted.
            selectedItem?.SetSelected(false);
            selectedItem = item;
            selectedItem.SetSelected(true);
        }

        public void SetDefaultPos(Transform trans)
        {
            // Keeps x and y but zeroes z and resets rotation and scale, because SetParent keeps
            // the world transform by default.
            trans.localPosition = new Vector3(trans.localPosition.x, trans.localPosition.y, 0);
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;
        }

        public void OnCollectionAdded()
        {
            // Adds one to the tab selected now, not to a tab looked up from the item, and then
            // redraws the reward area.
            collectionTabDatas[selectedSecondaryTabIndex].collectedCount++;
            RefreshRewardTab();
        }

        ///
        /// Btn Event
        /// 

        private void OnClickSecondaryTabItem()
        {
            // Shows only the selected tab's list; the loop below recolours the labels.
            for (int i = 0; i < collectionItemsRoots.Length; i++)
            {
                collectionItemsRoots[i].SetActive(i == selectedSecondaryTabIndex);
            }

            for (int i = 0; i < secondaryTab.childCount; i++)
            {
                secondaryTab.GetChild(i).Find("Text").GetComponent<Text>().color = i == selectedSecondaryTabIndex ? selectedColor: Color.white;
            }
            
            RefreshRewardTab();
        }

        private void OnClickOpenList()
        {
            Utils.OpenPanel("UI/Collection/CollectionRewardPanel.prefab", (ui) =>
            {
                // CollectionRewardPanel.InitPanel ignores an index at or past the tab count.
                ui.gameObject.GetComponent<CollectionRewardPanel>().InitPanel(selectedSecondaryTabIndex);
            });
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private void OnClickGetReward()
        {
            // The claim controls are disabled before the request is sent, so a second click can't
            // resend it. On failure they stay this way until the next RefreshRewardTab.
            getRewardBtn.interactable = false;
            Utils.SetActive(rewardUnavaliableBtn, true);
            
            var tabId = collectionTabDatas[selectedSecondaryTabIndex].tabId;
            // The tab and reward are captured now, so the response marks the reward that was
            // claimed even if the selected tab changes meanwhile.
            var claimedTabIndex = selectedSecondaryTabIndex;
            var claimedRewardIndex = rewardIndex;
            Singleton<CollectionManager>.Inst.SendGetRewardReq(tabId, minTargetCollectCount, (code, msg) =>
            {
                if (code == NetworkErrorCode.Success)
                {
                    // 刷新本地状态，Panel刷新
                    collectionTabDatas[claimedTabIndex].rewardDatas[claimedRewardIndex].isReceived = true;
                    // The redraw uses whichever tab is selected when the response arrives.
                    RefreshRewardTab();
                }
                else
                {
                    LoggerUtils.LogError($"Get reward error: code:{code} message:{msg}", "CollectionPanel");
                }
            });
        }

        private void OnClickUnableGetReward()
        {
            Baidu.Meta.MCK.UI.Utils.ShowTips("当前无法领取奖励");
        }

        private void OnClickClose()
        {
            Utils.Close(this.gameObject);
        }

        private void OnClickOpenTip()
        {
            Utils.OpenWindow("UI/Collection/CollectionTipWindow.prefab", ui =>
            {
                // The tip window needs a child named "Close"; its listener closes the window and
                // then removes all of its own listeners.
                Button closeBtn = ui.gameObject.transform.Find("Close").GetComponent<Button>();
                closeBtn.onClick.AddListener(() =>
                {
                    Utils.Close(ui.gameObject);
                    closeBtn?.onClick.RemoveAllListeners();
                });
            });
        }
    }
}
