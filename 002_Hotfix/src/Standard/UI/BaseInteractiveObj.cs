/*
 * Base for objects the local player can interact with. Init registers the object with
 * InteractiveMngr and OnDestroy unregisters it. A collider tagged SelfPlayer entering the trigger
 * claims the manager's single CurInteractiveObj slot, and only the holder reacts to that collider
 * leaving. Subclasses supply the enter, exit, do and undo handlers, and DoAction(bool) chooses
 * between the last two.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public abstract class BaseInteractiveObj : XRBehaviour
    {
        /// <summary>
        /// Last value passed to DoAction(bool).
        /// </summary>
        public bool IsOn = false;
        public abstract void OnPlayerTriggerEnter(Collider other);                      //远程互动物体，玩家碰撞事件处理
        public abstract void OnPlayerTriggerExit(Collider other);                       //远程互动物体，玩家脱离碰撞事件处理
        public abstract void DoAction();                                                //远程互动物体，执行，互动开始执行，互动开始动画  
        public abstract void UnDoAction();                                              //远程互动物体，停止互动执行

        public override void Init()
        {
            Singleton<InteractiveMngr>.Inst.Register(this);                //全局已生成物体进行注册
            OnIni();
        }

        public override void OnDestroy()
        {
            // Subclasses' OnPlayerTriggerExit is called here with a null collider, so it must
            // handle null.
            OnPlayerTriggerExit(null);
            Singleton<InteractiveMngr>.Inst.UnRegister(this);
        }

        public override void OnTriggerEnter(Collider other)
        {
            // While any object holds the slot, other objects ignore every entering collider, so
            // only one interaction is active at a time.
            if (Singleton<InteractiveMngr>.Inst.CurInteractiveObj != null)
            {
                return;
            }

            if (other.gameObject.CompareTag("SelfPlayer"))          //自己角色碰到远程交互物体
            {
                Singleton<InteractiveMngr>.Inst.CurInteractiveObj = this;   //设置全局唯一玩家碰撞处理物体
                OnPlayerTriggerEnter(other);                                //碰撞事件处理
            }
        }

        public override void OnTriggerExit(Collider other)
        {
            // The slot is released only when the leaving collider is the player's and this object
            // is the holder.
            if (other.gameObject.CompareTag("SelfPlayer") &&
                Singleton<InteractiveMngr>.Inst.CurInteractiveObj != null &&
                Singleton<InteractiveMngr>.Inst.CurInteractiveObj == this)
            {
                OnPlayerTriggerExit(other);                                 //碰撞事件处理
                Singleton<InteractiveMngr>.Inst.CurInteractiveObj = null;   //取消全局唯一玩家碰撞处理物体
            }
        }

        public void DoAction(bool isOn)
        {
            IsOn = isOn;
            if (IsOn)
            {
                DoAction();
            }
            else
            {
                UnDoAction();
            }
        }
        public virtual void OnIni() { }    //互动物体初始化

    }
}
