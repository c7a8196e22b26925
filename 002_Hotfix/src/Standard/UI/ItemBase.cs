/*
 * Stores a data object, a selection flag and an index, and sends each property's setter through a
 * virtual Set method so subclasses can react to changes.
 */
using Baidu.Meta.MCK.BeginnerGuide;
using Baidu.Meta.MCK.Config.Protocol;
using Hotfix.Standard.Core;
using Hotfix.Standard.UI;
using UnityEngine;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.UI
{    
    public class ItemBase : XRBehaviour, ISelect, IData, IIndex
    {
        protected ZData _data = null;
        protected bool va = false;
        protected int _index;

        /// <summary>
        /// Assigning any of these properties runs the matching Set method, including overrides;
        /// writing the backing fields directly bypasses them.
        /// </summary>
        public ZData data{get { return _data; } set { SetData(value); }}
        public bool selected { get { return va; } set { SetSelected(value); } }
        public int index { get { return _index; } set { SetIndex(value); } }

        public virtual void SetData(ZData  data) {  _data = data;  }
        public virtual void SetSelected(bool selected) { va = selected; }
        public virtual void SetIndex(int index) { _index = index; }

    }
}
