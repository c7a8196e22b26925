/*
 * Base for NPC behaviors. Subclasses must implement Initialize, where the shown ones fetch the
 * owning NPCObject into npc; movement, enable/disable, enter/exit and disconnect hooks do nothing
 * by default.
 */
using UnityEngine;

namespace Hotfix.Standard.NPC.Behavior
{
    public abstract class BaseBehavior
    {
        protected NPCObject npc;

        public abstract void Initialize(GameObject g);

        public virtual void OnMoved(Vector3 pos)
        {
        }

        public virtual void OnEnable()
        {
        }

        public virtual void OnDisable()
        {
        }

        public virtual void OnEnter(string function)
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void OnDisConnected()
        {
        }
    }
}
