/*
 * List item that shows a character portrait. SetData passes the item's image name to a coroutine.
 * The coroutine loads the named sprite atlas through Addressables once, caches it for later calls,
 * and puts the named sprite on the icon image. Hover events show a highlight only while the item
 * is not selected. Selecting shows the selected overlay and hides that highlight. The cached atlas
 * is released when the object is destroyed.
 */
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using UnityEngine.U2D;
using UnityEngine.UI;
using Utils = Baidu.APPFramework.Utility.Utils;

namespace Hotfix.Standard.UI
{
    public class CharacterIcon : ItemBase
    {
        private Image _selected;
        private Image _icon;
        private Image _hover;
        private SpriteAtlas atlas;

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "HoverEnter")
            {
                if (!selected && _hover != null)
                {
                    _hover.gameObject.SetActive(true);
                }

                return false;
            }

            if (EventType == "HoverExit")
            {
                if (_hover != null) _hover.gameObject.SetActive(false);

                return false;
            }

            return true;
        }

        public override void Awake()
        {
            // ExtralDatas slot 0 is the selected overlay, slot 1 the icon, and an optional slot 2
            // the hover highlight; with fewer than three slots _hover stays null and every hover
            // step is skipped.
            _selected = BaseMono.ExtralDatas[0].parama.GetComponent<Image>();
            _icon = BaseMono.ExtralDatas[1].parama.GetComponent<Image>();
            if (BaseMono.ExtralDatas.Count >= 3)
            {
                _hover = BaseMono.ExtralDatas[2].parama.GetComponent<Image>();
            }
        }

        public override void SetData(ZData data)
        {
            base.SetData(data);

            var character = data as CharacterItem;
            StartCoroutine(_setIconImage(character.imageName));
        }

        private IEnumerator _setIconImage(string spriteName)
        {
            // imageName must contain at least one '/': the part before it is the atlas address and
            // the part after it names the sprite, e.g. "Heads/face_01.png" loads atlas "Heads" and
            // shows sprite "face_01"; with no '/' strs[1] is out of range.
            var strs = spriteName.Split('/');
            if (atlas == null)
            {
                var operation = InternalAddressable.LoadAssetAsync<SpriteAtlas>(strs[0]);
                yield return operation;
                atlas = operation.Result;
            }

            var iconPath = Path.GetFileNameWithoutExtension(strs[1]);
            if (!Utils.IsNullOrEmpty(iconPath))
            {
                _icon.sprite = atlas.GetSprite(iconPath);
            }

            yield return null;
        }

        public override void OnDestroy()
        {
            if (atlas != null)
            {
                InternalAddressable.Release(atlas);
            }
        }

        public override void SetSelected(bool selected)
        {
            base.SetSelected(selected);
            _selected.gameObject.SetActive(selected);
            if ((_hover != null) & selected) _hover.gameObject.SetActive(!selected);
        }
    }
}
