/*
 * Draws an NPC speech bubble on top of a shared base item that keeps the UI turned toward the
 * player. The base InitData stores the NPC, turns this transform toward the player, and starts a
 * repeating NameLook call every InvokeTime seconds until ResetObj or OnDestroy kills it. If the
 * dialogue text is empty, the bubble loads a face sprite through Addressables. Otherwise it splits
 * the text on '|' and shows the segments one by one: PlayAir sets the text, WaitFitSet re-lays it
 * out a frame later and schedules the next segment, and after the last one it calls
 * NPCUIManager.NPCDialogueDeneration with EnDialogType.AirBubbles. Showing and hiding fade a
 * CanvasGroup instead of toggling the GameObject.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using DG.Tweening;
using Hotfix.Standard.NPC;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.NPC
{
    public class NPCUIItemAirBubbles : NPCUIItemBase
    {

        private Text chatDia;
        private ContentSizeFitter fitter;
        private ContentSizeFitter txtfitter;
        //第一个文本停留与每次删除文本所用时间
        private float oriStayTime = 2f;
        //后续的系数
        private float coefficient = 0.2f;

        /// <summary>
        /// Larger offset than the base default (0,10), applied by subclasses that position the item
        /// relative to the NPC.
        /// </summary>
        public override Vector3 BubbleHightOffset { get; set; } = new Vector2(0, 130);
        public override Vector3 NoNameBubbleHightOffset { get; set; } = new Vector2(0, 10);

        private string[] diaTxts = null;
        private int nowPlayTxtIndex = 0;
        private float lastStayTime;
        /// <summary>
        /// Holds the delayed call to the next segment or to the end of the dialogue. It is separate
        /// from the base class's private seq, which drives NameLook.
        /// </summary>
        private Sequence seq;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// A segment longer than this many characters gets a fixed 410 width and wraps. Shorter
        /// ones size to their preferred width.
        /// </summary>
        private float maxOneTextLength = 14f;
        /// <summary>
        /// Slot 0 holds the fade-in tween and slot 1 the fade-out tween.
        /// </summary>
        private Tween[] tweens = new Tween[2];
        
        private Image expressions;
        private GameObject expressionsParent;
        private GameObject textParent;
        public override void Awake()
        {
            base.Awake();
            // The prefab's ExtralDatas must follow this order: 0 is the text, 1 is the outer
            // ContentSizeFitter, 2 is the expression image.
            chatDia = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            fitter = BaseMono.ExtralDatas[1].parama.GetComponent<ContentSizeFitter>();
            expressions = BaseMono.ExtralDatas[2].parama.GetComponent<Image>();
            
            txtfitter = chatDia.GetComponent<ContentSizeFitter>();
            // Found among the fitter's parents. If there is none, ShowOrHideByTween does nothing.
            canvasGroup = fitter.GetComponentInParent<CanvasGroup>();
            expressionsParent = expressions.transform.parent.gameObject;
            textParent = fitter.gameObject;
        }

        private void ShowTxtParent(bool bshow)
        {
            // The expression and text containers are never shown together.
            expressionsParent.SetActive(!bshow);
            textParent.SetActive(bshow);
        }
        public override void InitData(Standard.NPC.NPCObject npc, object obj)
        {
            base.InitData(npc, obj);
            var info= npc.Info;
            // obj is expected to be a DialogueInfo.
            var dialogueInfo = obj as Standard.NPC.Data.DialogueInfo;
            var txt = dialogueInfo.text;
            if (String.IsNullOrEmpty(txt))
            {
                ShowExpressions(dialogueInfo.face_icon);
            }
            else
            {
                ShowTxtParent(true);
                nowPlayTxtIndex = 0;
                diaTxts = null;
                // For example, "Hi|Bye" gives two segments, each shown in turn. An empty piece
                // such as the middle of "a||b" is shown as empty text.
                diaTxts = txt.Split('|');
                if (diaTxts == null || diaTxts.Length == 0) return;
                nowNPC.PlayAudio(dialogueInfo,"");
                if (seq != null)
                {
                    // Completing without callbacks stops the previous dialogue's pending segment
                    // or end call, so the old chain cannot overwrite the new one.
                    seq.Complete(false);
                    seq = null;
                }
                PlayAir();
            }
        }

        private void ShowExpressions(string expname)
        {
            ShowTxtParent(false);
            // ShowTxtParent(false) has just activated the expression container, so it is hidden
            // again until the sprite has loaded.
            expressionsParent.SetActive(false);
            Addressables.LoadAssetAsync<Sprite>(expname).Completed+=(AsyncOperationHandle<Sprite> result) =>
            {
                if (result.Status != AsyncOperationStatus.Succeeded)
                {
                    LoggerUtils.LogError("NPC NPCUIItemExpressions expname=" + expname);

                }
                else
                {
                    // The load finishes later, and by then the image or its parent may have been
                    // destroyed.
                    if (expressionsParent != null && expressions != null)
                    {
                        expressionsParent.SetActive(true);
                        expressions.sprite = result.Result;
                    }
                }
            };
        }
        /// <summary>
        /// Shows the segment at nowPlayTxtIndex and hands layout and timing to WaitFitSet, which
        /// calls back here until every segment has been shown.
        /// </summary>
        private void PlayAir()
        {
            string nowShowStr = diaTxts[nowPlayTxtIndex];
            if (nowShowStr.Length> maxOneTextLength)
            {
                txtfitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                chatDia.rectTransform.sizeDelta = new Vector2(410f, chatDia.rectTransform.sizeDelta.y);
            }
            else
            {
                txtfitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
           
            chatDia.text = nowShowStr;
            // Advanced before WaitFitSet runs, so WaitFitSet can compare it with diaTxts.Length to
            // tell whether this segment was the last.
            nowPlayTxtIndex++;
            // Turns a literal backslash-n in the data into a real line break.
            chatDia.text = chatDia.text.Replace(@"\n", "\n");
            // Runs on a shared coroutine host, so the check on nowNPC after the yield is what
            // stops work for an item that was reset.
            Singleton2<CoroutineZion>.Instance.StartCoroutine(WaitFitSet());
        }

        IEnumerator WaitFitSet()
        {
            //强刷会直接闪烁，刷一次得强制wait一次
            txtfitter.enabled = false;
            fitter.enabled = false;
            yield return null;
            // ResetObj clears nowNPC. If that happened during the wait frame, no layout is done
            // and nothing is scheduled.
            if (nowNPC == null) yield break;
            fitter.enabled = true;
            // The outer fitter is re-enabled and laid out before the text fitter.
            fitter.SetLayoutHorizontal();
            fitter.SetLayoutVertical();
            txtfitter.enabled = true;
            txtfitter.SetLayoutVertical();
            txtfitter.SetLayoutHorizontal();
            // Display time grows with text length. A 10-character segment stays 2 + 10 × 0.2 = 4
            // seconds.
            lastStayTime = oriStayTime + chatDia.text.Length * coefficient;
            if (nowPlayTxtIndex >= diaTxts.Length)
            {
                // Kept in seq so that a new InitData, ResetObj or OnDestroy can stop the pending
                // call.
                seq = Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(lastStayTime, () =>
                {
                    Singleton<Hotfix.Standard.NPC.NPCUIManager>.Inst.NPCDialogueDeneration(nowNPC, EnDialogType.AirBubbles);
                });
            }
            else
            {
                seq = Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(lastStayTime, () =>
                {
                    PlayAir();
                });
            }
        }

        /// <summary>
        /// Each call restarts the fade from the opposite alpha, 0 for show and 1 for hide, over 0.5
        /// seconds. A tween still running in the same slot is finished first. Hiding is skipped
        /// when alpha is already 0.
        /// </summary>
        public void ShowOrHideByTween(bool bshow)
        {
            if (canvasGroup == null) return;
            if (!bshow && canvasGroup.alpha == 0) return;
            int index = bshow ? 0 : 1;
            if (tweens[index] != null)
            {
                tweens[index].Complete();
                tweens[index] = null;
            }

            int from = bshow ? 0 : 1;
            int to = bshow ? 1 : 0;
            canvasGroup.alpha = from;
            tweens[index] = canvasGroup.DOFade(to, 0.5f).OnComplete(() =>
            {
            });
        }

        /// <summary>
        /// The GameObject stays active and only its alpha changes.
        /// </summary>
        public override void ShowOrHideGameobject(bool bshow)
        {
            ShowOrHideByTween(bshow);
        }

        public override void ResetObj()
        {
            base.ResetObj();
            if (seq != null)
            {
                // Killing without completing drops the pending segment or end call without running
                // it.
                seq.Kill(false);
                seq = null;
            }
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
            if (seq != null)
            {
                seq.Kill(false);
                seq = null;
            }

            // Both fade tweens are stopped as well, so none of them touches the CanvasGroup after
            // destruction.
            for (int i = 0; i < tweens.Length; i++)
            {
                if (tweens[i] != null)
                {
                    tweens[i].Kill(false);
                    tweens[i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Base for NPC UI items. It keeps the item facing the player and re-runs NameLook on a
    /// repeating timer while an NPC is assigned.
    /// </summary>
    public class NPCUIItemBase : XRBehaviour
    {
        /// <summary>
        /// Resolved once in Awake: the headset transform on VR, otherwise the third-person camera's
        /// transform.
        /// </summary>
        public Transform Player { get; private set; }

        public NPCObject nowNPC = null;
        public EnDialogType NowItemDialogType { get; set; } = EnDialogType.None;

        public virtual Vector3 BubbleHightOffset { get; set; } = new Vector2(0, 10);
        public virtual Vector3 NoNameBubbleHightOffset { get; set; } = new Vector2(0, 0);

        /// <summary>
        /// ResetObj sets this to true. Subclasses use it to skip visibility updates.
        /// </summary>
        public bool IsResting { get; set; } = true;
        public bool IsIgnoreTween { get; set; } = false;
        private Sequence seq = null;
        public float InvokeTime { get; set; } = 0.2f;

        public override void Awake()
        {
            base.Awake();
            if (DllMain.curPlatform == XRPlatform.VR)
            {
                Player = Singleton2<Player>.Instance.hmdTransform;
            }
            else
            {
                Player = Singleton2<Player>.Instance.GetComponent<PlayerThirdCamera>().GetThirdCamera().transform;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (seq != null)
            {
                seq.Kill(false);
                seq = null;
            }
        }
        /// <summary>
        /// A null npc is ignored, and any earlier state is kept.
        /// </summary>
        public virtual void InitData(NPCObject npc, object obj)
        {
            if (npc == null) return;
            nowNPC = npc;
            NameLook();
            // The repeating timer is created only when none is running, so repeated InitData calls
            // do not stack timers.
            if (seq == null)
            {
                seq = Utils.InvokeRepeat(InvokeTime, NameLook, -1);
            }
        }

        public virtual void ShowOrHideGameobject(bool bshow)
        {
            Utils.SetActive(this, bshow);

        }

        public virtual void NameLook()
        {
            if (nowNPC == null) return;
            if (Player == null) return;
            // Unity's destroyed-object check. The timer can fire after this component has been
            // destroyed.
            if (this == null) return;
            transform.LookAt(Player);
        }

        public virtual void ResetObj()
        {
            nowNPC = null;
            IsResting = true;
            if (seq != null)
            {
                seq.Kill(false);
                seq = null;
            }
        }
    }
}
