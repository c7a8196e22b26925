/*
 * Base for popup windows. RefreshUI stores the PopObj, lets the subclass fill its widgets through
 * refreshUI, then activates the object, so filling always happens before showing.
 */
using Baidu.Meta.MCK.UI.Protocol;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;

namespace Hotfix.Standard.UI
{
    public abstract class PopWindowBase : XRBehaviour
    {
		public PopObj PopInfo;

		protected abstract void refreshUI(PopObj pop);

		public void RefreshUI(PopObj pop)
		{
			PopInfo = pop;
			this.refreshUI(pop);
			Utils.SetActive(this.BaseMono, true);
		}
    }
}
