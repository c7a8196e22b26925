using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// A cell of a DynamicInfinityListRenderer. Cells are reused: the renderer hands a cell new
    /// data with SetData whenever it shows another entry, and the cell redraws in OnRenderer.
    /// </summary>
    public class DynamicInfinityItem : XRBehaviour
    {
        public delegate void OnSelect(DynamicInfinityItem item);
        public delegate void OnUpdateData(DynamicInfinityItem item);

        public OnSelect OnSelectHandler;
        public OnUpdateData OnUpdateDataHandler;

        /// <summary>
        /// Set by the subclass once it has looked up its widgets.
        /// </summary>
        protected bool Initialized;

        protected object mData;

        public void SetData(object data)
        {
            mData = data;
            OnRenderer();
            OnUpdateDataHandler?.Invoke(this);
        }

        public object GetData()
        {
            return mData;
        }

        public T GetData<T>()
        {
            return (T)mData;
        }

        /// <summary>
        /// Draws the cell from its data.
        /// </summary>
        protected virtual void OnRenderer()
        {
        }

        /// <summary>
        /// A UI event on the cell selects it.
        /// </summary>
        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            OnSelectHandler?.Invoke(this);
            return base.OnUIEventListener(EventType, go);
        }
    }
}
