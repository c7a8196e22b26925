/*
 * Runs an NPC's dialogue. It shows dialogue bubbles and panels through NPCUIManager, turns chat UI
 * messages into AITalkState changes on an AIDialogController, and calls HTTP endpoints for chat
 * history and for saving images. Initialize must run first, because it sets npc and creates the
 * controller used by OnEnter, OnExit and Talking. OnEnable, OnDisable and OnDisConnected rebuild
 * or clear the NPC's dialogues as the object changes state. Function strings are '&'-separated
 * items whose "key,value" pairs supply a text id, and server replies are checked for an
 * "error_code" of "suc0000" before use.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using ZionData = Baidu.VR.LitJson.JsonData;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;
using Baidu.VR.LitJson;
using Baidu.VR;
using Baidu.Meta.MCK.World;
using Hotfix.Standard.NPC.Data;
using Baidu.Meta.MCK.MetaCore;
using Hotfix.Standard.NPC;
using Hotfix.Core;
using Baidu.VR.Zion;

namespace Hotfix.Standard.NPC.Behavior
{
    public class DialogBehavior : BaseBehavior
    {
        #region constant
        /// <summary>
        /// Holds the AI conversation state. Every Talking branch reads this state before deciding
        /// whether to change it.
        /// </summary>
        private AIDialogController dialogController;
        //-------------------------------------填满中间区域------------------------------
        public const string MSG_TALKING = "TALKING";// 工具点击说话按钮
        public const string MSG_INPUTTING = "INPUTTING";// 工具输入文字
        public const string MSG_INPUT_CANCEL = "INPUT_CANCEL";// 工具输入文字取消
        public const string MSG_INPUTTING_VOICE = "INPUTTING_VOICE";// 工具输入语音
        public const string MSG_INPUTTING_VOICE_CANCEL = "INPUTTING_VOICE_CANCEL";// 工具输入语音取消
        public const string MSG_INPUTTING_VOICE_DONE = "INPUTTING_VOICE_DONE";// 工具输入语音完成
        public const string MSG_CANCEL_REQUEST = "CANCELREQUEST";
        //-------------------------------------这些打包进npc里面---------------------------
        public const string MSG_TYPE_TEXT = "TYPE_TEXT";
        public const string MSG_TYPE_DRAW = "TYPE_TEXT_DRAW";
        public const string MSG_TYPE_VOICE_MIDDLE = "TYPE_VIOCE_MIDDLE";
        public const string MSG_TYPE_VOICE_RESULT = "TYPE_VIOCE_RESULT";
        public const string MSG_TYPE_TTS_ERROR = "TYPE_TTS_ERROR";
        public const string MSG_TYPE_TTS_FINISHED = "TYPE_TTS_FINISHED";
        public const string MSG_RESULT_ERROR = "TYPE_RESULT_ERROR";
        public const string MSG_CANCLE_RESULT = "TYPE_CANCLE_RESULT";
        public const string MSG_INTERRUPT_RESULT_OUTPUT = "MSG_INTERRUPT_RESULT_OUTPUT";
        public const string MSG_RESULT_ERROR_TEXT = "我刚刚开小差了，不好意思……能再说一遍吗";
        //------------------------这些打包进npc里面不需要处理-----------------------------
        public const string MSG_LEAVE = "ABORT";
        #endregion
        public override void Initialize(GameObject g)
        {
            npc = g.GetComponent<NPCObject>();
            // Builds a CharacterAttributes dialogue with empty text. Its callback calls OnMoved
            // with Vector3.one, which repositions the dialogue unless the NPC sits exactly at
            // (1,1,1).
            NPCUIManager.Inst.NPCDialogueGestruction(npc, "", EnDialogType.CharacterAttributes, () =>
             {
                 OnMoved(Vector3.one);
             });
            // Created after the dialogue is built. Until this line runs, OnEnter, OnExit and
            // Talking would find no controller.
            dialogController = new AIDialogController(npc);
        }
        public override void OnEnable()
        {
            base.OnEnable();
            // npc is null until Initialize, so an enable before initialization skips this;
            // Initialize builds the same dialogue itself.
            if (npc != null)
            {
                NPCUIManager.Inst.NPCDialogueGestruction(npc, "", EnDialogType.CharacterAttributes, () =>
                {
                    OnMoved(Vector3.one);
                });
            }
        }
        public override void OnDisable()
        {
            base.OnDisable();
            // Removes every dialogue built for this NPC, including the attributes one that
            // OnEnable builds again.
            NPCUIManager.Inst.NPCDialogueDenerationAll(npc);
        }
        public override void OnDisConnected()
        {
            base.OnDisConnected();
            NPCUIManager.Inst.NPCDialogueDenerationAll(npc);
            // Disconnecting also runs OnExit, which leaves the panel and exits the controller.
            // Dialogues are therefore cleared twice on this path.
            OnExit();
        }
        public override void OnMoved(Vector3 pos)
        {
            // NPCBehaviorFacade.Update calls this every frame with its target position, so the
            // dialogue is repositioned on each frame in which the NPC is not at that target.
            if (this.npc.transform.position != pos)
            {
                NPCUIManager.Inst.ChangeDialogPos(npc);
            }
        }
        public override void OnEnter(string function)
        {
            // The controller is entered even for an empty function, before the early return.
            dialogController.Enter();

            if (string.IsNullOrEmpty(function))
                return;
            base.OnEnter(function);

            // Takes the value of the first item that has exactly one comma. Example:
            // "a&open,42&b,7" gives "42". If no item has one comma, text_id stays null and the
            // panel opens with null.
            string[] kv = function.Split('&');
            string text_id = null;
            for (int i = 0; i < kv.Length; i++)
            {
                string[] key_values = kv[i].Split(',');
                if (key_values.Length == 2)
                {
                    text_id = key_values[1];
                    break;
                }
            }
            // The third argument is true here and false on the "EnterConversations" path of
            // ProcessingDataToExit.
            NPCUIManager.Inst.NPCEnterDialogPanel(npc, text_id, true);
        }

        public override void OnExit()
        {
            base.OnExit();
            // Order on exit: leave the panel, exit the controller, then clear all of this NPC's
            // dialogues.
            NPCUIManager.Inst.NPCLeaveDialogPanel(npc);
            dialogController.Exit();
            NPCUIManager.Inst.NPCDialogueDenerationAll(npc);
        }

        /// <summary>
        /// 处理NPC 与environment 交互
        /// </summary>
        public void OnReceiveInteractionUpd(string data)
        {
            // Each token is read with the token after it as its value, and the last token has no
            // value and is skipped. Example: "$bubble_dialog 12 $condition_dialog 9" shows bubble
            // 12 and conversation 9. Value tokens are also tested as markers.
            string[] strarr = data.Split(' ');
            if (strarr != null)
            {
                for (int i = 0; i < strarr.Length; i++)
                {
                    int index = i + 1;
                    if (index >= strarr.Length)
                    {
                        continue;
                    }
                    switch (strarr[i])
                    {
                        case "$bubble_dialog":
                            //气泡对话len
                            var dialogueData = NPCManager.Inst.GetDialogueByID(strarr[index]);
                            // A bubble is built only when NPCManager knows the id, and then the
                            // dialogue's anim_clip plays. Condition dialogs skip this lookup.
                            if (dialogueData != null)
                            {
                                NPCUIManager.Inst.NPCDialogueGestruction(npc, strarr[index], EnDialogType.AirBubbles);
                                npc.PlayAnimation(dialogueData.anim_clip);
                            }
                            break;
                        case "$condition_dialog":
                            //对话气泡
                            NPCUIManager.Inst.NPCDialogueGestruction(npc, strarr[index], EnDialogType.Conversations);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for "EnterConversations" on platforms other than HBN1, which tells
        /// ParsingFunction to stop. Every other key returns false, and parsing goes on.
        /// </summary>
        public bool ProcessingDataToExit(string key, string[] commands)
        {
            bool result = false;
            switch (key)
            {
                case "EnterConversations":

                    // On HBN1 the conversation request is ignored, and false lets ParsingFunction
                    // keep scanning.
                    if (DllMain.curPlatform == (int)RuntimeContext.PlatformType.HBN1)
                    {
                        result = false;
                        break;
                    }

                    string text_id = null;
                    // The text id comes from the first "key,value" item in the caller's group, as
                    // in OnEnter. With null commands no panel opens, yet true is still returned.
                    if (commands != null)
                    {
                        for (int i = 0; i < commands.Length; i++)
                        {
                            string[] key_values = commands[i].Split(',');
                            if (key_values.Length == 2)
                            {
                                text_id = key_values[1];
                                break;
                            }
                        }
                        NPCUIManager.Inst.NPCEnterDialogPanel(npc, text_id, false);
                    }
                    result = true;
                    break;
                case "npc.long_dialog.text_id":
                    // Long text is shown only while the NPC reports the player inside its
                    // interaction area. The text id is read from the NPC variable named by the key
                    // itself.
                    if (npc.IsInValidInteractArea)
                    {
                        result = false;
                        string id = npc.GetVarString(key);
                        if (!string.IsNullOrEmpty(id))
                        {
                            NPCUIManager.Inst.NPCDialogueGestruction(npc, id, EnDialogType.LongText);
                            result = false;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps a UI message to a state change and reports the resulting state through callback.
        /// While the controller is in ListeningEndWaitingAnswer or Answering, the input messages
        /// keep that state and report it, so typing or voice input cannot break into a pending
        /// answer.
        /// </summary>
        public void Talking(string msg, Action<AITalkState> callback)
        {
            // An empty message changes nothing and never calls back.
            if (string.IsNullOrEmpty(msg))
                return;

            AITalkState prevState = dialogController.GetState();
            switch (msg)
            {
                case MSG_TALKING:
                    Debug.Log("talking:" + npc.Id);
                    // Starting to talk registers the controller's listener, and MSG_LEAVE removes
                    // it.
                    dialogController.InitListener();
                    dialogController.ChangeState(AITalkState.Waiting);
                    callback?.Invoke(AITalkState.Waiting);
                    break;
                case MSG_INPUTTING:
                    if (prevState == AITalkState.ListeningEndWaitingAnswer || prevState == AITalkState.Answering)
                    {
                        callback?.Invoke(prevState);
                    }
                    else
                    {
                        dialogController.ChangeState(AITalkState.Listening);
                        callback?.Invoke(AITalkState.Listening);
                    }
                    break;
                case MSG_INPUT_CANCEL:
                    if (prevState == AITalkState.ListeningEndWaitingAnswer || prevState == AITalkState.Answering)
                    {
                        callback?.Invoke(prevState);
                    }
                    else
                    {
                        dialogController.ChangeState(AITalkState.Waiting);
                        callback?.Invoke(AITalkState.Waiting);
                    }
                    break;
                case MSG_INPUTTING_VOICE_CANCEL:
                    if (prevState == AITalkState.ListeningEndWaitingAnswer || prevState == AITalkState.Answering)
                    {
                        //正在说话
                        callback?.Invoke(prevState);
                    }
                    else
                    {
                        //取消输入完毕
                        dialogController.ChangeState(AITalkState.Waiting);
                        callback?.Invoke(AITalkState.Waiting);
                    }
                    // Voice is cancelled in both branches, including when the busy state is kept.
                    dialogController.CancelVoice();
                    break;
                case MSG_INPUTTING_VOICE:
                    if (prevState == AITalkState.ListeningEndWaitingAnswer || prevState == AITalkState.Answering)
                    {
                        callback?.Invoke(prevState);
                    }
                    else
                    {
                        dialogController.ChangeState(AITalkState.Listening);
                        callback?.Invoke(AITalkState.Listening);
                    }
                    // Voice capture starts after the state is chosen, even when a busy state is
                    // kept.
                    dialogController.StartVoice();
                    break;
                case MSG_INPUTTING_VOICE_DONE:
                    // Finishing voice while busy throws the recording away. Otherwise the state
                    // moves to waiting for an answer and the voice is completed.
                    if (prevState == AITalkState.ListeningEndWaitingAnswer || prevState == AITalkState.Answering)
                    {
                        callback?.Invoke(prevState);
                        dialogController.CancelVoice();
                    }
                    else
                    {
                        dialogController.ChangeState(AITalkState.ListeningEndWaitingAnswer);
                        callback?.Invoke(AITalkState.ListeningEndWaitingAnswer);
                        dialogController.FinishedVoice();
                    }
                    break;
                case MSG_INTERRUPT_RESULT_OUTPUT:
                    // Interrupting stops audio and returns to Waiting, whatever the current state
                    // is.
                    npc.StopAudio();
                    dialogController.ChangeState(AITalkState.Waiting);
                    callback?.Invoke(AITalkState.Waiting);
                    break;
                case MSG_CANCEL_REQUEST:
                    // Cancelling a request neither changes the state nor calls back.
                    dialogController.CancelRequest();
                    break;
                case MSG_LEAVE:
                    // The listener is removed before the state changes to Exit and before audio
                    // stops.
                    dialogController.RemoveListener();
                    dialogController.ChangeState(AITalkState.Exit);
                    callback?.Invoke(AITalkState.Exit);
                    npc.StopAudio();
                    break;
                // Any message that is not one of the constants is treated as the user's question.
                // Example: "hello" sets ListeningEndWaitingAnswer, reports it, then asks the
                // controller to answer "hello".
                default:
                    dialogController.ChangeState(AITalkState.ListeningEndWaitingAnswer);
                    callback?.Invoke(AITalkState.ListeningEndWaitingAnswer);
                    dialogController.GetAnswer(msg);
                    break;
            }
        }

        /// <summary>
        /// Requests one page of this NPC's chat history. The callback gets the parsed page, or null
        /// if the HTTP call fails or the reply's error_code is not "suc0000".
        /// </summary>
        public void GetNPCTalkingHistory(
            Action<NPCTalkingHistoryData> callback,
            int pageSize = 1,
            int curPage = 1)
        {
            InternalRpc.Http(HotfixHttpProtocol.GetNPCTalkingHistoryList(npc.Id, pageSize, curPage), "GET", "",
                delegate (int errorCode, string message)
                {
                    if (errorCode == 0)
                    {
                        int value;
                        NPCTalkingHistoryData data = new NPCTalkingHistoryData();
                        JsonData jsondata = JsonMapper.ToObject(message);
                        string error_code = jsondata.GetValue<string>("error_code", "");
                        if (error_code == "suc0000")
                        {
                            //解析响应body
                            int.TryParse(jsondata["data"]["total_count"].ToString(), out value);
                            data.total_count = value;
                            int.TryParse(jsondata["data"]["page_count"].ToString(), out value);
                            data.page_count = value;
                            int.TryParse(jsondata["data"]["cur_page"].ToString(), out value);
                            data.cur_page = value;
                            int.TryParse(jsondata["data"]["page_size"].ToString(), out value);
                            data.page_size = value;
                            // A missing list leaves talkingDatas as the new object holds it, and
                            // the page is still returned.
                            JsonData list = jsondata.GetValue("data").GetValue("list");
                            if (list != null)
                            {
                                foreach (JsonData iter in list)
                                {
                                    TalkingData talkingdata = new TalkingData();
                                    talkingdata.npc_id = iter.GetValue<string>("npc_id", "");
                                    talkingdata.content = iter.GetValue<string>("content", "");
                                    talkingdata.answer = iter.GetValue<string>("answer", "");
                                    // created_time is multiplied by 1000 and cast to ulong, so 5
                                    // becomes 5000. A missing field gives 0.
                                    talkingdata.created_time = (ulong)(iter.GetValue<long>("created_time", 0L) * 1000L);
                                    talkingdata.task_id = iter.GetValue<string>("task_id", "");
                                    talkingdata.img_url = iter.GetValue<string>("img_url", "");
                                    string avatar_id = iter.GetValue<string>("avatar_id", "");
                                    // avatar_id is parsed only when present. An empty value leaves
                                    // the default, while a non-numeric value makes int.Parse
                                    // throw.
                                    if (!string.IsNullOrEmpty(avatar_id))
                                    {
                                        talkingdata.avatar_id = int.Parse(avatar_id);
                                    }
                                    data.talkingDatas.Add(talkingdata);
                                }
                            }
                            callback?.Invoke(data);
                        }
                        else
                        {
                            Debug.LogError("NPCTalkingHistory Error:" + message);
                            callback?.Invoke(null);
                        }
                    }
                    else
                    {
                        Debug.LogError("GetNPCTalkingHistory Error:" + message);
                        callback?.Invoke(null);
                    }
                }, true, true);
        }

        /// <summary>
        /// 点击按钮
        /// </summary>
        public void SaveImageProp(Action<string> result, string task_id)
        {
            // An empty task_id returns without calling result.
            if (string.IsNullOrEmpty(task_id))
                return;
            ZionData body = new ZionData();
            body["task_id"] = task_id;
            body["npc_id"] = npc.Id;
            // The body carries task_id, the NPC id and the local player's network id, the last as
            // a JSON double.
            body["role_id"] = (double)GlobalData.Instance.Me.NetworkId;
            InternalRpc.Http(HotfixHttpProtocol.AddImageProp(), "POST", body.ToJson(),
                        delegate (int errorCode, string msg)
                        {
                            Debug.LogErrorFormat("errorCode ={0}  msg={1}", errorCode, msg);
                            JsonData data;
                            try
                            {
                                // A reply that is not JSON is caught here so that result still
                                // receives a message.
                                data = JsonMapper.ToObject(msg);
                            }
                            catch (Exception)
                            {
                                // A failed request whose reply is not JSON reports a failed save.
                                result?.Invoke("保存失败");
                                return;
                            }
                            string error_code = data.GetValue<string>("error_code", "");
                            // On success result gets an empty string, so an empty string means the
                            // save worked.
                            if (error_code == "suc0000")
                            {
                                result?.Invoke("");
                            }
                            else
                            {
                                // Any other code becomes "ai" plus the code with its letters
                                // removed. Example: "err1203" becomes "ai1203".
                                string ret = "ai" + Regex.Replace(error_code, "[a-zA-Z]", "");
                                result?.Invoke(ret);
                            }
                        }, true, false);
        }
    }
}
