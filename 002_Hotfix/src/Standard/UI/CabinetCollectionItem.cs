/*
 * Shows one inventory item as a clickable icon cell in the cabinet editing lists and reports
 * clicks to the panel that owns it. SetData stores the item, its category and the panel, then
 * picks the icon. NFT items load their image through the local cache. Other items use either a
 * built-in atlas sprite or a remotely loaded one. Any failure falls back to a default atlas icon.
 * A click hands this cell to the panel, and the panel calls SetSelected to show or hide the
 * highlight border.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR.Zion.Utils;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.MetaCore;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class CabinetCollectionItem : XRBehaviour
    {
        public PackItemZData data;
        public CabinetItemType type;
        public Image img;

        private Button btn;
        private GameObject border;
        private CabinetEditPanel panel;

        public override void Awake()
        {
            img = this.Get("IconImg").GetComponent<Image>();
            border = this.Get("Border");

            btn = GetComponent<Button>();
            btn.onClick.AddListener(OnClick);
        }

        public void SetData(PackItemZData data, CabinetItemType type, CabinetEditPanel panel)
        {
            this.data = data;
            this.type = type;
            this.panel = panel;
            if (data.IsNFT)
            {
                if (data.NFTCfg == null)
                {
                    // An NFT item with no config yet still gets the default icon, so the cell is
                    // never left blank.
                    Sprite sprite = AtlasManager.Instance.GetIconSprite("icon_discountCoupon_Big1");
                    this.img.sprite = sprite;
                }
                else if (!string.IsNullOrEmpty(data.NFTCfg.ImgUrl))
                {
                    LocalCacheTools.Instance.LoadSprite(data.NFTCfg.ImgUrl, (n, image) =>
                    {
                        // A result code of zero applies the loaded sprite; any other code falls
                        // back to the default icon.
                        if (n == 0)
                            this.img.sprite = image;
                        else
                            this.img.sprite = AtlasManager.Instance.GetIconSprite("icon_discountCoupon_Big1");
                    });
                }
                else
                {
                    this.img.sprite = AtlasManager.Instance.GetIconSprite("icon_discountCoupon_Big1");
                }
            }
            else
            {
                Sprite sprite = AtlasManager.Instance.GetIconSprite("icon_discountCoupon_Big1");
                // A config source other than LOCAL_BUILD_IN or REMOTE assigns nothing, so the
                // image keeps whatever sprite it already had.
                if (data.cfg.CfgSrc == PropConfigSrc.LOCAL_BUILD_IN)
                {
                    sprite = AtlasManager.Instance.GetIconSprite(data.cfg.ItemIconBig);
                    img.sprite = sprite;
                }
                else if (data.cfg.CfgSrc == PropConfigSrc.REMOTE)
                {
                    LocalCacheTools.Instance.LoadSprite(data.cfg.ItemIconBig, (n, image) =>
                    {
                        // On failure the captured sprite still holds the default, so after
                        // logging, the assignment below shows the default icon.
                        if (n == 0)
                            sprite = image;
                        else
                            LoggerUtils.LogError(
                                "@ItemDetails SetData,道具:" + data.cfg.ItemName + ", id:" + data.cfg.StaticID +
                                ", IconUrl: " + data.cfg.IconUrl + " ItemIconBig: " + data.cfg.ItemIconBig +
                                " 路径图片获取失败！", "");
                        this.img.sprite = sprite;
                    });
                }
            }
        }

        private void OnClick()
        {
            // Before SetData has run, panel is null and a click does nothing.
            panel?.SetSelected(this);
        }

        public void SetSelected(bool selected)
        {
            border.SetActive(selected);
        }
    }
}
