/*
 * Scrollable grid of IsvUIManager.datas, drawn with IsvItemUi cells, which reacts to four
 * messages. A floor-group choice scrolls the grid, and a VR item click enables the confirm button.
 * A non-VR click and a VR confirmation both end in OnClickItem, which closes the panel, saves the
 * new floor and asks the manager to transfer. On VR an item is therefore chosen in two steps,
 * selection then confirmation; elsewhere one click transfers.
 */
using UnityEngine;
using Baidu.Meta.MCK.UI;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Config.Define.ISV;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;

namespace Hotfix.Standard.UI.ISV
{
    class IsvShowPanel : ScrollViewPanel<IsvItemData>
    {
        private GameObject _downloadDynamicList;
        private GameObject _ScrollBar;
        private DynamicInfinityListRenderer _renderList;

        private Button vrConfirmBtn;

        public override void Awake()
        {
            base.Awake();
            // Slot 3, the confirm button, is read only on VR, so vrConfirmBtn stays null on other
            // platforms and SetVrConfirmBtn checks for that.
            m_Item = Utils.Get(0, this);
            _downloadDynamicList = Utils.Get(1, this);
            _ScrollBar = Utils.Get(2, this);
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                vrConfirmBtn = Utils.Get(3,this).GetComponent<Button>();
            }
            m_dataList = IsvUIManager.Inst.datas;

            var pulllUIListenr = _downloadDynamicList.GetComponent<DynamicInfinityListRenderer>();
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // Cell sizes and spacing differ by platform, and the VR layout uses smaller values
                // throughout.
                SetParam(pulllUIListenr, m_Item, false, 120f, 178f, 20f, 18f, 4);
            }
            else
            {
                SetParam(pulllUIListenr, m_Item, false, 220f, 326f, 40f, 30f, 5);
            }

            _renderList = pulllUIListenr;
            // The first Refresh runs in the init callback. OnEnable skips refreshing until the
            // renderer reports mHasInited.
            InitRendererList(null, null, () =>
            {
                Refresh();
            });
            RegisterMsg();
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "ISV_ITEM_VR_CLICK")
            {
                if (IsvUIManager.Inst.vrClickData != null)
                {
                    Baidu.Meta.MCK.MetaCore.Utils.Send(IsvMsg.ISV_MSG_CONFIRM_VRCLICK_ITEM.ToString(), IsvUIManager.Inst.vrClickData);
                }
            }
            return base.OnUIEventListener(EventType, go);
        }
        private void SetVrConfirmBtn(bool result)
        {
            if (vrConfirmBtn != null)
            {
                vrConfirmBtn.interactable = result;
            }
        }
        /// <summary>
        /// Scrolls to the first item whose floor lies in the chosen group. With 20 per group, group
        /// 2 covers floors 41 to 60, as its label "041-060" reads.
        /// </summary>
        private void ReceiveClickFloor(IMessage rMessage)
        {
            // Data is the group index sent by IsvUIManager.ChangeCurrentChooseFloorIndex.
            int index = (int)rMessage.Data;
            //在此之前都是按每一层存储的数据，因为要实现一个层级下可以查看到多个,所以增加一层索引
            IsvItemData _temp = null;
            // a and b bound the group's floors as a half-open range. With oneGroupNum 20 and index
            // 2, a is 41 and b is 61.
            int a = IsvUIManager.Inst.oneGroupNum * index + 1;
            int b = IsvUIManager.Inst.oneGroupNum * (index + 1) + 1;
            // Items are scanned in list order, so the first item in the list whose floor falls in
            // the range wins, even if it is not the lowest floor. If none matches, the view does
            // not move.
            for (int i = 0; i < m_dataList.Count; i++)
            {
                for (int j = a; j < b; j++)
                {
                    if (m_dataList[i].floor == j)
                    {
                        _temp = m_dataList[i];
                        break;
                    }
                }
                if (_temp != null)
                {
                    break;
                }

            }
            if (_temp != null)
            {
                _renderList.LocateRenderItemAtTarget(_temp, 0.5f);
            }
        }

        private void Refresh()
        {
            m_dataList = IsvUIManager.Inst.datas;
            RefreshUI();
        }

        public override void OnEnable()
        {
            // The confirm button starts disabled each time the panel is shown, until a VR
            // selection enables it.
            SetVrConfirmBtn(false); ;
            if (_renderList != null && !_renderList.mHasInited)
            {
                return;
            }
            Refresh();
        }
        private void OpenVrConfirmBtn(IMessage m)
        {
            // Selecting the floor the player is already on keeps the confirm button disabled.
            SetVrConfirmBtn(IsvUIManager.Inst.currentFloor != ((IsvItemData)(m.Data)).floor);
        }

        private void OnClickItem(IMessage m)
        {
            IsvItemData info = (IsvItemData)(m.Data);
            // Choosing the current floor only shows a tip and leaves the panel open.
            if (IsvUIManager.Inst.currentFloor == info.floor)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("您当前正在共创⼤堂");
                return;
            }
            // The panel is closed and currentFloor is saved before the transfer request. The saved
            // floor therefore changes even if Transfer returns early for a missing NPC or
            // function.
            IsvUIManager.Inst.ClosePanel();
            IsvUIManager.Inst.currentFloor = info.floor;
            // The exit entry passes an empty space id, which makes the manager prefer a function
            // whose Type is not trans_isv and reset currentFloor to 1. Other items transfer to
            // their defaultSpaceId.
            if (((IsvItemData)(m.Data)).index == 0)
            { 
                IsvUIManager.Inst.Transfer("");
            }
            else
            {
                IsvUIManager.Inst.Transfer(info.defaultSpaceId);
            }

        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            CancelRegisterMsg();
        }
        private void RegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(IsvMsg.ISV_MSG_CLICKFLOORITEM.ToString(), ReceiveClickFloor);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(IsvMsg.ISV_MSG_VRCLICKSHOWIMGITEM.ToString(), OpenVrConfirmBtn);

            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(IsvMsg.ISV_MSG_CLICKSHOWIMGITEM.ToString(), OnClickItem);
            // The VR confirmation and the non-VR click share one handler. The confirmation carries
            // vrClickData as its payload.
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(IsvMsg.ISV_MSG_CONFIRM_VRCLICK_ITEM.ToString(), OnClickItem);
        }

        private void CancelRegisterMsg()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(IsvMsg.ISV_MSG_CLICKFLOORITEM.ToString(), ReceiveClickFloor);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(IsvMsg.ISV_MSG_VRCLICKSHOWIMGITEM.ToString(), OpenVrConfirmBtn);

            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(IsvMsg.ISV_MSG_CLICKSHOWIMGITEM.ToString(), OnClickItem);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(IsvMsg.ISV_MSG_CONFIRM_VRCLICK_ITEM.ToString(), OnClickItem);
        }
    }
}
