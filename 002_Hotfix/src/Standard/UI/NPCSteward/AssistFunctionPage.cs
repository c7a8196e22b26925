/*
 * Drives the NPC steward's assist panel, which shows one of three buttons (start assist, a
 * grayed-out assist, claim reward) and an optional status text. The owner switches the panel
 * between states by calling the public Show and Hide methods. Clicks on the live buttons send
 * commands through the message dispatcher. The gray button only shows a tip explaining why
 * assisting is unavailable, based on the steward manager's state and whether the reward button is
 * visible. All three buttons share one press animation that shrinks them on pointer down and
 * restores them on pointer up. Awake must run before any Show method, because the controls are
 * looked up there.
 */
using System;
using Baidu.Meta.MCK.MetaCore;
using com.ootii.Messages;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Baidu.Meta.MCK.UI;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.UI.NPCSteward
{
    public class AssistFunctionPage : XRBehaviour
    {
        private Text assistStateText;
        private Button assistBtn;
        private Button grayAssistBtn;
        private Button getRewardBtn;

        /// <summary>
        /// One tween is shared by all three buttons, so starting a press animation on any button
        /// first finishes the one already running.
        /// </summary>
        private Tween buttonTween;


        public override void Awake()
        {
            InitUi();
        }

        private void InitUi()
        {
            // Each control is fetched by its index (0 to 3), so the index decides which component
            // lands in which field.
            assistStateText = Utils.Get(0,this).GetComponent<Text>();
            assistBtn = Utils.Get(1, this).GetComponent<Button>();
            getRewardBtn = Utils.Get(2, this).GetComponent<Button>();
            grayAssistBtn = Utils.Get(3, this).GetComponent<Button>();
            assistBtn.onClick.AddListener(OnAssistBtnClick);
            getRewardBtn.onClick.AddListener(OnGetRewardBtnClick);
            grayAssistBtn.onClick.AddListener(OnGrayAssistBtnClick);
            // Each button must carry a UIEventListener component, because SetListener uses it
            // without a null check.
            SetListener(assistBtn.gameObject);
            SetListener(getRewardBtn.gameObject);
            SetListener(grayAssistBtn.gameObject);
        }

        private void OnAssistBtnClick()
        {
            MessageDispatcher.SendMessageData("SendAssistCmd", null, 0f);
        }

        private void OnGetRewardBtnClick()
        {
            MessageDispatcher.SendMessageData("SendGetAssistRewardCmd", null, 0f);
            // Besides broadcasting the command, the steward manager is told directly that the
            // reward is being claimed.
            Singleton<NpcStewardManager>.Inst.GetAssistReward();
        }
        
        private void OnGrayAssistBtnClick()
        {
            var state = Singleton<NpcStewardManager>.Inst.StewardStateInfo.state;
            // The comparison ignores case, so a state of "cd" or "CD" both count as charging.
            if (state.Equals(StewardState.Cd.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("正在充电中，电量充满后才可进行探索");
            }
            else
            {
                // A visible reward button means an unclaimed reward blocks further exploring;
                // otherwise the gray state is taken to mean exploring is in progress.
                if (getRewardBtn.gameObject.activeSelf) Baidu.Meta.MCK.UI.Utils.ShowTips("探索奖励未领取，无法继续探索");
                else Baidu.Meta.MCK.UI.Utils.ShowTips("当前正在探索中");
            }
        }

        public void ShowAssistState(bool isShow)
        {
            // The text's parent is toggled, so the text and its container appear and disappear
            // together.
            assistStateText.transform.parent.SetActive(isShow);
        }

        /// <summary>
        /// In the reward state the status text is hidden and both the reward button and the gray
        /// assist button are shown.
        /// </summary>
        public void ShowRewardItem()
        {
            ShowAssistState(false);
            getRewardBtn.gameObject.SetActive(true);
            grayAssistBtn.gameObject.SetActive(true);
            assistBtn.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike ShowRewardItem and ShowAssistItem, this leaves the status text alone, so a
        /// description from ShowActionDesc stays on screen.
        /// </summary>
        public void ShowGrayAssistBtnItem()
        {
            getRewardBtn.gameObject.SetActive(false);
            grayAssistBtn.gameObject.SetActive(true);
            assistBtn.gameObject.SetActive(false);
        }

        public void ShowAssistItem()
        {
            ShowAssistState(false);
            assistBtn.gameObject.SetActive(true);
            getRewardBtn.gameObject.SetActive(false);
            grayAssistBtn.gameObject.SetActive(false);
        }

        public void ShowActionDesc(string text)
        {
            ShowAssistState(true);
            assistStateText.text = text;
        }

        /// <summary>
        /// The status text is not touched here, so it stays in whatever state it was left.
        /// </summary>
        public void HideAllItem()
        {
            assistBtn.gameObject.SetActive(false);
            getRewardBtn.gameObject.SetActive(false);
            grayAssistBtn.gameObject.SetActive(false);
        }
        private void SetListener(GameObject obj)
        {
            var listener = obj.GetComponent<UIEventListener>();
            // Old handlers are removed first, so calling SetListener again on the same button does
            // not stack press animations.
            listener.RemoveListener();
            listener.AddListener((eventId, eventData) =>
            {
                switch (eventId)
                {
                    case EventTriggerType.PointerUp:
                        if (buttonTween != null)
                        {
                            // Kill(true) snaps the running tween to its end scale and fires its
                            // OnComplete, so the new animation starts from a settled scale.
                            buttonTween.Kill(true);
                            buttonTween = null;
                        }
                        
                     
                        // Grows the button back to full scale over 0.2 s; OnComplete clears the
                        // field so a finished tween is never killed later.
                        buttonTween = listener.transform.DOScale(Vector3.one, 0.2f).OnComplete(() =>
                        {
                            buttonTween = null;
                        });
                        
                        break;
                    case EventTriggerType.PointerDown:
                        if (buttonTween != null)
                        {
                            buttonTween.Kill(true);
                            buttonTween = null;
                        }

                        // Shrinks the button to 95% of full size over 0.2 s while it is held down.
                        buttonTween = listener.transform.DOScale(Vector3.one * 0.95f, 0.2f).OnComplete(() =>
                        {
                            buttonTween = null;
                        });
                        

                        break;
                }
            });
        }
    }
}
