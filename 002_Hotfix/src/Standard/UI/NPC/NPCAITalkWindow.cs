/*
 * Runs a chat panel where the user talks to an AI-driven NPC by typing, by holding a record
 * button, or by tapping preset question buttons. Each user action goes as a string to the NPC
 * through TalkToNpc. The NPC's state callback feeds ChangeWithState, and its replies arrive
 * through behaviorEventHandle in GetdialogInfo. GetdialogInfo types out text with a DOTween tween,
 * shows the live voice transcript, or opens a drawing window. The flags isWaitingAnswerIng and
 * isAnswerIng block most input through IsCanOperation, while isStartRecord, isrecord, endGetRecord
 * and isSpeak track a hold-to-talk session. Awake wires the widgets, InitData binds an NPC and
 * builds its question buttons, and Close with ClearInfo undoes both.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Baidu.APPFramework.Native;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Friend;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.RestApi;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.World;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Slider = UnityEngine.UI.Slider;
using Text = UnityEngine.UI.Text;
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;
/// <summary>
/// NPC的AI聊天窗口
/// </summary>
namespace Hotfix.Standard.UI.NPC
{
    public class NPCAITalkWindow : XRBehaviour
    {
        #region 声明NPC
        /// <summary>
        /// The first two are the tips IsCanOperation shows when input is blocked: one while a reply
        /// is awaited, one while it is being delivered. The third replaces the reply text once a
        /// drawing window opens. MSG_WAITING seeds the animated dots in ShowWaitingTxt.
        /// </summary>
        public const string MSG_AITALK_PONDERING = "思考中，请稍后问我";
        public const string MSG_AITALKANSWER_PONDERING = "回答中，请稍后问我";
        public const string MSG_AITALK_DRAWEND = "完成拉，欢迎对我提出意见，帮助我进步";
        public const string MSG_WAITING = "让我想想...";
        /// <summary>
        /// Clones of chooseItemBtn, one for each tip question after the first. ShowTipQuestionText
        /// creates them, InterruptionsOccur hides them, ResetAllToWait shows them again and
        /// ClearInfo destroys them.
        /// </summary>
        private List<UnityEngine.UI.Button> chooseItemBtns = new List<UnityEngine.UI.Button>();
        /// <summary>
        /// waitStrSeq repeats the dot animation, and waitAnswerSeq is the one-shot timeout started
        /// with it. ShowWaitingTxt(false) kills both, and textTween is killed by the interrupt
        /// button, by OnPointClick and by ClearInfo.
        /// </summary>
        private DG.Tweening.Sequence waitStrSeq = null;
        private DG.Tweening.Sequence waitAnswerSeq = null;
        private DG.Tweening.Tweener textTween = null;
        private NPCObject nowNPC;
        /// <summary>
        /// Seconds ShowWaitingTxt waits for an answer before it sends CANCELREQUEST to the NPC.
        /// </summary>
        private const float MAXIMUM_RESPONSE_TIME = 30f;
        /// <summary>
        /// LookHistroy slides panels off and on by this many local units. moveTime is the slide
        /// length in seconds, and the history panel uses moveTime minus 0.3 to slide in.
        /// </summary>
        private const float navOffset = 1500f;
        private const float moveTime = 0.8f;
        private UnityEngine.UI.ScrollRect showTxtScrollRect;
        private UnityEngine.UI.Text showTxt;
        private UnityEngine.UI.Text rolename;
        private UnityEngine.UI.Button chooseItemBtn;
        private NPCScrollViewControl nowNPCScrollViewControl;
        private UnityEngine.UI.Button levelBtn;
        private UnityEngine.UI.Button interruptGenerationBtn;
        private UnityEngine.UI.Button voiceRecoderBtn;
        private UnityEngine.GameObject voiceRecoderBtnDisabelObj;
        private UnityEngine.GameObject voiceSendTipobj;
        private GameObject pemissionObj;
        private GameObject cancelTipsText;
        private GameObject cancelTipObj;
        private GameObject btnParentObj;
        private UnityEngine.GameObject voiceInputObj;
        private UnityEngine.GameObject voiceFieldObj;
        private UnityEngine.UI.Text voiceInputTxt;
        private UnityEngine.GameObject voiceInputTxtChildObj;

        private GameObject bottomObj;
        private GameObject rightObj;
        private GameObject histroyObj;
        private Button mpDisagree;
        private Button mpAgree;
        private NPCAITalkHistroy npcAITalkHistroy = null;

        private Button sendBtn;
        private Button closeAndClearBtn;
        private Button lookHistroyBtn;

        private GameObject btnSendChildObj;
        private GameObject mask;

        private InputField inputField;



        /// <summary>
        /// Built in Awake. Passing true adds the tap-to-finish click entry to the answer scroll
        /// view and false removes it; the Contains checks keep it in the trigger list at most once.
        /// </summary>
        private Action<bool> addTriggerClickAction;

        /// <summary>
        /// True while no voice result is pending. Writes go through IsEndGetRecord so the voice
        /// input object and record button swap with it.
        /// </summary>
        private bool endGetRecord = true;

        /// <summary>
        /// Set in Start to the transcript parent's width minus 80. SetVoiceTxt compares the
        /// transcript's width against it.
        /// </summary>
        private float iMaxShowVoiceTxtWidth;

        /// <summary>
        /// Same list object passed to InitData. Entry 0 becomes the opening text, and every later
        /// entry becomes a button that sends the part after the first '|' when clicked.
        /// </summary>
        List<string> tipQuestionTexts;
        private Action closeCallBack;
        /// <summary>
        /// clickRecordBtnPos is the screen point of the PointerDown on the record button, and drag
        /// distance is measured from it. The other three are start positions captured in Awake.
        /// </summary>
        private UnityEngine.Vector2 clickRecordBtnPos;
        private UnityEngine.Vector2 cancelTipOriPos;
        private UnityEngine.Vector2 bottomOriPos;
        private UnityEngine.Vector2 rightOriPos;

        /// <summary>
        /// Setting false, as SendRecord does while a voice result is pending, shows voiceInputObj
        /// and hides the record button and its disabled overlay. Setting true reverses this.
        /// </summary>
        private bool IsEndGetRecord
        {
            get
            {
                return endGetRecord;
            }
            set
            {
                endGetRecord = value;
                ShowVoiceInput(!value);
            }
        }

        /// <summary>
        /// Both flags are cleared at the start of every ChangeWithState call. Only
        /// ListeningEndWaitingAnswer sets isWaitingAnswerIng, and only Answering sets isAnswerIng.
        /// </summary>
        bool isAnswerIng;
        bool isWaitingAnswerIng;
        /// <summary>
        /// isStartRecord is set when a recording begins. It is cleared only in EndRecord or in the
        /// delayed step after TYPE_VIOCE_RESULT. isrecord backs IsRecording.
        /// </summary>
        bool isStartRecord;
        bool isrecord;

        /// <summary>
        /// The reply's typing and its speech both have to finish before ChangeToTalk runs.
        /// Whichever of the two finishes second triggers it, through the tween's OnComplete or
        /// through TTSEndOrError.
        /// </summary>
        bool isTxtShowAnswerEnd;
        bool isVioceAnswerEndOrError;

        /// <summary>
        /// Writes toggle the voice field and text input only while isStartRecord is false.
        /// StartRecord's true shows the field, because isStartRecord is still false at that point
        /// and is set true just below. SendRecord's false then leaves the field showing the
        /// transcript. EndRecord clears isStartRecord first, so its false hides the field. Every
        /// write also resets moveDetailY and the record button visuals.
        /// </summary>
        private bool IsRecording
        {
            get
            {
                return isrecord;
            }
            set
            {
                isrecord = value;
                if (!isStartRecord)
                {
                    voiceFieldObj.SetActive(value);
                    ChangeInputField(!value);
                }

                if (value)
                {
                    isSpeak = false;
                    voiceInputTxt.text = "";
                    voiceInputTxt.GetComponent<ContentSizeFitter>().enabled = true;
                    voiceInputTxtChildObj?.SetActive(false);
                    isStartRecord = true;
                }
                moveDetailY = 0f;
                SetVoiceState(true);
            }
        }

        /// <summary>
        /// The two children of cancelTipsText. CancelObjShowType looks them up on first use and
        /// shows one or the other.
        /// </summary>
        private GameObject cancelTipChildOneObj;

        private GameObject cancelTipChildTwoObj;

        /// <summary>
        /// Vertical pointer distance in screen pixels from the press point; positive means the
        /// finger moved up.
        /// </summary>
        float moveDetailY;

        /// <summary>
        /// Set by SetVoiceTxt when any transcript message arrives. SendRecord treats false as
        /// nothing spoken and cancels instead of sending.
        /// </summary>
        bool isSpeak;

        /// <summary>
        /// False while a reply is awaited or being delivered. Send, record, question-click and
        /// history actions are refused then.
        /// </summary>
        bool CanOperation
        {
            get
            {
                return !isWaitingAnswerIng && !isAnswerIng;
            }
        }

        #endregion


        #region Init


        /// <summary>
        /// 第一次初始化
        /// </summary>
        public override void Awake()
        {
            // Widgets are read by index from ExtralDatas, so entries 0 to 20 must stay in this
            // order in the prefab. A shifted entry binds the wrong component or returns null.
            base.Awake();
            rolename = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            nowNPCScrollViewControl = BaseMono.ExtralDatas[1].parama.GetComponent<NPCScrollViewControl>();
            chooseItemBtn = BaseMono.ExtralDatas[2].parama.GetComponent<Button>();
            showTxtScrollRect = BaseMono.ExtralDatas[3].parama.GetComponent<ScrollRect>();
            levelBtn = BaseMono.ExtralDatas[4].parama.GetComponent<Button>();
            pemissionObj = BaseMono.ExtralDatas[5].parama.gameObject;
            voiceRecoderBtn = BaseMono.ExtralDatas[6].parama.GetComponent<Button>();

            closeAndClearBtn = BaseMono.ExtralDatas[7].parama.GetComponent<Button>();
            sendBtn = BaseMono.ExtralDatas[8].parama.GetComponent<Button>();
            mpDisagree = BaseMono.ExtralDatas[9].parama.GetComponent<Button>();
            mpAgree = BaseMono.ExtralDatas[10].parama.GetComponent<Button>();
            cancelTipObj = BaseMono.ExtralDatas[11].parama.gameObject;
            inputField = BaseMono.ExtralDatas[12].parama.GetComponent<InputField>();
            voiceSendTipobj = BaseMono.ExtralDatas[13].parama.gameObject;
            interruptGenerationBtn = BaseMono.ExtralDatas[14].parama.GetComponent<Button>();
            voiceRecoderBtnDisabelObj = BaseMono.ExtralDatas[15].parama.gameObject;
            voiceInputObj = BaseMono.ExtralDatas[16].parama.gameObject;
            voiceFieldObj = BaseMono.ExtralDatas[17].parama.gameObject;

            mask = BaseMono.ExtralDatas[18].parama.gameObject;

            lookHistroyBtn = BaseMono.ExtralDatas[19].parama.GetComponent<Button>();

            histroyObj = BaseMono.ExtralDatas[20].parama.gameObject;
            npcAITalkHistroy = histroyObj.GetComponent<NPCAITalkHistroy>();

            // The transcript's first child stays visible while the transcript is partial, and
            // SetVoiceTxt hides it on the final result.
            voiceInputTxt = voiceFieldObj.GetComponentInChildren<Text>();
            voiceInputTxtChildObj = voiceInputTxt.transform.GetChild(0).gameObject;

            // These parents are the panels LookHistroy slides; their starting local positions are
            // recorded here.
            bottomObj = showTxtScrollRect.transform.parent.gameObject;
            rightObj = nowNPCScrollViewControl.transform.parent.gameObject;
            bottomOriPos = bottomObj.transform.localPosition;
            rightOriPos = rightObj.transform.localPosition;
            btnParentObj = sendBtn.transform.parent.gameObject;
            cancelTipsText = cancelTipObj.transform.GetChild(1).gameObject;
            // The send button may have no child, so btnSendChildObj can stay null, and every later
            // use goes through ?.
            if (sendBtn.transform.childCount > 0)
            {
                btnSendChildObj = sendBtn.transform.GetChild(0).gameObject;
            }

            // Uses UIEventListener rather than onClick so the listener is also registered with the
            // scroll view control.
            InitClickAction(levelBtn.gameObject, Leave);
            cancelTipOriPos = cancelTipObj.GetComponent<RectTransform>().anchoredPosition;
            showTxt = showTxtScrollRect.content.GetComponent<Text>();

            mpDisagree.onClick.AddListener(() =>
            {
                pemissionObj.SetActive(false);
            });

            mpAgree.onClick.AddListener(() =>
            {
                var deviceIns = Baidu.VR.Singleton2<DeviceInterface>.Instance;
                deviceIns.RequestPemission(Baidu.APPFramework.Native.PermissionType.kAudio);
                pemissionObj.SetActive(false);
            });

            sendBtn.onClick.AddListener(SendInputTxt);
            closeAndClearBtn.onClick.AddListener(() =>
            {
                ChangeFieldTxt();
            });
            // Kill without completing leaves the reply only partly typed, then the NPC is told to
            // stop output.
            InitClickAction(interruptGenerationBtn.gameObject, () =>
            {
                if (textTween != null)
                {
                    textTween.Kill();
                    textTween = null;
                }
                TalkToNpc("MSG_INTERRUPT_RESULT_OUTPUT");
            });

            lookHistroyBtn.onClick.AddListener(LookHistroy);


            // Starts with the voice, tip, mask, waiting, history and interrupt widgets hidden
            // before any NPC is bound.
            OriNeedClose();

            inputField.onValueChanged.AddListener(ChangeValue);

            // onEndEdit also fires on focus loss. On Android and iOS, a keyboard that lost focus
            // or was canceled sends nothing. Elsewhere, sending happens only if Return was pressed
            // this frame. The value is written back before SendInputTxt reads inputField.text.
            inputField.onEndEdit.AddListener((string val) =>
            {
                LoggerUtils.LogError($"onEndEdit val={val}", "NPC");
                LoggerUtils.LogError($"onEndEdit  Input.inputString={Input.inputString} KeypadEnter={Input.GetKeyDown(KeyCode.KeypadEnter)}", "NPC");
                if ((DllMain.curPlatform == PlatformPath.ANDROID ||
                    DllMain.curPlatform == PlatformPath.IOS
                    ) && inputField.touchScreenKeyboard != null)
                {
                    if (inputField.touchScreenKeyboard.status == TouchScreenKeyboard.Status.LostFocus ||
 inputField.touchScreenKeyboard.status == TouchScreenKeyboard.Status.Canceled)
                        return;

                    ChangeFieldTxt(val);
                    SendInputTxt();
                }
                else
                {
                    if (Input.GetKeyDown(KeyCode.Return))
                    {
                        ChangeFieldTxt(val);
                        SendInputTxt();
                    }
                }
            });

            // The click entry is built here but added only through addTriggerClickAction, when a
            // reply starts typing.
            EventTrigger tri = showTxtScrollRect.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entryScr = new EventTrigger.Entry();
            entryScr.eventID = EventTriggerType.PointerClick;
            entryScr.callback = new EventTrigger.TriggerEvent();
            entryScr.callback.AddListener(OnPointClick);

            addTriggerClickAction = (bool bo) =>
            {
                if (bo)
                {
                    if (!tri.triggers.Contains(entryScr))
                    {
                        tri.triggers.Add(entryScr);
                    }
                }
                else
                {
                    if (tri.triggers.Contains(entryScr))
                    {
                        tri.triggers.Remove(entryScr);
                    }
                }
            };

            // Hold-to-talk: PointerDown starts recording, Drag tracks an upward slide to cancel,
            // and PointerUp sends or cancels.
            EventTrigger triVoice = voiceRecoderBtn.gameObject.AddComponent<EventTrigger>();
            //按下后弹起按钮
            EventTrigger.Entry entryDown = new EventTrigger.Entry();
            entryDown.eventID = EventTriggerType.PointerDown;
            entryDown.callback = new EventTrigger.TriggerEvent();
            entryDown.callback.AddListener(RecordVoiceStart);
            triVoice.triggers.Add(entryDown);

            EventTrigger.Entry entryUp = new EventTrigger.Entry();
            entryUp.eventID = EventTriggerType.PointerUp;
            entryUp.callback = new EventTrigger.TriggerEvent();
            entryUp.callback.AddListener(RecordVoiceStop);
            triVoice.triggers.Add(entryUp);

            EventTrigger.Entry entryDrag = new EventTrigger.Entry();
            entryDrag.eventID = EventTriggerType.Drag;
            entryDrag.callback = new EventTrigger.TriggerEvent();
            entryDrag.callback.AddListener(RecordVoicingDrag);
            triVoice.triggers.Add(entryDrag);


            //文本输入

            EventTrigger triInputField = inputField.gameObject.AddComponent<EventTrigger>();


            // Select and Deselect tell the NPC the user started or stopped typing, but only when
            // input is allowed. Submit only logs.
            EventTrigger.Entry entryUse = new EventTrigger.Entry();
            entryUse.eventID = EventTriggerType.Select;
            entryUse.callback = new EventTrigger.TriggerEvent();
            entryUse.callback.AddListener(SetectInput);
            triInputField.triggers.Add(entryUse);

            EventTrigger.Entry entryDescetUse = new EventTrigger.Entry();
            entryDescetUse.eventID = EventTriggerType.Deselect;
            entryDescetUse.callback = new EventTrigger.TriggerEvent();
            entryDescetUse.callback.AddListener(DesetectInput);
            triInputField.triggers.Add(entryDescetUse);

            entryDescetUse = new EventTrigger.Entry();
            entryDescetUse.eventID = EventTriggerType.Submit;
            entryDescetUse.callback = new EventTrigger.TriggerEvent();
            entryDescetUse.callback.AddListener(OnSubmit);
            triInputField.triggers.Add(entryDescetUse);

            // An NPCRESTART message closes the window through Leave; OnDestroy removes the same
            // listener.
            MessageDispatcher.AddListener(LogicMsg.NPCRESTART.ToString(), OnRestart, true);

        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener(LogicMsg.NPCRESTART.ToString(), OnRestart, true);
        }

        private void OnRestart(IMessage rMessage)
        {
            Leave();
        }

        void InitClickAction(GameObject btn, Action callback)
        {
            // Reuses an existing listener so repeated calls do not stack components. Only
            // PointerClick runs the callback; PointerUp is ignored.
            UIEventListener listener = btn.GetComponent<UIEventListener>();
            if (listener == null)
            {
                listener = btn.gameObject.AddComponent<UIEventListener>();
            }
            nowNPCScrollViewControl.SetChildListener(listener);

            listener.AddListener((triggertype, data) =>
            {
                var evenData = data as PointerEventData;
                switch (triggertype)
                {
                    case EventTriggerType.PointerUp:
                        break;
                    case EventTriggerType.PointerClick:
                        callback?.Invoke();
                        break;
                }
            });
        }

        private void OnSubmit(BaseEventData arg0)
        {
            LoggerUtils.LogError($"OnSubmit arg0={arg0}", "NPC");
        }

        private void ShowVoiceInput(bool bshow)
        {
            // Shows either the pending voice input object or the record button with its disabled
            // overlay, never both.
            voiceInputObj.SetActive(bshow);
            voiceRecoderBtn.gameObject.SetActive(!bshow);
            voiceRecoderBtnDisabelObj.SetActive(!bshow);
        }

        private void OnPointClick(BaseEventData arg0)
        {
            if (textTween != null)
            {
                // Kill(true) completes the tween before killing it, so the whole reply appears at
                // once and OnComplete still runs. The tap entry is then removed until the next
                // reply.
                textTween.Kill(true);
                textTween = null;
                addTriggerClickAction?.Invoke(false);
            }
        }

        private void LookHistroy()
        {
            // Refuses with a tip while a reply is pending, and does nothing without a bound NPC.
            if (!IsCanOperation(true))
            {
                return;
            }
            if (nowNPC == null) return;

            // Slides the answer panel down and the question panel right by navOffset. The history
            // panel jumps right instantly, is activated, and slides back left.
            Sequence seq = DOTween.Sequence();
            //关闭底部和右部，打开历史记录窗口
            seq.Append(bottomObj.transform.DOBlendableLocalMoveBy(new Vector2(0, -navOffset), moveTime)).
                Join(rightObj.transform.DOBlendableLocalMoveBy(new Vector2(navOffset, 0), moveTime)).
                Join(histroyObj.transform.DOBlendableLocalMoveBy(new Vector2(navOffset, 0), 0f)).
                AppendCallback(() => { histroyObj.SetActive(true); }).
                Append(histroyObj.transform.DOBlendableLocalMoveBy(new Vector2(-navOffset, 0), moveTime - 0.3f));

            // The open animation is already queued, so a missing history component leaves the
            // panels slid away with no way back here.
            if (npcAITalkHistroy == null) return;
            // When the history component calls back, the answer and question panels slide back by
            // the same distance, then TALKING is sent to the NPC.
            npcAITalkHistroy.GetNPCTalkingHistor(nowNPC, () =>
            {
                seq = DOTween.Sequence();
                //关闭历史记录窗口，打开底部和右部
                seq.Append(bottomObj.transform.DOBlendableLocalMoveBy(new Vector2(0, navOffset), moveTime)).
                    Join(rightObj.transform.DOBlendableLocalMoveBy(new Vector2(-navOffset, 0), moveTime)).
                    AppendCallback(() =>
                    {
                        ChangeToTalk();
                    });
            });
        }

        /// <summary>
        /// 能否操作，设置tips
        /// 在回答时间或者等待时候不能操作
        /// </summary>
        /// <param name="showtxt"></param>
        /// <returns></returns>
        bool IsCanOperation(bool showtxt = false)
        {
            // When both flags are set, the waiting tip wins over the answering tip.
            var b = CanOperation;
            if (showtxt)
            {
                if (!b)
                {
                    if (isWaitingAnswerIng)
                    {
                        Baidu.Meta.MCK.UI.Utils.ShowTips(MSG_AITALK_PONDERING);
                    }
                    else if (isAnswerIng)
                    {
                        Baidu.Meta.MCK.UI.Utils.ShowTips(MSG_AITALKANSWER_PONDERING);
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// 一开始都需要关闭的设备
        /// </summary>
        void OriNeedClose()
        {
            // Also run from ClearInfo, so a closed window returns to this same hidden state.
            voiceFieldObj.SetActive(false);
            voiceInputObj.SetActive(false);
            voiceSendTipobj.SetActive(false);
            cancelTipObj.SetActive(false);
            voiceRecoderBtnDisabelObj.SetActive(false);
            ShowSendAndClosebtn(false);
            ShowMask(false);
            ShowWaitingTxt(false);
            histroyObj.SetActive(false);
            Utils.SetActive(interruptGenerationBtn, false);
            nowNPCScrollViewControl?.ResetAll();
        }

        void SetVoiceState(bool showSpeak)
        {
            // true shows the record button's children, hides voiceSendTipobj and shows the
            // disabled overlay. false shows voiceSendTipobj and hides the other two.
            Utils.SetAllChildsActive(voiceRecoderBtn, showSpeak);

            voiceSendTipobj.SetActive(!showSpeak);
            voiceRecoderBtnDisabelObj.SetActive(showSpeak);
        }

        /// <summary>
        /// 显示等待的文字
        /// </summary>
        void ShowWaitingTxt(bool bshow)
        {
            // The waiting text is shown only while an answer is pending. Hiding it always runs, so
            // any running sequences are stopped.
            if (bshow && IsCanOperation(false))
            {
                // Showing is refused while input is allowed. ChangeWithState sets
                // isWaitingAnswerIng before it calls this, so a pending answer gets through.
                return;
            }
            if (bshow)
            {
                showTxt.text = MSG_WAITING;
                // Dot cycle: MSG_WAITING ends with three dots. The first tick strips them and adds
                // one, and the next ticks give two and then three. Every half second the count
                // runs 1, 2, 3, 1; -1 repeats until killed.
                string waitStr = showTxt.text;
                waitStrSeq = Utils.InvokeRepeat(.5f, () =>
                {
                    if (waitStr.EndsWith("..."))
                    {
                        waitStr = waitStr.Replace("...", "");
                    }
                    waitStr += ".";
                    showTxt.text = waitStr;
                }, -1);

                // If no Answering state arrives within MAXIMUM_RESPONSE_TIME, the request is
                // canceled on the NPC side.
                waitAnswerSeq = Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(MAXIMUM_RESPONSE_TIME, () =>
                {
                    TalkToNpc("CANCELREQUEST");
                });
            }
            else
            {
                // Hiding stops both the dots and the timeout, so a reply arriving in time prevents
                // CANCELREQUEST.
                if (waitStrSeq != null)
                {
                    waitStrSeq.Kill();
                    waitStrSeq = null;
                }
                if (waitAnswerSeq != null)
                {
                    waitAnswerSeq.Kill();
                    waitAnswerSeq = null;
                }
            }
        }



        void SendInputTxt()
        {
            // Blocked input shows a tip and keeps the typed text. Empty text is ignored.
            if (!IsCanOperation(true))
            {
                return;
            }
            if (!string.IsNullOrEmpty(inputField.text))
            {
                TalkToNpc(inputField.text);
                // The field is cleared after sending, and the event is reported with code "10",
                // the space id and the NPC id.
                ChangeFieldTxt();

                DllMain.ReportNPC("10", DllMain.curSpaceId.ToString(), nowNPC.Id);
            }
        }

        void ShowSendAndClosebtn(bool bshow)
        {
            btnParentObj.SetActive(bshow);
            if (bshow)
            {
                // The send button's child is shown only while input is blocked.
                btnSendChildObj?.SetActive(!IsCanOperation(false));
            }
        }

        void ChangeValue(string str)
        {
            // The send and clear buttons appear only while the field holds text.
            ShowSendAndClosebtn(!string.IsNullOrEmpty(str));
        }


        public override void Start()
        {
            base.Start();
            // Runs after Awake, once layout has sized the parent. The 80 is a margin inside it.
            iMaxShowVoiceTxtWidth = voiceInputTxt.rectTransform.parent.GetComponent<RectTransform>().rect.width - 80;
            LoggerUtils.Log("Start  iMaxShowVoiceTxtWidth=" + iMaxShowVoiceTxtWidth);
        }

        private void DesetectInput(BaseEventData data)
        {
            // Typing notices are not sent while a reply is pending.
            if (!IsCanOperation(false))
            {
                return;
            }

            TalkToNpc("INPUT_CANCEL");
        }

        private void SetectInput(BaseEventData data)
        {
            if (!IsCanOperation(false))
            {
                return;
            }

            TalkToNpc("INPUTTING");
        }

        private void TalkToNpc(string str)
        {
            // Every command and user message goes through here and is dropped when no NPC is
            // bound. The state callback drives ChangeWithState.
            nowNPC?.TalkingToNpc(str, state => { ChangeWithState(state); });
        }

        void ChangAllStateToOri()
        {
            isWaitingAnswerIng = false;
            isAnswerIng = false;
        }

        void ChangeWithState(AITalkState state)
        {
            // Clearing both flags first means only the case below that sets one keeps input
            // blocked.
            ChangAllStateToOri();
            switch (state)
            {
                case AITalkState.None:
                    break;
                case AITalkState.Idle:
                    break;
                case AITalkState.Waiting:
                    // Waiting brings back the question buttons, parks the interrupt button, and
                    // re-enables recording.
                    ResetAllToWait();
                    break;
                case AITalkState.Listening:
                    break;
                case AITalkState.ListeningEndWaitingAnswer:
                    isWaitingAnswerIng = true;
                    // During an ongoing recording, the waiting text and record lock are left to
                    // the voice result handling.
                    if (!isStartRecord)
                    {
                        // isWaitingAnswerIng was just set, so this check is false and the waiting
                        // text is shown.
                        if (!IsCanOperation(false))
                            ShowWaitingTxt(true);
                        ChangeRecordState(true);
                    }
                    // Refreshes the send button so its child shows the blocked look.
                    ShowSendAndClosebtn(!string.IsNullOrEmpty(inputField.text));
                    break;
                case AITalkState.Answering:
                    ShowWaitingTxt(false);
                    // Answering swaps the question buttons for the interrupt button and allows no
                    // new question.
                    InterruptionsOccur();
                    isAnswerIng = true;
                    isVioceAnswerEndOrError = false;
                    break;
                case AITalkState.Exit:
                    break;
            }

        }

        /// <summary>
        /// 切换语音状态
        /// </summary>
        /// <param name="isshow"></param>
        void ChangeRecordState(bool isshow)
        {
            // true hides the record button's children and shows the disabled overlay; false
            // reverses that.
            Utils.SetAllChildsActive(voiceRecoderBtn, !isshow);
            voiceRecoderBtnDisabelObj.SetActive(isshow);
        }

        void InterruptionsOccur()
        {
            foreach (var btn in chooseItemBtns)
            {
                Utils.SetActive(btn, false);
            }
            // The interrupt button moves into the scroll content as its first child, so it sits
            // above the hidden question buttons.
            interruptGenerationBtn.transform.SetParent(nowNPCScrollViewControl.NowUseScrollRect.content.transform);
            Utils.SetActive(interruptGenerationBtn, true);
            interruptGenerationBtn.transform.SetAsFirstSibling();
            ShowWaitingTxt(false);
            nowNPCScrollViewControl?.ChangeScrollRecetEnable(2);
        }

        void ResetAllToWait()
        {
            ShowVoiceInput(false);
            foreach (var btn in chooseItemBtns)
            {
                Utils.SetActive(btn, true);
            }
            // The interrupt button goes back under this window and is hidden. The scroll control
            // gets the question count plus one, as ShowTipQuestionText passes.
            interruptGenerationBtn.transform.SetParent(this.transform);
            Utils.SetActive(interruptGenerationBtn, false);
            nowNPCScrollViewControl?.ChangeScrollRecetEnable(chooseItemBtns.Count + 1);
            if (btnSendChildObj?.activeInHierarchy == true)
            {
                btnSendChildObj?.SetActive(false);
            }
            ShowWaitingTxt(false);
            ChangeRecordState(false);
        }

        void RecordVoicingDrag(BaseEventData data)
        {
            // The press point is recorded in RecordVoiceStart; positive moveDetailY means the
            // finger moved up.
            Vector2 nowPos = ((PointerEventData)data).position;

            moveDetailY = nowPos.y - clickRecordBtnPos.y;

            if (cancelTipObj.activeInHierarchy)
            {
                // While the cancel tip is shown, it follows an upward drag by the same distance
                // above its start position.
                if (moveDetailY > 0)
                {
                    //已经被取消暂时还原
                    cancelTipObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(cancelTipOriPos.x, cancelTipOriPos.y + moveDetailY);
                }
            }

            if (IsRecording)
            {
                //如果往上滑动
                if (moveDetailY > 0)
                {
                    CancelObjShowType(false);
                    SetVoiceState(false);
                }
                else
                {
                    SetVoiceState(true);
                }
            }
        }

        void CancelObjShowType(bool showOri)
        {
            // Looked up on first use because cancelTipsText is found in Awake. The second null
            // check covers missing children.
            if (cancelTipChildOneObj == null || cancelTipChildTwoObj == null)
            {
                cancelTipChildOneObj = cancelTipsText.transform.GetChild(0).gameObject;
                cancelTipChildTwoObj = cancelTipsText.transform.GetChild(1).gameObject;
            }
            if (cancelTipChildOneObj == null || cancelTipChildTwoObj == null)
            {
                return;
            }
            cancelTipChildOneObj.SetActive(showOri);
            cancelTipChildTwoObj.SetActive(!showOri);
        }

        void RecordVoiceStop(BaseEventData data)
        {
            LoggerUtils.Log("AITalk RecordVoiceStop!!");

            // The cancel tip is hidden before the guards, so a release always clears it.
            if (cancelTipObj.activeInHierarchy)
                cancelTipObj.SetActive(false);

            if (!IsCanOperation(false))
            {
                return;
            }

            if (!IsRecording)
                return;


            // The release point is judged by absolute distance. 150 px up or 150 px down cancels,
            // while 40 px sends.
            if (Mathf.Abs(moveDetailY) > 100)
            {
                //表示退出是想取消
                EndRecord();
            }
            else
            {
                //否则正常发送

                if (!string.IsNullOrEmpty(voiceInputTxt.text))
                    DllMain.ReportNPC("9", DllMain.curSpaceId.ToString(), nowNPC.Id);

                SendRecord();
            }
        }

        private void RecordVoiceStart(BaseEventData data)
        {
            // The permission check runs first and may open the permission dialog. A press without
            // permission never starts recording.
            if (!IsOpenPhonePermisstype)
                return;
            if (!IsCanOperation(true))
            {
                return;
            }
            clickRecordBtnPos = ((PointerEventData)data).position;
            StartRecord();
        }

        /// <summary>
        /// 是否开启了权限
        /// </summary>
        bool IsOpenPhonePermisstype
        {
            // Each read without microphone permission opens a remind window. Confirm closes it and
            // requests permission; cancel just closes it. The returned value is the permission
            // state before any request.
            get
            {
                var deviceIns = Baidu.VR.Singleton2<DeviceInterface>.Instance;
                bool b = deviceIns.HasUserAuthorizedPermission(Baidu.APPFramework.Native.PermissionType.kAudio);
                if (!b)
                {
                    var handle = UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync(Baidu.VR.Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab"));
                    handle.Completed += (obj) =>
                    {
                        var go = obj.Result;

                        CommonRemindWindow remindWindow = go.GetComponent<CommonRemindWindow>();
                        remindWindow.Init(Lang.Instance.FormatString("permission_title"), "<sprite=0>为保证您正常体验，特向您申请以下权限，申请后可于系统设置关闭授权。\n\n<sprite=0>麦克风：用于语音功能"
                            , RemindWindowType.oneBtnAndTitle, Lang.Instance.FormatString("cancel"), "继续", RemindWindowColor.TipsOpenScoiancConfirmColor);
                        Baidu.VR.Singleton2<UIManager>.Instance.Open(go);
                        remindWindow.onConfirmClick.AddListener(() =>
                        {
                            Baidu.VR.Singleton2<UIManager>.Instance.Close(go);
                            deviceIns.RequestPemission(Baidu.APPFramework.Native.PermissionType.kAudio);
                        });

                        remindWindow.onCancelClick.AddListener(() =>
                        {
                            Baidu.VR.Singleton2<UIManager>.Instance.Close(go);
                        });
                    };
                }
                return b;
            }
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        void StartRecord()
        {
            // IsRecording runs first, while isStartRecord is still false, so the voice field opens
            // and the text input hides. The cancel tip then starts at its saved position.
            IsRecording = true;
            cancelTipObj.GetComponent<RectTransform>().anchoredPosition = cancelTipOriPos;
            cancelTipObj.SetActive(true);
            CancelObjShowType(true);
            TalkToNpc("INPUTTING_VOICE");
            Utils.SetAllChildsActive(voiceRecoderBtn, false);
            voiceRecoderBtnDisabelObj.SetActive(true);
        }



        void ShowMask(bool bshow)
        {
            mask.SetActive(bshow);
        }

        void SendRecord()
        {
            cancelTipObj.SetActive(false);
            clickRecordBtnPos = Vector2.zero;
            // Nothing spoken means there is nothing to send, so the recording is canceled instead.
            if (!isSpeak)
            {
                EndRecord();
                return;
            }

            // isStartRecord stays true here, so the voice field keeps showing the transcript.
            // IsEndGetRecord false shows the pending voice input until TYPE_VIOCE_RESULT.
            IsRecording = false;
            IsEndGetRecord = false;
            TalkToNpc("INPUTTING_VOICE_DONE");
            isSpeak = false;
        }

        void ChangeFieldTxt(string str = null)
        {
            // Called without an argument, this clears the field.
            inputField.text = str;
        }

        private void EndRecord()
        {
            // isStartRecord must be cleared before IsRecording so its setter hides the voice field
            // and restores text input.
            isStartRecord = false;
            IsRecording = false;
            TalkToNpc("INPUTTING_VOICE_CANCEL");
        }

        private void Leave()
        {
            // ABORT is sent before Close, because ClearInfo nulls nowNPC and TalkToNpc would then
            // drop it.
            TalkToNpc("ABORT");
            Close();
        }
        public void Quit()
        {
            Leave();
        }
        #endregion

        #region Interface function//接口方法
        public void InitData(NPCObject npc, List<string> strs, Action callback)
        {
            // A null NPC leaves the window unchanged.
            if (npc == null || npc.Id != npc.Id)
            {
                return;
            }
            nowNPC = npc;
            tipQuestionTexts = strs;
            closeCallBack = callback;
            // The displayed name is shortened by GetLongStr with a limit of 12.
            rolename.text = Utils.GetLongStr(12, nowNPC.Info.name);//隐藏识别码-只显示名字就行了

            rolename.GetComponent<ContentSizeFitter>().enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rolename.transform.parent.GetComponent<RectTransform>());
            //等一帧再进行
            Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(0.02f, () =>
            {
                rolename.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
                if (rolename.rectTransform.rect.width > 540)
                {
                    rolename.GetComponent<ContentSizeFitter>().enabled = false;
                    rolename.rectTransform.sizeDelta = new Vector2(540, rolename.rectTransform.sizeDelta.y);
                }

            });


            ShowTipQuestionText();
            ChangeToTalk();
            // ClearInfo removes this handler. Until then every NPC message comes through
            // GetdialogInfo.
            nowNPC.behaviorEventHandle += GetdialogInfo;
        }

        void ChangeToTalk()
        {
            TalkToNpc("TALKING");
        }

        /// <summary>
        /// 拿返回值
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        void GetdialogInfo(string msg, string type)
        {
            LoggerUtils.Log($"AITalk type={type} msg={msg} ");
            // type selects the handling, and msg carries text, a transcript, an error message or
            // the drawing data.
            switch (type)
            {
                case "TYPE_TEXT":
                    isTxtShowAnswerEnd = false;
                    ShowWaitingTxt(false);
                    ChangeWithState(AITalkState.Answering);
                    showTxt.text = "";
                    // Spaces become no-break spaces so UI Text does not wrap lines at them.
                    if (msg.Contains(" "))
                    {
                        msg = msg.Replace(" ", "\u00A0");
                    }
                    // Typing takes length/8 seconds after a 0.5s delay; an 80-character reply
                    // types for 10s. Each update scrolls to the bottom.
                    textTween = showTxt.DOText(msg, msg.Length / 8f).SetEase(Ease.Linear).SetDelay(0.5f).
                                OnComplete(() =>
                                {
                                    isTxtShowAnswerEnd = true;

                                    LoggerUtils.Log("AITalk Answeting Ok");
                                    textTween = null;
                                    // If speech already ended, the NPC returns to talk now;
                                    // otherwise TTSEndOrError does it.
                                    if (isVioceAnswerEndOrError)
                                    {
                                        ChangeToTalk();
                                    }
                                })
                                .OnUpdate(() =>
                                {
                                    showTxtScrollRect.verticalNormalizedPosition = 0;
                                });
                    // From here a tap on the answer area finishes the typing at once, through
                    // OnPointClick.
                    addTriggerClickAction?.Invoke(true);
                    break;
                case "TYPE_TTS_ERROR":
                case "TYPE_TTS_FINISHED":
                    TTSEndOrError();
                    break;
                case "TYPE_VIOCE_MIDDLE":
                    // Partial transcripts update the voice field while the user is still speaking.
                    SetVoiceTxt(msg);
                    break;
                case "TYPE_VIOCE_RESULT":
                    LoggerUtils.Log("AITalk GetdialogInfo  TYPE_VIOCE_RESULT");
                    // The final transcript hides the partial marker. The waiting text appears only
                    // if a state already blocked input.
                    SetVoiceTxt(msg, true);
                    ShowWaitingTxt(true);
                    // After 0.3s the voice field closes and text input returns. The record button
                    // reappears in its disabled look until the next state change.
                    Baidu.Meta.MCK.MetaCore.Utils.InvokeDelay(0.3f, () =>
                    {
                        IsEndGetRecord = true;
                        isStartRecord = false;

                        voiceFieldObj.SetActive(false);
                        ChangeInputField(true);
                        ChangeRecordState(true);
                    });
                    break;
                case "TYPE_RESULT_ERROR":
                case "TYPE_CANCLE_RESULT":

                    LoggerUtils.Log("AITalk GetdialogInfo  TYPE_RESULT_ERROR");
                    // On error or cancel, the wait ends, the NPC returns to talk, and any message
                    // replaces the reply text.
                    ShowWaitingTxt(false);
                    ChangeToTalk();
                    if (!string.IsNullOrEmpty(msg))
                    {
                        showTxt.text = msg;
                    }
                    break;
                case "TYPE_TEXT_DRAW":
                    // The drawing window opens from a prefab. Once loaded, the wait ends and the
                    // drawing gets the NPC and msg; its close callback sends TALKING again.
                    Utils.OpenWindow("UI/NPC_AIDraw.prefab", (ui) =>
                    {
                        ShowWaitingTxt(false);
                        ChangeToTalk();
                        showTxt.text = MSG_AITALK_DRAWEND;
                        var draw = ui.GetComponent<NPCAITalkDraw>();
                        if (draw != null)
                        {
                            draw.InitData(nowNPC, msg, () =>
                            {
                                ChangeToTalk();
                            });
                        }
                    });
                    break;
            }
        }

        private void TTSEndOrError()
        {
            // If the text already finished typing, speech ending is the second event and returns
            // the NPC to talk.
            isVioceAnswerEndOrError = true;
            if (isTxtShowAnswerEnd)
            {
                ChangeToTalk();
            }
        }

        void SetVoiceTxt(string str, bool isEnd = false)
        {
            // isSpeak is set before the null and empty checks, so even an empty message counts as
            // speech for SendRecord.
            isSpeak = true;

            if (voiceInputTxt == null)
            {
                UnityEngine.Debug.LogError("voiceInputTxt==null");
                return;
            }

            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            voiceInputTxtChildObj?.SetActive(!isEnd);
            voiceInputTxt.text = str;
            // sizeDelta.x is the width the fitter produced. Beyond iMaxShowVoiceTxtWidth, the text
            // gets a fixed 1500 width and right alignment so its newest words stay at the right
            // edge.
            var sizeX = voiceInputTxt.rectTransform.sizeDelta.x;
            if (sizeX > iMaxShowVoiceTxtWidth)
            {
                voiceInputTxt.GetComponent<ContentSizeFitter>().enabled = false;
                voiceInputTxt.rectTransform.sizeDelta = new Vector2(1500, voiceInputTxt.rectTransform.sizeDelta.y);
                voiceInputTxt.alignment = TextAnchor.MiddleRight;
            }
            else
            {
                voiceInputTxt.GetComponent<ContentSizeFitter>().enabled = true;
                voiceInputTxt.alignment = TextAnchor.MiddleLeft;
            }
        }

        void ChangeInputField(bool bshow, bool clear = false)
        {
            // clear=true also empties the field; ClearInfo uses that on close.
            Utils.SetActive(inputField, bshow);
            if (clear)
            {
                ChangeFieldTxt();
            }
        }


        private void ShowTipQuestionText()
        {
            // Example: ["Hi", "Weather|What is the weather"] sets the text to "Hi" and makes one
            // button. That button is labeled through InitOri and sends "What is the weather" when
            // clicked.
            for (int i = 0; i < tipQuestionTexts.Count; i++)
            {
                // index is copied so each click closure keeps its own entry, not the final loop
                // value.
                int index = i;
                if (i == 0)
                {
                    showTxt.text = tipQuestionTexts[0];
                }
                else
                {
                    UnityEngine.UI.Button btn = Utils.Clone<UnityEngine.UI.Button>(chooseItemBtn.transform, nowNPCScrollViewControl?.NowUseScrollRect?.content.transform, Vector3.zero);
                    chooseItemBtns.Add(btn);
                    btn.gameObject.SetActive(true);
                    NPCAITalkItem item = btn.GetComponent<NPCAITalkItem>();
                    if (item != null)
                    {
                        item.InitOri(tipQuestionTexts[index]);
                    }
                    UIEventListener listener = btn.GetComponent<UIEventListener>();
                    if (listener == null)
                    {
                        listener = btn.gameObject.AddComponent<UIEventListener>();
                    }
                    nowNPCScrollViewControl.SetChildListener(listener);

                    listener.AddListener((triggertype, data) =>
                    {
                        var evenData = data as PointerEventData;
                        switch (triggertype)
                        {
                            case EventTriggerType.PointerClick:
                                if (!IsCanOperation(true))
                                {
                                    return;
                                }
                                var strslist = tipQuestionTexts[index].Split('|');
                                // An entry without '|' gives a button that sends nothing when
                                // clicked.
                                if (strslist.Length >= 2)
                                {
                                    TalkToNpc(strslist[1]);
                                }
                                break;
                        }
                    });
                }
            }
            //调整位置
            levelBtn.transform.SetParent(nowNPCScrollViewControl?.NowUseScrollRect?.content.transform);
            Utils.SetActive(levelBtn, true);
            Utils.SetActive(chooseItemBtn, false);
            nowNPCScrollViewControl.ChangeScrollRecetEnable(chooseItemBtns.Count + 1);

        }

        private void Close()
        {
            // Without an NPC or a BaseUI on this object, nothing is closed or cleared.
            if (nowNPC == null) return;
            BaseUI baseUI = this.GetComponent<BaseUI>();
            if (baseUI == null) return;

            // Kept because ClearInfo nulls nowNPC before the manager is told which NPC closed.
            var closingNpc = nowNPC;
            MessageDispatcher.SendMessage("ConferenceEnableAWSD", 0f);
            Utils.Close(baseUI);
            // The caller's callback runs before the state is cleared, while nowNPC is still set.
            closeCallBack?.Invoke();
            ClearInfo();
            Singleton<NPCUIManager>.Inst.ClearAITalk(closingNpc);
        }

        void ClearInfo()
        {
            // The field holds the list passed to InitData, so this empties the caller's list too.
            tipQuestionTexts.Clear();
            nowNPC.behaviorEventHandle -= GetdialogInfo;
            nowNPC = null;
            for (int i = 0; i < chooseItemBtns.Count; i++)
            {
                GameObject.Destroy(chooseItemBtns[i].gameObject);
            }
            chooseItemBtns.Clear();

            // The leave and interrupt buttons go back under this window so destroying the clones
            // does not take them along.
            levelBtn.transform.SetParent(this.transform);
            Utils.SetActive(levelBtn, false);

            interruptGenerationBtn.transform.SetParent(this.transform);
            // OriNeedClose calls ShowWaitingTxt(false), which also kills waitAnswerSeq and the
            // dots. The input is restored and emptied, and both blocking flags are cleared.
            OriNeedClose();
            ChangeInputField(true, true);
            ChangAllStateToOri();
            if (textTween != null)
            {
                textTween.Kill();
                textTween = null;
            }
            if (waitStrSeq != null)
            {
                waitStrSeq.Kill();
                waitStrSeq = null;
            }

            if (npcAITalkHistroy != null)
            {
                // Clears the history view, and the scroll control is then given a count of 0.
                npcAITalkHistroy.RemoveAll();
            }
            nowNPCScrollViewControl.ChangeScrollRecetEnable(0);
        }
        #endregion
    }
}
