using UnityEngine;

namespace Hotfix.Standard
{
    /// <summary>
    /// Start-up step that plays a state of an animator (layer 0) and finishes when that state has
    /// played to its end.
    /// </summary>
    public class CheckAnimStateEnd : CheckMainProcess
    {
        private Animator _animator;
        private string _stateName;

        public CheckAnimStateEnd(Animator animator)
        {
            _animator = animator;
        }

        public CheckAnimStateEnd PlayAnimState(string stateName)
        {
            _stateName = stateName;
            _animator.Play(stateName, 0, 0f);
            return this;
        }

        public override bool keepWaiting
        {
            get
            {
                AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
                m_isDone = info.IsName(_stateName) && info.normalizedTime >= 1f;
                return !m_isDone;
            }
        }
    }
}
