/*
 * Base for panels that drive a BaseInteractiveObj. OnInit stores the object, and SetState asks it
 * to act, then lets the subclass update its own widgets through OnSetState. A subclass may
 * subscribe to the shared "CloseInteractionPanel" message, which hides the panel. That listener is
 * removed when the panel is destroyed.
 */
using Hotfix.Standard.NPC;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Baidu.APPFramework.Utility;
using UnityEngine;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;

namespace Hotfix.Standard.UI.Interactive
{
    public abstract class BaseInteractionPanel : XRBehaviour
    {
        public BaseInteractiveObj IteractiveObj;

        public abstract void OnSetState(bool isOn);

        public virtual void SetState(bool isOn)
        {
            if (IteractiveObj == null)
            {
                LoggerUtils.LogError("请先初始化 IteractiveObj", "");
            }
            else
            {
                IteractiveObj.DoAction(isOn);
            }
            // OnSetState runs even when no object was set, so the widgets still switch while the
            // missing object is only logged.
            OnSetState(isOn);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            RemoveEvent();
        }

        public virtual void OnInit(BaseInteractiveObj logic)
        {
            IteractiveObj = logic;
        }
        /// <summary>
        /// 注册关闭交互UI事件
        /// </summary>
        protected void RegisterCloseEvent()
        {
            MessageDispatcher.AddListener("CloseInteractionPanel", OnCloseInteractionPanel);
        }

        protected void RemoveEvent()
        {
            MessageDispatcher.RemoveListener("CloseInteractionPanel", OnCloseInteractionPanel);
        }

        protected void OnCloseInteractionPanel(IMessage msg)
        {
            this.gameObject?.SetActive(false);
        }
    }
}
