/*
 * Builds a local NPC from the data that XRnpc returns for the integer held in OtherData. It adds
 * one behaviour for each script name listed there, taken from namespace
 * Hotfix.Standard.NPC.NPCFunction. Every 0.5 s it shows the NPC within 20 units of the player's
 * view transform and hides it beyond that. The view transform is the HMD in VR and the
 * third-person camera otherwise. Init must run before CheckShow, since the transforms are set
 * there.
 */
using Baidu.Meta.MCK.Config.Define.Npc;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Core;
using UnityEngine;

namespace Hotfix.Standard.NPC
{
    public class LocalNpc : XRBehaviour
    {
        Transform tranNPCHead;

        NonPlayerData npcData;

        Transform player;

        Transform baseTrans;

        GameObject baseGameobj;

        DG.Tweening.Sequence checkShowSeq;
        

        public override void Init()
        {
            base.Init();
            InitData();

            
        }

        public override void Awake()
        {
            base.Awake();

            tranNPCHead = BaseMono.ExtralDatas[0].parama;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The distance check of InitData ends with the NPC.
            checkShowSeq?.Kill();
        }

        private void InitData()
        {
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // On other platforms, the third-person camera serves as the view point.
                player = Singleton2<Player>.Instance.hmdTransform;
            }
            else
            {
                player = Singleton2<Player>.Instance.GetComponent<PlayerThirdCamera>()
                    .GetThirdCamera().transform;
            }
            
            npcData = XRnpc.GetInstance().GetNpcData(int.Parse(BaseMono.OtherData));

            baseTrans = BaseMono.transform;

            baseGameobj = BaseMono.gameObject;

            InitNPC();
            // The returned sequence is kept so that OnDestroy can kill it.
            checkShowSeq = Utils.InvokeRepeat(0.5f, CheckShow);
        }

        private void InitNPC()
        {
            foreach (var _script in npcData.NpcScript)
            {
                // The object is inactive while each component is added and given BaseMono, and is
                // reactivated afterwards.
                BaseMono.gameObject.SetActive(false);
                // For example, script "Dialog" resolves to
                // "Hotfix.Standard.NPC.NPCFunction.Dialog".
                var className = "Hotfix.Standard.NPC.NPCFunction." + _script.ToString();
                var classType = System.Type.GetType(className);

                var hbase = gameObject.AddComponent(classType) as XRBehaviour;

                hbase.BaseMono = BaseMono;

                BaseMono.gameObject.SetActive(true);
            }
        }

        public void CheckShow()
        {
            // Compares squared distance with 400 (20 × 20), so no square root is needed. At
            // distance 15, 225 < 400 and the NPC is shown.
            if ((player.position - baseTrans.position).sqrMagnitude < 20 * 20)
            {
                if (!baseGameobj.activeSelf)
                {
                    baseGameobj.SetActive(true);
                }
            }
            else
            {
                if (baseGameobj.activeSelf)
                {
                    baseGameobj.SetActive(false);
                }
            }
        }
    }
}
