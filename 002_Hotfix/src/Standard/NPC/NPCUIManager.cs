/*
 * Drives the dialogue UI that hangs over NPCs: name tags, speech bubbles, long-text and
 * conversation windows, and the NPC info panel. The first dialogue request loads a root object
 * asynchronously, and InitNPCUIManger then loads one template prefab for each dialog type. Show
 * and hide requests run as coroutines that wait until every started template load has finished.
 * Shown items are taken from per-type stacks or cloned from the templates, tracked per NPC id, and
 * pushed back onto the stacks when closed. Off VR, long text and conversations open instead as
 * single 2D windows, and a conversation tweens the third-person camera toward the NPC and back.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Baidu.APPFramework.InputSDK;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Hotfix.Standard.NPC.Data;
using Hotfix.Standard.UI;
using Hotfix.Standard.UI.NPC;
using com.ootii.Messages;
using DG.Tweening;
using InputSDK;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.RestApi;
using Baidu.Meta.MCK.RestApi.AIChat;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{

    /// <summary>
    /// Reached through Singleton&lt;NPCUIManager&gt;.Inst, so the pools, the per-NPC lists and the
    /// camera tween below are shared by every NPC. A request for one NPC can therefore recycle or
    /// reinitialise UI that another NPC is showing.
    /// </summary>
    public class NPCUIManager:Singleton<NPCUIManager>
    {
        /// <summary>
        /// Root object handed to InitNPCUIManger; the Canvas found among its children becomes
        /// parentGameobj, which parents every template and clone.
        /// </summary>
        public GameObject nPCUIObject;
        GameObject parentGameobj;
        /// <summary>
        /// uI反差出来的小部件（个性、气泡语）的对象池
        /// </summary>
        Dictionary<EnDialogType, Stack> objectPoolDic = new Dictionary<EnDialogType, Stack>();

        /// <summary>
        /// uI反差出来的小部件（个性、气泡语）的字典
        /// </summary>
        Dictionary<EnDialogType, NPCUIItemBase> instantiateItemDic = new Dictionary<EnDialogType, NPCUIItemBase>();

        /// <summary>
        /// 现在NPC身上的对话的字典
        /// </summary>
        Dictionary<string, List<NPCUIItemBase>> nowUseNpcDialogObjDic = new Dictionary<string, List<NPCUIItemBase>>();

        /// <summary>
        /// 横幅2D窗口的字典
        /// </summary>
        ConcurrentDictionary<string, NPCUIItemBase> uiWindowLoadDic = new ConcurrentDictionary<string, NPCUIItemBase>();

        /// <summary>
        /// 2D-only panel, opened lazily by NPCEnterDialogPanel. It is forgotten, not destroyed, by
        /// Clear and by CloseNPCDialogPanel.
        /// </summary>
        private NPCDialogPanel mNPCDialogPanel;

        /// <summary>
        /// Set only in a template load callback, once the finished-load count equals the
        /// started-load count. Both dialogue coroutines poll this flag every frame before they
        /// touch any UI.
        /// </summary>
        public bool IsLoadPrefabEnd { get; private set; } = false;

        /// <summary>
        /// Worked example: if three dialog types have prefab names, the start counter reaches 3
        /// inside the loop, and the third completed callback makes the end counter 3 and sets
        /// IsLoadPrefabEnd. A callback that gets a null result returns before counting.
        /// </summary>
        int nowStartLoadPrefabIndex = 0;
        int nowLoadPrefabEndIndex = 0;

        //是否开始初始化加载了
        bool isInit=false;
        /// <summary>
        /// Together with isInit, this lets NPCDialogueGestruction request the root object at most
        /// once. isStartLoad covers the time while that load is pending, and isInit covers the time
        /// after initialisation.
        /// </summary>
        bool isStartLoad=false;

        /// <summary>
        /// Written only off VR, by NPCDialogueGestruction. While it equals Conversations,
        /// IsCanCreateNewDialog reports false. NPCDialogueDeneration sets it back to None when that
        /// same type is torn down.
        /// </summary>
        EnDialogType lastDialogType = EnDialogType.None;

        /// <summary>
        /// Third-person camera angles, captured at init and again each time a conversation starts.
        /// </summary>
        float original_player_rotationX;
        float original_player_rotationY;

        /// <summary>
        /// Drops the dictionary references when the instance is finalised.
        /// </summary>
        ~NPCUIManager()
        {
            objectPoolDic = null;
            instantiateItemDic = null;

            nowUseNpcDialogObjDic = null;
        }
        /// <summary>
        /// Returns the manager to its uninitialised state; NPCDialogueGestruction calls it right
        /// before InitNPCUIManger. The dictionaries only forget pooled and live items, and their
        /// GameObjects are not destroyed here. IsLoadPrefabEnd and aiTalks are left as they are;
        /// InitNPCUIManger resets IsLoadPrefabEnd itself.
        /// </summary>
        public void Clear()
        {
            nowUseNpcDialogObjDic.Clear();

            objectPoolDic.Clear();
            instantiateItemDic.Clear();
            uiWindowLoadDic.Clear();

            nowStartLoadPrefabIndex = 0;
            nowLoadPrefabEndIndex = 0;

            tipQuestionTexts.Clear();
            mNPCDialogPanel = null;

            isInit = false;
            isStartLoad = false;
            
            // Removes the four listeners that InitNPCUIManger registers at its end, so that a
            // later init adds them only once.
            MessageDispatcher.RemoveListener("PersonalSpaceLightOff", true);
            MessageDispatcher.RemoveListener("PersonalSpaceLightOn", true);
            MessageDispatcher.RemoveListener("InEditorMode", true);
            MessageDispatcher.RemoveListener("ExitEditorMode", true);
        }

        //初始化UI管理类（加载必备的NPC系统用到的Prefab活体）
        public void InitNPCUIManger(GameObject uiobj)
        {
            // Set first so that template callbacks started by this run are accepted. A later Clear
            // sets it back to false, and any callback still in flight from this run then drops its
            // result.
            isInit = true;
            IsLoadPrefabEnd = false;
            nowStartLoadPrefabIndex = 0;
            nowLoadPrefabEndIndex = 0;

            nPCUIObject = uiobj;
            nPCUIObject.transform.localRotation = Quaternion.identity;
            // When the root has no Canvas, the method returns before any template load starts.
            // IsLoadPrefabEnd then stays false, and queued show and hide coroutines keep waiting.
            Canvas canvas=nPCUIObject.GetComponentInChildren<Canvas>();
            if (canvas == null)
            {
                LoggerUtils.LogError("NPCRoot NPCUIObject GetCanvas=null");
                return;
            }

            // Player points to the HMD transform on VR and to the third-person camera elsewhere.
            // Off VR, the starting camera angles are saved as well.
            if(DllMain.curPlatform==(int)PlatformType.VR)
            {
                Player = Baidu.VR.Singleton<Baidu.VR.Player>.Instance.hmdTransform;
            }
            else
            {
                //非vr使用的特殊处理
                Player = PlayerThirdCamera.GetThirdCamera().transform;
                original_player_rotationX = PlayerThirdCamera.rotationX;
                original_player_rotationY = PlayerThirdCamera.rotationY;
            }

            // Also gets AddEventSystemGUI. Every template and every clone made later by GetUseObj
            // is parented under this canvas object.
            parentGameobj =canvas.gameObject;
            parentGameobj.AddComponent<AddEventSystemGUI>();
            NPCUIItemBase tempNpcUIItemBase = null;

            //保存了右多少种type，就预先初始化这么多个类
            for (int i = 0; i < Enum.GetValues(typeof(EnDialogType)).Length; i++)
            {
                // Walks every EnDialogType value in declaration order and calls Enum.GetValues
                // again on each pass.
                EnDialogType enDialogType = (EnDialogType)Enum.GetValues(typeof(EnDialogType)).GetValue(i);
                    // Off VR, LongText and Conversations get no template. Each instead gets a
                    // "2D_"-prefixed key with a null value in uiWindowLoadDic, and ShowNPCInfo is
                    // skipped entirely.
                    if (DllMain.curPlatform != (int)PlatformType.VR)
                    {
                        if (enDialogType == EnDialogType.LongText || enDialogType == EnDialogType.Conversations)
                        {
                            // A null value under an existing key means "window not opened yet".
                            // _ShowDialog sees the key and opens the window through
                            // Utils.OpenWindow instead of using the pool.
                            uiWindowLoadDic[GetUse2DWindow(enDialogType)] = null;
                            continue;
                        }
                        else if (enDialogType == EnDialogType.ShowNPCInfo)
                        {
                            continue;
                        }
                    }
                    string prefabName = GetDialogTypePrefabName(enDialogType);
                    // GetDialogTypePrefabName returns null for None and for any type without a
                    // case, such as Max. Those types are skipped and are not counted as pending
                    // loads.
                    if (string.IsNullOrEmpty(prefabName))
                    {
                        continue;
                    }
                    // Every load is counted here before any completion can compare counters, so
                    // IsLoadPrefabEnd cannot turn true while loads are still being started.
                    nowStartLoadPrefabIndex++;
                    InternalAddressable.InstantiateAsync(prefabName).Completed += (obj) =>
                    {
                        if(obj.Result==null)
                        {
                            return;
                        }
                        // After a Clear, isInit is false, so a template that arrives from an
                        // earlier init is ignored; its instantiated object is left in the scene.
                        if(!isInit)
                        {
                            return;
                        }
                        // Each template is stored as the clone source for its type and is also
                        // pushed into the pool at once, hidden and reset. The first request of a
                        // type therefore gets the template object itself. Later requests clone it.
                        tempNpcUIItemBase = obj.Result.GetComponent<NPCUIItemBase>();
                        tempNpcUIItemBase.NowItemDialogType = enDialogType;
                        tempNpcUIItemBase.transform.SetParent(parentGameobj.transform);
                        instantiateItemDic[enDialogType] = tempNpcUIItemBase;
                        RecycleObj(tempNpcUIItemBase);
                        nowLoadPrefabEndIndex++;
                        if (nowLoadPrefabEndIndex == nowStartLoadPrefabIndex)
                        {
                            IsLoadPrefabEnd = true;
                            LoggerUtils.Log(string.Format("NPCUIManger loadprefabSuccess IsLoadPrefabEnd={0}", IsLoadPrefabEnd));
                        }
                    };
            }
            // Turning the personal-space light off, or entering editor mode, raises
            // IsNeedCloseDialogPanel. Turning the light on, or leaving editor mode, clears the
            // flag and reactivates the 2D panel if there is one.
            MessageDispatcher.AddListener("PersonalSpaceLightOff", CloseDialogPanel);
            MessageDispatcher.AddListener("PersonalSpaceLightOn", OpenDialogPanel);
            MessageDispatcher.AddListener("InEditorMode", CloseDialogPanel);
            MessageDispatcher.AddListener("ExitEditorMode", OpenDialogPanel);
        }
        void CloseDialogPanel(IMessage rMessage)
        {
            // Only raises the flag; the panel itself is not hidden here.
            IsNeedCloseDialogPanel = true;
        }
        void OpenDialogPanel(IMessage rMessage)
        {
            IsNeedCloseDialogPanel = false;
            if(mNPCDialogPanel!=null)mNPCDialogPanel.gameObject.SetActive(true);
        }
        #region NPC气泡相关
        /// <summary>
        /// False only while lastDialogType is Conversations, which is recorded off VR alone; on VR
        /// it stays true unless the type was set earlier.
        /// </summary>
        public bool IsCanCreateNewDialog
        {
            get
            {
                return lastDialogType != EnDialogType.Conversations;
            }
        }

        /// <summary>
        /// True when the NPC's live list holds an item of the given type whose nowNPC has the same
        /// Id. A null NPC, a missing entry or an empty list all give false.
        /// </summary>
        public bool IsAlreadyInUseDic(NPCObject npc, EnDialogType type)
        {
            bool isExist = false;
            if (npc == null) return isExist;

            if (nowUseNpcDialogObjDic.TryGetValue(npc.Id, out List<NPCUIItemBase> list))
            {
                if (list != null && list.Count > 0)
                {
                    foreach (NPCUIItemBase item in list)
                    {
                        if (item.nowNPC != null && item.nowNPC.Id == npc.Id && item.NowItemDialogType == type)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
            }
            return isExist;
        }

        /// <summary>
        /// Shows or hides the NPC's name tag without its tween. The item stays in the NPC's live
        /// list and is not recycled.
        /// </summary>
        public void CloseCharAtt(NPCObject npc, bool bshow)
        {
            if (npc == null) return;
            NPCUIItemBase tempBaseItem = null;
            if (nowUseNpcDialogObjDic.TryGetValue(npc.Id, out List<NPCUIItemBase> list))
            {
                tempBaseItem = list.Find(x => x.NowItemDialogType == EnDialogType.CharacterAttributes);

                if (tempBaseItem != null)
                {
                    tempBaseItem.IsIgnoreTween = true;
                    tempBaseItem.ShowOrHideGameobject(bshow);
                }
            }
        }

        /// <summary>
        /// Keyed by NetID, while the dialogue lists use Id. Entries are added by EnterAITalk and
        /// removed by ClearAITalk or, off VR, by NPCDialogueDenerationAll.
        /// </summary>
        private Dictionary<ulong, NPCAITalkWindow> aiTalks = new Dictionary<ulong, NPCAITalkWindow>();
        public void ClearAITalk(NPCObject npc) {
            if(npc != null)
            {
                aiTalks.Remove(npc.NetID);
            }
        }
        public bool IsEnertAITalk { get; private set; } = false;
        List<string> tipQuestionTexts = new List<string>();
        /// <summary>
        /// Raises IsEnertAITalk, hides the name tag, and opens the AI talk window with the tip
        /// questions that Conditiondialog collected. The window's close callback shows the tag
        /// again, clears the flag and the tips, and tweens the camera back. Because of that
        /// callback, NPCDialogueDenerationWaitLoadEnd skips its own camera reset while the flag is
        /// set.
        /// </summary>
        public void EnterAITalk(NPCObject npc)
        {
            if (npc == null) return;
            IsEnertAITalk = true;
            CloseCharAtt(npc, false);

            Utils.OpenWindow("UI/NPC_AITalk.prefab", ui =>
            {
                var window = ui.GetComponent<NPCAITalkWindow>();
                if(window != null)
                {
                    aiTalks[npc.NetID] = window;
                    window.InitData(npc, tipQuestionTexts, () =>
                    {
                        CloseCharAtt(npc, true);
                        IsEnertAITalk = false;
                        tipQuestionTexts.Clear();
                        ChangeNPCRotationAndCamera(npc, false);
                    });
                }
            }, false);
        }

        /// <summary>
        /// Key into uiWindowLoadDic: Conversations gives "2D_Conversations" off VR and
        /// "Conversations" on VR. On VR no keys are ever added, so lookups miss and the world-space
        /// path runs instead.
        /// </summary>
        private string GetUse2DWindow(EnDialogType type)
        {
            string platform = DllMain.curPlatform != (int)PlatformType.VR ? "2D_" : "";
            return $"{platform}{type.ToString()}";
        }

        /// <summary>
        /// Hides or shows every other UI layer except the conversation prefab's window; it is
        /// called with true when a conversation starts and false when it ends.
        /// </summary>
        public void HideOrShowAllUI(bool bhide)
        {
            Utils.HideOrShowOtherLayerExceptThisUI(bhide, GetDialogTypePrefabName(EnDialogType.Conversations));
        }


        Baidu.Meta.MCK.MetaCore.PlayerJoystickController joy;

        /// <summary>
        /// Looked up once on the input Player singleton and cached; it stays null, and the lookup
        /// repeats, while the component is missing.
        /// </summary>
        Baidu.Meta.MCK.MetaCore.PlayerJoystickController Joy
        {
            get
            {
                if (joy == null) joy = Baidu.VR.Singleton<Baidu.APPFramework.InputSDK.Player>.Instance.GetComponent<Baidu.Meta.MCK.MetaCore.PlayerJoystickController>();
                return joy;
            }
        }
        /// <summary>
        /// Write-only. It turns the player body through the joystick controller and does nothing
        /// when there is no controller.
        /// </summary>
        Vector3 PlayerForward
        {
            set
            {
                var joy = Joy;
                if (joy != null) joy.SetPlayerForward(value);
            }
        }
        Transform Player { get; set; }

        Baidu.Meta.MCK.MetaCore.PlayerThirdCamera playerThirdCamera;

        /// <summary>
        /// Lazily cached from the VR Player singleton's GameObject.
        /// </summary>
        public Baidu.Meta.MCK.MetaCore.PlayerThirdCamera PlayerThirdCamera
        {
            get
            {
                if (playerThirdCamera == null)
                {
                    playerThirdCamera = Baidu.VR.Singleton<Baidu.VR.Player>.Instance.gameObject.GetComponent<Baidu.Meta.MCK.MetaCore.PlayerThirdCamera>();
                }
                return playerThirdCamera;
            }
        }

        /// <summary>
        /// Blocks new dialogues while the camera tween runs. Both tween completions set cameraTween
        /// back to null, so this also returns true once the tween has finished.
        /// </summary>
        public bool CanInteractDialogue
        {
            get
            {
                if (cameraTween != null) return !cameraTween.IsActive() || cameraTween.IsComplete();
                else return true;
            }
        }
        Tween cameraTween;
        /// <summary>
        /// Passing true enters conversation framing and false leaves it. The NPC's rotation is
        /// always changed, even on VR; everything after the VR check is camera work for the other
        /// platforms. Any running camera tween is killed first, so quick enter and leave calls do
        /// not overlap.
        /// </summary>
        public void ChangeNPCRotationAndCamera(NPCObject npc, bool changeRoAndCamera)
        {
            if (npc == null) return;
            npc.NPCChangeEulerAngles(changeRoAndCamera);

            if (DllMain.curPlatform == (int)PlatformType.VR) return;
            if (cameraTween != null)
            {
                cameraTween.Kill();
                cameraTween = null;
            }
            HideOrShowAllUI(changeRoAndCamera);
            Camera camera = PlayerThirdCamera.GetThirdCamera();
            if (changeRoAndCamera)
            {

                // The player faces the NPC on the horizontal plane. Example: NPC at (3,5,4) and
                // player at (0,0,0) give (3,0,4), which normalises to (0.6,0,0.8).
                Vector3 dir = npc.transform.position - Baidu.VR.Singleton<Baidu.APPFramework.InputSDK.Player>.Instance.transform.position;
                dir.y = 0;
                dir.Normalize();
                PlayerForward = dir;
                // Rotation lerp is switched off and the current angles are saved before the
                // camera-switch message is sent.
                PlayerThirdCamera.RotLerp = false;
                original_player_rotationX = PlayerThirdCamera.rotationX;
                original_player_rotationY = PlayerThirdCamera.rotationY;
                MessageDispatcher.SendMessageData("SwitchChatChangeCamera");

                // Zooms the field of view from 60 to 40 over one second. Each update aims the
                // camera at the midpoint between the player's head and the NPC's head. Example:
                // heads at (0,1.6,0) and (0,1.6,4) give dis 4 and a look point of (0,1.6,2).
                cameraTween = DOTween.To(x => camera.fieldOfView = x, 60f, 40f, 1).OnUpdate(() =>
                {
                    Vector3 headPos = Baidu.VR.Singleton<Baidu.VR.Player>.Instance.trackingInterliningTransform.position;
                    Vector3 npcHeadPos = npc.Head_position.position;
                    Vector3 headDir = (npcHeadPos - headPos).normalized;
                    var dis = Vector3.Distance(headPos, npcHeadPos);
                    var lookDir = headDir * (dis * 0.5f) + headPos;
                    camera.transform.LookAt(lookDir);
                }).OnComplete(() =>
                {
                    // Clearing the field is what makes CanInteractDialogue true again.
                    cameraTween = null;
                });

            }
            else
            {
                //缓存下没关窗口时和相机的角度
                float sqcameraNowRotX = PlayerThirdCamera.rotationX;
                float sqcameraNowRotY = PlayerThirdCamera.rotationY;

                // Returns to the third-person camera, zooms the field of view from 40 back to 60,
                // and only then restores RotLerp to the internal-space setting.
                MessageDispatcher.SendMessageData("SwitchThirdPersonCamera");

                cameraTween = DOTween.Sequence().Append(DOTween.To(x => camera.fieldOfView = x, 40f, 60f, 1)).AppendCallback(() =>
                {
                    PlayerThirdCamera.RotLerp = DllMain.IsInternalSpace;
                    cameraTween = null;
                });
            }
        }
        /// <summary>
        /// Raised and cleared by the message listeners registered in InitNPCUIManger.
        /// </summary>
        public bool IsNeedCloseDialogPanel { get; set; } = false;
        /// <summary>
        /// 是否进入选择装扮界面
        /// </summary>
        public bool IsInEnterChooseWindow { get; set; } = false;

        /// <summary>
        /// Returns false only when ai_model_id equals the fixed literal below; a null or empty id
        /// passes. The NPC must not be null, because Info is read straight away.
        /// </summary>
        static bool CanOpenVRDialogue(NPCObject npc)
        {
            if(!String.IsNullOrEmpty(npc.Info.ai_model_id) && npc.Info.ai_model_id == "123")
                return false;
            return true;
        }
        
        /// <summary>
        /// NPCUI的构造
        /// </summary>
        /// <param name="npc">NPC的角色脚本文件</param>
        /// <param name="data">数据</param>
        /// <param name="type">解释显示的数据</param>
        public void NPCDialogueGestruction(NPCObject npc, string data, EnDialogType type, Action callback = null)
        {
            // On VR, NPCs rejected by CanOpenVRDialogue get no dialogue at all, and lastDialogType
            // is not touched.
            if(DllMain.IsVR && !CanOpenVRDialogue(npc)) return;
            #region 原有加载预制体流程
            // The root load is requested once. isStartLoad stays true while it is pending, and the
            // completion clears it through Clear just before InitNPCUIManger sets isInit. If the
            // root fails to load, isStartLoad stays true and the load is never retried.
            if (!isInit && !isStartLoad)
            {
                isStartLoad = true;
                var op = InternalAddressable.InstantiateAsync("Map3DNPCDialogRoot");
                op.Completed += (obj) =>
                {
                    if (obj.Result != null)
                    {
                        //先清楚数据再初始化UI(注意先清除数据再执行初始化操作，因为初始化的几个背景板是异步执行的)

                        Singleton<NPCUIManager>.Inst.Clear();

                        Singleton<NPCUIManager>.Inst.InitNPCUIManger(obj.Result);
                    }
                    else
                    {
                        LoggerUtils.Log("Map3DNPCDialogRoot Load Fail");
                    }
                };
            }
            #endregion
            // Recorded before the coroutine runs, even if the request is later dropped by
            // CanInteractDialogue or _ShowDialog.
            if(DllMain.curPlatform!=(int)PlatformType.VR)
            {
                //如果是2D的话，记录最后一个类型
                lastDialogType = type;
            }
            // The work runs in a coroutine on the CoroutineZion singleton, so this call returns
            // before any UI exists.
            Baidu.VR.Singleton<CoroutineZion>.Instance.StartCoroutine(NPCDialogueGestructionWaitLoadEnd(npc, data, type, callback));
        }
        /// <summary>
        /// Waits one frame, then until every template is loaded, then dispatches on type. The
        /// callback runs after the switch whether or not anything was shown, but not when npc is
        /// null.
        /// </summary>
        public IEnumerator NPCDialogueGestructionWaitLoadEnd(NPCObject npc, string data, EnDialogType type, Action callback)
        {
            //等待nPCUIObject初始化成功，即等nPCUIObject不为null
            if (npc == null) yield break;
            yield return null;
            while (!IsLoadPrefabEnd) yield return null;
            switch (type)
            {
                // npc属性
                case EnDialogType.CharacterAttributes:
                    // The name tag appears only when show_name holds the string "true" and the
                    // NPC's BaseMono is set.
                    if(npc.Info.show_name== "true")
                    {
                        if (npc.BaseMono) ShowDialog(npc, EnDialogType.CharacterAttributes, null);
                    }
                    break;
                // npc气泡语
                case EnDialogType.AirBubbles:
                case EnDialogType.LongText:
                    // Here data is a dialogue id. The NPC plays the dialogue's animation clip only
                    // when _ShowDialog actually showed it.
                    DialogueInfo dialog = Singleton<NPCManager>.Inst.GetDialogueByID(data);
                    if (dialog != null)
                    {
                        if (_ShowDialog(npc, type, dialog))
                        {
                            //npc播放动画
                            npc.PlayAnimation(dialog.anim_clip);
                        }
                    }
                    break;
                // npc对话窗口
                case EnDialogType.Conversations:
                    // While the camera tween is still running, the conversation is dropped without
                    // a message, though the callback still fires.
                    if (CanInteractDialogue)
                    {
                        DeleteOtherConverByOtherNPC(npc);
                        // Here data is a JSON string, which Conditiondialog turns into
                        // ConversationsData.
                        ShowDialog(npc, EnDialogType.Conversations, Conditiondialog(data));
                    }
                    break;
                //展示NPC介绍
                case EnDialogType.ShowNPCInfo:
                    // The raw data string is passed to the info panel unchanged.
                    ShowDialog(npc, EnDialogType.ShowNPCInfo, data);
                    break;
                case EnDialogType.None:
                case EnDialogType.Max:
                default:
                    break;
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Only on VR: closes Conversations items that belong to any other NPC. The teardown goes
        /// through NPCDialogueDeneration, whose coroutine closes those items at least one frame
        /// after the new conversation has been shown.
        /// </summary>
        void DeleteOtherConverByOtherNPC(NPCObject npc)
        {
            if (DllMain.curPlatform != (int)PlatformType.VR) return;
            List<NPCUIItemBase> deleteObjList = new List<NPCUIItemBase>();
            foreach (var item in nowUseNpcDialogObjDic)
            {
                if (item.Key == npc.Id) continue;
                foreach (var item1 in item.Value)
                {
                    if (item1.NowItemDialogType == EnDialogType.Conversations)
                    {
                        deleteObjList.Add(item1);
                    }
                }
            }
            for (int i = 0; i < deleteObjList.Count; i++)
            {
                NPCDialogueDeneration(deleteObjList[i].nowNPC, EnDialogType.Conversations);
            }
            deleteObjList.Clear();

        }

        /// <summary>
        /// 组装对话的数据
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        ConversationsData Conditiondialog(string result)
        {
            // Expects JSON shaped like
            // {"dialog":{"text_list":[ids],"next_id":id},"option":[{"id":..,"text_id":..}]}. It
            // empties tipQuestionTexts and refills it: text_list entries whose diaEvent starts
            // with DIALOG_EVENT_START_KEY add only their text, and every other resolved entry goes
            // to dialogs. Ids with no matching dialogue are skipped.
            LoggerUtils.Log("Conditiondialog  result=" + result);
            tipQuestionTexts.Clear();
            bool isLock = false;
            JsonData json = JsonMapper.ToObject(result);
            ConversationsData conversationsData = new ConversationsData();
            if (json.TryGetValue("dialog", out JsonData dialog))
            {
                if (dialog.TryGetValue("text_list", out JsonData textList))
                {
                    if (textList.IsArray)
                    {
                        conversationsData.dialogs = new List<DialogueInfo>();
                        for (int i = 0; i < textList.Count; i++)
                        {
                            string txtId = textList[i].ToString();
                            DialogueInfo info = Singleton<NPCManager>.Inst.GetDialogueByID(txtId);
                            if (info == null)
                                continue;
                            if(info.diaEvent != null && info.diaEvent.StartsWith(DIALOG_EVENT_START_KEY))
                            {
                                tipQuestionTexts.Add(info.text ?? "");
                            }else conversationsData.dialogs.Add(info);
                        }
                    }
                }
                // A missing or empty next_id, or a missing "dialog" object, makes nextID "0".
                string next_id = dialog.GetValue("next_id", "");
                conversationsData.nextID = string.IsNullOrEmpty(next_id) ? "0" : next_id;
            }
            else
            {
                conversationsData.nextID = "0";
            }

            // The dialog variable is reused to hold the option array.
            if (json.TryGetValue("option", out dialog))
            {
                // 获取对话内容
                if (dialog.IsArray && dialog.Count > 0)
                {
                    conversationsData.options = new List<(string, DialogueInfo)>();
                    for (int i = 0; i < dialog.Count; i++)
                    {
                        // Each option needs both "text_id" and "id" fields. A text_id with no
                        // matching dialogue is only logged.
                        DialogueInfo info = Singleton<NPCManager>.Inst.GetDialogueByID(dialog[i]["text_id"].ToString());
                        if (info == null)
                        {
                            UnityEngine.Debug.LogError("txtId:"+dialog[i]["text_id"].ToString());
                        }
                        else if (!isLock && info.diaEvent!=null && info.diaEvent.StartsWith(DIALOG_EVENT_START_KEY))
                        {
                            // Only the first option with an event key stays selectable. Example:
                            // options ai1, plain, ai2 give options [ai1, plain] and tips ["<ai2
                            // event>|<ai2 text>"]. Tips from options store "event|text", while
                            // tips from text_list store the text alone.
                            conversationsData.options.Add((dialog[i]["id"].ToString(), info));
                            isLock = true;
                        }
                        else if (info.diaEvent !=null && info.diaEvent.StartsWith(DIALOG_EVENT_START_KEY)){
                            tipQuestionTexts.Add(info.diaEvent + "|" + info.text);
                        }else
                        {
                            conversationsData.options.Add((dialog[i]["id"].ToString(), info));
                        }
                    }
                }
            }
            // options stays null when "option" is missing, is not an array, or is empty. dialogs
            // stays null when text_list is missing or is not an array.
            return conversationsData;
        }

        /// <summary>
        /// 拆卸UI构造
        /// </summary>
        /// <param name="npc">NPC的角色脚本文件</param>
        public void NPCDialogueDeneration(NPCObject npc, EnDialogType type)
        {
            if (npc == null) return;

            //2D下如果当前类型的以销毁，则来mlastDialogType = null标明当前没有窗口，那么在销毁对话窗口的时候可以继续开启记录界面
            if (lastDialogType == type)
            {
                lastDialogType = EnDialogType.None;
            }

            // lastDialogType is reset at once, but the teardown runs later in the coroutine, so
            // IsCanCreateNewDialog turns true before the window is actually closed.
            Baidu.VR.Singleton<CoroutineZion>.Instance.StartCoroutine(NPCDialogueDenerationWaitLoadEnd(npc, type));
        }
        /// <summary>
        /// Unlike the show coroutine, this one waits for the templates first and then one extra
        /// frame. It closes the dialog and, for conversations, resets the camera unless an AI talk
        /// is active.
        /// </summary>
        private IEnumerator NPCDialogueDenerationWaitLoadEnd(NPCObject npc, EnDialogType type)
        {
            //等待nPCUIObject初始化成功，即等nPCUIObject不为null
            if (npc == null)
            {
                yield break;
            }
            while (!IsLoadPrefabEnd)
            {
                yield return null;
            }
            yield return null;
            string npcID = npc.Id;
            //隐藏UI
            CloseDialog(npcID, type);
            if (type == EnDialogType.Conversations)
            {
                // During an AI talk the talk window's close callback handles the camera reset, so
                // doing it here as well would cut the talk's framing short.
                if (!IsEnertAITalk)
                {
                    ChangeNPCRotationAndCamera(npc, false);
                }
            }
        }

        /// <summary>
        /// 对外接口，展示对话内容（由于数据未定，参数先用object类型。可以直接查看DialogInfo类）
        /// </summary>
        /// <param name="npc"></param>
        /// <param name="type"></param>
        public void ShowDialog(NPCObject npc, EnDialogType type, object obj)
        {
            // Discards the success flag that _ShowDialog returns.
            _ShowDialog(npc, type, obj);
        }

        /// <summary>
        /// 展示对话框（带返回）
        /// </summary>
        /// <param name="npc"></param>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool _ShowDialog(NPCObject npc, EnDialogType type, object obj)
        {
            // Returns false while the camera tween runs or while the NPC is changing skin. The NPC
            // must not be null, because NetID and Id are read without a check.
            if (!CanInteractDialogue) return false;
            // This Npc is playing changeSkin animation
            if(Singleton<NPCManager>.Inst.IsLocalChangeSkin(npc.NetID)) {
                return false;
            }


            string npcID = npc.Id;
            NPCUIItemBase tempBaseItem=null;

            // 2D window path. A null entry opens the window asynchronously and calls InitData once
            // it exists, while an existing window is reinitialised with the new NPC and data.
            // Either way the method returns true before the window exists, and the per-NPC lists
            // are not touched.
            if(uiWindowLoadDic.TryGetValue(GetUse2DWindow(type),out NPCUIItemBase npcUIItemLongText)){
                if(npcUIItemLongText == null) {
                    string prefabName = GetDialogTypePrefabName(type);
                    if (!string.IsNullOrEmpty(prefabName))
                    {
                        Utils.OpenWindow(prefabName, o =>
                        {
                            uiWindowLoadDic[GetUse2DWindow(type)] = o.gameObject.GetComponent<NPCUIItemBase>();
                            uiWindowLoadDic[GetUse2DWindow(type)].InitData(npc, obj);
                        }, false);
                    }
                }else{
                    npcUIItemLongText.InitData(npc, obj);
                }
                return true;
            }

            // Reuses the NPC's live item of the same type, otherwise takes a new one from the
            // pool. The scan runs backwards so that removing destroyed entries, which compare
            // equal to null under Unity's overloaded ==, skips no element.
            if(nowUseNpcDialogObjDic.TryGetValue(npcID, out List<NPCUIItemBase> list))
            {
                bool isExist = false;
                for(int i = list.Count - 1; i >= 0; --i)
                {
                    if (list[i] == null) {
                        list.RemoveAt(i);
                        continue;
                    }
                    if (list[i].NowItemDialogType == type)
                    {
                        tempBaseItem = list[i];
                        isExist = true;
                        break;
                    }
                }
                if(!isExist)
                {
                    //new NPCUIItemBase（已经有相应的背景活体了）
                    tempBaseItem = GetUseObj(type);
                    list.Add(tempBaseItem);
                }
            }
            else
            {
                //new NPCUIItemBase（已经有相应的背景活体了）
                tempBaseItem = GetUseObj(type);
                List<NPCUIItemBase> tempNowUseObjList = new List<NPCUIItemBase>();
                nowUseNpcDialogObjDic[npcID] = tempNowUseObjList;
                tempNowUseObjList.Add(tempBaseItem);
            }
            // GetUseObj returns null when the type has no template, for example when its load
            // failed or was skipped at init.
            if (tempBaseItem == null)
            {
                LoggerUtils.LogError(string.Format("NPCRoot tempBaseItem==null npc={0} type={1}",npc.Id,type));
                return false;
            }
            // The item is shown, then positioned, then filled with data, in that order.
            tempBaseItem.ShowOrHideGameobject(true);
            SetObjInfo(npc,type,tempBaseItem);
            tempBaseItem.InitData(npc, obj);
            return true;
        }
        
        /// <summary>
        /// Puts the item at the NPC's head anchor, or at its root when there is no anchor, and then
        /// adds a height offset in the parent's local space. Example: a local position of (0,2,0)
        /// plus an offset of (0,0.3,0) gives (0,2.3,0).
        /// </summary>
        void SetObjInfo(NPCObject npc, EnDialogType type, NPCUIItemBase tempBaseItem)
        {
            if (npc == null || tempBaseItem == null) return;
            // The world position is set first and the local position is read back afterwards, so
            // that the offset is applied in canvas space.
            tempBaseItem.transform.position = npc.Head_position == null ? npc.transform.position : npc.Head_position.position;
            tempBaseItem.transform.localScale = Vector3.one;
            Vector3 tempPos = tempBaseItem.transform.localPosition;
            Vector3 tempHeightV3= tempBaseItem.BubbleHightOffset;

            // A bubble uses NoNameBubbleHightOffset when the NPC has no name tag in its live list,
            // and BubbleHightOffset otherwise.
            if (type == EnDialogType.AirBubbles)
            {
                bool isHaveItem = false;
                if (nowUseNpcDialogObjDic.TryGetValue(npc.Id, out List<NPCUIItemBase> list))
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].NowItemDialogType == EnDialogType.CharacterAttributes)
                        {
                            isHaveItem = true;
                            break;
                        }
                    }
                }
                if(!isHaveItem)
                {
                    tempHeightV3 = tempBaseItem.NoNameBubbleHightOffset;
                }
            }
            tempPos+= tempHeightV3;
            tempBaseItem.transform.localPosition = tempPos;
        }

        /// <summary>
        /// 对外接口，关闭对话内容
        /// </summary>
        /// <param name="npcID"></param>
        /// <param name="type"></param>
        public void CloseDialog(string npcID, EnDialogType type)
        {
            // For a 2D window type, this only resets the stored entry to null, so the next show
            // opens a new window.
            if (uiWindowLoadDic.TryGetValue(GetUse2DWindow(type), out NPCUIItemBase baseItem))
            {
                uiWindowLoadDic[GetUse2DWindow(type)] = null;
            }

            if (nowUseNpcDialogObjDic.TryGetValue(npcID,out List<NPCUIItemBase> npcUseObj))
            {
                NPCUIItemBase tempBaseItem = null;
                int tempIndex = 0;
                // Recycles only the first item of the type, removes it from the list, and drops
                // the NPC's key once the list is empty. A missing key or a missing item is only
                // logged.
                for (int i=0;i<npcUseObj.Count; i++)
                {
                    if(npcUseObj[i] != null && npcUseObj[i].NowItemDialogType==type) 
                    {
                        tempBaseItem = npcUseObj[i];
                        tempIndex = i;
                        break;
                    }
                }
                if(tempBaseItem!=null)
                {
                    //回收反差的预制体的对象池
                    RecycleObj(tempBaseItem);
                    npcUseObj.RemoveAt(tempIndex);
                    if(!(npcUseObj.Count>0))
                    {
                        //这个NPC身上的对话窗口已经全部删除了
                        nowUseNpcDialogObjDic.Remove(npcID);
                    }
                }
                else
                {
                    LoggerUtils.Log(string.Format("NPCRoot CloseDialog nowUseNpcDialogObjDic.containskey={0} list not contain type {1}", npcID, type));
                }
            }
            else
            {
                LoggerUtils.Log("NPCRoot CloseDialog nowUseNpcDialogObjDic.notcontainskey=" + npcID);
            }
        }

        /// <summary>
        /// 修改头部信息挂架的位置（头部信息挂架位置相对于头部Head_position是不变的）
        /// </summary>
        /// <param name="npc"></param>
        public void ChangeDialogPos(NPCObject npc)
        {
            // Re-runs SetObjInfo and NameLook for every live item of the NPC, keeping each one at
            // its offset from Head_position after the NPC moves.
            if (npc == null) return;
            if (nowUseNpcDialogObjDic.TryGetValue(npc.Id, out List<NPCUIItemBase> tempList))
            {
                if(tempList!=null)
                {
                    foreach(var item in tempList)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        SetObjInfo(npc, item.NowItemDialogType, item);
                        item.NameLook();
                    }
                }
            }
        }

        /// <summary>
        /// Pops a pooled item when the type's stack has one; otherwise it clones the type's
        /// template under the canvas. It returns null when there is no template, and both paths
        /// mark the item as not resting.
        /// </summary>
        private NPCUIItemBase GetUseObj(EnDialogType type)
        {
            NPCUIItemBase UseBaseItem = null;
            // The lambda writes its result into the captured UseBaseItem, which is what the method
            // returns on the clone path.
            Action CreateObjFunc = () =>
            {
                //根据类型得到预先初始化好的类
                if (instantiateItemDic.TryGetValue(type, out NPCUIItemBase npcUIItemBase))
                {
                    if (npcUIItemBase == null)
                    {
                        LoggerUtils.LogError(string.Format("instantiateItemDic id=={0} instantiateItemDic[{1}] is null ={2}", type, type, instantiateItemDic[type] == null));
                        return;
                    }
                    //生成新的反差出来的预制体
                    GameObject tempGo = MonoBehaviour.Instantiate(npcUIItemBase.gameObject, parentGameobj.transform);
                    if (tempGo == null)
                    {
                        LoggerUtils.LogError(string.Format("NPCRoot Instantiate tempGo==null type={0}", type));
                        return;
                    }
                    UseBaseItem = tempGo.GetComponent<NPCUIItemBase>();
                    UseBaseItem.NowItemDialogType = type;
                    UseBaseItem.IsResting = false;
                }
            };
            if (objectPoolDic.TryGetValue(type, out Stack npcUIItemBaseStack))
            {
                if (npcUIItemBaseStack.Count > 0)
                {
                    //得到的是使用过的类
                    UseBaseItem = npcUIItemBaseStack.Pop() as NPCUIItemBase;
                    UseBaseItem.IsResting = false;
                }
                else
                {
                    CreateObjFunc?.Invoke();
                }
            }
            else
            {
                CreateObjFunc?.Invoke();
            }
            return UseBaseItem;
        }

        /// <summary>
        /// On VR, LongText, Conversations and ShowNPCInfo are resolved through AssetsCenter;
        /// elsewhere the raw address is used. None and any type without a case give null.
        /// </summary>
        private string GetDialogTypePrefabName(EnDialogType type)
        {
            string prefabName = null;
            switch (type)
            {
                case EnDialogType.None:
                    break;
                case EnDialogType.CharacterAttributes:
                    prefabName = "UI/NPC_CharacterAttributes.prefab";
                    break;
                case EnDialogType.AirBubbles:
                    prefabName = "UI/NPC_AirBubbles.prefab";
                    break;
                case EnDialogType.LongText:
                    prefabName = DllMain.curPlatform == (int)PlatformType.VR
                        ? Baidu.VR.Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/NPC_LongText.prefab")
                        : "UI/NPC_LongText.prefab";
                    break;
                case EnDialogType.Conversations:
                    prefabName = DllMain.curPlatform == (int)PlatformType.VR
                        ? Baidu.VR.Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/Conversations.prefab")
                        : "UI/Conversations.prefab";
                    break;
                case EnDialogType.ShowNPCInfo:
                    prefabName = DllMain.curPlatform == (int)PlatformType.VR
                        ? Baidu.VR.Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/NPCPickUpVR.prefab")
                        : "UI/NPCPickUpVR.prefab";
                    break;
                default:
                    break;
            }
            return prefabName;
        }

        /// <summary>
        /// Prefix of a dialogue's diaEvent that marks an AI question entry in Conditiondialog.
        /// </summary>
        public const string DIALOG_EVENT_START_KEY = "ai";
        /// <summary>
        /// On VR it returns when isColliderThanClick is false or when inside personal space. It
        /// then closes other NPCs' info panels and shows this NPC's panel with cmd as data. Off VR,
        /// it reuses or opens NPCDialogPanel and sends the click callback there.
        /// </summary>
        public void NPCEnterDialogPanel(NPCObject npc, string cmd, bool isColliderThanClick)
        {
            if (npc == null) return;
            if (DllMain.curPlatform == (int)PlatformType.VR)
            {
                if (!isColliderThanClick) return;
                if (DllMain.IsInPersonSpace) return;
                // Sweeps every NPC's ShowNPCInfo item. An item the pointer is on makes the
                // predicate return true, which ends the whole sweep: later NPCs are skipped and
                // pending empty-list keys are not removed.
                NPCDialogueDenerationOneType(EnDialogType.ShowNPCInfo,(itembase)=> {
                    if (DllMain.curPlatform != (int)PlatformType.VR) return false;
                    NPCPickUpVR nPCPickUpVR = itembase as NPCPickUpVR;
                    if (nPCPickUpVR == null) return false;
                    return nPCPickUpVR.IsPoint;
                });
                NPCDialogueGestruction(npc, cmd, EnDialogType.ShowNPCInfo);

            }
            else
            {
                if (mNPCDialogPanel != null)
                {
                    // Click handling: a TransNpc opens the transfer panel. Any other type sends
                    // cmd, after applying the skin's command replacement if it has one.
                    mNPCDialogPanel.ShowTxtInfo(npc, isColliderThanClick,(n)=> {
                        LoggerUtils.Log(string.Format("NPCDialog ClickInfo id={0} cmd={1}, type={2}", npc.Id, cmd, npc.Info.nowNPCType));

                        bool isJump = false;
                        switch (npc.Info.nowNPCType)
                        {
                            case NPCType.none:
                                break;
                            case NPCType.TransNpc:
                                isJump = true;
                                Utils.OpenPanel("UI/NPCTransPanel.prefab", o =>
                                {
                                }, false);
                                break;
                        }
                        if (!isJump)
                        {
                            // 不是交互类关卡
                            int? id = npc.Info.skinInfo?.skin;
                            // A missing skinInfo gives skin id 0. When cmdReplaces maps cmd "a" to
                            // "b", "b" is sent; cmd is a captured variable, so the replacement
                            // persists for later clicks of this callback.
                            var skinConf = Singleton<NPCManager>.Inst.GetSkinConf(id ?? 0);
                            if (skinConf != null && skinConf.cmdReplaces != null)
                            {
                                if (skinConf.cmdReplaces.TryGetValue(cmd, out string newcmd))
                                    cmd = newcmd;
                            }
                            n.SendInteractionRequestWithoutInValidInteractArea(cmd);
                        }

                    });
                }
                else
                {
                    // Opens the panel and moves it to first sibling, so it draws behind its
                    // siblings. It keeps the first NPCDialogPanel it gets and repeats the same
                    // click handling as the reuse path.
                    Utils.OpenPanel("UI/NPCDialogPanel.prefab", o =>
                    {
                        if(o == null)
                        { 
                            return; 
                        }
                        o.transform.SetAsFirstSibling();
                        if (mNPCDialogPanel == null)
                        {
                            mNPCDialogPanel = o.gameObject.GetComponent<NPCDialogPanel>();
                        }
                        mNPCDialogPanel.ShowTxtInfo(npc, isColliderThanClick, (n) => {
                            LoggerUtils.Log(string.Format("NPCDialog ClickInfo id={0} cmd={1}, type={2}", npc.Id, cmd, npc.Info.nowNPCType));

                            bool isJump = false;
                            switch (npc.Info.nowNPCType)
                            {
                                case NPCType.none:
                                    break;
                                case NPCType.TransNpc:
                                    isJump = true;
                                    Utils.OpenPanel("UI/NPCTransPanel.prefab", panel =>
                                    {
                                    }, false);
                                    break;
                            }
                            if (!isJump)
                            {
                                // 不是交互类关卡
                                int? id = npc.Info.skinInfo?.skin;
                                var skinConf = Singleton<NPCManager>.Inst.GetSkinConf(id ?? 0);
                                if(skinConf != null && skinConf.cmdReplaces != null)
                                {
                                    if (skinConf.cmdReplaces.TryGetValue(cmd, out string newcmd))
                                        cmd = newcmd;
                                }
                                n.SendInteractionRequestWithoutInValidInteractArea(cmd);
                            }

                        });
                    }, true);
                }
            }
        }
        /// <summary>
        /// On VR this tears down the NPC's info panel; off VR it tells the 2D panel the NPC has
        /// left, if the panel exists.
        /// </summary>
        public void NPCLeaveDialogPanel(NPCObject npc)
        {
            if (DllMain.curPlatform == (int)PlatformType.VR)
            {
                NPCDialogueDeneration(npc, EnDialogType.ShowNPCInfo);
            }
            else
            {
                if(mNPCDialogPanel==null)
                {
                    return;
                }
                mNPCDialogPanel.NPCExit(npc);
            }
        }
        /// <summary>
        /// Off VR the countdown is divided by 1000 before it reaches the panel: 3000 becomes 3.0.
        /// </summary>
        public void EnterNPCCapture(string npciD,float countDown)
        {
            if (DllMain.curPlatform == (int)PlatformType.VR)
            {
                if (nowUseNpcDialogObjDic.TryGetValue(npciD, out List<NPCUIItemBase> list))
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].NowItemDialogType == EnDialogType.ShowNPCInfo)
                        {
                            NPCPickUpVR nPCPickUpVR = list[i] as NPCPickUpVR;
                            break;
                        }
                    }
                }
            }
            else
            {
                if(mNPCDialogPanel==null)
                {
                    return;
                }
                mNPCDialogPanel.EnterNPCCapture(npciD,countDown/1000.0f);
            }
        }
        /// <summary>
        /// On VR this forwards to the NPC's first ShowNPCInfo item; off VR it forwards to the 2D
        /// panel when one exists.
        /// </summary>
        public void EndNPCCapture(string npciD,bool isStop)
        {
            if (DllMain.curPlatform == (int)PlatformType.VR)
            {
                if (nowUseNpcDialogObjDic.TryGetValue(npciD, out List<NPCUIItemBase> list))
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].NowItemDialogType == EnDialogType.ShowNPCInfo)
                        {
                            NPCPickUpVR nPCPickUpVR = list[i] as NPCPickUpVR;
                            nPCPickUpVR.EndNPCCapture(npciD, isStop);
                            break;
                        }
                    }
                }
            }
            else
            {
                if(mNPCDialogPanel==null)
                {
                    return;
                }
                mNPCDialogPanel.EndNPCCapture(npciD, isStop);
            }
        }
        /// <summary>
        /// Only forgets the reference, so the next NPCEnterDialogPanel opens the panel again.
        /// </summary>
        public void CloseNPCDialogPanel()
        {
            mNPCDialogPanel = null;
        }
        /// <summary>
        /// Recycles every live item of the NPC and removes its key. Off VR it also resets 2D window
        /// entries that belong to this NPC or to no NPC, closing this NPC's conversation window
        /// (with a camera reset) and long-text window. It then quits the NPC's AI talk and tells
        /// the 2D panel the NPC has left.
        /// </summary>
        public void NPCDialogueDenerationAll(NPCObject npc)
        {
            if(npc==null) return;
            if(nowUseNpcDialogObjDic.TryGetValue(npc.Id,out List<NPCUIItemBase> list))
            {
                if(list!=null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        RecycleObj(list[i]);
                    }
                }
                nowUseNpcDialogObjDic.Remove(npc.Id);
            }
            
            if(DllMain.curPlatform!=(int)PlatformType.VR)
            {
                List<string> tempDeleteUIWindowKeys = new List<string>();
                foreach(var item in uiWindowLoadDic)
                {
                    NPCUIItemBase tempItem = item.Value;
                    if(tempItem!=null)
                    {
                        if(tempItem.nowNPC==null)
                        {
                            tempDeleteUIWindowKeys.Add(item.Key);
                        }
                        else if(tempItem.nowNPC.Id==npc.Id)
                        {
                            NPCUIItemConversations tempNPCUIItemConversations = tempItem.gameObject.GetComponent<NPCUIItemConversations>();
                            if(tempNPCUIItemConversations!=null)
                            {
                                ChangeNPCRotationAndCamera(npc, false);
                                tempNPCUIItemConversations.Close();
                            }
                            NPCUIItemLongText tempNPCUIItemLongText =tempItem.gameObject.GetComponent<NPCUIItemLongText>();
                            if(tempNPCUIItemLongText!=  null)
                            {
                                tempNPCUIItemLongText.Close();
                            }
                            tempDeleteUIWindowKeys.Add(item.Key);
                        }
                    }
                }
                // Entries go back to null rather than being removed, so the init-time keys stay
                // and the next show reopens the window.
                foreach (var item in tempDeleteUIWindowKeys) uiWindowLoadDic[item] = null;
                tempDeleteUIWindowKeys.Clear();
                if (aiTalks.TryGetValue(npc.NetID, out var talkWindow)) {
                    if (talkWindow != null) talkWindow.Quit();
                    aiTalks.Remove(npc.NetID);
                }
            }

            if (mNPCDialogPanel != null)
            {
                mNPCDialogPanel.NPCExit(npc);
            }
        }
        /// <summary>
        /// For each NPC, recycles the first item of the given type unless the predicate returns
        /// true, which ends the method at once. Empty lists are collected and their keys removed
        /// after the loop, because removing a Dictionary key during foreach throws
        /// InvalidOperationException.
        /// </summary>
        private void NPCDialogueDenerationOneType(EnDialogType type, Func<NPCUIItemBase, bool> fun)
        {
            NPCUIItemBase tempBaseItem = null;
            List<string> keyList = new List<string>();
            foreach (var item in nowUseNpcDialogObjDic)
            {
                if (item.Value == null) continue;
                tempBaseItem = null;
                for (int i = 0; i < item.Value.Count; i++)
                {
                    if (item.Value[i].NowItemDialogType == type)
                    {
                        tempBaseItem = item.Value[i];
                        if (fun!=null&&fun.Invoke(tempBaseItem))
                        {
                            return;
                        }
                        break;
                    }
                }
                if (tempBaseItem != null)
                {
                    item.Value.Remove(tempBaseItem);
                    RecycleObj(tempBaseItem);
                    if (item.Value.Count == 0)
                    {
                        keyList.Add(item.Key);
                    }
                }
            }
            for (int i = keyList.Count - 1; i >= 0; i--)
            {
                if (nowUseNpcDialogObjDic.ContainsKey(keyList[i]))
                {
                    nowUseNpcDialogObjDic.Remove(keyList[i]);
                }
            }
        }

        /// <summary>
        /// 回收预制体
        /// </summary>
        /// <param name="go"></param>
        private void RecycleObj(NPCUIItemBase go)
        {
            // Hides and resets the item, then pushes it onto the stack for its NowItemDialogType,
            // creating that stack on first use. The type must therefore be set before recycling,
            // and a null item is ignored.
            if (go == null) return;
            go.ShowOrHideGameobject(false);
            go.ResetObj();
            EnDialogType type = go.NowItemDialogType;
            if (!objectPoolDic.TryGetValue(type, out Stack poolStack))
            {
                objectPoolDic[type] = new Stack();
            }
            objectPoolDic[type].Push(go);
        }
        #endregion
    }
}
