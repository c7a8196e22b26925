/*
 * Runs one NPC's AI conversation: it watches whether the player faces the NPC, records speech and
 * streams it to a speech recognizer, sends the final text to a chat session, and turns answers or
 * errors into NPC behaviour data and animations. Enter and Exit bracket the player's stay in the
 * trigger; InitListener must run before GetAnswer or CancelRequest, because both use the chat
 * session it creates. A voice turn runs StartVoice, then ASRResult callbacks, then FinalASRResult,
 * which stops recording and calls GetAnswer. ChatSessionResult then moves the state to Answering.
 * ChangeState is the single place where state changes start animations.
 */
using Baidu.Meta.MCK.AIChat.Protocol;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using UnityEngine;

namespace Hotfix.Standard.NPC.Behavior
{
    public class AIDialogController
    {
        protected NPCObject npc;
        private bool inTrigger = false;
        /// <summary>
        /// Created once and kept so that Exit stops the same coroutine instance that Enter started.
        /// </summary>
        private IEnumerator checkFacedAnglesIEnumerator;
        private Baidu.Meta.MCK.AIChat.Protocol.IAIChatService AIChat => Baidu.APPFramework.ServiceManager.Get<Baidu.Meta.MCK.AIChat.Protocol.IAIChatService>();
        private ISmartChatSession _smartChatSession; // 智能对话
        private IAsrRealtimeSession _asrRealtimeSession; // 语音识别
        private Data.AITalkState aITalkState = Data.AITalkState.None;
        private bool isInit = false;
        private bool isDrawAnswer = false;
        /// <summary>
        /// Real time of the last interaction request sent, used by SentToStopNPCMove to throttle
        /// requests; 0 means none has been sent yet.
        /// </summary>
        private float sendToServerTimer = 0f;
        public AIDialogController(NPCObject nPCObject)
        {
            npc = nPCObject;
        }

        public void Enter()
        {
            inTrigger = true;
            // The NPC greets with the talk animation only when the player is already facing it on
            // entry; otherwise the coroutine keeps watching.
            if (npc.PlayerFacedNpcAngles())
            {
                ChangeState(Data.AITalkState.Idle);
            }
            checkFacedAnglesIEnumerator ??= CheckFacedAngles();
            SingletonDontDestroy<App>.Instance.StartCoroutine(checkFacedAnglesIEnumerator);
        }

        public void Exit()
        {
            inTrigger = false;
            if (checkFacedAnglesIEnumerator != null)
                SingletonDontDestroy<App>.Instance.StopCoroutine(checkFacedAnglesIEnumerator);
            ChangeState(Data.AITalkState.Exit);
            RemoveListener();
        }

        /// <summary>
        /// Polls every 0.2 s while the player is inside the trigger, so a player who turns toward
        /// the NPC later still stops it.
        /// </summary>
        private IEnumerator CheckFacedAngles()
        {
            while (inTrigger)
            {
                if (npc.PlayerFacedNpcAngles())
                {
                    SentToStopNPCMove();
                }
                yield return new WaitForSeconds(0.2f);
            }
        }

        private void SentToStopNPCMove()
        {
            // Throttles to one request per 5 s of real time, because the polling coroutine calls
            // this 5 times a second. Example: after a send at 12.0, calls at 12.2 through 17.0 do
            // nothing, and a call at 17.2 sends again.
            if (sendToServerTimer == 0 || Time.realtimeSinceStartup - sendToServerTimer > 5)
            {
                sendToServerTimer = Time.realtimeSinceStartup;
                if (npc.cmdDic.ContainsKey("interaction_request"))
                {
                    // The command value must hold at least one comma; the second comma-separated
                    // field is the action id, so "x,42" gives "42".
                    string actionId = npc.cmdDic["interaction_request"].Split(',')[1];
                    npc.SendInteractionRequestWithoutInValidInteractArea(actionId);
                }
            }
        }

        public void InitListener()
        {
            // The isInit guard keeps repeated calls from creating a second session or subscribing
            // ChatSessionResult twice.
            if (!isInit)
            {
                isInit = true;
                _smartChatSession = AIChat.NewSmartChatSession();
                _smartChatSession.SkillId = npc.Info.ai_model_id;
                _smartChatSession.OnResult += ChatSessionResult;
                _smartChatSession.Start();
            }
        }

        public void RemoveListener()
        {
            if (isInit)
            {
                isInit = false;
                _smartChatSession.OnResult -= ChatSessionResult;
                _smartChatSession.Stop();
                _smartChatSession = null;
            }
        }

        public void CancelRequest()
        {
            _smartChatSession.CancelChat();
            // Tells the UI with fixed fallback text and type TYPE_CANCLE_RESULT that the pending
            // request was dropped.
            npc.SetBehaviorData("我刚刚开小差了，不好意思……能再说一遍吗", "TYPE_CANCLE_RESULT");
        }

        public Data.AITalkState GetState()
        {
            return aITalkState;
        }

        public void StartVoice()
        {
            Debug.Log("StartVoice");
            _asrRealtimeSession = AIChat.NewAsrRealtimeSession();
            _asrRealtimeSession.OnResult += ASRResult;
            _asrRealtimeSession.Start();

            // The recorder pushes raw audio into _audioDataCallback, which forwards it to the
            // recognizer session created just above.
            SingletonDontDestroy<AudioRecordManager>.Instance.Subscribe(RecordDataType.OriginData, _audioDataCallback);
            SingletonDontDestroy<AudioRecordManager>.Instance.StartRecord(RecordSourceType.NPCRecorder);
        }

        private void ChatSessionResult(AIResult<SmartChatResult> result)
        {
            // A text answer is spoken through TTS and shown; clearing isDrawAnswer lets
            // ChangeState start the talking animation loop.
            if (result.Data?.TextResult != null)
            {
                var msg = result.Data.TextResult.Answer;
                Data.DialogueInfo dialogueInfo = new Data.DialogueInfo();
                dialogueInfo.useTTS = true;
                dialogueInfo.text = msg;
                npc.PlayAudio(dialogueInfo);
                npc.SetBehaviorData(msg, "TYPE_TEXT");
                isDrawAnswer = false;
                ChangeState(Data.AITalkState.Answering);
            }
            else if (result.Data?.ImageResult != null)
            {
                var msg = result.Data.ImageResult.Url;
                var taskId = result.Data.ImageResult.TaskId;
                // An image answer sends "url|taskId" as one string and sets isDrawAnswer, so
                // Answering plays no talking loop.
                npc.SetBehaviorData(msg + "|" + taskId, "TYPE_TEXT_DRAW");
                isDrawAnswer = true;
                ChangeState(Data.AITalkState.Answering);
            }
            else
            {
                var errorCode = result.Error?.Code ?? "";
                if (string.IsNullOrEmpty(errorCode))
                {
                    npc.SetBehaviorData("我刚刚开小差了，不好意思……能再说一遍吗", "TYPE_RESULT_ERROR");
                }
                else
                {
                    // Letters are stripped from the error code to build a localization key.
                    // Example: code "E1002" gives key "ai1002". If that key has no entry, the
                    // fixed fallback text is shown.
                    string key = "ai" + System.Text.RegularExpressions.Regex.Replace(errorCode, @"[a-zA-Z]", "");
                    if (Localization.Exists(key))
                    {
                        npc.SetBehaviorData(Localization.Get(key), "TYPE_RESULT_ERROR");
                    }
                    else
                    {
                        npc.SetBehaviorData("我刚刚开小差了，不好意思……能再说一遍吗", "TYPE_RESULT_ERROR");
                    }
                }
            }
        }

        private void MiddleASR(string msg)
        {
            // Every partial result moves the state to Listening; ChangeState ignores repeats of
            // the same state.
            ChangeState(Data.AITalkState.Listening);
            npc.SetBehaviorData(msg, "TYPE_VIOCE_MIDDLE");
        }

        private void FinalASRResult(string result)
        {
            Debug.Log("FinalASRResult " + result);
            if (string.IsNullOrEmpty(result))
            {
                // An empty final result is handled as a recognition error, which cancels
                // recording.
                ASRError();
            }
            else
            {
                npc.SetBehaviorData(result, "TYPE_VIOCE_RESULT");
                FinishedVoice();
                GetAnswer(result);
            }
        }

        private void ASRError()
        {
            Debug.LogError("ASRError");
            npc.SetBehaviorData("", "TYPE_RESULT_ERROR");
            CancelVoice();
        }

        /// <summary>
        /// Recognizer callback: on error it cancels and drops the session. A final result releases
        /// the session before handing the text on, so the FinishedVoice call that follows only
        /// stops the recorder. Any other result is shown as partial text.
        /// </summary>
        private void ASRResult(AIResult<AsrResult> result)
        {
            if (result.Error != null)
            {
                ASRError();
                _asrRealtimeSession?.Stop();
                _asrRealtimeSession = null;
                return;
            }
            if (result.Data.EndOfAsr)
            {
                // 释放语音识别会话
                if (_asrRealtimeSession != null)
                {
                    _asrRealtimeSession.Stop();
                    _asrRealtimeSession = null;
                }
                FinalASRResult(result.Data.Result);
            }
            else
            {
                MiddleASR(result.Data.Result);
            }
        }

        public void GetAnswer(string msg)
        {
            // Builds a JSON object of the form {"npc_draw_check":{npc_id, role_id, model_id,
            // avatar_id}} and sends it with the user's text as extra context for the chat request.
            var eventParams = new Baidu.VR.LitJson.JsonData();
            var npc_draw_check = new Baidu.VR.LitJson.JsonData();
            npc_draw_check["npc_id"] = npc.Id;
            npc_draw_check["role_id"] = Baidu.VR.Singleton<GlobalData>.Instance.Me.NetworkId.ToString();
            npc_draw_check["model_id"] = npc.Info.ai_model_id;
            npc_draw_check["avatar_id"] = npc.Info.SkinID;
            eventParams["npc_draw_check"] = npc_draw_check;

            string jsonStr = JsonMapper.ToJson(eventParams);
            _smartChatSession.TextChat(msg, jsonStr);
        }

        private void _audioDataCallback(byte[] obj)
        {
            if (_asrRealtimeSession != null)
            {
                _asrRealtimeSession.WriteAudioData(obj, obj.Length);
            }
        }

        /// <summary>
        /// Stops recording, detaches ASRResult and stops the session, so no further recognition
        /// callbacks arrive.
        /// </summary>
        public void CancelVoice()
        {
            Debug.Log("CancelVoice");
            SingletonDontDestroy<AudioRecordManager>.Instance.Unsubscribe(RecordDataType.OriginData, _audioDataCallback);
            SingletonDontDestroy<AudioRecordManager>.Instance.StopRecord(RecordSourceType.NPCRecorder);
            if (_asrRealtimeSession != null)
            {
                _asrRealtimeSession.OnResult -= ASRResult;
                _asrRealtimeSession.Stop();
                _asrRealtimeSession = null;
            }
        }

        /// <summary>
        /// Unlike CancelVoice, this keeps the session and only signals the end of audio, so the
        /// recognizer can still deliver its final result.
        /// </summary>
        public void FinishedVoice()
        {
            Debug.Log("FinishedVoice");
            SingletonDontDestroy<AudioRecordManager>.Instance.Unsubscribe(RecordDataType.OriginData, _audioDataCallback);
            SingletonDontDestroy<AudioRecordManager>.Instance.StopRecord(RecordSourceType.NPCRecorder);
            if (_asrRealtimeSession != null)
            {
                _asrRealtimeSession.FinishAudio();
            }
        }

        public void ChangeState(Data.AITalkState state)
        {
            // Setting the current state again is a no-op, so animations are not restarted; this
            // also keeps a second Answering from starting another animation chain.
            if (aITalkState == state) return;
            aITalkState = state;
            switch (state)
            {
                case Data.AITalkState.None:
                    break;
                case Data.AITalkState.Idle:
                    npc.PlayAnimation("talk");
                    break;
                case Data.AITalkState.Waiting:
                    npc.PlayAnimation("idle");
                    break;
                case Data.AITalkState.Listening:
                    break;
                case Data.AITalkState.ListeningEndWaitingAnswer:
                    break;
                case Data.AITalkState.Answering:
                    if (!isDrawAnswer)
                        AnimationFinished("talkloop");
                    break;
                case Data.AITalkState.Exit:
                    npc.PlayAnimation("idle");
                    break;
            }
        }

        /// <summary>
        /// Keeps the NPC talking while in Answering. Each finished clip picks talkloop or
        /// talkspecial at random (50/50) and passes this method again as the completion callback.
        /// The chain ends on the first callback after the state leaves Answering.
        /// </summary>
        private void AnimationFinished(string animName)
        {
            if (aITalkState == Data.AITalkState.Answering)
            {
                if (animName == "talkloop" || animName == "talkspecial")
                {
                    float r = UnityEngine.Random.Range(0f, 1f);
                    if (r > 0.5f)
                    {
                        npc.PlayAnimation("talkloop", false, AnimationFinished);
                    }
                    else
                    {
                        npc.PlayAnimation("talkspecial", false, AnimationFinished);
                    }
                }
            }
        }
    }
}
