/*
 * Moves and turns an NPC. OnMoved snaps the NPC to a target closer than 0.001, or tweens its
 * network object toward it at Speed. NPCChangeEulerAngles turns the NPC toward the player or back
 * to the rotation captured in Initialize. PlayerFacedNpcAngles tests whether the player looks at
 * the NPC within the NPC's interaction angle. Initialize must run first; it picks the head-mounted
 * display transform on HBN1 and the third-person camera elsewhere as the point to face.
 */
using Hotfix.Core;
using Hotfix.Standard.Core;
using UnityEngine;
using Zion = Baidu.VR.Zion;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;
using Baidu.VR;

namespace Hotfix.Standard.NPC.Behavior
{
    public class MoveBehavior : BaseBehavior
    {
        /// <summary>
        /// Defaults to 5, and NPCBehaviorFacade overwrites it from the "usr.speed" variable.
        /// </summary>
        public float Speed { get; set; } = 5;

        private Vector3 eulerAngles;
        private Transform player;
        GameObject self;

        public override void Initialize(GameObject g)
        {
            this.npc = g.GetComponent<NPCObject>();
            if (DllMain.curPlatform == (int)RuntimeContext.PlatformType.HBN1)
            {
                this.player = Singleton2<Player>.Instance.hmdTransform;
            }
            else
            {
                this.player = Singleton2<Player>.Instance.GetComponent<Baidu.Meta.MCK.MetaCore.PlayerThirdCamera>().GetThirdCamera().transform;
            }
            this.self = g;
            // The starting local rotation, restored when NPCChangeEulerAngles(false) is called.
            eulerAngles = this.self.transform.localEulerAngles;
        }

        public override void OnMoved(Vector3 pos)
        {
            if (this.npc.transform.position != pos)
            {
                var dis = Vector3.Distance(this.self.transform.position, pos);
                if (Mathf.Abs(dis) < 0.001f)
                {
                    self.transform.position = pos;
                }
                else
                {
                    // A speed near zero skips the move, which keeps dis / Speed from dividing by
                    // zero.
                    if (Mathf.Abs(Speed) < 0.0001f)
                        return;

                    // The duration is distance over speed, so a distance of 10 at Speed 5 gives 2.
                    npc.GetNetworkObject().TweenMove(dis / Speed, Speed * 1f);
                }
            }
        }

        public void NPCChangeEulerAngles(bool change)
        {
            Vector3 euler = Vector3.zero;
            if (change)
            {
                self.transform.LookAt(player);
                Vector3 look = self.transform.localEulerAngles;
                // Only yaw and roll are kept. Pitch is zeroed so the NPC does not tilt toward a
                // player above or below it.
                euler = new Vector3(0, look.y, look.z);
            }
            else
            {
                euler = eulerAngles;
            }
            self.transform.localEulerAngles = euler;
        }

        /// <summary>
        /// 判断玩家是否面对NPC
        /// </summary>
        /// <returns></returns>
        public bool PlayerFacedNpcAngles()
        {
            if (Singleton2<Player>.Instance == null) return false;
            if (npc == null) return false;

            // An angle of 0 or below counts as always facing. Above 0, the angle between the
            // player's forward and the direction to the NPC must be at most half the setting; for
            // example, 90 accepts up to 45 degrees.
            if (npc.player2NpcAngles == 0)
                return true;

            if (npc.player2NpcAngles > 0)
            {
                if ((Vector3.Angle(Singleton2<Player>.Instance.transform.forward,
                    npc.transform.position - Singleton2<Player>.Instance.transform.position) <= (npc.player2NpcAngles * 0.5f)))
                {
                    return true;
                }
                else return false;
            }
            return true;
        }
    }
}
