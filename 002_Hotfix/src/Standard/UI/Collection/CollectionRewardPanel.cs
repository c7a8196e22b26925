/*
 * Lists every reward tier of one collection tab. Awake binds the close button, a template row and
 * the row parent. InitPanel ignores an index at or past the tab count, destroys the existing rows,
 * and then clones the template once per reward in that tab's rewardDatas.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionRewardPanel : XRBehaviour
    {
        private Button closeBtn;
        private GameObject itemPrefab;
        private Transform itemParent;
        
        public override void Awake()
        {
            closeBtn = Utils.Get(0, this).GetComponent<Button>();
            itemPrefab = Utils.Get(1, this);
            itemParent = Utils.Get(2, this).transform;
            
            closeBtn.onClick.AddListener(OnClickClose);
        }

        public void InitPanel(int index)
        {
            if (Singleton<CollectionManager>.Inst.collectionData.tabDatas.Count <= index)
                return;
            
            for (int i = 0; i < itemParent.childCount; i++)
            {
                // Destroy runs at the end of the frame, so childCount stays constant and every old
                // row is visited.
                GameObject.Destroy(itemParent.GetChild(i).gameObject);
            }

            var datas = Singleton<CollectionManager>.Inst.collectionData.tabDatas[index].rewardDatas;
            for (int i = 0; i < datas.Length; i++)
            {
                GameObject item = GameObject.Instantiate(itemPrefab);
                // Assigning transform.parent keeps the world transform, which is why the scale is
                // reset below.
                item.transform.parent = itemParent;
                // Activated first, so the row's Awake has bound its fields before InitRewardItem.
                item.SetActive(true);
                item.GetComponent<CollectionRewardItem>().InitRewardItem(datas[i]);
                item.transform.localScale = Vector3.one;
            }
        }

        private void OnClickClose()
        {
            Utils.Close(this.gameObject);
        }
    }
}
