/*
 * A detail view for one collection item. Awake binds child widgets by index and hooks up four
 * buttons. InitPanel copies the item's fields into the texts and sprites, remembers the item id,
 * and resets the view to its unzoomed state. Zoom in and zoom out switch between the normal layout
 * and a full-size image. Return reopens the collection panel held by CollectionManager, and go-to
 * closes this panel and sends a transport request for the remembered id.
 */
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Collection
{
    public class CollectionDetailPanel : XRBehaviour
    {
        private Button returnBtn;
        private Button zoomBtn;
        private Button gotoBtn;
        private GameObject title;
        private GameObject desc;
        private GameObject zoomImg;
        private Button closeZoomBtn;
        
        private Image smallImg;
        private Image bigImg;
        private Text collectionNameText;
        private Text titleText;
        private Text collectedTimeText;
        private Text employeeText;
        private Text descText;
        
        /// <summary>
        /// InitPanel stores this so OnClickGoTo has the id without keeping the data object. It
        /// stays 0 until InitPanel runs.
        /// </summary>
        private long itemId;

        public override void Awake()
        {
            returnBtn = Utils.Get(0, this).GetComponent<Button>();
            zoomBtn = Utils.Get(1, this).GetComponent<Button>();
            gotoBtn = Utils.Get(2, this).GetComponent<Button>();
            title = Utils.Get(3, this);
            desc = Utils.Get(4, this);
            zoomImg = Utils.Get(5, this);
            closeZoomBtn = Utils.Get(6, this).GetComponent<Button>();
            // Index 1 is read twice: the zoom button's own Image also serves as the small
            // thumbnail.
            smallImg = Utils.Get(1,this).GetComponent<Image>();
            collectionNameText = Utils.Get(7,this).GetComponent<Text>();
            bigImg = Utils.Get(8,this).GetComponent<Image>();
            titleText = Utils.Get(9,this).GetComponent<Text>();
            collectedTimeText = Utils.Get(10,this).GetComponent<Text>();
            employeeText = Utils.Get(11,this).GetComponent<Text>();
            descText = Utils.Get(12,this).GetComponent<Text>();
            returnBtn.onClick.AddListener(OnClickReturn);
            zoomBtn.onClick.AddListener(OnClickZoomIn);
            closeZoomBtn.onClick.AddListener(OnClickZoomOut);
            gotoBtn.onClick.AddListener(OnClickGoTo);
        }

        public void InitPanel(CollectionItemData data, Sprite sprite)
        {
            itemId = data.collectionItemId;
            collectionNameText.text = data.name;
            titleText.text = data.name;
            employeeText.text = "";
            descText.text = data.desc;
            // A getTime of 0 shows a fixed text instead of a date. Any other value is multiplied
            // by 1000 before ParseDateTime, so 1700000000 is passed in as 1700000000000.
            collectedTimeText.text = data.getTime == 0? "未下载": string.Format("{0:yyyy/MM/dd HH:mm}", Utils.ParseDateTime(data.getTime * 1000));
            gotoBtn.interactable = data.canArrive;
            smallImg.sprite = sprite;
            bigImg.sprite = sprite;
            // The panel always starts unzoomed, so a panel that was left zoomed shows its normal
            // layout again.
            ZoomImage(false);
        }

        private void OnClickReturn()
        {
            Utils.Close(this.gameObject);
            Utils.Open(Singleton<CollectionManager>.Inst._collectionPanel);
        }

        private void OnClickZoomIn()
        {
            ZoomImage(true);
        }

        private void OnClickZoomOut()
        {
            ZoomImage(false);
        }
        
        private void OnClickGoTo()
        {
            Utils.Close(this.gameObject);
            // The reply is ignored; the empty callback only satisfies the method signature.
            Singleton<CollectionManager>.Inst.SendTransReq(itemId, (code, msg) => { });
        }
        
        private void ZoomImage(bool zoomIn)
        {
            // Zooming in hides the return button, title and description, and shows only the
            // enlarged image layer. Zooming out reverses all four.
            returnBtn.gameObject.SetActive(!zoomIn);
		    title.SetActive(!zoomIn);
            desc.SetActive(!zoomIn);
            zoomImg.SetActive(zoomIn);
        }
    }
}
