/*
 * Runs the NPC interaction UI: a scrolling list with one choice button for each NPC in range, a
 * timed collection countdown, and press handling for those buttons. NPCDialogPanel tracks NPCs in
 * two lists, collider NPCs and area NPCs, and uses two polls on the area list: one drops NPCs that
 * have left their area, and one shows an NPC's button only while the player faces it. The panel
 * closes itself once both lists are empty. A click records the NPC id and calls the caller's
 * callback; EnterNPCCapture and EndNPCCapture then drive the countdown and the NPC's life state,
 * and a manual move or an exit sends "#collect_stop". NPCPickUpVR is a per-NPC item that starts
 * collecting on pointer or trigger down and stops on up, exit or move. NPCScrollViewControl turns
 * scrolling on above four buttons, forwards drags from buttons to the ScrollRect, and runs the
 * press-scale and arrow feedback.
 */
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using DG.Tweening;
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.NPC
{
    public class NPCDialogPanel : XRBehaviour
    {
        /// <summary>
        /// Template button; each NPC button is cloned from it into the scroll content.
        /// </summary>
        Button chooseBtn;
        ScrollRect scrollRect;
        GameObject mCountDownImageObj;
        Image mCountDownImage;
        Text mCountDownTxt;
        /// <summary>
        /// First child of the panel root; only this is hidden while the 3D tiny map is open, so the
        /// polls on this object keep running.
        /// </summary>
        GameObject mParent;
        NPCScrollViewControl nowNPCScrollViewControl;

        /// <summary>
        /// Id of the last clicked NPC; the capture methods act on this id, and it becomes "" after
        /// a finished (not broken) capture.
        /// </summary>
        string mNowClickNpciD = null;
        /// <summary>
        /// True from EnterNPCCapture until EndNPCCapture; while set, button clicks are ignored and
        /// a manual move sends a stop request.
        /// </summary>
        bool isCollectIng = false;
        /// <summary>
        /// Running countdown sequence, or null when none is running.
        /// </summary>
        Sequence seqTween = null;

        /// <summary>
        /// Every button ever cloned; buttons are hidden, never destroyed.
        /// </summary>
        List<Button> chooseItemBtns = new List<Button>();
        /// <summary>
        /// NPC id to the button shown for it; its count drives the scroll settings, and pooled
        /// buttons absent from its values are free.
        /// </summary>
        Dictionary<string, GameObject> useBtnDic = new Dictionary<string, GameObject>();
        /// <summary>
        /// NPCs added with exitByCollider false; the distance and facing polls walk only this list,
        /// and every entry has a key in useBtnDic.
        /// </summary>
        List<NPCObject> inValidInteractArealists = new List<NPCObject>();
        /// <summary>
        /// NPCs added with exitByCollider true; they leave only through NPCExit, and only these can
        /// be the target of a capture.
        /// </summary>
        List<NPCObject> colliderlists = new List<NPCObject>();

        /// <summary>
        /// ExtralDatas must hold, in order, the scroll rect, the template button, the countdown
        /// object (its first child is the fill image) and the countdown text. Listeners added here
        /// are removed in OnDestroy.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            scrollRect = ((Component)BaseMono.ExtralDatas[0].parama).GetComponent<ScrollRect>();
            chooseBtn = ((Component)BaseMono.ExtralDatas[1].parama).GetComponent<Button>();
            mCountDownImageObj = ((Component)BaseMono.ExtralDatas[2].parama).gameObject;
            mCountDownImage = mCountDownImageObj.transform.GetChild(0).GetComponent<Image>();
            mCountDownTxt = ((Component)BaseMono.ExtralDatas[3].parama).GetComponent<Text>();
            mParent = (BaseMono.transform.GetChild(0)).gameObject;
            nowNPCScrollViewControl = scrollRect.GetComponent<NPCScrollViewControl>();
            
            // The distance check runs every 0.2 seconds and the facing check every 0.1 seconds,
            // each started once, for the life of the object.
            Utils.InvokeRepeat(0.2f, CalculateDistance);
            Utils.InvokeRepeat(0.1f, CalculateAngles);
            MessageDispatcher.AddListener("UserManualMove", OnUserManualMove, true);
            MessageDispatcher.AddListener("Open3DTinyMap", Open3DTinyMap);
            MessageDispatcher.AddListener("Close3DTinyMap", Close3DTinyMap);
            ILoginService.Service.EventCenter.AddLisnter(OnLoginEvent);
            
            //关闭多选界面
            nowNPCScrollViewControl?.ResetAll();
        }

        /// <summary>
        /// The light on/off listeners are added here and removed in OnDisable, so they exist only
        /// while the panel is enabled; if the manager says the panel must stay closed, it
        /// deactivates itself at once.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener("PersonalSpaceLightOff", CloseDialogPanel);
            MessageDispatcher.AddListener("PersonalSpaceLightOn",OpenDialogPanel);
            
            if (Singleton<NPCUIManager>.Inst.IsNeedCloseDialogPanel)
                gameObject.SetActive(false);
        }

        public override void OnDisable()
        {
            MessageDispatcher.RemoveListener("PersonalSpaceLightOff", CloseDialogPanel);
            MessageDispatcher.RemoveListener("PersonalSpaceLightOn",OpenDialogPanel);
        }

        private void CloseDialogPanel(IMessage rMessage)
        {
            gameObject.SetActive(false);
        }

        private void OpenDialogPanel(IMessage rMessage)
        {
            gameObject.SetActive(true);
        }

        void Close3DTinyMap(IMessage rMessage)
        {
            ShowOrHideThisObj(true);
        }

        void Open3DTinyMap(IMessage rMessage)
        {
            ShowOrHideThisObj(false);
        }

        /// <summary>
        /// Does nothing before Awake has set mParent.
        /// </summary>
        void ShowOrHideThisObj(bool isshow)
        {
            if (mParent == null)
                return;
            mParent.SetActive(isshow);
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener("UserManualMove", OnUserManualMove, true);
            MessageDispatcher.RemoveListener("Open3DTinyMap", Open3DTinyMap);
            MessageDispatcher.RemoveListener("Close3DTinyMap", Close3DTinyMap);
            ILoginService.Service.EventCenter.RemoveListener(OnLoginEvent);
        }

        /// <summary>
        /// The local collection state is only reset by the server's OK reply in
        /// SendMessageToServer.
        /// </summary>
        private void OnUserManualMove(IMessage rMessage)
        {
            if (!isCollectIng) return;
            SendMessageToServer();
        }

        /// <summary>
        /// Sends "#collect_stop" through the local player's NetworkAvatar. On OK it ends the
        /// capture of mNowClickNpciD as a break, which puts the NPC back to Idle and keeps the id;
        /// on any other error code nothing changes locally.
        /// </summary>
        void SendMessageToServer()
        {
            Singleton2<Baidu.VR.Player>.Instance.GetComponentInChildren<NetworkAvatar>().SendInteractionRequest("#collect_stop",
                (errorCode, message) =>
                {
                    if (errorCode == NetworkErrorCode.OK)
                    {
                        EndNPCCapture(mNowClickNpciD, true);
                    }
                });
        }
        /// <summary>
        /// Only a successful logout is handled; it closes the panel and clears all tracking.
        /// </summary>
        private void OnLoginEvent(Baidu.Meta.MCK.Login.EventType etype, object data)
        {
            switch (etype)
            {
                case Baidu.Meta.MCK.Login.EventType.LOGOUT_SUCCESSED:
                    OnResetUI(null);
                    break;
            }
        }
        private void OnResetUI(IMessage rMessage)
        {
            CloseUI();
        }
        
        /// <summary>
        /// Adds a button for an NPC that came into range. exitByCollider picks the list: collider
        /// NPCs stay until NPCExit, while area NPCs are also dropped by CalculateDistance and shown
        /// only while faced. The callback runs on click, but only when no collection is running.
        /// </summary>
        public void ShowTxtInfo(NPCObject npc, bool exitByCollider, Action<NPCObject> callback)
        {
            if(npc == null) return;
            LoggerUtils.Log($"NPCDialog NPCEnter id={npc.Id}");
            Singleton<NPCUIManager>.Inst.IsInEnterChooseWindow = true;
            Button item = null;
            // A duplicate id returns here, after the choose-window flag has already been set.
            if (useBtnDic.ContainsKey(npc.Id)) return;
            // Buttons are pooled. A button that no tracked npc uses is taken, and a new one is
            // cloned only when all of them are in use. CloseUI hides the pool but keeps it.
            item = chooseItemBtns.Find(b => !useBtnDic.ContainsValue(b.gameObject));
            if (item == null)
            {
                item = Utils.Clone<Button>(chooseBtn.transform, scrollRect.content, Vector3.zero);
                chooseItemBtns.Add(item);
            }
            // The name carries the NPC id, so a reused button is renamed for its new NPC.
            item.name = $"item_{npc.Id}";
            item.gameObject.SetActive(true);
            item.GetComponentInChildren<Text>().text = Utils.GetLongStr(12, npc.Info.name);

            // The listener stays on a pooled button. SetChildListener calls RemoveListener before
            // adding its drag handler, and the click handler is added only after that call.
            UIEventListener loader = item.GetComponent<UIEventListener>();
            if (loader == null)
            {
                loader = item.gameObject.AddComponent<UIEventListener>();
            }
            nowNPCScrollViewControl.SetChildListener(loader);
            loader.AddListener((triggertype, data) =>
            {
                switch (triggertype)
                {
                    case EventTriggerType.PointerClick:
                        if (!isCollectIng)
                        {
                            mNowClickNpciD = npc.Id;
                            callback(npc);
                            // Clearing the click flag keeps a pointer exit after a finished click
                            // from moving the arrow onto this button.
                            nowNPCScrollViewControl.SetClickDownFalse();
                        }
                        break;
                }
            });
            
            if (item.transform.childCount >= 1)
            {
                // Child 0 is the icon for ordinary NPCs and child 1 the icon for TransNpc; exactly
                // one of them is shown.
                GameObject npcItem = item.transform.GetChild(0).gameObject;
                GameObject movenpcItem = item.transform.GetChild(1).gameObject;
                if (npcItem != null && movenpcItem != null)
                {
                    npcItem.SetActive(npc.Info.nowNPCType != NPCType.TransNpc);
                    movenpcItem.SetActive(npc.Info.nowNPCType == NPCType.TransNpc);
                }
            }
            
            if (exitByCollider)
            {
                colliderlists.Add(npc);
            }
            else
            {
                inValidInteractArealists.Add(npc);
            }
            
            // The map entry is added last, so the pool search above could not pick this button for
            // the same NPC.
            useBtnDic[npc.Id] = item.gameObject;
            
            ChangeScrollRecetEnable();
        }

        private bool IsFacedNpc(NPCObject npc)
        {
            return npc.PlayerFacedNpcAngles();
        }
        
        /// <summary>
        /// Runs every 0.1 s. An area NPC's button is active only while PlayerFacedNpcAngles holds;
        /// the indexer relies on ShowTxtInfo, NPCExit and CloseUI changing the list and the map
        /// together.
        /// </summary>
        private void CalculateAngles()
        {
            foreach (var keyValuePair in inValidInteractArealists)
            {
                useBtnDic[keyValuePair.Id].SetActive(IsFacedNpc(keyValuePair));
            }
        }

        void ChangeScrollRecetEnable()
        {
            if (nowNPCScrollViewControl == null)
                return;
            // The count includes buttons hidden by the facing check.
            nowNPCScrollViewControl.ChangeScrollRecetEnable(useBtnDic.Count);
        }

        /// <summary>
        /// Does nothing for an NPC without a button. Removing the map entry returns the button to
        /// the pool.
        /// </summary>
        public void NPCExit(NPCObject npc)
        {
            if (npc == null)
                return;
            LoggerUtils.Log($"NPCDialog NPCExit id={npc.Id}");
            if (useBtnDic.TryGetValue(npc.Id, out var gameObject1))
            {
                gameObject1.SetActive(false);
                useBtnDic.Remove(npc.Id);
                ChangeScrollRecetEnable();

                if (colliderlists.Contains(npc))
                {
                    // EndNPCCapture runs before the NPC is removed from colliderlists, because
                    // GetNowCaptureNpc searches only that list; swapped, the NPC would not be set
                    // back to Idle.
                    if (npc.Id == mNowClickNpciD && isCollectIng)
                    {
                        EndNPCCapture(npc.Id, true);
                        // The stop request is sent only while the NPC object is still active in
                        // the hierarchy.
                        if (npc.gameObject.activeInHierarchy)
                        {
                            SendMessageToServer();
                        }
                    }
                    colliderlists.Remove(npc);
                }
                else if (inValidInteractArealists.Contains(npc))
                {
                    inValidInteractArealists.Remove(npc);
                }
                GotoClose();
            }
        }

        void GotoClose()
        {
            // The panel closes only when neither list tracks any NPC.
            if (inValidInteractArealists.Count == 0 && colliderlists.Count == 0)
            {
                CloseUI();
            }
        }
        
        private void CalculateDistance()
        {
            // Skipped while the panel object is inactive, so area NPCs are not dropped then.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Walks backwards because NPCExit removes from this list: with [A, B, C] and B out of
            // range, i=2 keeps C, i=1 removes B to give [A, C], and i=0 still reaches A.
            for (int i = inValidInteractArealists.Count-1; i >= 0; i--)
            {
                if (!inValidInteractArealists[i].IsInValidInteractArea)
                {
                    NPCExit(inValidInteractArealists[i]);
                }
            }
        }

        /// <summary>
        /// Without a BaseUI on this object nothing is reset. Otherwise all tracking is cleared and
        /// every pooled button is hidden, but the pool is kept.
        /// </summary>
        void CloseUI()
        {
            BaseUI baseUI = GetComponent<BaseUI>();
            if (baseUI == null) return;
            Singleton<NPCUIManager>.Inst.IsInEnterChooseWindow = false;

            useBtnDic.Clear();
            inValidInteractArealists.Clear();
            colliderlists.Clear();
            for (int i = 0; i < chooseItemBtns.Count; i++)
            {
                Utils.SetActive(chooseItemBtns[i], false);
            }
            nowNPCScrollViewControl?.ResetAll();
            Singleton<NPCUIManager>.Inst.CloseNPCDialogPanel();
            Utils.ClosePop(baseUI);
        }

        #region 菜单

        /// <summary>
        /// The npciD argument is replaced by mNowClickNpciD, so a capture always targets the last
        /// clicked NPC. The NPC is set to Using and the list hidden only if that NPC is a collider
        /// NPC and countDown is above zero.
        /// </summary>
        public void EnterNPCCapture(string npciD, float countDown)
        {
            npciD = mNowClickNpciD;
            isCollectIng = true;
            mCountDownImageObj.SetActive(true);
            mCountDownImage.fillAmount = 0;
            // Shows the bare number until the tween's first update adds one decimal and "s".
            mCountDownTxt.text = countDown.ToString();
            var npc = GetNowCaptureNpc(npciD);
            if (npc != null && countDown > 0)
            {
                npc.ChangeLifeState(CollectLifeState.Using);
                ShowScrollRect(false);
            }

            seqTween = DOTween.Sequence();
            // Fill 0 to 1 and text countDown to 0 run together and linearly. For countDown 3,
            // after 1.5 s the fill is 0.5 and the text "1.5s"; finishing the tween only clears
            // seqTween and does not end the capture.
            seqTween.Append(DOTween.To(x => mCountDownImage.fillAmount = x, 0, 1, countDown).SetEase(Ease.Linear)).
                Join(DOTween.To(x => mCountDownTxt.text = x.ToString("f1") + "s", countDown, 0, countDown).
                    SetEase(Ease.Linear)).OnComplete(() =>
                {
                    seqTween = null;
                });
        }

        /// <summary>
        /// Calls for any id other than mNowClickNpciD are logged and ignored. The UI is reset even
        /// when the NPC is not found in colliderlists.
        /// </summary>
        public void EndNPCCapture(string npciD, bool isBreak)
        {
            if (npciD != mNowClickNpciD)
            {
                LoggerUtils.LogError("EndNPCis not One npciD="+npciD+" mNowClickNpciD="+mNowClickNpciD);
                return;
            }
            isCollectIng = false;
            mCountDownImageObj.SetActive(false);
            ShowScrollRect(true);
            CloseNPCCapture();
            var npc = GetNowCaptureNpc(mNowClickNpciD);

            if (npc == null)
            {
                return;
            }
            // A finished capture sets End and clears the id, so later calls with the old id are
            // rejected. A break sets Idle and keeps the id, so the server's stop reply can still
            // match it.
            if (!isBreak)
            {
                npc.ChangeLifeState(CollectLifeState.End);
                mNowClickNpciD = "";
            }
            else
            {
                npc.ChangeLifeState(CollectLifeState.Idle);
            }
        }

        public void CloseNPCCapture()
        {
            if (seqTween != null)
            {
                // Complete(true) jumps the tween to its end and runs OnComplete, which already
                // sets seqTween to null; that is why the Kill call is null-guarded.
                seqTween.Complete(true);
                seqTween?.Kill();
                seqTween = null;
            }
        }

        /// <summary>
        /// Searches only colliderlists, so an area NPC id always yields null.
        /// </summary>
        NPCObject GetNowCaptureNpc(string npciD)
        {
            for (int i = 0; i < colliderlists.Count; i++)
            {
                if (colliderlists[i].Id == npciD)
                {
                    return colliderlists[i];
                }
            }

            return null;
        }

        void ShowScrollRect(bool isShow)
        {
            if (scrollRect != null)
            {
                Utils.SetActive(scrollRect, isShow);
            }
        }

        #endregion
    }


    /// <summary>
    /// Item bound to one NPC through InitData. Pressing it, or pulling the gaze trigger, sends the
    /// NPC's command and runs a countdown that NameLook advances step by step.
    /// </summary>
    public class NPCPickUpVR : NPCUIItemBase
    {
        Image countDownImage;
        GameObject countDownObj;
        Text countDownTxt;
        Button chooseBtn;
        Image specImage;
        Text rolename;
        
        /// <summary>
        /// True from a press until EndNPCCapture; release, exit and manual move act only while it
        /// is set.
        /// </summary>
        public bool IsPoint { get; private set; }

        /// <summary>
        /// ExtralDatas must hold, in order, the fill image (its parent is the countdown root), the
        /// countdown text, the button, the icon image and the name text. The button needs an
        /// EventTrigger, which gets down, up and exit entries.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            
            countDownImage = ((Component)BaseMono.ExtralDatas[0].parama).GetComponent<Image>();
            countDownObj = countDownImage.transform.parent.gameObject;
            countDownTxt = ((Component)BaseMono.ExtralDatas[1].parama).GetComponent<Text>();
            chooseBtn = ((Component)BaseMono.ExtralDatas[2].parama).GetComponent<Button>();
            specImage = ((Component)BaseMono.ExtralDatas[3].parama).GetComponent<Image>();
            rolename = ((Component)BaseMono.ExtralDatas[4].parama).GetComponent<Text>();
            MessageDispatcher.AddListener("UserManualMove", OnUserManualMove, true);

            //---event ctrl-------
            var eventTrigger = chooseBtn.GetComponent<EventTrigger>();
            var entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback = new EventTrigger.TriggerEvent();
            entry.callback.AddListener(OnPointerDown);
            eventTrigger.triggers.Add(entry);
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback = new EventTrigger.TriggerEvent();
            entry.callback.AddListener(OnPointerUp);
            eventTrigger.triggers.Add(entry);
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerExit;
            entry.callback = new EventTrigger.TriggerEvent();
            entry.callback.AddListener(OnPointerExit);
            eventTrigger.triggers.Add(entry);
        }

        private void OnPointerUp(BaseEventData arg0)
        {
            if (IsPoint)
            {
                ShowCollectBreak();
                StopCollect();
            }
        }

        private void OnPointerExit(BaseEventData arg0)
        {
            if (IsPoint)
            {
                ShowCollectBreak();
                StopCollect();
            }
        }

        private void ShowCollectBreak()
        {
            if (gameObject.activeInHierarchy)
            {
                Baidu.Meta.MCK.UI.Utils.ShowTips("采集中断");
            }
        }

        /// <summary>
        /// IsPoint is set even when the NPC has no collect duration; only then is the countdown
        /// skipped.
        /// </summary>
        private void OnPointerDown(BaseEventData arg0)
        {
            IsPoint = true;
            nowNPC.SendInteractionRequest(cmd);
            if (nowNPC.CollectDuration > 0)
            {
                StartNPCCapture(nowNPC.Id, nowNPC.CollectDuration);
            }
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener("UserManualMove", OnUserManualMove, true);
        }

        /// <summary>
        /// Command sent on press; InitData sets it from obj, and it is null when obj is not a
        /// string.
        /// </summary>
        string cmd = null;


        #region 基础功能

        public override void InitData(NPCObject npc, object obj)
        {
            // InvokeTime is the step size that StartNPCCapture divides by; it is set before
            // base.InitData runs.
            InvokeTime = 0.1f;
            base.InitData(npc,obj);
            cmd = obj as string;
            rolename.text = npc.Info.name;
            countDownObj.SetActive(false);
            if (string.IsNullOrEmpty(npc.Info.dialog_icon))
            {
                specImage.enabled = false;
            }
            else
            {
                // The sprite load is async; a failed load is dropped, and so is a result that
                // arrives after the image is gone.
                Addressables.LoadAssetAsync<Sprite>(npc.Info.dialog_icon).Completed += (result) =>
                {
                    if (result.Status != UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                        return;
                    
                    if (specImage != null)
                    {
                        specImage.enabled = true;
                        specImage.sprite = result.Result;
                    }
                };
            }

            // These subscriptions must be paired with the removals in ResetObj, or a later
            // InitData would add second handlers.
            nowNPC.tlpEvent.onTriggerDown += TriggerDown;
            nowNPC.tlpEvent.onTriggerUp += TriggerUp;
            nowNPC.tlpEvent.onHoverExit += HoverExit;
        }

        /// <summary>
        /// The gaze events reuse the pointer handlers with null event data, which those handlers
        /// never read.
        /// </summary>
        void HoverExit(Teleport.GazeType obj)
        {
            OnPointerExit(null);
        }

        void TriggerUp(Teleport.GazeType obj)
        {
            OnPointerUp(null);
        }

        void TriggerDown(Teleport.GazeType obj)
        {
            OnPointerDown(null);
        }


        /// <summary>
        /// With no bound NPC nothing happens. Otherwise the NPC is set back to Idle and the trigger
        /// handlers are removed before the base reset.
        /// </summary>
        public override void ResetObj()
        {
            if (nowNPC == null)
                return;
            nowNPC.ChangeLifeState(CollectLifeState.Idle);
            nowNPC.tlpEvent.onTriggerDown -= TriggerDown;
            nowNPC.tlpEvent.onTriggerUp -= TriggerUp;
            nowNPC.tlpEvent.onHoverExit -= HoverExit;
            base.ResetObj();
        }

        private void OnUserManualMove(IMessage rMessage)
        {
            if (!IsPoint) return;
            StopCollect();
        }

        /// <summary>
        /// Unlike the panel, this does not wait for the server's reply before ending the capture
        /// locally as a break.
        /// </summary>
        void StopCollect()
        {
            SendStopToServer();
            EndNPCCapture(nowNPC.Id, true);
        }


        static void SendStopToServer()
        {
            Singleton2<Baidu.VR.Player>.Instance.GetComponentInChildren<NetworkAvatar>().SendInteractionRequest("#collect_stop");
        }

        #endregion


        #region 采集

        /// <summary>
        /// Calls for another NPC's id are ignored. Clearing IsPoint stops NameLook from advancing
        /// the countdown.
        /// </summary>
        public void EndNPCCapture(string npcid, bool isbreak)
        {
            if(npcid != nowNPC.Id)
                return;
            
            countDownObj.SetActive(false);
            countDownTxt.text = "";
            countDownImage.fillAmount = 0f;
            IsPoint = false;
            if (!isbreak)
            {
                nowNPC.ChangeLifeState(CollectLifeState.End);
            }
            else
            {
                nowNPC.ChangeLifeState(CollectLifeState.Idle);
            }
        }

        float mCountDown;

        public void StartNPCCapture(string npcid, float countDown)
        {
            if(npcid != nowNPC.Id)
                return;
            countDownObj.SetActive(true);
            mCountDown = countDown;
            countDownTxt.text = mCountDown.ToString("f1") + "s";
            countDownImage.fillAmount = 0;
            // The duration is split into countDown / InvokeTime steps. For 3 s and 0.1, that is 30
            // steps: the fill grows about 0.0333 per step and the time falls 0.1, the same as
            // InvokeTime. Callers here only pass positive durations.
            onceAddFillAmount = 1 / (countDown / InvokeTime);
            onceCountDownTime = countDown / (countDown / InvokeTime);
            nowNPC.ChangeLifeState(CollectLifeState.Using);
        }

        float onceCountDownTime;
        float onceAddFillAmount;

        /// <summary>
        /// Each call while pressed advances one step, clamping the fill at 1 and the time at 0;
        /// after 30 calls in the example the text reads "0.0s". Reaching zero does not end the
        /// collection.
        /// </summary>
        public override void NameLook()
        {
            base.NameLook();
            if (IsPoint)
            {
                countDownImage.fillAmount += onceAddFillAmount;
                if (countDownImage.fillAmount >= 1)
                {
                    countDownImage.fillAmount = 1;
                }
                mCountDown -= onceCountDownTime;
                if (mCountDown <= 0)
                {
                    mCountDown = 0;
                }

                countDownTxt.text = mCountDown.ToString("f1") + "s";
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Shared controller for the NPC button list: it sets up scrolling and gives each button drag,
    /// scale and arrow feedback.
    /// </summary>
    class NPCScrollViewControl : XRBehaviour
    {
        ScrollRect scrollRect;
        public ScrollRect NowUseScrollRect => scrollRect;
        
        GameObject arrowObj;
        /// <summary>
        /// One press-scale tween shared by all buttons, so a new press on any button ends the
        /// previous tween.
        /// </summary>
        Tween buttonTween;
        
        public override void Awake()
        {
            scrollRect = ((Component)BaseMono.ExtralDatas[0].parama).GetComponent<ScrollRect>();
            arrowObj = Utils.Get(1, this);
        }
    
        public void ChangeScrollRecetEnable(int icount)
        {
            // With more than four buttons the list scrolls elastically and the viewport image
            // takes raycasts; with four or fewer it is clamped and the viewport ignores rays. Five
            // buttons, for example, enable scrolling.
            bool enableRect = icount > 4;
            scrollRect.movementType = enableRect ? ScrollRect.MovementType.Elastic : ScrollRect.MovementType.Clamped;
            Image image = scrollRect.viewport.GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = enableRect;
            }

            //设置为靠近顶部
            if (!(icount > 4))
            {
                scrollRect.content.anchoredPosition = Vector2.zero;
            }

            // Always ends at normalized vertical position 0, which is the bottom end of a Unity
            // ScrollRect.
            scrollRect.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Hides the arrow and moves it back under this object, clears the press flag, and lays out
        /// the list as empty.
        /// </summary>
        public void ResetAll()
        {
            ShowArrow(false);
            SetClickDownFalse();
            ChangeScrollRecetEnable(0);
        }

        /// <summary>
        /// The arrow is reparented to the given transform (this one by default) and set to scale 1
        /// at x -310 in local space.
        /// </summary>
        public void ShowArrow(bool bshow, Transform parent = null)
        {
            arrowObj?.SetActive(bshow);
            if (parent == null)
            {
                parent = transform;
            }

            arrowObj?.transform.SetParent(parent);
            arrowObj.transform.localScale = Vector3.one;
            arrowObj.transform.localPosition = new Vector3(-310, 0);
        }
        
        /// <summary>
        /// One flag shared by all buttons: set on press and cleared by a pointer exit or by the
        /// panel's click handler.
        /// </summary>
        private bool isClickDown = false;
        public void SetClickDownFalse()
        {
            isClickDown = false;
        }

        /// <summary>
        /// Drag events are passed on to the ScrollRect so a drag that starts on a button still
        /// scrolls the list. Kill(true) completes the previous scale tween before the next one
        /// starts, so a quick press and release still lands on the correct scale.
        /// </summary>
        public void SetChildListener(UIEventListener listener)
        {
            if (listener == null)
                return;
            listener.RemoveListener();
            listener.AddListener((triggertype, data) =>
            {
                var edata = data as PointerEventData;
                switch (triggertype)
                {
                    case EventTriggerType.PointerExit:
                        // Pressing a button and leaving it without a click moves the arrow onto
                        // that button.
                        if (isClickDown)
                        {
                            ShowArrow(true,listener.transform);
                            isClickDown = false;
                        }
                        break;
                    case EventTriggerType.PointerUp:
                        if (buttonTween != null)
                        {
                            buttonTween.Kill(true);
                            buttonTween = null;
                        }
                        buttonTween = listener.transform.DOScale(Vector3.one, 0.2f)
                            .OnComplete(() => { buttonTween = null; });
                        break;
                    case EventTriggerType.PointerDown:
                        if (buttonTween != null)
                        {
                            buttonTween.Kill(true);
                            buttonTween = null;
                        }
                        buttonTween = listener.transform.DOScale(Vector3.one * 0.95f, 0.2f)
                            .OnComplete(() => { buttonTween = null; });
                        ShowArrow(false);
                        isClickDown = true;
                        break;
                    case EventTriggerType.Drag:
                        scrollRect.OnDrag(edata);
                        break;
                    case EventTriggerType.BeginDrag:
                        scrollRect.OnBeginDrag(edata);
                        break;
                    case EventTriggerType.EndDrag:
                        scrollRect.OnEndDrag(edata);
                        break;
                    // Clicks are handled by the handler the panel adds in ShowTxtInfo.
                    case EventTriggerType.PointerClick:
                        break;
                }
            });
        }
    }
}
