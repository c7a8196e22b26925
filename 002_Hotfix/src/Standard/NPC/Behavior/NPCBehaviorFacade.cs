/*
 * Builds and coordinates the behaviours of one NPC and forwards calls to them. Initialize creates
 * the animation, move, dialog and collect behaviours on this GameObject, and the audio behaviour
 * is created on the first PlayAudio with a key. ApplyTransform stores a target position, which
 * Update passes to the move, animation and dialog behaviours every frame. OnRecevieData reads NPC
 * variables for speed, movement type and interaction angle, and ParsingFunction splits function
 * strings and hands keys to the dialog behaviour. A skin change turns the NPC toward the local
 * player and plays the skin's effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;
using ZionData = Baidu.VR.LitJson.JsonData;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;
using Baidu.Meta.MCK.World;
using Hotfix.Standard.NPC.Data;
using Baidu.VR;

namespace Hotfix.Standard.NPC.Behavior
{
    public class NPCBehaviorFacade : XRBehaviour
    {
        NPCObject npc;
        private AudioBehavior audioBehavior;//个人拥有的audio播放信息
        private AnimationBehavior animationBehavior;
        private MoveBehavior moveBehavior;
        private DialogBehavior dialogBehavior;
        private CollectBehavior collectBehavior;
        /// <summary>
        /// Starts at the object's own position, so the NPC does not move until ApplyTransform sets
        /// a new target.
        /// </summary>
        private Vector3 target_position;

        /// <summary>
        /// Handle of the running turn coroutine, kept so that a new skin change can stop the
        /// previous one first.
        /// </summary>
        private IEnumerator lookAtOwnerPlayer;
        #region init
        public void Initialize(GameObject g)
        {
            // npc comes from g, while every behaviour is initialised with this object's own
            // GameObject.
            npc = g.GetComponent<NPCObject>();
            target_position = this.gameObject.transform.position;

            this.animationBehavior = new AnimationBehavior();
            this.animationBehavior.Initialize(this.gameObject);

            this.moveBehavior = new MoveBehavior();
            this.moveBehavior.Initialize(this.gameObject);

            this.dialogBehavior = new DialogBehavior();
            this.dialogBehavior.Initialize(this.gameObject);

            this.collectBehavior = new CollectBehavior();
            this.collectBehavior.Initialize(this.gameObject);
        }

        public void Refresh(bool skinChanged)
        {
            if (skinChanged)
            {
                // 换皮的时候联动朝向、特效
                LookAtOwnerPlayer();
                PlaySkinChangeEffect();
            }
        }

        // 换皮的时候让npc朝向换皮者
        private void LookAtOwnerPlayer()
        {
            // Only a skin change marked local turns the NPC. SkinLocalChangeEnd is called before
            // the turn is scheduled.
            if (Singleton<NPCManager>.Inst.IsLocalChangeSkin(npc.NetID))
            {
                Singleton<NPCManager>.Inst.SkinLocalChangeEnd(npc.NetID);
                Vector3 owner = Singleton2<Player>.Instance.transform.position;
                // 面向玩家 往玩家方向转
                var info = NetworkSetting.Instance.GetNearbyNPC(npc.NetID);
                if (info != null)
                {
                    // 朝向
                    Vector3 dir = owner - info.TransInfo.Position;
                    // Zeroing y keeps the turn horizontal. The direction is taken from the
                    // networked position, not from the transform.
                    dir.y = 0f;
                    dir.Normalize();
                    Utils.TryStopZionCoroutine(ref lookAtOwnerPlayer);
                    lookAtOwnerPlayer = rLookAtOwnerPlayer(dir);
                    Singleton2<Baidu.VR.Zion.Internal.ILRuntimeAddition.CoroutineZion>.Instance.StartCoroutine(lookAtOwnerPlayer);
                }
            }
        }

        private IEnumerator rLookAtOwnerPlayer(Vector3 dir)
        {
            // Waits one frame before setting forward, then clears its own handle.
            yield return null;
            this.transform.forward = dir;
            Utils.TryStopZionCoroutine(ref lookAtOwnerPlayer);
        }

        private void PlaySkinChangeEffect()
        {
            // 播放出生特效 (address匹配走动态下载流程)
            int skinId = npc.Info.skinInfo?.skin ?? 0;
            SkinConf conf = Singleton<NPCManager>.Inst.GetSkinConf(skinId);
            if (conf != null)
            {
                var info = NetworkSetting.Instance.GetNearbyNPC(npc.NetID);
                Vector3? position = info?.TransInfo?.Position;
                Vector3? direction = info?.TransInfo?.Direction;
                if (position.HasValue && direction.HasValue)
                {
                    Singleton<NPCManager>.Inst.npcFactory.PlayEffect(conf.showEffect, position.Value, direction.Value);
                }
            }
        }
        #endregion

        #region lifecycle
        public override void OnEnable()
        {
            base.OnEnable();
            // The behaviours are null until Initialize. Move and collect get no enable call here.
            if (animationBehavior != null)
                animationBehavior.OnEnable();
            if (dialogBehavior != null)
                dialogBehavior.OnEnable();
        }
        public override void OnDisable()
        {
            base.OnDisable();
            if (dialogBehavior != null)
                dialogBehavior.OnDisable();
        }

        public void OnDisConnected()
        {
            // The null-conditional call makes a disconnect before Initialize do nothing.
            this.dialogBehavior?.OnDisConnected();
        }

        public override void Update()
        {
            base.Update();
            // Every frame each behaviour compares the NPC's position with the same stored target.
            if (moveBehavior != null)
                moveBehavior.OnMoved(target_position);
            if (animationBehavior != null)
                animationBehavior.OnMoved(target_position);
            if (dialogBehavior != null)
                dialogBehavior.OnMoved(target_position);
        }

        public void OnEnter(string function)
        {
            // These forwards need Initialize to have run, because dialogBehavior is used without a
            // null check.
            dialogBehavior.OnEnter(function);
        }

        public void OnExit()
        {
            dialogBehavior.OnExit();
        }
        public void OnReceiveInteractionUpd(string data)
        {
            dialogBehavior.OnReceiveInteractionUpd(data);
        }

        public void Talking(string msg, Action<AITalkState> callback)
        {
            this.dialogBehavior.Talking(msg, callback);
        }

        public void GetNPCTalkingHistory(
            Action<NPCTalkingHistoryData> callback,
            int pageSize = 1,
            int curPage = 1)
        {
            dialogBehavior.GetNPCTalkingHistory(callback, pageSize, curPage);
        }
        public void SaveImageProp(Action<string> result, string task_id)
        {
            this.dialogBehavior.SaveImageProp(result, task_id);
        }
        #endregion


        #region Behavior

        internal void ApplyTransform(Vector3 position, Quaternion rotation)
        {
            // rotation is not stored; only the position feeds Update.
            target_position = position;
        }

        public void OnRecevieData(VarPool data)
        {
            string str = npc.GetVarString("usr.speed");
            if (!string.IsNullOrEmpty(str))
            {
                // A value that does not parse falls back to 5, and an empty value leaves Speed
                // unchanged.
                float speed = 5;
                if (!float.TryParse(str, out speed))
                {
                    speed = 5;
                }
                moveBehavior.Speed = speed;
            }
            //--------------------通知AnimationBehavior处理change front------------
            str = npc.GetVarString("usr.move.type");
            if (!string.IsNullOrEmpty(str))
                this.animationBehavior.OnReceivedAnimationType(str);
            //--------------------通知AnimationBehavior处理 end----------------------

            str = npc.GetVarString("npc.interaction_angle");
            if (!string.IsNullOrEmpty(str))
            {
                float value;
                // A failed parse sets the angle to 0, which PlayerFacedNpcAngles treats as always
                // facing.
                float.TryParse(str, out value);
                npc.player2NpcAngles = value;
            }
            // The collect behaviour is told on every data update, whether or not any variable
            // above was present.
            this.collectBehavior.OnReceiveData();
        }

        public void OnReceiveClientFunction(List<ClientFunction> clientFunction)
        {
            collectBehavior.OnReceiveClientFunction(clientFunction);
        }


        /// <summary>
        /// NPC转向，[朝向，摄像机]
        /// </summary>
        public void NPCChangeEulerAngles(bool changeRoAndCamera)
        {
            moveBehavior.NPCChangeEulerAngles(changeRoAndCamera);
        }
        /// <summary>
        /// 播放动作，根据名字，不播放动作，播放动作结束后的回调
        /// </summary>
        public void PlayAnimation(string name, bool noCross = false, Action<string> onFinished = null)
        {
            // noCross plays through PlayNoCrossAnimation and never calls onFinished.
            if (noCross)
            {
                this.animationBehavior.PlayNoCrossAnimation(name);
                return;
            }
            this.animationBehavior.PlayAnimation(name, false, onFinished);
        }
        /// <summary>
        /// 播放音频
        /// </summary>
        public void PlayAudio(string key, bool useTTS, string ttsTone)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // Audio is set up lazily, so StopAudio does nothing until a keyed PlayAudio has run.
            if (audioBehavior == null)
            {
                audioBehavior = new AudioBehavior();
                audioBehavior.Initialize(this.gameObject);
            }
            audioBehavior.PlayAudio(key, useTTS, ttsTone);
        }
        /// <summary>
        /// 停止音频
        /// </summary>
        public void StopAudio()
        {
            if (audioBehavior != null)
            {
                audioBehavior.StopAudio();
            }
        }

        public void ChangeLifeState(CollectLifeState state)
        {
            collectBehavior.ChangeLifeState(state);
        }
        #endregion

        /// <summary>
        /// 解析功能，[npc.long_dialog.text_id]
        /// </summary>
        public void ParsingFunction(string function)
        {
            if (string.IsNullOrEmpty(function))
                return;
            // Groups are split on '|' and items on '&'. A bare key goes to ProcessingDataToExit
            // with its whole group, and a true result ends all parsing. An "interaction_request,x"
            // item sends an interaction request for x. Example: "EnterConversations&text,5" on a
            // platform other than HBN1 opens the conversation panel with text id 5 and stops.
            string[] strarr = function.Split('|');
            foreach (var array_item in strarr)
            {
                string[] kv = array_item.Split('&');
                for (int i = 0; i < kv.Length; i++)
                {
                    string[] key_values = kv[i].Split(',');
                    if (key_values.Length == 1)
                    {
                        if (dialogBehavior.ProcessingDataToExit(key_values[0], kv))
                        {
                            return;
                        }
                    }
                    else if (key_values.Length > 1)
                    {
                        if (key_values[0] == "interaction_request") npc.SendInteractionRequest(key_values[1]);
                    }
                }
            }
        }
        /// <summary>
        /// 判断玩家是否看向NPC
        /// </summary>
        /// <returns></returns>
        public bool PlayerFaceNpcAngles()
        {
            // Returns false before Initialize has created the move behaviour.
            if (this.moveBehavior != null)
            {
                return this.moveBehavior.PlayerFacedNpcAngles();
            }
            return false;
        }
    }
}
