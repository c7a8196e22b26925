/*
 * Hosts the mansion list window. Awake looks up the list renderer and close button from
 * ExtralDatas slots 0 and 1, SetMansionListData passes the list to the renderer, and a UI event
 * named "EnterSpace" becomes an OnItemClick call carrying the clicked row's MansionItem. The close
 * button closes the panel's GameObject through UIManager.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using ZionData = Baidu.VR.LitJson.JsonData;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;

using Baidu.VR.LitJson;
using Baidu.VR;
using Baidu.VR.Zion;

using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Hotfix.Core;
using Baidu.Meta.MCK.UI;
using Hotfix.Standard.Core;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Protocol;



namespace Hotfix.Standard.Mansion
{
    public class MansionPanel : XRBehaviour
    {
        ListDataRender m_listDataRender;
        Button m_closeBtn;

        public System.Action<MansionItem> OnItemClick;

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "EnterSpace")
            {
                // The event's GameObject must carry a MansionItemUI, whose stored data is cast
                // back to MansionItem.
                MansionItemUI itemUI = go.GetComponent<MansionItemUI>();
                OnItemClick?.Invoke((MansionItem)itemUI.data);
                return false;
            }
            // "EnterSpace" returns false and every other event type returns true.
            return true;
        }

        public override void Awake()
        {
            m_listDataRender = BaseMono.ExtralDatas[0].parama.GetComponent<ListDataRender>();
            m_closeBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            // Awake subscribes the close handler, so it runs once per panel instance.
            m_closeBtn.onClick.AddListener(OnCloseClick);


        }

        void OnCloseClick()
        {
            Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Close(this.BaseMono.gameObject);
        }

        public void SetMansionListData(ZData data)
        {
            m_listDataRender.setData(data);
        }
    }
}
