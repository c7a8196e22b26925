using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// A scrolling grid on a ScrollRect's object that shows its data provider with only as many
    /// cells as the view holds: clones of RenderGO, each with a DynamicInfinityItem, handed other
    /// entries as the list scrolls. RowCount cells stand side by side across the scroll direction
    /// (down, or right when isHorizontal), each CellSize big with SpacingSize between them.
    /// </summary>
    public class DynamicInfinityListRenderer : XRBehaviour
    {
        public GameObject RenderGO;
        public bool isHorizontal;
        public Vector2 CellSize;
        public Vector2 SpacingSize;
        public int RowCount = 1;
        public float topPadding;
        public float leftPadding;

        /// <summary>
        /// True once InitRendererList has finished; nothing is drawn before.
        /// </summary>
        public bool mHasInited { get; private set; }

        private ScrollRect mScrollRect;
        private IList mDataProviders = new List<object>();
        private DynamicInfinityItem.OnSelect mOnSelect;
        private DynamicInfinityItem.OnUpdateData mOnUpdate;
        private readonly List<DynamicInfinityItem> mItems = new List<DynamicInfinityItem>();
        private readonly List<int> mItemIndexes = new List<int>();
        private Vector2 mLastContentPos;
        private bool mDirty;

        /// <summary>
        /// Waits one frame, so the view has its size, then hides the template and calls callback.
        /// </summary>
        public void InitRendererList(DynamicInfinityItem.OnSelect OnSelect, DynamicInfinityItem.OnUpdateData OnUpdate, Action callback = null)
        {
            mOnSelect = OnSelect;
            mOnUpdate = OnUpdate;
            mScrollRect = GetComponent<ScrollRect>();
            StartCoroutine(InitNextFrame(callback));
        }

        private IEnumerator InitNextFrame(Action callback)
        {
            yield return null;
            if (RenderGO != null)
                RenderGO.SetActive(false);
            mHasInited = true;
            RefreshDataProvider();
            callback?.Invoke();
        }

        public void SetDataProvider(IList datas)
        {
            mDataProviders = datas ?? new List<object>();
            RefreshDataProvider();
        }

        public IList GetDataProvider()
        {
            return mDataProviders;
        }

        /// <summary>
        /// Sizes the content for the provider; on the next Update every shown cell gets its entry
        /// again, so a cell whose handler changed the provider keeps its entry until then.
        /// </summary>
        public void RefreshDataProvider()
        {
            if (!mHasInited)
                return;
            int lines = (mDataProviders.Count + LineSize - 1) / LineSize;
            RectTransform content = mScrollRect.content;
            if (isHorizontal)
                content.sizeDelta = new Vector2(leftPadding + lines * Step, content.sizeDelta.y);
            else
                content.sizeDelta = new Vector2(content.sizeDelta.x, topPadding + lines * Step);
            mDirty = true;
        }

        /// <summary>
        /// Puts every cell back to its own size, as a clone under a scaled canvas may come out
        /// scaled.
        /// </summary>
        public void ReScaleItem()
        {
            foreach (DynamicInfinityItem item in mItems)
            {
                item.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// After delay seconds, scrolls so that the line of the target entry comes first in view.
        /// </summary>
        public void LocateRenderItemAtTarget(object target, float delay)
        {
            Locate(mDataProviders.IndexOf(target), delay);
        }

        /// <summary>
        /// As LocateRenderItemAtTarget; target may also be the index of the entry.
        /// </summary>
        public void LocateRenderItemAtIndex(object target, float delay)
        {
            Locate(target is int index ? index : mDataProviders.IndexOf(target), delay);
        }

        private void Locate(int index, float delay)
        {
            if (index < 0 || !mHasInited)
                return;
            if (delay > 0)
                StartCoroutine(LocateLater(index, delay));
            else
                ScrollToLine(index / LineSize);
        }

        private IEnumerator LocateLater(int index, float delay)
        {
            yield return new WaitForSeconds(delay);
            ScrollToLine(index / LineSize);
        }

        private void ScrollToLine(int line)
        {
            RectTransform content = mScrollRect.content;
            float max = Math.Max(0f, ContentLength - ViewLength);
            float offset = Math.Min(max, Math.Max(0f, (isHorizontal ? leftPadding : topPadding) + line * Step));
            content.anchoredPosition = isHorizontal ? new Vector2(-offset, content.anchoredPosition.y) : new Vector2(content.anchoredPosition.x, offset);
            Render(false);
        }

        public override void Update()
        {
            if (mHasInited && (mDirty || mScrollRect.content.anchoredPosition != mLastContentPos))
            {
                Render(mDirty);
                mDirty = false;
            }
        }

        private int LineSize => Math.Max(1, RowCount);
        private float Step => isHorizontal ? CellSize.x + SpacingSize.x : CellSize.y + SpacingSize.y;
        private float ContentLength => isHorizontal ? mScrollRect.content.sizeDelta.x : mScrollRect.content.sizeDelta.y;
        private float ViewLength
        {
            get
            {
                RectTransform view = mScrollRect.viewport != null ? mScrollRect.viewport : mScrollRect.content;
                return isHorizontal ? view.rect.width : view.rect.height;
            }
        }

        /// <summary>
        /// Shows the entries of the lines in view (one line more for the part-shown one), making
        /// cells as needed and hiding the rest. A cell gets its entry only when it changes, or
        /// always when force is set.
        /// </summary>
        private void Render(bool force)
        {
            RectTransform content = mScrollRect.content;
            mLastContentPos = content.anchoredPosition;
            float offset = (isHorizontal ? -mLastContentPos.x - leftPadding : mLastContentPos.y - topPadding);
            int firstLine = Step > 0 ? Math.Max(0, (int)Math.Floor(offset / Step)) : 0;
            int lineCount = Step > 0 ? (int)Math.Ceiling(ViewLength / Step) + 1 : 1;
            int first = firstLine * LineSize;
            int count = Math.Min(lineCount * LineSize, Math.Max(0, mDataProviders.Count - first));
            while (mItems.Count < count && RenderGO != null)
            {
                GameObject go = Instantiate(RenderGO, content);
                go.SetActive(true);
                DynamicInfinityItem item = go.GetComponent<DynamicInfinityItem>();
                item.OnSelectHandler = mOnSelect;
                item.OnUpdateDataHandler = mOnUpdate;
                mItems.Add(item);
                mItemIndexes.Add(-1);
            }
            for (int i = 0; i < mItems.Count; i++)
            {
                DynamicInfinityItem item = mItems[i];
                if (i >= count)
                {
                    item.gameObject.SetActive(false);
                    mItemIndexes[i] = -1;
                    continue;
                }
                int index = first + i;
                int line = index / LineSize;
                int place = index % LineSize;
                RectTransform rt = item.transform as RectTransform;
                if (rt != null)
                {
                    rt.anchoredPosition = isHorizontal
                        ? new Vector2(leftPadding + line * Step, -(topPadding + place * (CellSize.y + SpacingSize.y)))
                        : new Vector2(leftPadding + place * (CellSize.x + SpacingSize.x), -(topPadding + line * Step));
                }
                item.gameObject.SetActive(true);
                if (force || mItemIndexes[i] != index)
                {
                    mItemIndexes[i] = index;
                    item.SetData(mDataProviders[index]);
                }
            }
        }
    }
}
