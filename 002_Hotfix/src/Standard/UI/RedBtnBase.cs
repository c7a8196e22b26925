/*
 * Base class for buttons that show a red-dot marker. A subclass names the message to watch in
 * SetMsgStr and refreshes the dot in SetNew. On the first Awake or OnEnable, the RedDot child is
 * found, the message name is read, and the class subscribes so that each message calls SetNew.
 * OnDestroy removes the subscription.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR.Zion.Utils;
using com.ootii.Messages;

namespace Hotfix.Standard.UI
{
    public abstract class RedBtnBase : XRBehaviour
    {
        protected bool _initialized = false;
        protected UnityEngine.GameObject _redDot;
        protected string _redMsgStr;

        /// <summary>
        /// Must assign _redMsgStr; if it stays empty, errors are logged and no subscription is
        /// made.
        /// </summary>
        public abstract void SetMsgStr();

        public abstract void SetNew();

        public override void Awake()
        {
            if (!_initialized)
            {
                _iniObj();
            }
            // SetNew runs on Awake and on every OnEnable, so the dot is refreshed each time the
            // button is shown.
            SetNew();
        }

        public override void OnEnable()
        {
            if (!_initialized)
            {
                _iniObj();
            }
            SetNew();
        }

        public override void OnDestroy()
        {
            // If _redMsgStr was never set or the object never initialized, this only logs an
            // error.
            _msgUnRegister();
        }

        private void _iniObj()
        {
            _redDot = this.Get("RedDot");

            // Runs before _checkMsg and _msgRegister because both read _redMsgStr.
            SetMsgStr();
            _checkMsg();
            _msgRegister();

            // Because of this flag, setup and subscription happen only once, even though both
            // Awake and OnEnable try it.
            _initialized = true;
        }

        private void _OnReadMsg(IMessage rMessage)
        {
            SetNew();
        }

        private void _msgRegister()
        {
            if (Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(_redMsgStr))
            {
                Baidu.APPFramework.Utility.LoggerUtils.LogError("@RedBtnBase _msgRegister Error, please set the value of _redMsgStr!", "");
            }
            else
                Baidu.Meta.MCK.MetaCore.Utils.OnReceive(_redMsgStr, _OnReadMsg);
        }

        private void _msgUnRegister()
        {
            if (Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(_redMsgStr))
            {
                Baidu.APPFramework.Utility.LoggerUtils.LogError("@RedBtnBase _msgUnRegister Error, please set the value of _redMsgStr!", "");
            }
            else
                Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(_redMsgStr, _OnReadMsg);
        }

        private void _checkMsg()
        {
            if (string.IsNullOrEmpty(_redMsgStr))
            {
                Baidu.APPFramework.Utility.LoggerUtils.LogError("@RedBtnBase _checkMsg Error, please set the value of _redMsgStr!", "");
            }
        }
    }
}
