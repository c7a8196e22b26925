/*
 * Shows the player's coin count on a hand panel and hides it after a quiet spell. The count is
 * checked every frame in Update and also when an UpdateShellCount message arrives. Any change
 * rewrites the text, resets the timer and plays the show animation if the panel was hidden. While
 * the panel is showing, Update adds frame time and plays the hide animation once more than 10
 * seconds pass without a change.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using BaiduVR.HighlightRendering;
using com.ootii.Messages;
using Teleport;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard
{
    public class ShellHandUI : XRBehaviour
    {
        private Text _shellNum;
        private Animation _ani;

        public override void Awake()
        {
            _shellNum = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            _ani = BaseMono.ExtralDatas[1].parama.GetComponent<Animation>();
            MessageDispatcher.AddListener("UpdateShellCount", OnUpdateShellEvent);
        }

        public void OnUpdateShellEvent(IMessage rMessage)
        {
            UpdateShellNum();
        }

        public override void OnEnable()
        {
            _shellNum.text = GlobalData.Instance.CoinXirang.ToString();
        }

        public override void Update()
        {
            UpdateShellNum();


            if(_isShowing)
            {
                _passTime += Time.deltaTime;
                if(_passTime > 10)
                {
                    _isShowing = false;
                    _ani.Play("PickShellHandHide");
                }
            }
        }

        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener("UpdateShellCount", OnUpdateShellEvent);
        }

        /// <summary>
        /// _currentNum starts at 0, so the first check with a non-zero balance counts as a change
        /// and shows the panel.
        /// </summary>
        private long _currentNum;
        private float _passTime;
        private bool _isShowing = false;

        private void UpdateShellNum()
        {
            long num = (long)GlobalData.Instance.CoinXirang;
            if (_currentNum != num)
            {
                _shellNum.text = GlobalData.Instance.CoinXirang.ToString();
                _currentNum = num;
                _passTime = 0;
                if (!_isShowing)
                {
                    _ani.Play("PickShellHandUI");
                }
                _isShowing = true;
            }
        }
    }
}
