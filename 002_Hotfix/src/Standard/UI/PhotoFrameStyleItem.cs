/*
 * One photo slot in a frame style. A button on the same object toggles the slot's selected flag
 * and reports the new state through OnSelectItemEvent. SetUISelected lets the owning style set
 * that state and the selection frame without raising the event. SetPhotoImage turns a texture into
 * a full-size sprite with a center pivot and fits it inside the selection frame's size, recorded
 * in Awake.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class PhotoFrameStyleItem : XRBehaviour
    {
        private Image photoRes;
        private GameObject photoFrameSelected;

        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
        }

        /// <summary>
        /// 选中状态要通知切换到当前格子
        /// </summary>
        public Action<PhotoFrameStyleItem, bool> OnSelectItemEvent;
        public override void Awake()
        {
            var btn = base.BaseMono.gameObject.GetComponent<Button>();

            this.photoRes = base.BaseMono.ExtralDatas[0].parama.GetComponent<Image>();
            this.photoFrameSelected = base.BaseMono.ExtralDatas[1].parama.gameObject;
            // The selection frame's size at Awake is the box every photo is fitted into, and the
            // size ClearPhotoImage restores.
            this.frameSize = this.photoFrameSelected.GetComponent<RectTransform>().sizeDelta;
            btn.onClick.AddListener(() => {
                this.isSelected = !this.isSelected;
                this.OnSelectItemEvent?.Invoke(this, this.isSelected);
            });
        }

        public void SetPhotoImage(Texture2D tex, bool IsTextureRotY180 = false)
        {
            Rect rect = new Rect(0, 0, tex.width, tex.height);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            Sprite sp = Sprite.Create(tex, rect, pivot);
            this.photoRes.sprite = sp;
            if (IsTextureRotY180)
            {
                photoRes.transform.localRotation = Quaternion.Euler(180, 0, 0);
            }
            else
            {
                photoRes.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            this.AutoPhotoSize(tex);
        }

        public UnityEngine.Vector2 frameSize;
        void AutoPhotoSize(Texture t)
        {
            // Keeps the texture's aspect ratio inside frameSize: with a 200x100 frame, a 400x100
            // texture gives ratio 4, and 4*100 > 200, so the photo becomes 200x50; a 100x200
            // texture gives ratio 0.5 and becomes 50x100.
            float ratio = Mathf.Abs((float)t.width / t.height);
            Vector2 changeSize = frameSize;
            if (ratio * frameSize.y > frameSize.x)
            {
                changeSize.x = frameSize.x;
                changeSize.y = frameSize.x / ratio;
            }
            else
            {
                changeSize.x = ratio * frameSize.y;
                changeSize.y = frameSize.y;
            }
            photoRes.GetComponent<RectTransform>().sizeDelta =
            changeSize;
        }

        public void ClearPhotoImage()
        {
            this.photoRes.sprite = null;
            photoRes.GetComponent<RectTransform>().sizeDelta = frameSize;
        }

        /// <summary>
        /// Unlike the texture overload, this sets no rotation and no size, so the previous
        /// sizeDelta stays.
        /// </summary>
        public void SetPhotoImage(Sprite sp)
        {
            this.photoRes.sprite = sp;
        }

        public void SetUISelected(bool val)
        {
            this.isSelected = val;
            this.photoFrameSelected?.SetActive(val);
        }
    }

}
