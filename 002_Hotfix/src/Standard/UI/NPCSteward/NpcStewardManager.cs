/*
 * Keeps the steward's state as reported by server messages and drives its floating entry page and
 * reward popup. A state message is parsed into StewardStateInfo and passed to
 * OpenAssistFunctionPage. That method loads the entry page once and then has
 * UpdateStewardStateInfo act on the state: normal shows the entry item, cd starts a countdown
 * coroutine, and explore starts a coroutine that steps through the timed actions. Both coroutines
 * run on the shared CoroutineZion object and mostly check that the player is inside the trigger
 * area and not on the avatar page before drawing. A restart or space switch clears all of this and
 * invalidates any page load still in flight.
 */
using System;
using System.Collections;
using Baidu.APPFramework;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.Config.Define.Npc;
using Baidu.Meta.MCK.Friend;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Hotfix.Standard.UI.NPCSteward
{
    /// <summary>
    /// 管家相关数据管理类
    /// </summary>
    class NpcStewardManager: Singleton<NpcStewardManager>
    {
        #region  属性
        /// <summary>
        /// 管家探索时的配置数据
        /// </summary>
        public NPCExplore NpcExploreConfig { get; private set; }
        /// <summary>
        /// 管家状态信息
        /// </summary>
        public StewardStateInfo StewardStateInfo { get; private set; }
        #endregion

        #region 字段
        /// <summary>
        /// 触发区域状态
        /// </summary>
        private bool isTriggerEnter = false;
        /// <summary>
        /// 标记当前是否正在加载功能页面
        /// </summary>
        private bool isLoadAssistFunctionPage = false;
        /// <summary>
        /// 功能页面加载批次，重置时递增
        /// </summary>
        private int assistPageLoadVersion = 0;
        /// <summary>
        /// 是否处于个性装扮页面
        /// </summary>
        private bool isInAvatarPage = false;

        /// <summary>
        /// 管家动作相关信息
        /// </summary>
        private ActionStateInfo actionStateInfo;
        /// <summary>
        /// 辅助功能页面
        /// </summary>
        private AssistFunctionPage assistFunctionPage;
        /// <summary>
        /// 辅助领取奖励页面
        /// </summary>
        private AssistReward assistRewardPage;
        /// <summary>
        /// 处理管家探索中状态的协程
        /// </summary>
        private IEnumerator exploreStateUpdateCoroutine;
        /// <summary>
        /// 处理抽奖cd状态的协程
        /// </summary>
        private IEnumerator cdUpdateCoroutine;
        #endregion

        #region 实现
        /// <summary>
        /// Handlers are registered once for the life of the singleton; the finalizer removes the
        /// same set.
        /// </summary>
        public NpcStewardManager()
        {
            MessageDispatcher.AddListener("NPCStewardStateChanged", GetNpcStewardStateChanged);
            MessageDispatcher.AddListener("TriggerNPCMsg", TriggerNpcMsgChanged);
            MessageDispatcher.AddListener("AssistCmdFailed", AssistCmdFailedHandler);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(LogicMsg.Restart.ToString(), RestartLogicHandler);
            MessageDispatcher.AddListener(MetaCoreMsg.SwitchSpace.ToString(), SwitchSpaceHandler);
            MessageDispatcher.AddListener(CustomizationAvatarMsg.EnterAvatarPage.ToString(), EnterAvatarPageHandler);
            MessageDispatcher.AddListener(CustomizationAvatarMsg.ExitAvatarPage.ToString(), ExitAvatarPageHandler);
        }

        ~NpcStewardManager()
        {
            MessageDispatcher.RemoveListener("NPCStewardStateChanged", GetNpcStewardStateChanged);
            MessageDispatcher.RemoveListener("TriggerNPCMsg", TriggerNpcMsgChanged);
            MessageDispatcher.RemoveListener("AssistCmdFailed", AssistCmdFailedHandler);
            MessageDispatcher.RemoveListener(MetaCoreMsg.SwitchSpace.ToString(), SwitchSpaceHandler);
            MessageDispatcher.RemoveListener(CustomizationAvatarMsg.EnterAvatarPage.ToString(), EnterAvatarPageHandler);
            MessageDispatcher.RemoveListener(CustomizationAvatarMsg.ExitAvatarPage.ToString(), ExitAvatarPageHandler);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(LogicMsg.Restart.ToString(), RestartLogicHandler);
        }

        /// <summary>
        /// Hides the state text and entry items while the avatar page is open. The coroutines keep
        /// running, but their visibility checks stop them redrawing.
        /// </summary>
        private void EnterAvatarPageHandler(IMessage rmessage)
        {
            isInAvatarPage = true;
            if (assistFunctionPage != null)
            {
                assistFunctionPage.ShowAssistState(false);
                assistFunctionPage.HideAllItem();
            }
        }

        private void ExitAvatarPageHandler(IMessage rmessage)
        {
            // Redraws the entry items for the current state, as on entering the area.
            isInAvatarPage = false;
            HandleAssistFunctionPageVisable();
        }

        private void RestartLogicHandler(IMessage rmessage)
        {
            ResetData();
        }

        private void SwitchSpaceHandler(IMessage rmessage)
        {
            ResetData();
        }

        /// <summary>
        /// Destroys the entry page directly but closes the reward popup through UIManager. It then
        /// clears both state objects, stops both coroutines and drops the trigger flag, so the next
        /// state message starts from nothing.
        /// </summary>
        private void ResetData()
        {
            LoggerUtils.Log("Npc ResetData", "NPCExplore");
            if (assistFunctionPage != null)
            {
                UnityEngine.Object.Destroy(assistFunctionPage.gameObject);
                assistFunctionPage = null;
            }

            if (assistRewardPage != null)
            {
                UIManager.Instance.Close(assistRewardPage.gameObject);
                assistRewardPage = null;
            }
            StewardStateInfo = null;
            actionStateInfo = null;
            ResetExploreStateUpdateCoroutine();
            ResetCdStateUpdateCoroutine();
            isTriggerEnter = false;
            isLoadAssistFunctionPage = false;
            // Bumped together with clearing the loading flag, so a new load can start at once
            // while the stale one is discarded.
            assistPageLoadVersion++;
        }

        private void AssistCmdFailedHandler(IMessage rmessage)
        {
            // The message data is taken as the error text itself and shown as a tip unchanged.
            string errMsg = (string)rmessage.Data;
            Baidu.Meta.MCK.UI.Utils.ShowTips(errMsg);
        }

        private void TriggerNpcMsgChanged(IMessage message)
        {
            // The data is the new inside-the-area flag: entering shows or loads the page, and
            // leaving hides its items.
            isTriggerEnter = (bool)message.Data;
            LoggerUtils.Log($"Npc TriggerNpcMsgChanged trigger:: {isTriggerEnter}", "NPCExplore");
            HandleAssistFunctionPageVisable();
        }

        private void HandleAssistFunctionPageVisable()
        {
            // Only the items are hidden on leaving; the page object and any running coroutine are
            // kept.
            if (IsCanShowFunctionPage())
                OpenAssistFunctionPage();
            else if (assistFunctionPage != null)
                assistFunctionPage.HideAllItem();
        }

        private void GetNpcStewardStateChanged(IMessage message)
        {
            var data = (string)message.Data;
            LoggerUtils.Log("Npc explore data: " + data, "NPCExplore");
            StewardStateInfo info = JsonConvert.DeserializeObject<StewardStateInfo>(data);
            // Going from explore to cd only patches the state and cd_finish in place, so
            // explore_info is kept and the explore coroutine is not stopped;
            // UpdateStewardStateInfo then starts the cd coroutine. Any other change stops each
            // coroutine whose state is being left and replaces the whole object.
            if (this.StewardStateInfo != null)
            {
                if (this.StewardStateInfo.state.Equals(StewardState.Explore.ToString(),
                    StringComparison.OrdinalIgnoreCase) &&
                    info.state.Equals(StewardState.Cd.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // Stored in lower case like the server strings, though every comparison here
                    // ignores case.
                    this.StewardStateInfo.state = StewardState.Cd.ToString().ToLower();
                    this.StewardStateInfo.cd_finish = info.cd_finish;
                }
                else
                {
                    if (!string.Equals(info?.state, StewardState.Explore.ToString(), StringComparison.OrdinalIgnoreCase))
                        ResetExploreStateUpdateCoroutine();
                    if (!string.Equals(info?.state, StewardState.Cd.ToString(), StringComparison.OrdinalIgnoreCase))
                        ResetCdStateUpdateCoroutine();
                    this.StewardStateInfo = info;
                }
            }
            else
                this.StewardStateInfo = info;
            
            // A null result, as from a JSON null payload, ends here without touching the page.
            if (this.StewardStateInfo == null)
                return;
            OpenAssistFunctionPage();
        }
        
        private IEnumerator ExploreStateUpdateCoroutineHandler()
        {
            // Without explore data there is nothing to time, so the handle is cleared and the
            // coroutine ends.
            if (this.StewardStateInfo == null || this.StewardStateInfo.explore_info == null)
            {
                ResetExploreStateUpdateCoroutine();
                yield break;
            }

            actionStateInfo = new ActionStateInfo();
            long timeStamp = GetCurrentTimestamp();
            // An explore whose finish time has already passed goes straight to the reward state.
            if (timeStamp > this.StewardStateInfo.explore_info.finish_time)
            {
                actionStateInfo.StewardState = StewardState.Reward;
                UpdateAssistFunctionItem();
            }
            else
            {
                //通知奖励入口层级降低
                MessageDispatcher.SendMessageData("ShowExploreStateMsg");
                actionStateInfo.StewardState = StewardState.Explore;
                int waitSec = 1;
                var waitSecs = new WaitForSeconds(waitSec);
                var actions = this.StewardStateInfo.explore_info.action;
                // Each action's description is shown until the next action's time. With actions A
                // at 100, B at 160 and C at 220, and the clock at 130, A shows for 30 s, then B
                // for 60 s, then C until finish_time. Actions whose following time has already
                // passed are skipped, and a single action skips the loop.
                for (int i = 1; i < actions.Count; i++)
                {
                    var actionInfo = actions[i];
                    timeStamp = GetCurrentTimestamp();
                    long duration = actionInfo.time - timeStamp;
                    if (duration > 0)
                    {
                        actionStateInfo.Id = actions[i - 1].id;
                        UpdateAssistFunctionItem();

                        while (duration > 0)
                        {
                            yield return waitSecs;
                            // The remaining time is counted down by one second per wait rather
                            // than re-read from the clock.
                            duration -= waitSec;
                            if (IsCanShowFunctionPage())
                                assistFunctionPage.ShowGrayAssistBtnItem();
                        }
                    }
                }

                actionStateInfo.Id = actions[actions.Count - 1].id;
                UpdateAssistFunctionItem();

                timeStamp = GetCurrentTimestamp();
                long offset = this.StewardStateInfo.explore_info.finish_time - timeStamp;
                while (offset > 0)
                {
                    yield return waitSecs;
                    offset -= waitSec;

                    //倒计时灰色时，不会收到事件回调，需要自己处理
                    if (IsCanShowFunctionPage())
                        assistFunctionPage.ShowGrayAssistBtnItem();
                }

                actionStateInfo.StewardState = StewardState.Reward;
                UpdateAssistFunctionItem();
            }
            
            // Clears the handle so a later explore state can start a fresh coroutine.
            ResetExploreStateUpdateCoroutine();
        }

        /// <summary>
        /// 重置探索状态更新的协程
        /// </summary>
        private void ResetExploreStateUpdateCoroutine()
        {
            if (exploreStateUpdateCoroutine != null)
            {
                // Must be stopped on the same CoroutineZion instance that started it, using the
                // stored enumerator.
                Baidu.VR.Singleton2<CoroutineZion>.Instance.StopCoroutine(exploreStateUpdateCoroutine);
                exploreStateUpdateCoroutine = null;
            }
        }

        /// <summary>
        /// 重置cd状态更新协程
        /// </summary>
        private void ResetCdStateUpdateCoroutine()
        {
            if (cdUpdateCoroutine != null)
            {
                Baidu.VR.Singleton2<CoroutineZion>.Instance.StopCoroutine(cdUpdateCoroutine);
                cdUpdateCoroutine = null;
            }
        }

        private void OpenAssistFunctionPage()
        {
            // VR platforms get no entry page, and no countdown coroutine is started on them
            // either.
            if (PlatformPath.IsVRPlatform())
                return;
            // 管家入口页面创建并初始化
            if (assistFunctionPage == null)
            {
                // Repeated calls during the async load return here. The completion callback reads
                // the latest StewardStateInfo, so later updates are still applied.
                if (isLoadAssistFunctionPage)
                    return;
                isLoadAssistFunctionPage = true;
                var path = "UI/AssistSteward/AssistFunctionPage.prefab";
                path = AssetsCenter.Instance.GetAssetsPath(path);
                var aoh = Addressables.LoadAssetAsync<GameObject>(path);
                int loadVersion = assistPageLoadVersion;
                aoh.Completed += obj =>
                {
                    // Compares against the number captured when this load began; ResetData bumps
                    // it, so a load that finishes after a reset is dropped without instantiating.
                    if (loadVersion != assistPageLoadVersion)
                        return;
                    isLoadAssistFunctionPage = false;
                    var page = UnityEngine.Object.Instantiate(obj.Result);
                    assistFunctionPage = page.GetComponent<AssistFunctionPage>();
                    UIManager.Instance.Open(page);
                    UpdateStewardStateInfo();
                };
            }
            else
            {
                UpdateStewardStateInfo();
            }
        }

        private void UpdateStewardStateInfo()
        {
            if (StewardStateInfo == null)
                return;
            // The normal state returns when there is no page, while the cd and explore branches
            // only start timers.
            if (StewardStateInfo.state.Equals(StewardState.Normal.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                if (assistFunctionPage == null)
                    return;
                MessageDispatcher.SendMessageData("ShowNormalStateMsg");
                if (IsCanShowFunctionPage())
                    assistFunctionPage.ShowAssistItem();
            }
            else if (StewardStateInfo.state.Equals(StewardState.Cd.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                MessageDispatcher.SendMessageData("ShowCDStateMsg");
                // Only one timer may run per state. A repeated cd or explore message does not
                // restart a coroutine that is already running. The handle is set before the start,
                // so a handler that ends at once clears it.
                if (cdUpdateCoroutine == null)
                {
                    cdUpdateCoroutine = CdUpdateCoroutineHandler();
                    Baidu.VR.Singleton2<CoroutineZion>.Instance.StartCoroutine(cdUpdateCoroutine);
                }
            }
            else if (StewardStateInfo.state.Equals(StewardState.Explore.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                if (exploreStateUpdateCoroutine == null)
                {
                    exploreStateUpdateCoroutine = ExploreStateUpdateCoroutineHandler();
                    Baidu.VR.Singleton2<CoroutineZion>.Instance.StartCoroutine(exploreStateUpdateCoroutine);
                }
            }
        }
        
        private IEnumerator CdUpdateCoroutineHandler()
        {
            long now = GetCurrentTimestamp();
            long offset = this.StewardStateInfo.cd_finish - now;
            // Counts down in two-second steps without re-reading the clock: with 5 s left it waits
            // three times, about 6 s.
            var secs = new WaitForSeconds(2);
            while (offset > 0)
            {
                yield return secs;
                offset -= 2;
                if (IsCanShowFunctionPage())
                    assistFunctionPage.ShowGrayAssistBtnItem();
            }
            
            ResetCdStateUpdateCoroutine();
            // When the cd runs out, the state is set to normal locally, without a server message,
            // and the normal branch shows the entry item.
            this.StewardStateInfo.state = StewardState.Normal.ToString().ToLower();
            UpdateStewardStateInfo();
        }
        
        /// <summary>
        /// 获取当前时间戳：秒
        /// </summary>
        /// <returns></returns>
        private long GetCurrentTimestamp()
        {
            DateTime utcNow = DateTime.UtcNow;
            DateTime startTime = new DateTime(1970, 1, 1);
            // Whole seconds since the Unix epoch in UTC, truncated, matching the second-based
            // server times it is compared with.
            long timeStamp = (long)(utcNow - startTime).TotalSeconds;
            return timeStamp;
        }
        
        /// <summary>
        /// 更新入口悬浮图标下的功能展示相关UI
        /// </summary>
        private void UpdateAssistFunctionItem()
        {
            if (actionStateInfo == null || assistFunctionPage == null) return;
            if(NpcExploreConfig == null)
            {
                // Loaded on first use and kept for the singleton's lifetime.
                NpcExploreConfig = Zion.Instance.MainConfig.GetConfig<NPCExplore>();
            }
            if (actionStateInfo.StewardState == StewardState.Reward)
            {
                //奖励只显示图标
                assistFunctionPage.ShowAssistState(false);
                if (IsCanShowFunctionPage())
                    assistFunctionPage.ShowRewardItem();
                // Sent even when the page is not visible, unlike the reward item itself.
                MessageDispatcher.SendMessageData("ExploreToRewardStateMsg");
            }
            else if (actionStateInfo.StewardState == StewardState.Explore)
            {
                // Looks up the description by the action id set by the explore coroutine. It is
                // shown outside the trigger area too; only the avatar page blocks it.
                var actionItem = NpcExploreConfig.GetActionItem(actionStateInfo.Id);
                if(isInAvatarPage == false)
                    assistFunctionPage.ShowActionDesc(actionItem.Desc);
                if (IsCanShowFunctionPage())
                    assistFunctionPage.ShowGrayAssistBtnItem();
            }
        }

        /// <summary>
        /// 点击领取按钮后打开领取奖励功能弹窗
        /// </summary>
        public void GetAssistReward()
        {
            var path = "UI/AssistSteward/AssistReward.prefab";
            // The popup's close callback is subscribed here and removed again in
            // CloseAssistRewardPage, which also drops the reference.
            Utils.OpenPanel(path, ui =>
            {
                var obj = ui.gameObject;
                assistRewardPage = obj.GetComponent<AssistReward>();
                assistRewardPage.OnCloseBtnCallback += CloseAssistRewardPage;
                UIManager.Instance.Open(obj);
                assistRewardPage.UpdateUI();
            }, false);
        }

        // 管家入口功能是否可以显示
        private bool IsCanShowFunctionPage()
        {
            // Both conditions must hold for the entry, reward and gray button items to be drawn.
            return isTriggerEnter && !isInAvatarPage;
        }

        /// <summary>
        /// 关闭领取奖励功能弹窗
        /// </summary>
        private void CloseAssistRewardPage()
        {
            assistRewardPage.OnCloseBtnCallback -= CloseAssistRewardPage;
            UIManager.Instance.Close(assistRewardPage.gameObject);
            assistRewardPage = null;
        }
        #endregion
  
    }
}
