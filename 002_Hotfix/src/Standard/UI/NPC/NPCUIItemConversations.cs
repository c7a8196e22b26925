/*
 * Drives the mobile NPC conversation panel. InitData loads a ConversationsData and splits each
 * dialog's text on '|' into pages. Each click on the next button shows one page and plays its
 * audio, until no dialog has pages left. Then the option buttons, pooled in chooseItemBtns under
 * the scroll view, are shown, or the next button stays active so the data's nextID can be sent. A
 * chosen option or the final next click goes through GotoBtnClick, which may first ask for
 * agreement or start AI talk. GoToNext then sends the id through the NPC's interaction command,
 * and a successful reply resets the paging; an empty or "0" id also closes the panel.
 */
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using System.Net.Http;
using System.Net.Http.Headers;
using DG.Tweening;
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.UI;
using Baidu.APPFramework.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;
namespace Hotfix.Standard.UI.NPC
{
    public class NPCUIItemConversations : NPCUIItemBase
    {
        Text showTxt;
        Text name;
        Text workName;
        Button chooseItemBtn;
        Button nextTxtButton;
        NPCScrollViewControl nowNPCScrollViewControl;
        Image nextImage;
        Button levelBtn;
        GameObject bottomObj;
        /// <summary>
        /// Pages of the current dialog; null before the first dialog is loaded and again after
        /// clear.
        /// </summary>
        List<string> showTxts = null;
        /// <summary>
        /// Index of the next page ShowConversation will display, so it equals the page count once
        /// the last page of a dialog has been shown.
        /// </summary>
        int iNowShowIndex = 0;
        /// <summary>
        /// Pool of option buttons made from chooseItemBtn; clear hides them but keeps them for
        /// reuse.
        /// </summary>
        List<Button> chooseItemBtns = new List<Button>();
        ConversationsData nowUseConversationsdata = null;
        DialogueInfo nowUseDialogueInfo = null;
        /// <summary>
        /// Index into nowUseConversationsdata.dialogs of the dialog being paged; it passes the last
        /// dialog by one when every dialog is used up.
        /// </summary>
        int nowUseDialogInfoIndex = 0;
        /// <summary>
        /// The Vector2 converts implicitly, giving a Vector3 with a z of 0.
        /// </summary>
        public override Vector3 BubbleHightOffset { get; set; } = new Vector2(0, 0);
        public override void Awake()
        {
            base.Awake();
            // ExtralDatas slots 0 to 7 must hold the name text, title text, next button, scroll
            // view control, option template, page text, next arrow image and leave button, in that
            // order.
            name = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            workName = BaseMono.ExtralDatas[1].parama.GetComponent<Text>();
            nextTxtButton = BaseMono.ExtralDatas[2].parama.GetComponent<Button>();
            nowNPCScrollViewControl = BaseMono.ExtralDatas[3].parama.GetComponent<NPCScrollViewControl>();
            chooseItemBtn = BaseMono.ExtralDatas[4].parama.GetComponent<Button>();
            showTxt = BaseMono.ExtralDatas[5].parama.GetComponent<Text>();
            nextImage = BaseMono.ExtralDatas[6].parama.GetComponent<Image>();
            levelBtn = BaseMono.ExtralDatas[7].parama.GetComponent<Button>();
            // The page bubble is the parent of the name text; ShowConversation hides it when no
            // page is left.
            bottomObj = name.transform.parent.gameObject;
            nextTxtButton.onClick.AddListener(ShowNext);
            levelBtn.onClick.AddListener(Level);
            nowNPCScrollViewControl?.ResetAll();
        }

        /// <summary>
        /// Id sent when the last page is passed and there are no options to choose from; taken from
        /// the data in InitData and emptied by clear.
        /// </summary>
        string nextID;

        private void ShowNext()
        {

            // ShowConversation returns false only when no page is left, so this click moves on
            // with nextID and the event of the last dialog, which stays in nowUseDialogueInfo
            // because IsMoreDialog leaves it untouched when it returns false.
            if (!ShowConversation())
            {
                GotoBtnClick(nextID, nowUseDialogueInfo?.diaEvent, nowUseDialogueInfo?.diaEventArgs);
            }
        }

        private void Level()
        {
        }

        /// <summary>
        /// Builds the command from the second comma-separated part of the NPC's
        /// "EnterConversations&amp;interaction_request" entry, then a space and the id: an entry
        /// "a,b" with id "7" sends "b 7". Without an NPC or that entry nothing is sent and response
        /// is never called.
        /// </summary>
        void SendMessageToServer(string iD, Action<NetworkErrorCode, string> response)
        {
            if (nowNPC != null)
            {
                if (nowNPC.cmdDic.ContainsKey("EnterConversations&interaction_request"))
                {
                    var Cmd = nowNPC.cmdDic["EnterConversations&interaction_request"].Split(',')[1];
                    
                    string cmd = Cmd+" "+iD;
                    LoggerUtils.Log("ConSend Mes  cmd=" + cmd);
                    nowNPC.SendInteractionRequestWithoutInValidInteractArea(cmd, response);
                }
            }

            
        }

        void GoToNext(string iD)
        {
            // Everything depends on the reply: on any error code the panel keeps its current page
            // and options.
            SendMessageToServer(iD, (errorCode, msg) =>
            {
                if (errorCode == NetworkErrorCode.kNoError)
                {
                    
                    clear();
                    // Only an empty or "0" id ends the conversation; any other id leaves the panel
                    // open with its paging reset.
                    if (string.IsNullOrEmpty(iD) || iD == "0")
                    {
                        Close();
                    }

                }
            });
        }



        /// <summary>
        /// Resets paging and options without closing the panel. Because nextID becomes empty, a
        /// later ShowNext ends in GoToNext(""), which closes the panel on a successful reply.
        /// </summary>
        private void clear()
        {
            if (showTxts != null)
            {
                showTxts.Clear();
                showTxts = null;
            }

            iNowShowIndex = 0;
            nowUseDialogInfoIndex = 0;
            nowUseDialogueInfo = null;
            nextID = "";
            // Buttons are hidden, not destroyed, so ShowOptions can reuse them by index.
            for (int i = 0; i < chooseItemBtns.Count; i++)
            {
                chooseItemBtns[i].SetActive(false);
            }
            nowNPCScrollViewControl.ResetAll();
        }

        public override void InitData(NPCObject npc, System.Object obj)
        {
            // The NPC turn and camera change happen only for the first NPC or a different one; a
            // refresh for the same NPC skips them.
            if (nowNPC == null || nowNPC.Id != npc.Id)
            {
                NPCUIManager.Inst.ChangeNPCRotationAndCamera(npc, true);
            }

            // The old id is read before base.InitData and nowNPC after it, so the name header
            // below is rebuilt only when the NPC changes.
            string oldid = nowNPC == null ? "" : nowNPC.Id;
            base.InitData(npc, obj);
            levelBtn.SetActive(false);
            var info = npc.Info;
            workName.text = info.title;
            nowUseConversationsdata = obj as ConversationsData;
            nextID = nowUseConversationsdata.nextID;
            if (nowNPC.Id != oldid)
            {
                name.text = Utils.GetLongStr(12, info.name);
                name.GetComponent<ContentSizeFitter>().enabled = true;
                // Once the fitter has sized the name, a width above 540 is clamped: 600 becomes
                // 540 and the height is kept.
                if (name.rectTransform.rect.width > 540)
                {
                    name.rectTransform.sizeDelta = new Vector2(540, name.rectTransform.sizeDelta.y);

                }
                // Rebuilds the header layout now, so it takes the new name size in this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(name.transform.parent.GetComponent<RectTransform>());
            }
            // Loads the pages of the dialog at nowUseDialogInfoIndex, which clear and Close reset
            // to 0, before ShowConversation shows the first of them.
            IsMoreDialog();
            ShowConversation();
            CheckHaveEvent();
            // Paired with the "ConferenceEnableAWSD" message and CloseCharAtt(nowNPC, true) in
            // Close.
            MessageDispatcher.SendMessage("ConferenceDisableAWSD", 0);
            NPCUIManager.Inst.CloseCharAtt(nowNPC, false);
        }

        void CheckHaveEvent()
        {
            if (nowUseConversationsdata == null) return;
        }

        /// <summary>
        /// Loads the dialog at nowUseDialogInfoIndex into nowUseDialogueInfo and splits its text on
        /// '|' into showTxts, starting again at page 0; "Hi|Bye" gives two pages. With no dialogs,
        /// or with the index past the last dialog, it changes nothing and returns false.
        /// </summary>
        private bool IsMoreDialog()
        {
            if (nowUseConversationsdata.dialogs == null|| nowUseConversationsdata.dialogs.Count == 0) { return false; }
            else if (nowUseConversationsdata.dialogs.Count > nowUseDialogInfoIndex)
            {
                iNowShowIndex = 0;
                nowUseDialogueInfo = nowUseConversationsdata.dialogs[nowUseDialogInfoIndex];
                showTxts = new List<string>();
                string[] txts = nowUseDialogueInfo.text.Split('|');
                if (txts == null) return false;
                for (int i = 0; i < txts.Length; i++)
                {
                    showTxts.Add(txts[i]);
                }
                return true;
            }
            else return false;
        }
        private bool ShowConversation()
        {
            // Shows one page per call and moves on. With one dialog "A|B", the first call shows A
            // and keeps the next button. The second shows B, finds no further dialog and calls
            // ShowOptions. A third call takes the else branch and returns false.
            if (showTxts != null && showTxts.Count > iNowShowIndex && nowUseDialogueInfo != null)
            {
                bottomObj.SetActive(true);
                showTxt.text = showTxts[iNowShowIndex];
                nowNPC.PlayAudio(nowUseDialogueInfo, showTxts[iNowShowIndex]);
                iNowShowIndex++;
                // After the last page of a dialog, the next dialog is loaded at once, so the
                // following click starts on its first page.
                if (iNowShowIndex == showTxts.Count)
                {
                    nowUseDialogInfoIndex++;
                    if (!IsMoreDialog())
                    {
                        ShowOptions();
                    }
                    else
                    {
                        ShowNextBtn(true);
                    }
                }
                else
                {
                    ShowNextBtn(true);
                }
                return true;
            }
            else
            {
                // Hides the bubble whenever there is nothing to show, including a conversation
                // with no dialogs at all.
                bottomObj.SetActive(false);
                ShowOptions();
                return false;
            }
        }

        /// <summary>
        /// The arrow image and the button's interactable flag both follow bshow, so a hidden arrow
        /// also means clicks are ignored.
        /// </summary>
        private void ShowNextBtn(bool bshow)
        {
            nextImage.enabled = bshow;
            nextTxtButton.interactable = bshow;

        }
        private void ShowOptions()
        {
            // With no options the next button stays usable, so the user can move on through
            // nextID; with options it is turned off and only an option can move on.
            if (nowUseConversationsdata.options == null|| nowUseConversationsdata.options.Count == 0)
            {
                ShowNextBtn(true);
            }
            else
            {

                ShowNextBtn(false);
                if (nowNPCScrollViewControl == null || nowNPCScrollViewControl.NowUseScrollRect == null)
                {
                    LoggerUtils.LogError("nowNPCScrollViewControl==null or  nowNPCScrollViewControl.NowUseScrollRect==null");
                    return;
                }
                Button button;
                for (int i = 0; i < nowUseConversationsdata.options.Count; i++)
                {
                    var temp = nowUseConversationsdata.options[i];
                    // Reuses pooled buttons by index, and clones the template under the scroll
                    // content only for options beyond the pool size.
                    if (i < chooseItemBtns.Count)
                    {
                        button = chooseItemBtns[i];
                    }
                    else
                    {
                        button = Utils.Clone<Button>(chooseItemBtn.transform, nowNPCScrollViewControl.NowUseScrollRect.content.transform, Vector3.zero);

                        chooseItemBtns.Add(button);
                    }
                    button.gameObject.SetActive(true);
                    button.GetComponentInChildren<Text>().text = Utils.GetLongStr(12, temp.Item2?.text);
                    // The UIEventListener component is added to a button only once, and the scroll
                    // view control is handed it each time.
                    UIEventListener listener = button.GetComponent<UIEventListener>();
                    if (listener == null)
                    {
                        listener = button.gameObject.AddComponent<UIEventListener>();
                    }
                    nowNPCScrollViewControl.SetChildListener(listener);
                    listener.AddListener((triggertype, data) =>
                    {
                        // Clicks are dropped while NPCUIManager reports that dialogue interaction
                        // is not allowed.
                        if(!NPCUIManager.Inst.CanInteractDialogue)return;
                        PointerEventData pointerData = data as PointerEventData;
                        switch (triggertype)
                        {
                            case EventTriggerType.PointerClick:
                                // Item1 is the id to send; Item2 supplies the event name and its
                                // arguments.
                                GotoBtnClick(temp.Item1,temp.Item2.diaEvent,temp.Item2.diaEventArgs);                              

                                break;
                            default:
                                break;
                        }
                    });
                    // A button with children shows child 0 for events that do not start with "ai"
                    // and child 1 for those that do.
                    if(button.transform.childCount == 0)
                    {
                        continue;
                    }
                    GameObject child = button.transform.GetChild(0).gameObject;
                    if (child == null)
                    {
                        continue;
                    }
                    child.SetActive(!temp.Item2.diaEvent.StartsWith("ai"));
                    child = button.transform.GetChild(1).gameObject;
                    if (child != null)
                    {
                        child.SetActive(temp.Item2.diaEvent.StartsWith("ai"));
                    }
                    

                }
                // Hands the option count to the scroll view control.
                nowNPCScrollViewControl.ChangeScrollRecetEnable(nowUseConversationsdata.options.Count);
            }
        }
        /// <summary>
        /// Hash id of the local player from GlobalData, or an empty string when the instance, the
        /// player or the id is null.
        /// </summary>
        string UserId
        {
            get
            {
                var last = Baidu.VR.Singleton<GlobalData>.Instance?.Me?.HashId;
                return last==null?"":last;
            }
        }
        /// <summary>
        /// Routes a choice by its event name. "aitalk" may require the protection agreement before
        /// AI talk starts. "changeskin" starts a local skin change, then sends the id and closes
        /// the panel. Every other event only sends the id.
        /// </summary>
        private void GotoBtnClick(string id,string ev,string evArgs)
        {
            if(ev== "changeskin")
            {
                NPCManager.Inst.SkinLocalChangeBegin(nowNPC.NetID);
            }

            if (ev=="aitalk")
            {
                DllMain.ReportNPC("4", DllMain.curSpaceId.ToString(), nowNPC.Id);

                // The agreement key is per user: a hash "u1" gives "u1HousekeeperUseAgree", and
                // with no user the key is just "HousekeeperUseAgree".
                string strAggreeProtection = UserId + "HousekeeperUseAgree";
                // A missing key reads as "false", so the agreement window keeps appearing until
                // the key holds some other value.
                bool bAggreeProtection = PlayerPrefs.GetString(strAggreeProtection, "false") == "false";

                if (bAggreeProtection)
                {

                    Utils.OpenWindow("Assets/Prefabs/Mobile/UI/HousekeeperProtection.prefab",
                        obj =>
                        {
                            HousekeeperProtection protection = obj.GetComponent<HousekeeperProtection>();
                            // Only agreeing closes the window, enters AI talk and sends the id.
                            // Disagreeing or closing just closes the window, so nothing is sent
                            // and the options stay on screen.
                            protection.onAgreeClick.AddListener(() =>
                            {
                                Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Close(obj);
                                NPCUIManager.Inst.EnterAITalk(nowNPC);
                                GoToNext(id);
                            });

                            protection.onDisagreeClick.AddListener(() =>
                            {
                                Utils.Close(obj);
                            });
                            protection.onCloseClick.AddListener(() =>
                            {
                                Utils.Close(obj);
                            });
                        }, true);
                }
                else
                {
                    NPCUIManager.Inst.EnterAITalk(nowNPC);
                    GoToNext(id);
                }

            }
            else
            {
                
                    GoToNext(id);
    
                // Close runs right after the request is sent, without waiting for the server
                // reply.
                if (ev == "changeskin")
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Does nothing without an NPC or a BaseUI on this object. Otherwise it undoes what
        /// InitData set up, closes the UI, tells the manager the conversation ended and resets all
        /// paging.
        /// </summary>
        public void Close()
        {
            if (nowNPC == null) return;
            BaseUI ui = this.GetComponent<BaseUI>();
            if (ui == null) return;
            // Once AI talk has been entered, the input message and CloseCharAtt state set by
            // InitData are left as they are.
            if (!NPCUIManager.Inst.IsEnertAITalk)
            {
                MessageDispatcher.SendMessage("ConferenceEnableAWSD", 0);
                NPCUIManager.Inst.CloseCharAtt(nowNPC, true);
            }
            Utils.Close(ui);
            // Must run before nowNPC is cleared, because it is passed the NPC.
            NPCUIManager.Inst.NPCDialogueDeneration(nowNPC, EnDialogType.Conversations);
            nowNPC = null;
            nowNPCScrollViewControl.ResetAll();
            clear();
        }

        public override void NameLook()
        {
        }
        /// <summary>
        /// While the manager still lists this NPC and dialog type, a disable leads to a full Close.
        /// Close returns at once when nowNPC is already null, so a second pass does nothing.
        /// </summary>
        void DetermineStillUse()
        {
            if (NPCUIManager.Inst.IsAlreadyInUseDic(nowNPC, NowItemDialogType))
            {
                Close();
            }
        }
        public override void OnDisable()
        {
            base.OnDisable();
            DetermineStillUse();
        }
    }
}
