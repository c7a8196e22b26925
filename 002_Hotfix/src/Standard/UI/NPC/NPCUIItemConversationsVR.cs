/*
 * Drives the VR NPC conversation panel with the same paging as the mobile panel: dialog texts
 * split on '|' become pages shown one per click, followed by options or the nextID. Here InitData
 * always starts from clear, and option buttons are destroyed and rebuilt rather than pooled.
 * Options send their id straight to GoToNext, with no event handling. The server command is built
 * from the NPC's server name, and NameLook ends the conversation by sending "0" when the NPC is
 * outside its valid interaction area.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using com.ootii.Messages;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.MetaCore;
using Baidu.APPFramework.Utility;
using UnityEngine;
using UnityEngine.UI;
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;

namespace Hotfix.Standard.UI.NPC
{
    public class NPCUIItemConversationsVR : NPCUIItemBase
    {
        Text _showTxt;
        Button _chooseItemBtn;
        Button _nextTxtButton;
        Image _showImage;
        VerticalLayoutGroup _layoutGroup;

        List<string> _showTxts = null;
        int _iNowShowIndex = 0;
        List<Button> _chooseItemBtns = new List<Button>();
        ConversationsData _nowUseConversationsdata = null;
        DialogueInfo _nowUseDialogueInfo = null;
        int _nowUseDialogInfoIndex = 0;
        ContentSizeFitter[] _contentSizeFits;
        public override Vector3 BubbleHightOffset { get; set; } = new Vector2(0, 0);
        /// <summary>
        /// Set only by NameLook when the NPC is outside its valid area. It selects the
        /// SendInteractionRequestWithoutInValidInteractArea call, and clear resets it.
        /// </summary>
        bool _isAutoClose = false;

        public override void Awake()
        {
            base.Awake();
            // ExtralDatas slots 0 to 3 must hold the page text, next button, options layout group
            // and option template, in that order.
            _showTxt = BaseMono.ExtralDatas[0].parama.GetComponent<Text>();
            _nextTxtButton = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            _layoutGroup = BaseMono.ExtralDatas[2].parama.GetComponent<VerticalLayoutGroup>();
            _chooseItemBtn = BaseMono.ExtralDatas[3].parama.GetComponent<Button>();
            _nextTxtButton.onClick.AddListener(ShowNext);
            // The fitters under the page text and the Image above it are found once;
            // ShowConversation lays the fitters out again after every text change.
            _contentSizeFits = _showTxt.GetComponentsInChildren<ContentSizeFitter>();
            _showImage = _showTxt.GetComponentInParent<Image>();
        }
        string _nextID;
        private void ShowNext()
        {

            if (!ShowConversation())
            {
                // No event of the last dialog is applied here; only nextID is sent.
                GoToNext(_nextID);
            }
        }
        void SendMessageToServer(string iD, System.Action<NetworkErrorCode, string> response)
        {
            if (nowNPC != null)
            {
                // A server name "n1" with id "5" gives "#client_cmd n1 5".
                string cmd = "#client_cmd " + nowNPC.NPCServerName + " " + iD;
                LoggerUtils.Log("ConSend Mes  cmd=" + cmd);
                // When the NPC has left the area, the request uses
                // SendInteractionRequestWithoutInValidInteractArea; otherwise
                // SendInteractionRequest is used.
                if (_isAutoClose)
                {
                    nowNPC.SendInteractionRequestWithoutInValidInteractArea(cmd, response);
                }
                else
                {
                    nowNPC.SendInteractionRequest(cmd, response);
                }
            }
        }

        void GoToNext(string iD)
        {
            SendMessageToServer(iD, (errorCode, msg) =>
            {
                if (errorCode == NetworkErrorCode.kNoError)
                {
                    clear();
                    // An empty or "0" id, including the "0" that NameLook sends, closes the panel
                    // after clear.
                    if (string.IsNullOrEmpty(iD) || iD == "0")
                    {
                        Close();
                    }

                }
            });
        }
        /// <summary>
        /// Option buttons are destroyed along with every child of the layout group, and the list is
        /// emptied, so ShowOptions clones new ones. The next button and bubble image are hidden
        /// too.
        /// </summary>
        private void clear()
        {
            if (_showTxts != null)
            {
                _showTxts.Clear();
                _showTxts = null;
            }
            _showTxt.text = null;
            _iNowShowIndex = 0;
            _nowUseDialogInfoIndex = 0;
            _nowUseDialogueInfo = null;
            _isAutoClose = false;
            _nextID = "";
            Utils.SetActive(_nextTxtButton, false);

            _showImage.enabled = false;
            Utils.DestoryAllChild(_layoutGroup.transform);
            _chooseItemBtns.Clear();
        }

        public override void InitData(NPCObject npc, System.Object obj)
        {
            base.InitData(npc, obj);
            // Clearing first means every call starts from the first dialog and an empty option
            // list, whatever was shown before.
            clear();
            var info = npc.Info;
            _nowUseConversationsdata = obj as ConversationsData;
            _nextID = _nowUseConversationsdata.nextID;
            IsMoreDialog();
            ShowConversation();


        }
        private bool IsMoreDialog()
        {
            // An empty dialog list also returns false, through the Count check below.
            if (_nowUseConversationsdata.dialogs == null) { return false; }
            else if (_nowUseConversationsdata.dialogs.Count > _nowUseDialogInfoIndex)
            {
                _iNowShowIndex = 0;
                _nowUseDialogueInfo = _nowUseConversationsdata.dialogs[_nowUseDialogInfoIndex];
                _showTxts = new List<string>();
                string[] txts = _nowUseDialogueInfo.text.Split('|');
                if (txts == null) return false;
                for (int i = 0; i < txts.Length; i++)
                {
                    _showTxts.Add(txts[i]);
                }
                return true;
            }
            else return false;
        }
        private bool ShowConversation()
        {
            if (_showTxts != null && _showTxts.Count > _iNowShowIndex && _nowUseDialogueInfo != null)
            {
                Utils.SetActive(_showTxt, true);
                _showImage.enabled = true;
                _showTxt.text = _showTxts[_iNowShowIndex];
                // Makes the fitters size to the new text now, so the bubble matches it in this
                // frame.
                foreach (var contentSize in _contentSizeFits)
                {
                    contentSize.SetLayoutVertical();
                    contentSize.SetLayoutHorizontal();
                }
                nowNPC.PlayAudio(_nowUseDialogueInfo, _showTxts[_iNowShowIndex]);

                _iNowShowIndex++;
                if (_iNowShowIndex == _showTxts.Count)
                {
                    _nowUseDialogInfoIndex++;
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
                Utils.SetActive(_showTxt, false);
                _showImage.enabled = false;
                ShowOptions();
                return false;
            }
        }

        private void ShowNextBtn(bool bshow)
        {
            Utils.SetActive(_nextTxtButton, bshow);
            _nextTxtButton.interactable = bshow;

        }
        private void ShowOptions()
        {
            if (_nowUseConversationsdata.options == null|| _nowUseConversationsdata.options.Count == 0)
            {
                ShowNextBtn(true);
            }
            else
            {
                
                ShowNextBtn(false);
                Button button;
                for (int i = 0; i < _nowUseConversationsdata.options.Count; i++)
                {
                    var temp = _nowUseConversationsdata.options[i];
                    if (i < _chooseItemBtns.Count)
                    {
                        button = _chooseItemBtns[i];
                    }
                    else
                    {
                        button = Utils.Clone<Button>(_chooseItemBtn.transform, _layoutGroup.transform, Vector3.zero);
                        _chooseItemBtns.Add(button);
                    }
                    // Each button is given an identity local rotation, so it lines up with the
                    // layout group.
                    button.transform.localRotation = Quaternion.identity;
                    button.gameObject.SetActive(true);
                    button.GetComponentInChildren<Text>().text = temp.Item2?.text;
                    // Old listeners are removed first, because a button already in the list may be
                    // set up again.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                    {
                        GoToNext(temp.Item1);
                    });
                }

            }
        }
        /// <summary>
        /// Only tells the manager and drops the NPC; no UI is closed here.
        /// </summary>
        private void Close()
        {
            NPCUIManager.Inst.NPCDialogueDeneration(nowNPC, EnDialogType.Conversations);
            nowNPC = null;

        }
        /// <summary>
        /// Turns the NPC and camera through the manager. If the NPC is outside its valid
        /// interaction area, it marks the auto close and sends "0", which closes the panel on a
        /// successful reply.
        /// </summary>
        public override void NameLook()
        {
            base.NameLook();
            NPCUIManager.Inst.ChangeNPCRotationAndCamera(nowNPC, true);
            if (!nowNPC.IsInValidInteractArea)
            {
                _isAutoClose = true;
                GoToNext("0");
            }

        }
    }
}
