/*
 * Wraps a DynamicInfinityListRenderer so a panel can set its layout, feed it items and refresh it.
 * SetParam stores the renderer and template item that every other method uses. InitRendererList
 * then initializes the renderer, after which RefreshUI can hand m_dataList to it. Add and Remove
 * change the renderer's own data provider and refresh it, while OnEnable and RefreshUI push
 * m_dataList again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public class ScrollViewPanel<T> : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        protected List<T> m_dataList;
        public DynamicInfinityListRenderer m_Dlist;
        protected GameObject m_Item;
        
        /// <summary>
        /// Shorter overload that passes zero for both top and left padding.
        /// </summary>
        public void SetParam(DynamicInfinityListRenderer dlist, GameObject item, bool isHorizontal, float cellSizeX, float cellSizeY, float spacingSizeX, float spacingSizeY, int rowCount)
        {
            SetParam(dlist, item, isHorizontal, cellSizeX, cellSizeY, spacingSizeX, spacingSizeY, 0, 0, rowCount);
        }

        public void SetParam(DynamicInfinityListRenderer dlist, GameObject item, bool isHorizontal, float cellSizeX, float cellSizeY, float spacingSizeX, float spacingSizeY, float topPadding, float leftPadding, int rowCount)
        {
            m_Dlist = dlist;
            m_Item = item;
            m_Dlist.RenderGO = m_Item;
            m_Dlist.isHorizontal = isHorizontal;
            m_Dlist.CellSize.x = cellSizeX;
            m_Dlist.CellSize.y = cellSizeY;
            m_Dlist.SpacingSize.x = spacingSizeX;
            m_Dlist.SpacingSize.y = spacingSizeY;
            m_Dlist.RowCount = rowCount;
            m_Dlist.topPadding = topPadding;
            m_Dlist.leftPadding = leftPadding;
        }
        
        public void InitRendererList(DynamicInfinityItem.OnSelect OnSelect = null, DynamicInfinityItem.OnUpdateData OnUpdate = null, System.Action callback = null)
        {
            m_Dlist.InitRendererList(OnSelect,OnUpdate,callback);
        }
        public void Add(T item)
        {
            m_Dlist.GetDataProvider().Add(item);
            m_Dlist.RefreshDataProvider();
        }

        public void Remove(T item)
        {
            m_Dlist.GetDataProvider().Remove(item);
            m_Dlist.RefreshDataProvider();
        }

        public void LocateRenderItemAtTarget(object target, float delay)
        {
            m_Dlist.LocateRenderItemAtTarget(target, delay);
        }
        /// <summary>
        /// Forwards target to the renderer's index-based locate method, not the target-based one.
        /// </summary>
        public void LocateRenderItemAtTargetTwo(object target, float delay)
        {
            m_Dlist.LocateRenderItemAtIndex(target, delay);
        }
        public override void OnEnable()
        {
            RefreshUI();
        }

        public void RefreshUI()
        {
            // Returns early until the renderer exists and reports mHasInited, so an OnEnable
            // before initialization changes nothing and OnRefreshUI only runs after a real
            // refresh.
            if (m_Dlist == null || !m_Dlist.mHasInited)
                return;

            m_Dlist?.SetDataProvider(m_dataList);
            m_Dlist.ReScaleItem();
            OnRefreshUI();
        }

        /// <summary>
        /// Refreshes the renderer's current data provider without pushing m_dataList again or
        /// calling ReScaleItem or OnRefreshUI.
        /// </summary>
        public void RefreshUI_NoSort()
        {
            m_Dlist?.RefreshDataProvider();
        }

        /// <summary>
        /// Hook for subclasses, called at the end of a successful RefreshUI.
        /// </summary>
        public virtual void OnRefreshUI()
        {
        }

    }
}
