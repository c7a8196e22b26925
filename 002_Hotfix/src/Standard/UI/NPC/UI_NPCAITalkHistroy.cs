/*
 * Drives an NPC chat panel in Unity. It holds a paged talk-history list, a topic button item and a
 * looping tween helper. The history panel asks the current NPCObject for one page of records. A
 * coroutine then turns each record into two pooled list items, the NPC answer and the user's
 * content, and inserts them at the top of the scroll content. On later pages it shifts the content
 * so the visible items stay in place. Ending a drag with the scrollbar value at or above 0.9
 * requests the next page, unless a request is still being built, and items that carry an image
 * load it and open a drawing window when clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.NPC;
using Hotfix.Standard.NPC.Data;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI.Protocol;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Baidu.VR;

namespace Hotfix.Standard.UI.NPC
{
    #region NPC_历史对话

    /// <summary>
    /// Panel behaviour: GetNPCTalkingHistor starts a session, EndDrag pages forward, and the close
    /// button hides everything and fires the caller's callback.
    /// </summary>
    class NPCAITalkHistroy : XRBehaviour
    {
        ScrollRect          histroyScroll;
        Button              closeBtn;
        /// <summary>
        /// Height of the most recently built item; it is reset per request and only logged.
        /// </summary>
        float               iToltHight              = 0f;
        bool                isInit                  = false;
        NPCObject           nowNPC;
        Action              callBack;
        /// <summary>
        /// Scrollbar value at the previous drag end; starting at -1 lets the first qualifying drag
        /// pass the direction check.
        /// </summary>
        float               lastValue               = -1;
        /// <summary>
        /// Hidden template that is cloned under the scroll content whenever the pool runs short.
        /// </summary>
        GameObject          useItem                 = null;
        /// <summary>
        /// Indicator shown only while the first page is being built.
        /// </summary>
        GameObject          refreshObj;
        /// <summary>
        /// Page number requested from the NPC, starting at 1; page 1 gets the hide, build and
        /// scroll-to-start treatment in CreateItem.
        /// </summary>
        int                 nowIndex;
        int                 onePageSize;
        /// <summary>
        /// True when the last page returned at least onePageSize records, so more may exist.
        /// </summary>
        bool                isHaveMore;
        /// <summary>
        /// Set when a request is sent and cleared at the end of CreateItem; EndDrag will not page
        /// while it is set.
        /// </summary>
        bool                isGetDataIng            = false;
        /// <summary>
        /// Next slot in nowUseItems to fill; each record uses two slots, and a new session restarts
        /// at 0 so pooled items are overwritten.
        /// </summary>
        int                 createIndex             = 0;
        float               histroyScrollSpaceing   = 0f;

        CanvasGroup         hisCanvasGroup;
        /// <summary>
        /// Pool of created items in creation order; slot N is the item named item_N.
        /// </summary>
        List<NPCAITalkHistroyItem>  nowUseItems     = new List<NPCAITalkHistroyItem>();
     
        public override void Awake()
        {
            base.Awake();
            InitOri();
        }
        void InitOri()
        {
            // Guard so the lookups and listener registration run once even if called again.
            if (isInit)
                return;
            isInit      = true;
            // ExtralDatas slots 0 to 3 must hold the scroll view, close button, item template and
            // refresh indicator in that order.
            histroyScroll   = ((Component)BaseMono.ExtralDatas[0].parama).GetComponent<ScrollRect>();
            closeBtn        = ((Component)BaseMono.ExtralDatas[1].parama).GetComponent<Button>();
            useItem         = ((Component)BaseMono.ExtralDatas[2].parama).gameObject;
            refreshObj      = ((Component)BaseMono.ExtralDatas[3].parama).gameObject;

            // The content needs a VerticalLayoutGroup; its spacing is added to every scroll shift
            // so the gap between items is counted too.
            histroyScrollSpaceing= histroyScroll.content.GetComponent<VerticalLayoutGroup>().spacing;
           
            hisCanvasGroup  = histroyScroll.GetComponent<CanvasGroup>();
            useItem?.gameObject.SetActive(false);
            refreshObj?.SetActive(false);

            // Closing hides and clears pooled items instead of destroying them, so the next
            // session reuses them through CreateHisItem.
            closeBtn.onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                refreshObj?.SetActive(false);
                callBack?.Invoke();
                foreach (var item in nowUseItems)
                {
                    item.Clear();
                    Utils.SetActive(item, false);
                }
            });

            // A drag-end trigger is added at runtime; it is the only path that requests pages
            // after the first.
            EventTrigger eventTrigger = histroyScroll.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry mouseDown = new EventTrigger.Entry();
            mouseDown.eventID = EventTriggerType.EndDrag;
            mouseDown.callback = new EventTrigger.TriggerEvent();
            mouseDown.callback.AddListener(EndDrag);
            eventTrigger.triggers.Add(mouseDown);
        }

        /// <summary>
        /// Destroys every child of the content and empties the pool, so later items are
        /// instantiated fresh from the template.
        /// </summary>
        public void RemoveAll()
        {
            nowUseItems.Clear();
            int iToltal     = histroyScroll.content.childCount;
            // Walks children from the last index down to 0.
            while (iToltal > 0)
            {
                iToltal--;
                Destroy(histroyScroll.content.GetChild(iToltal).gameObject);
            }
        }

        void EndDrag(BaseEventData arg0)
        {
            // Pages only when the drag ends near the value-1 end and not lower than the previous
            // drag end, e.g. 0.85 then 0.95 loads, but 0.97 then 0.92 does not.
            if (histroyScroll.verticalScrollbar.value >= 0.9f
                && lastValue <= histroyScroll.verticalScrollbar.value)
            {
                if (isHaveMore && !isGetDataIng)
                {
                    nowIndex++;
                    // Page size is fixed at 5 for every follow-up request.
                    onePageSize = 5;
                    GetTalkingHistroy();
                }
            }
            lastValue = histroyScroll.verticalScrollbar.value;
        }

        /// <summary>
        /// Session entry point: a null NPC is ignored, otherwise the pool index and page restart at
        /// the beginning and page 1 is requested.
        /// </summary>
        public void GetNPCTalkingHistor(NPCObject npc, Action callback)
        {
            if (npc == null)
                return;
            nowNPC          = npc;
            callBack        = callback;
            createIndex     = 0;
            nowIndex        = 1;
            onePageSize     = 5;
            GetTalkingHistroy();
        }
        void GetTalkingHistroy()
        {
            if (nowNPC == null) 
                return;
            // The flag is raised before the asynchronous request so a drag ending meanwhile cannot
            // send a second one.
            isGetDataIng    = true;
            iToltHight      = 0f;
            nowNPC.GetNPCTalkingHistory((data)=> {
                ShowHistroyData(data);
            }, onePageSize, nowIndex);
        }

        private void ShowHistroyData(NPCTalkingHistoryData data)
        {
            if (data == null)
                return;
            // The ScrollRect stays disabled while items are built and is re-enabled at the end of
            // CreateItem.
            histroyScroll.enabled   = false;
            // A full page means more may follow: with a size of 5, receiving 5 records sets this
            // to true and receiving 3 sets it to false.
            isHaveMore              = data.talkingDatas.Count >= onePageSize? true : false;
            // The build runs on the shared CoroutineZion singleton rather than on this behaviour.
            Singleton2<CoroutineZion>.Instance.StartCoroutine(CreateItem(data));
        }
        IEnumerator CreateItem(NPCTalkingHistoryData data)
        {
            // For the first page the list is made invisible via the CanvasGroup alpha and the
            // refresh indicator is shown until all items exist.
            if(nowIndex == 1)
            {
                hisCanvasGroup.alpha = 0f;
                refreshObj.SetActive(true);
            }
            for (int i = 0; i < data.talkingDatas.Count; i++)
            {
                
                TalkingData item    = data.talkingDatas[i];
                // Records with neither an answer nor an image are skipped entirely, so no user
                // item is created for them either.
                if (string.IsNullOrEmpty(item.answer) && string.IsNullOrEmpty(item.img_url))
                    continue;
                // The answer item (kind 0) is built first and takes one pool slot.
                NPCAITalkHistroyItem hisitem    = CreateHisItem(item, 0, createIndex);
                if (createIndex == 0)
                {
                    // Only the very first item of a session hides the first child of its second
                    // child.
                    Utils.SetActive(hisitem.transform.GetChild(1).GetChild(0), false);
                }
                createIndex++;

                // For an image record the loop waits for the download. A click then opens the draw
                // window with the image URL and task_id joined by '|'.
                if(!string.IsNullOrEmpty(item.img_url))
                {
                    yield return hisitem.GetImageUrl(item.img_url, ()=> {
                        Utils.OpenWindow("UI/NPC_AIDraw.prefab", (ui)=> {
                            NPCAITalkDraw HistroyUI = ui.GetComponent<NPCAITalkDraw>();
                            if (HistroyUI != null)
                            {
                                HistroyUI.InitData(nowNPC, item.img_url + "|"+item.task_id, () => { 
                                    
                                });
                            }
                        }, false);
                    });
                }
                // One frame is yielded so layout can size the new item before its height is read.
                yield return null;
                iToltHight                      = hisitem.GetHight;
                // On later pages each item is inserted at the top, so the content moves up by its
                // height plus spacing; a height of 120 with spacing 10 adds 130 to y.
                if(nowIndex != 1)
                    SetHistroyScrollPos(hisitem.GetHight);
                // The user item (kind 1) is then inserted as first sibling too, so within a record
                // it sits above the answer item.
                hisitem                         = CreateHisItem(item, 1,createIndex);
                createIndex++;

                yield return null;
                iToltHight                      = hisitem.GetHight;
                if (nowIndex != 1)
                    SetHistroyScrollPos(hisitem.GetHight);

            }
            LoggerUtils.LogError($"iToltHight ={iToltHight}");

            // Scrolling and paging are re-enabled only after every record of the page is built.
            histroyScroll.enabled   = true;
            isGetDataIng            = false;
            // After the first page the view jumps to normalized position zero and the list is
            // revealed.
            if (nowIndex == 1)
            {
                histroyScroll.normalizedPosition    = Vector2.zero;
                histroyScroll.verticalScrollbar.value= 0f;
                hisCanvasGroup.alpha                = 1f;
                refreshObj.SetActive(false);
            }
        }
        /// <summary>
        /// Moves the content up by offset plus layout spacing to cancel the growth caused by
        /// inserting an item above the view.
        /// </summary>
        void SetHistroyScrollPos(float offset)
        {
            histroyScroll.content.anchoredPosition  = new Vector2(histroyScroll.content.anchoredPosition.x, histroyScroll.content.anchoredPosition.y + offset + histroyScrollSpaceing);
        }
        /// <summary>
        /// Reuses pool slot iTotel when it exists, otherwise clones the template and appends it. It
        /// fills the item as the NPC side when index is 0 or the user side otherwise, then moves it
        /// to the top of the list.
        /// </summary>
        NPCAITalkHistroyItem CreateHisItem(TalkingData date, int index,int iTotel)
        {
            NPCAITalkHistroyItem histroyITem    = null;
            if(iTotel>=nowUseItems.Count)
            {
                GameObject itemObj              = Instantiate(useItem, histroyScroll.content);
                if (itemObj != null)
                {
                    itemObj.SetActive(true);
                    histroyITem                 = itemObj.GetComponent<NPCAITalkHistroyItem>();
                    // A clone without the item behaviour is not pooled and null is returned.
                    if (histroyITem == null)
                    {
                        LoggerUtils.LogError("ShowHistroyData  hisitem==null");
                        return null;
                    }
                    nowUseItems.Add(histroyITem);
                }
            }
            else
            {
                histroyITem         = nowUseItems[iTotel];
            }
            Utils.SetActive(histroyITem, true);
            if (index == 0)
            {
                // The speaker name is the skin config name when avatar_id is non-zero and a config
                // exists, else Info.name; when avatar_id is 0, oriName is used instead.
                string npcname      = nowNPC.Info.name;
                if (date.avatar_id != 0)
                {
                    SkinConf skinconf   = Singleton<Hotfix.Standard.NPC.NPCManager>.Inst.GetSkinConf(date.avatar_id);
                    if(skinconf != null)
                        npcname         = skinconf.name;
                }
                else
                {
                    npcname             = nowNPC.Info.oriName;
                }
                histroyITem.InitData(false, npcname, date.answer, (long)date.created_time);
            }
            else
            {
                // The user side shows the record's content under a fixed label meaning "me".
                histroyITem.InitData(true, "我", date.content, (long)date.created_time);
            }
            // The name follows the pool slot, and moving it to first sibling places it at the top
            // of the vertical layout.
            histroyITem.name                    = $"item_{iTotel}";
            histroyITem.transform.SetAsFirstSibling();
            Utils.SetActive(histroyITem, false);
            Utils.SetActive(histroyITem, true);
            return histroyITem;
        }
    }

    /// <summary>
    /// One chat bubble, filled by InitData and optionally given an image by GetImageUrl.
    /// </summary>
    class NPCAITalkHistroyItem : XRBehaviour
    {
        Image       meImage;
        Image       npcImage;
        Text        name;
        Text        time;
        Text        speakTxt;
        bool        isInit      = false;
        RawImage    showDrawImage;
        GameObject  showDrawParentObj;
        Button      ImageBtn;

        public override void Awake()
        {
            base.Awake();
            InitOri();
        }
        void InitOri()
        {
            if (isInit)
                return;
            // ExtralDatas slots 0 to 5 must hold the user icon, name, time, text, drawing RawImage
            // and NPC icon; the RawImage's parent is the image panel and its Button is the click
            // target.
            meImage             = ((Component)BaseMono.ExtralDatas[0].parama).GetComponent<Image>();
            name                = ((Component)BaseMono.ExtralDatas[1].parama).GetComponent<Text>();
            time                = ((Component)BaseMono.ExtralDatas[2].parama).GetComponent<Text>();
            speakTxt            = ((Component)BaseMono.ExtralDatas[3].parama).GetComponent<Text>();
            showDrawImage       = ((Component)BaseMono.ExtralDatas[4].parama).GetComponent<RawImage>();
            showDrawParentObj   = showDrawImage.transform.parent.gameObject;
            npcImage            = ((Component)BaseMono.ExtralDatas[5].parama).GetComponent<Image>();
            ImageBtn            = showDrawImage.GetComponent<Button>();
            isInit              = true;
        }
        /// <summary>
        /// Calls InitOri itself so it works even before Awake, and calls Clear so a reused item
        /// loses the previous image and click handler.
        /// </summary>
        public void InitData(bool isme, string rolename, string speakstr, long creattime)
        {
            InitOri();
            Clear();
            meImage.enabled     = isme;
            npcImage.enabled    = !isme;
            // The name is passed through Utils.GetLongStr with a limit of 12.
            name.text           = Utils.GetLongStr(12, rolename);
            DateTime timedate   = Utils.ParseDateTime(creattime);
            time.text           = TimeStampSwitchView(timedate);
            // Empty text hides the text object, which keeps image-only records free of an empty
            // bubble.
            if (string.IsNullOrEmpty(speakstr))
            {
                Utils.SetActive(speakTxt, false);
            }
            else
            {
                Utils.SetActive(speakTxt, true);
                if(speakstr.Contains(" "))
                {
                    // Spaces are replaced with no-break spaces so that Text does not wrap lines at them.
                    speakstr        = speakstr.Replace(" ", "\u00A0");
                }
                speakTxt.text       = speakstr;
                // The fitter is switched to preferred height and laid out at once so GetHight
                // reflects the new text.
                speakTxt.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                speakTxt.GetComponent<ContentSizeFitter>().SetLayoutVertical();
            }            
        }
        /// <summary>
        /// Drops the image click handler and hides the image panel.
        /// </summary>
        public void Clear()
        {
            ImageBtn.onClick.RemoveAllListeners();
            showDrawParentObj.SetActive(false);
        }
        /// <summary>
        /// Current rect height of the item; it is only valid once layout has run, which is why
        /// CreateItem yields a frame first.
        /// </summary>
        public float GetHight
        {
            get
            {             
                float toltHight = 0f;
                toltHight       = gameObject.GetComponent<RectTransform>().rect.height;
                return toltHight;
            }
        }

        /// <summary>
        /// Earlier years show the full date. A DataDiff result of at least 86400 shows month and
        /// day. Below that, a matching day of the month gives the "today" label and anything else
        /// the "yesterday" label.
        /// </summary>
        public string TimeStampSwitchView(DateTime timeStampDt)
        {
            if (timeStampDt.Year < DateTime.Now.Year)  // 如果年份小于今年，那么日期格式为：2017/08/08
            {
                return timeStampDt.ToString("yyyy/MM/dd HH:mm");
            }else if(Utils.DataDiff(timeStampDt, DateTime.Now)>=86400)
            {
                return timeStampDt.ToString("MM/dd HH:mm");
            }
            else
            {
                if (timeStampDt.Day == DateTime.Now.Day)  // 如果是当天
                {
                    return "今天" + "  " + timeStampDt.ToString("HH:mm");  // 14:20
                }
                else
                {
                    return "昨天" + "  " + timeStampDt.ToString("HH:mm");  // 14:20
                }
            }
        }
        public IEnumerator GetImageUrl(string url,Action callback)
        {
            Utils.SetActive(speakTxt, false);
            if(!(url.StartsWith("http") || url.StartsWith("file")))
            {
                url = "file://" + url;
            }
            Texture2D texture = null;
            UnityWebRequest unity = UnityWebRequestTexture.GetTexture(url);
            {
                unity.downloadHandler = new DownloadHandlerTexture();
                yield return unity.SendWebRequest();
                texture = DownloadHandlerTexture.GetContent(unity);
            }
            // The request is disposed right after the texture is read; the texture itself stays
            // assigned to the RawImage.
            unity.Dispose();
            unity = null;

            showDrawParentObj.SetActive(true);
            showDrawImage.texture = texture;
            showDrawImage.SetNativeSize();
            ImageBtn?.onClick.RemoveAllListeners();
            ImageBtn?.onClick.AddListener(() => { callback?.Invoke(); });
            yield return null;
        }
        
    }

    #endregion

    #region NPC_推荐话题-- NPC_主推荐话题 item

    /// <summary>
    /// Topic button; InitOri expects "kind|text", ignores input with no '|', hides the image when
    /// kind is "aitalk" and limits the text to 12 via GetLongStr.
    /// </summary>
    class NPCAITalkItem : XRBehaviour
    {
        Button      chooseBtn;
        Image       drawImage;
        Text        showTxt;
        public override void Awake()
        {
            base.Awake();
            chooseBtn           = ((Component)BaseMono.ExtralDatas[0].parama).GetComponent<Button>();
            drawImage           = ((Component)BaseMono.ExtralDatas[1].parama).GetComponent<Image>();
            showTxt             = ((Component)BaseMono.ExtralDatas[2].parama).GetComponent<Text>();
        }
        public void InitOri(string txtinfo)
        {
            string[] msg                    = txtinfo.Split('|');
            if (msg.Length < 2)
                return;
            drawImage.enabled               = msg[0]=="aitalk"? false:true;
            showTxt.text                    = Utils.GetLongStr(12, msg[1]);
        }
    }

    #endregion


    #region Npc  动态文本框Arrow

    /// <summary>
    /// Plays one looping animation on the object in ExtralDatas slot 0, chosen by the enum name in
    /// OtherData, while this behaviour is enabled.
    /// </summary>
    class NPCAITalkTweenAni : XRBehaviour
    {
        enum TweenType
        {
            none,
            Rotate,
            GradualChange,
            SequenceFrame,
            ArrowTween
        }
        TweenType nowType        = TweenType.none;
        GameObject tweenObj;
        DG.Tweening.Sequence      tweenSeq;
        public override void Awake()
        {
            base.Awake();
            tweenObj    = ((Component)BaseMono.ExtralDatas[0].parama).gameObject;
            // Enum.Parse is case-sensitive here and throws if OtherData is not one of the names.
            nowType    = (TweenType)Enum.Parse(typeof(TweenType), BaseMono.OtherData);
        }
        public override void OnEnable()
        {
            base.OnEnable();
            StartTween(true);
        }
        public override void OnDisable()
        {
            base.OnDisable();
            StartTween(false);
        }
        /// <summary>
        /// Completes and kills any running sequence first, so enabling twice never stacks loops;
        /// disabling stops it the same way.
        /// </summary>
        void StartTween(bool start)
        {
            if (tweenSeq != null)
            {
                tweenSeq.Kill(true);
            }
            if (start)
            {
                tweenSeq = DG.Tweening.DOTween.Sequence();
                switch (nowType)
                {
                    case TweenType.none:
                        break;
                    case TweenType.Rotate:
                        {
                            // Adds -360 degrees on local Z every 1.2 s, looping forever.
                            tweenSeq.Append(tweenObj.transform.DORotate(new Vector3(0, 0, -360), 1.2f, DG.Tweening.RotateMode.LocalAxisAdd)).SetLoops(-1);
                        }
                        break;
                    case TweenType.GradualChange:
                        {
                            CanvasGroup cGroup = tweenObj.GetComponentInChildren<CanvasGroup>();
                            if (cGroup != null)
                            {
                                cGroup.alpha    = 1f;
                                // Fades the first CanvasGroup found in children from 1 to 0 and
                                // back over 2 s per loop; with no group, the sequence stays empty.
                                tweenSeq.Append(cGroup.DOFade(0f, 1f)).Append(cGroup.DOFade(1, 1f)).SetLoops(-1, DG.Tweening.LoopType.Restart); 
                            }
                        }
                        break;
                    case TweenType.SequenceFrame:
                        {
                            List<GameObject>  childs = new List<GameObject>();
                            // Every frame child starts hidden. The callback then shows one child
                            // at a time and hides the one before it, wrapping from the last back
                            // to the first. The 0.3 s wait is an interval inside the sequence, so
                            // every loop waits it.
                            foreach (Transform item in tweenObj.transform)
                            {
                                item.gameObject.SetActive(true);
                                childs.Add(item.gameObject);
                                item.gameObject.SetActive(false);
                            }
                            int icount      = tweenObj.transform.childCount;
                            int nowIndex    = -1;
                            // The first callback moves the index from -1 to 0, showing child 0 and
                            // hiding the last child; with 3 children the shown child cycles 0, 1,
                            // 2, 0.
                            tweenSeq.AppendInterval(0.3f).AppendCallback(() => {
                                nowIndex++;
                                if (nowIndex >= icount)
                                {
                                    nowIndex    = 0;
                                }
                                if(nowIndex == 0)
                                {
                                    childs[nowIndex]?.SetActive(true);
                                    childs[icount-1]?.SetActive(false);
                                }
                                else
                                {
                                    childs[nowIndex]?.SetActive(true);
                                    childs[nowIndex - 1]?.SetActive(false);
                                }
                            }).SetLoops(-1);
                        }
                        break;
                    case TweenType.ArrowTween:
                        {
                            ShowArrowTween();
                        }
                        break;
                }

            }
        }
        /// <summary>
        /// White at full and zero opacity, so only the alpha of the arrow images changes.
        /// </summary>
        Color alphaOne          = new Color(1f, 1f, 1f, 1f);
        Color alphaZero         = new Color(1f, 1f, 1f, 0f);
        /// <summary>
        /// Needs an Image on the object and on its first child, or it does nothing. It replaces the
        /// sequence made in StartTween with its own.
        /// </summary>
        void ShowArrowTween()
        {
            Image arrowFrom     = tweenObj.GetComponent<Image>();
            Image arrowTo       = tweenObj.transform.GetChild(0).GetComponent<Image>();
            if (arrowFrom == null || arrowTo == null)
                return;
            float time2         = 0.5f;
            float distance      = 25;

            arrowTo.color       = alphaZero;
            arrowFrom.color     = alphaOne;
            tweenSeq            = DG.Tweening.DOTween.Sequence();
            // Four 0.5 s steps make a 2 s loop. The object moves 25 right, 25 left, 25 right and
            // 25 left, so it returns home each loop. Meanwhile one arrow fades out as the other
            // fades in.
            tweenSeq = tweenSeq.Append(tweenObj.transform.DOBlendableLocalMoveBy(new Vector2(distance, 0), time2)).Join(arrowFrom.DOColor(alphaZero, time2))
                .Append(tweenObj.transform.DOBlendableLocalMoveBy(new Vector2(-distance, 0), time2)).Join(arrowTo.DOColor(alphaOne, time2))
                .Append(tweenObj.transform.DOBlendableLocalMoveBy(new Vector2(distance, 0), time2)).Join(arrowTo.DOColor(alphaZero, time2))
                .Append(tweenObj.transform.DOBlendableLocalMoveBy(new Vector2(-distance, 0), time2)).Join(arrowFrom.DOColor(alphaOne, time2)).SetLoops(-1);
        }
    }

    #endregion
}
