/*
 * List item for a skin color swatch. SetData paints the normal, selected and optional hover images
 * with the color's r, g and b at full alpha. The selected image shows only while the item is
 * selected, and hover events show the hover image only when the item is not selected.
 */
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.Config.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class SkinItem : ItemBase
    {
        private Image _normalImage;
        private Image _selectedImage;
        private Image _hoverImage;

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            // Returns false for the two hover events it handles and true for any other event type.
            if (EventType == "HoverEnter")
            {
                if (_hoverImage != null && !selected)
                {
                    _hoverImage.gameObject.SetActive(true);
                }

                return false;
            }

            if (EventType == "HoverExit")
            {
                if (_hoverImage != null)
                {
                    _hoverImage.gameObject.SetActive(false);
                }

                return false;
            }

            return true;
        }

        public override void Awake()
        {
            _normalImage = BaseMono.ExtralDatas[0].parama.GetComponent<Image>();
            _selectedImage = BaseMono.ExtralDatas[1].parama.GetComponent<Image>();
            if (BaseMono.ExtralDatas.Count >= 3)
            {
                _hoverImage = BaseMono.ExtralDatas[2].parama.GetComponent<Image>();
            }
        }

        public override void SetData(ZData data)
        {
            base.SetData(data);
            // data must be a SkinColor; otherwise the cast gives null and reading r throws.
            var skinColor = data as SkinColor;
            var color = new Color(skinColor.r, skinColor.g, skinColor.b);
            _normalImage.color = color;
            _selectedImage.color = color;
            if(_hoverImage != null) _hoverImage.color = color;
        }

        public override void SetSelected(bool selected)
        {
            base.SetSelected(selected);
            _selectedImage.gameObject.SetActive(selected);
            // Selecting hides the hover image; after deselecting it stays hidden until the next
            // HoverEnter.
            if ((_hoverImage != null) & selected) _hoverImage.gameObject.SetActive(!selected);
        }
    }
}
