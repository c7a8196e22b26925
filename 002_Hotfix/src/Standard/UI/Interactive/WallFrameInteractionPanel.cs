/*
 * Sets up two buttons taken from the host's extra-data slots. Do turns the state on and Undo turns
 * it off. Each button also gets a press animation that shrinks it to 95% on pointer down and
 * restores full scale on pointer up. Both buttons share one tween field, so a new press finishes
 * the previous tween before starting its own.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.Interactive
{
    public class WallFrameInteractionPanel : BaseInteractionPanel
    {
        public Button DoBtn;
        public Button UndoBtn;
        Tween buttonTween;
        public override void Start()
        {
            DoBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            UndoBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();

            DoBtn.onClick.AddListener(delegate
            {
                SetState(true);
            });

            UndoBtn.onClick.AddListener(delegate
            {
                SetState(false);
            });

            // Starts in the off state by calling the hook directly, and this class's override of
            // that hook is empty.
            OnSetState(false);

            SetListener(DoBtn.gameObject);
            SetListener(UndoBtn.gameObject);
        }

        public override void OnSetState(bool isOn)
        {
            
        }

        void SetListener(GameObject obj)
        {
            UIEventListener listener = obj.GetComponent<UIEventListener>();
            listener.RemoveListener();
            listener.AddListener((triggertype, data) =>
            {
                switch (triggertype)
                {
                    case UnityEngine.EventSystems.EventTriggerType.PointerUp:
                        if (buttonTween != null)
                        {
                            // Kill(true) completes the running tween by jumping to its end scale,
                            // so the new tween starts from a settled size, such as 0.95 when
                            // released mid-shrink.
                            buttonTween.Kill(true);
                            buttonTween = null;
                        }

                        // The completion callback clears the shared field, so a finished tween is
                        // not killed again on the next press.
                        buttonTween = listener.transform.DOScale(Vector3.one, 0.2f).OnComplete(delegate
                        {
                            buttonTween = null;
                        });
                        break;
                    case UnityEngine.EventSystems.EventTriggerType.PointerDown:


                        if (buttonTween != null)
                        {
                            buttonTween.Kill(true);
                            buttonTween = null;
                        }

                        buttonTween = listener.transform.DOScale(Vector3.one * 0.95f, 0.2f).OnComplete(delegate
                        {
                            buttonTween = null;
                        });
                        break;
                }
            });
        }
    }
}
