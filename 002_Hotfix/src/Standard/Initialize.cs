/*
 * Plays a scripted intro sequence. Start takes the Animator from the first ExtralDatas entry,
 * calls inputMode(true) and places the player at the origin facing forward. It then runs a
 * coroutine that plays the animation states in order, with CheckProtocol after Animation2_1 and
 * CheckWelcome after Animation2_3, each yielded before the next step begins. At the end it sets
 * DllMain.StepFinished and stores 1 under the "Initalize" key.
 */
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using UnityEngine;
using DG.Tweening;

namespace Hotfix.Standard
{
    class Initialize : StandardXRBehaviour
    {
        private Animator _animator = null;

        private const string Anim1Name = "Animation1";
        private const string Anim2_1Name = "Animation2_1";
        private const string Anim2_2Name = "Animation2_2";
        private const string Anim2_3Name = "Animation2_3";
        private const string Anim3Name = "Animation3";

        public override void Start()
        {
            // ExtralDatas must have at least one entry whose parama carries an Animator.
            _animator = BaseMono.ExtralDatas[0].parama.GetComponent<Animator>();

            inputMode(true);
            //初始化状态下锁定玩家
            SetPlayerFeetAndLookDir(Vector3.zero, Vector3.forward);
            base.StartCoroutine(StartStep());
        }

        IEnumerator StartStep()
        {
            
            yield return new CheckAnimStateEnd(_animator).PlayAnimState(Anim1Name);
            yield return new CheckAnimStateEnd(_animator).PlayAnimState(Anim2_1Name);
            // The protocol step sits between Animation2_1 and Animation2_2, so the later
            // animations play only after it is yielded.
            yield return new CheckProtocol();
            yield return new CheckAnimStateEnd(_animator).PlayAnimState(Anim2_2Name);
            yield return new CheckAnimStateEnd(_animator).PlayAnimState(Anim2_3Name);
            
            yield return new CheckWelcome();

            yield return new CheckAnimStateEnd(_animator).PlayAnimState(Anim3Name);
            DllMain.StepFinished = true;
            // The key is spelled "Initalize", and any reader must use exactly this spelling.
            PlayerPrefs.SetInt("Initalize", 1);
            yield return null;
        }
    }
}
