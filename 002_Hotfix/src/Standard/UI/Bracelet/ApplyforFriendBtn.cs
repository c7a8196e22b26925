/*
 * Shows either an add-friend button or a remove-friend button and opens the matching follow-up
 * view when one is clicked. Awake binds four transforms from BaseMono.ExtralDatas, Start reads
 * isFriend once to choose which button is visible, and OnUIEventListener sends four event names to
 * their click handlers. It returns false once one of those names is handled and true for any other
 * name.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI.Bracelet
{
    //申请添加好友的按钮
    public class ApplyforFriendBtn : XRBehaviour
    {
        /// <summary>
        /// Bound from ExtralDatas slot 0; slots 1 to 3 fill the next three fields in order, so the
        /// list needs at least four entries or Awake throws.
        /// </summary>
        private Transform _applyforBtn;
        private Transform _applyFinished;
        private Transform _removeFriendBtn;
        private Transform _secondConfirm;
        private bool isFriend = false;


        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            if (EventType == "applyfor")
            {
                OnClickApplyforBtn();
                return false;
            }

            if (EventType == "removeFriend")
            {
                OnClickRemoveFriendBtn();
                return false;
            }

            if (EventType == "secondConfirm")
            {
                OnClickSecondConfirmBtn();
                return false;
            }

            if (EventType == "cancelConfirm")
            {
                OnClickCancelConfirmBtn();
                return false;
            }

            return true;
        }

        public override void Awake()
        {
            _applyforBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Transform>();
            _applyFinished = BaseMono.ExtralDatas[1].parama.GetComponent<Transform>();
            _removeFriendBtn = BaseMono.ExtralDatas[2].parama.GetComponent<Transform>();
            _secondConfirm = BaseMono.ExtralDatas[3].parama.GetComponent<Transform>();
        }

        public override void Start()
        {
            // The choice is made once here, so a later change to isFriend does not swap the
            // buttons.
            if (isFriend) //如果是好友 按钮设置为删除用户按钮
            {
                _removeFriendBtn.gameObject.SetActive(true);
                _applyforBtn.gameObject.SetActive(false);
            }
            else //如果不是好友 按钮设置为申请添加按钮
            {
                _applyforBtn.gameObject.SetActive(true);
                _removeFriendBtn.gameObject.SetActive(false);
            }
        }

        public override void Update()
        {
        }

        //申请好友按钮被点击
        void OnClickApplyforBtn()
        {
            // The apply button stays visible; only the applied view is turned on.
            _applyFinished.gameObject.SetActive(true); //启用添加好友确认界面
        }

        void OnClickRemoveFriendBtn()
        {
            _secondConfirm.gameObject.SetActive(true); //启用二次确认界面
        }

        void OnClickSecondConfirmBtn()
        {
            // Both confirm and cancel only hide the second-confirm view; the remove button keeps
            // its state.
            _secondConfirm.gameObject.SetActive(false); //关闭二次确认界面
        }

        void OnClickCancelConfirmBtn()
        {
            _secondConfirm.gameObject.SetActive(false); //关闭二次确认界面
        }
    }
}
