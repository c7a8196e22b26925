/*
 * Hands a list to the ListDataRender on the same object, then marks child 0 of this transform as
 * the selected item.
 */
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.Core;

namespace Hotfix.Standard.UI
{
    public class PartsList : XRBehaviour
    {
        private ListDataRender _listDataRender;
        private ZData _currentList;
        
        public override void Awake()
        {

            _listDataRender = this.BaseMono.transform.GetComponent<ListDataRender>();

        }

        public void SetData(ZData list)
        {
            // Passing the same list reference again does nothing, so the current selection
            // survives repeated calls with unchanged data.
            if (list == null || _currentList == list) return;
            _currentList = list;
            _listDataRender.setData(list);
            _listDataRender.SetSelectedItem(BaseMono.transform.GetChild(0).gameObject);
            
         
        }
    }
}
