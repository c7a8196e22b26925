/*
 * Plays a one-off animation on an NPC when a player enters its trigger. The first qualifying entry
 * starts a coroutine that waits waitTime seconds, plays the animation named by OtherData, hides
 * the name and bubble canvases, waits animTime seconds and then shows them again. isCanTrigger
 * blocks further entries from that first entry until the reset, which comes after 51 seconds with
 * the default values.
 */
using System.Collections;
using UnityEngine;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    public class NPCSpiderMan : XRBehaviour
    {
        private Animator spiderManAnim;
        private Transform nameCanvas;
        private Transform bubbleCanvas;

        //动作等待时间
        private float waitTime = 4;

        private string animName;
        private WaitForSeconds wfs;
        private bool isCanTrigger = true;

        private float animTime = 47;

        public override void Awake()
        {
            base.Awake();
            // ExtralDatas must hold at least three entries, in this order: the animator's object,
            // the name canvas and the bubble canvas.
            spiderManAnim = BaseMono.ExtralDatas[0].parama.GetComponent<Animator>();
            nameCanvas = BaseMono.ExtralDatas[1].parama;
            bubbleCanvas = BaseMono.ExtralDatas[2].parama;
            animName = BaseMono.OtherData;//动作
            // Created once here, so changing waitTime after Awake does not change the delay.
            wfs = new WaitForSeconds(waitTime);
        }
        /// <summary>
        /// 进入碰撞检测范围
        /// </summary>
        public override void OnTriggerEnter(Collider other)
        {
            base.OnTriggerEnter(other);
            if (!isCanTrigger)
                return;
            // Only colliders whose parent carries a Player component start the animation.
            if (other.transform.parent.GetComponent<Player>() != null)
            {
                OnSpiderManClick();
                isCanTrigger = false;
            }
        }
        /// <summary>
        /// 点击触发
        /// </summary>
        private void OnSpiderManClick()
        {
            StartCoroutine(OnCoroutineCall());
        }
        /// <summary>
        /// 协程调用，防止多次触发
        /// </summary>
        /// <returns></returns>
        IEnumerator OnCoroutineCall()
        {
            yield return wfs;
            spiderManAnim.Play(animName);
            nameCanvas.gameObject.SetActive(false);
            bubbleCanvas.gameObject.SetActive(false);
            yield return new WaitForSeconds(animTime);
            OnResetTrigger();
        }
        /// <summary>
        /// 重置触发
        /// </summary>
        private void OnResetTrigger()
        {
            isCanTrigger = true;
            nameCanvas.gameObject.SetActive(true);
            bubbleCanvas.gameObject.SetActive(true);
        }
    }
}
