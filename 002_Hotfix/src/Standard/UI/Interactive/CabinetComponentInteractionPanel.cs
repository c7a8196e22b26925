/*
 * Panel with do and undo buttons that call SetState(true) and SetState(false), plus a press
 * effect. Each button shrinks to 95% on pointer down and returns to full size on pointer up, over
 * 0.2 seconds. OnSetState changes nothing, so both buttons stay visible whatever the state.
 */
using Hotfix.Standard.NPC;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Interactive
{
    public class CabinetComponentInteractionPanel : BaseInteractionPanel
    {
        public Button doBtn;
        public Button undoBtn;
        /// <summary>
        /// Shared by both buttons, so at most one press tween runs at a time across the pair.
        /// </summary>
        private Tween buttonTween;

        public override void Start()
        {
            doBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            undoBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            doBtn.onClick.AddListener(() =>
            {
                SetState(true);
            });
            undoBtn.onClick.AddListener(() =>
            {
                SetState(false);
            });
            OnSetState(false);
            SetListener(doBtn.gameObject);
            SetListener(undoBtn.gameObject);
        }
        public override void OnSetState(bool isOn)
        {

        }
        
        private void SetListener(GameObject obj)
        {
            var listener = obj.GetComponent<UIEventListener>();
            listener.RemoveListener();
            listener.AddListener((triggertype, data) =>
            {
                switch (triggertype)
                {
                    case EventTriggerType.PointerUp:
                        {
                            if (buttonTween != null)
                            {
                                // Kill(true) completes the running tween first, so the button
                                // jumps to that tween's end scale before the new tween starts.
                                buttonTween.Kill(true);
                                buttonTween = null;
                            }
                            buttonTween = listener.transform.DOScale(Vector3.one, 0.2f).OnComplete(() =>
                            {
                                // Clearing the field on completion lets the next press see that no
                                // tween is running.
                                buttonTween = null;
                            });
                        }
                        break;
                    case EventTriggerType.PointerDown:
                        {
                            if (buttonTween != null)
                            {
                                buttonTween.Kill(true);
                                buttonTween = null;
                            }
                            // Pressing scales to 0.95 from whatever scale the previous tween left.
                            buttonTween = listener.transform.DOScale(Vector3.one * 0.95f, 0.2f).OnComplete(() =>
                            {
                                buttonTween = null;
                            });
                        }
                        break;
                }
            });
        }
    }
}
