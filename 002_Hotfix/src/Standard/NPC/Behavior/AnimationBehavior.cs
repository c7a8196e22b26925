/*
 * Drives an NPC's Animator by state name, with PlayAnimation as the single entry used by received
 * commands, per-frame movement checks and re-enabling. status_pre remembers the last requested
 * non-locomotion state so repeats are skipped and OnEnable can restore it. Avatar rigs (Animator
 * found on a child, or NPC type Avatar) set a "speed" parameter for run, walk and idle and watch
 * other states with a coroutine until they finish. Other rigs simply cross-fade.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.NPC.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Standard.NPC.Behavior
{
    public class AnimationBehavior : BaseBehavior
    {
        Animator animator;
        AnimatorStateInfo info;
        /// <summary>
        /// Lowercased last type from OnReceivedAnimationType; replayed whenever movement starts
        /// from a non-locomotion state.
        /// </summary>
        string status_received = null;
        /// <summary>
        /// Cleared to "" by WaitForAnimation when a one-shot state ends, so the same state can be
        /// requested again.
        /// </summary>
        string status_pre = null;
        /// <summary>
        /// Selects the speed-parameter path in PlayAnimation.
        /// </summary>
        bool isBaseAvatar = false;
        IEnumerator _animCoroutine;

        public override void Initialize(GameObject g)
        {
            // A root Animator is preferred; only when it is absent is a child Animator searched,
            // which also switches to avatar mode.
            if (g.GetComponent<Animator>() != null) animator = g.GetComponent<Animator>();
            if (animator == null)
            {
                isBaseAvatar = true;
                animator = g.GetComponentInChildren<Animator>();
            }
            npc = g.GetComponent<NPCObject>();
            //判断动画类型
            if (npc.Info.nowNPCType == NPCType.Avatar)
            {
                // The NPC type can force avatar mode even when the Animator sits on the root.
                isBaseAvatar = true;
            }
        }

        /// <summary>
        /// Seconds the NPC has stayed in place; reset whenever it moves.
        /// </summary>
        float timer = 0;
        /// <summary>
        /// Set when movement interrupts a talk state, so talk resumes once the NPC stops.
        /// </summary>
        bool isNeedTalk = false;

        public override void OnEnable()
        {
            if (animator == null || string.IsNullOrEmpty(status_pre)) return;
            // forcePlay makes non-avatar rigs cross-fade even though the name equals status_pre.
            PlayAnimation(status_pre, true);
        }


        public void PlayNoCrossAnimation(string name)
        {
            if (animator == null) return;
            if (string.IsNullOrEmpty(name)) return;
            // Restarts the state from time 0 on layer 0 with no blend and leaves status_pre
            // untouched.
            animator.Play(name, 0, 0f);
        }

        public void OnReceivedAnimationType(string type)
        {
            status_received = type.ToLower();
            PlayAnimation(status_received);
        }

        public override void OnMoved(Vector3 pos)
        {
            if (animator == null) return;
            info = animator.GetCurrentAnimatorStateInfo(0);
            // A position different from the current transform counts as movement.
            if (npc.transform.position != pos)
            {
                // Locomotion states are left alone so each moving frame does not restart them.
                if (!info.IsName("walk") && !info.IsName("run"))
                {
                    if(info.IsName("talk")) isNeedTalk = true;
                    animator.StopPlayback();
                    // With no type received yet the name is null and PlayAnimation returns early.
                    PlayAnimation(status_received);
                }
                timer = 0;
            }
            else
            {
                timer += Time.deltaTime;
                if (timer > 0.5f)
                {
                    // Subtracting keeps the overshoot: at 60 fps about 31 still frames pass before
                    // the first check, then roughly every 30.
                    timer -= .5f;
                    if (isNeedTalk)
                    {
                        isNeedTalk = false;
                        animator.SetFloat("speed", 0);
                        PlayAnimation("talk");
                        return;
                    }
                    // info was read at the start of this call, so this reflects the state before
                    // any change made here.
                    if (info.IsName("walk") || info.IsName("run"))
                    {
                        PlayAnimation("idle");
                    }
                }
            }
        }

        /// <summary>
        /// The callback is used only by avatar rigs for non-locomotion states; forcePlay is used
        /// only by other rigs.
        /// </summary>
        public void PlayAnimation(string name, bool forcePlay = false, System.Action<string> callback = null)
        {
            if (animator == null) return;
            if (string.IsNullOrEmpty(name)) return;
            if (isBaseAvatar)
            {
                if (name == "run")
                {
                    animator.SetFloat("speed", 5);
                    animator.Play(name);
                    // Update(0) applies the new state in this frame.
                    animator.Update(0);
                }
                else if (name == "walk")
                {
                    animator.SetFloat("speed", 2);
                    animator.Play(name);
                }
                else if (name == "idle")
                {
                    animator.SetFloat("speed", 0);
                    animator.CrossFade(name, 0.1f);
                    // Only idle among the locomotion states is recorded, so OnEnable returns to
                    // idle rather than to walk or run.
                    status_pre = name;
                }
                else
                {
                    // A repeat of the current one-shot state is ignored and its callback is not
                    // registered again.
                    if (status_pre != name)
                    {
                        status_pre = name;
                        animator.Play(name, 0, 0);
                        animator.Update(0);

                        // Stopping the previous watcher means its callback is never invoked.
                        if (_animCoroutine != null)
                        {
                            CoroutineZion.Instance.StopCoroutine(_animCoroutine);
                            _animCoroutine = null;
                        }
                        _animCoroutine = WaitForAnimation(callback);
                        CoroutineZion.Instance.StartCoroutine(_animCoroutine);
                    }
                }
            }
            else
            {
                if (forcePlay)
                {
                    // Forced plays do not update status_pre.
                    animator.CrossFade(name, 0.2f);
                }
                else
                {
                    if (name == status_pre) return;
                    status_pre = name;
                    animator.CrossFade(name, 0.2f);
                }

            }
        }

        /// <summary>
        /// Waits one frame for Play to take effect, then polls layer 0 until the state no longer
        /// matches status_pre or normalizedTime reaches 1 (one full pass). It then clears
        /// status_pre and passes the finished name to the callback.
        /// </summary>
        IEnumerator WaitForAnimation(System.Action<string> callback)
        {
            yield return null;
            var state = animator.GetCurrentAnimatorStateInfo(0);
            while (true)
            {
                if (!state.IsName(status_pre))
                {
                    break;
                }
                if (state.normalizedTime >= 1.0f)
                {
                    break;
                }
                yield return null;
                state = animator.GetCurrentAnimatorStateInfo(0);
            }
            var pre = status_pre;
            status_pre = "";
            callback?.Invoke(pre);
            _animCoroutine = null;
        }
    }
}
