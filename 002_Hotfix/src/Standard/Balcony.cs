/*
 * Drives the balcony stage a player passes through before entering the world. Start registers
 * three message listeners and hides the NewPlayer scene's ground object on VR. It then runs
 * StartBalcony when DllMain.forceBalcony is set, or RedoAvatar on non-VR platforms. StartBalcony
 * waits for login through CheckLogin, polls whether the world can be entered, and creates a role
 * when the account has none; on VR, after creating a role, it may run the beginner guide through
 * ShowGuide. OnCoreEvent sets inBigWorld, which those coroutines poll, and OnDestroy removes the
 * listeners and stops the stored coroutine.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.InfiniteMap;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.Avatar.Create;
using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System.Collections;
using System.Collections.Generic;
using com.ootii.Messages;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.Loading;
using UIManager = Baidu.Meta.MCK.UI.UIManager;

namespace Hotfix.Standard
{
    internal class Balcony : StandardXRBehaviour
    {
        /// <summary>
        /// Handle of the flow Start launched, so OnDestroy can stop it; null when none was started,
        /// as on VR without forceBalcony.
        /// </summary>
        public Coroutine startBalcony;
        /// <summary>
        /// True only while StartBalcony waits for login; CheckLogin reads it when it shows a login
        /// error.
        /// </summary>
        public static bool checkLoginStart = false;

        public override void Start()
        {
            inputMode(true);
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent);
            MessageDispatcher.AddListener("SettingWindowCreateNameClose", CloseAllUI, true);
            MessageDispatcher.AddListener(LogicMsg.DestroyBalconyWindow.ToString(), DestroySelf);
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                // The as cast yields null when the first extra datum is not a Transform, and the
                // check below then skips the ground search.
                Transform balconyAgency = BaseMono.ExtralDatas[0].parama as Transform;
                if (balconyAgency && balconyAgency.gameObject.scene.name == "NewPlayer")
                {
                    var objs = balconyAgency.gameObject.scene.GetRootGameObjects();
                    foreach (var obj in objs)
                    {
                        if (obj.transform.name == "ground")
                        {
                            obj.transform.SetActive(false);
                            break;
                        }
                    }
                }
            }

            // Consumed here so a later Balcony does not rerun the login flow unless the flag is
            // set again.
            if (DllMain.forceBalcony)
            {
                startBalcony = StartCoroutine(StartBalcony());
                DllMain.forceBalcony = false;
            }
            else if(DllMain.curPlatform != PlatformPath.VR) 
            {
                startBalcony = StartCoroutine(RedoAvatar());
            }
            if(DllMain.IsVR)
                ILoadingService.Service.Close();
        }

        /// <summary>
        /// Outside VR this turns the avatar pipeline off and destroys the host object; on VR the
        /// message does nothing.
        /// </summary>
        private void DestroySelf(IMessage msg)
        {
            if(DllMain.curPlatform != PlatformPath.VR)
            {
                AvatarPiplineMngr.Inst.ChangePipline(false);
                Destroy(BaseMono.gameObject);
            }
        }

        /// <summary>
        /// Changes the role using this object, refreshes the world space list, then removes the
        /// balcony and opens the main UI panel if one exists.
        /// </summary>
        private IEnumerator RedoAvatar()
        {
            yield return IAvatarCreateService.ChangeRole(gameObject);
            yield return DllMain.CheckWorldSpaceList();
            Destroy(BaseMono.gameObject);
            Baidu.Meta.MCK.MainUI.MainUI.Instance?.OpenMainUIPanel();
        }

        /// <summary>
        /// Each RemoveListener call repeats its AddListener arguments from Start, and stopping the
        /// stored flow keeps it from running on after destruction.
        /// </summary>
        public override void OnDestroy()
        {
            MessageDispatcher.RemoveListener("NewCoreEvent", OnCoreEvent);
            MessageDispatcher.RemoveListener("SettingWindowCreateNameClose", CloseAllUI, true);
            MessageDispatcher.RemoveListener(LogicMsg.DestroyBalconyWindow.ToString(), DestroySelf);
            if (startBalcony != null)
            {
                StopCoroutine(startBalcony);
            }
            ReleaseAllUI();
        }

        /// <summary>
        /// Set by OnCoreEvent and polled by StartBalcony and ShowGuide after they request space 0;
        /// nothing here resets it.
        /// </summary>
        private bool inBigWorld = false;

        void OnCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            if (coreEvent.type == "EnterSpace")
            {
                if (DllMain.curSpaceId == DllMain.spaceBigWorldId || DllMain.IsInPersonSpace)
                {
                    inBigWorld = true;
                }
            }
        }

        /// <summary>
        /// Passes true to CloseUI, whereas ReleaseAllUI, which is static so CheckLogin can call it,
        /// passes false.
        /// </summary>
        private void CloseAllUI(IMessage msg)
        {
            IAvatarCreateService.CloseUI(true);
        }

        static private void ReleaseAllUI()
        {
            IAvatarCreateService.CloseUI(false);
        }

        /// <summary>
        /// After login, this makes up to five checks of whether the world can be entered, one
        /// second apart. Trace: checks run with nTry 0 to 4; after the fifth failure nTry is 4,
        /// which is above 3, so an error is logged and the flow ends. If a check fails while the
        /// role list is empty, a role is created instead and the flow ends.
        /// </summary>
        private IEnumerator StartBalcony()
        {
            CanMoveInBalcony = false;
            checkLoginStart = true;
            // Each pass builds a new CheckLogin, which starts a login, so once a failed attempt's
            // error window calls back, another login begins until GlobalData reports login.
            while (!Baidu.VR.Singleton<GlobalData>.Instance.IsLogin)
            {
                if (DllMain.curSpaceId == 0)
                    SetPlayerFeetAndLookDir(Vector3.zero, transform.forward);
                yield return new CheckLogin();
            }
            checkLoginStart = false;
            int nTry = 0;
            while (true)
            {
                // Cleared before each check so a true left from an earlier call cannot count as
                // success.
                DllMain.CanEnterWorld = false;
                yield return DllMain.CheckCanEnterWorld();
                if (DllMain.CanEnterWorld)
                {
                    CanMoveInBalcony = true;
                    DllMain.ApplyEnterWorldSpace(0, null);
                    if (DllMain.curPlatform != PlatformPath.VR)
                        Destroy(BaseMono.gameObject);
                    yield break;
                }
                // A null roles array skips this branch and is retried like any failed check.
                if (DllMain.roles != null && DllMain.roles.Length == 0)
                {
                    yield return IAvatarCreateService.CreateRole(gameObject);
                    yield return DllMain.CheckWorldSpaceList();
                    CanMoveInBalcony = true;
                    // Only VR with entry now allowed shows the guide; otherwise space 0 is entered
                    // directly and the flow waits for arrival and for loading to end.
                    if (DllMain.CanEnterWorld && DllMain.curPlatform == PlatformPath.VR)
                    {
                        yield return ShowGuide();
                    }
                    else
                    {
                        MainLogic.waitInitMainUI = false;
                        DllMain.ApplyEnterWorldSpace(0, null);
                        while (!inBigWorld)
                        {
                            yield return null;
                        }
                        while (ILoadingService.Service.IsLoading)
                        {
                            yield return null;
                        }
                    }
                    if (DllMain.curPlatform != PlatformPath.VR)
                    {
                        Destroy(BaseMono.gameObject);
                        AvatarPiplineMngr.Inst.ChangePipline(false);
                    }
                    yield break;
                }
                if (nTry > 3)
                {
                    CanMoveInBalcony = true;
                    LoggerUtils.LogError("[Zion] Balcony::StartBalcony Error roles:" + DllMain.roles?.Length);
                    if (DllMain.curPlatform != PlatformPath.VR)
                    {
                        Destroy(BaseMono.gameObject);
                        AvatarPiplineMngr.Inst.ChangePipline(false);
                    }
                    yield break;
                }
                nTry++;
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Wraps one login attempt as a wait step; the constructor subscribes and starts the login,
        /// so creating it is enough. Success finishes at once. Failure finishes only when the error
        /// window calls back, and that window's last argument is true on VR or outside
        /// StartBalcony's login wait.
        /// </summary>
        public class CheckLogin : CheckMainProcess
        {
            private string errorMessage = "";

            public CheckLogin()
            {
                MessageDispatcher.AddListener("NewInternalCoreEvent", OnInternalCoreEvent, true);
                ILoginService.Service.EventCenter.AddLisnter(OnLoginEvent);
                Login();
            }

            private void OnLoginEvent(Baidu.Meta.MCK.Login.EventType etype, object data)
            {
                switch (etype)
                {
                    case Baidu.Meta.MCK.Login.EventType.CloseLoginPage:
                        ReleaseAllUI();
                        break;
                    default:
                        break;
                }
            }
            public void Login()
            {
                ILoginService.Service.Login();
            }

            public void OnInternalCoreEvent(IMessage rMessage)
            {
                CoreEvent coreEvent = (CoreEvent)rMessage.Data;
                if (coreEvent.type == "LoginSuccessed")
                {
                    MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent);
                    ILoginService.Service.EventCenter.RemoveListener(OnLoginEvent);
                    ReleaseAllUI();
                    m_isDone = true;
                    Singleton2<MetaEntrance>.Instance.errorTipsReal = "";
                    Singleton2<Report>.Instance.ReportQueueLogin("01", "0", "");
                }
                else if (coreEvent.type == "LoginFailed")
                {
                    LoggerUtils.Log("Balcony: " + coreEvent.type, "RECTag");
                    MessageDispatcher.RemoveListener("NewInternalCoreEvent", OnInternalCoreEvent);
                    ILoginService.Service.EventCenter.RemoveListener(OnLoginEvent);
                    errorMessage = (string)coreEvent.data;
                    DllMain.ShowLoginErrorWindow(coreEvent, () =>
                    {
                        m_isDone = true;
                    }, DllMain.curPlatform == PlatformPath.VR || !checkLoginStart);

                    var msg = Singleton2<MetaEntrance>.Instance.errorTipsReal;
                    LoggerUtils.LogError("[Zion] LoginFailed:" + msg);
                    Singleton2<Report>.Instance.ReportQueueLogin("01", "1", msg);
                }
            }
        }

        /// <summary>
        /// Wraps the scene picker as a wait step: Show loads the ChooseScene prefab, and closing or
        /// picking finishes it. onChooseSceneLoaded runs before the window opens so the caller can
        /// fill the list.
        /// </summary>
        public class CheckChooseScene : CheckMainProcess
        {
            private GameObject chooseSceneObj = null;

            public Action<GameObject> onChooseSceneLoaded;
            public Action<int> onChooseScene;
            public void Show()
            {
                string path = Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ChooseScene.prefab");
                var handle = InternalAddressable.InstantiateAsync(path, null, false, true);
                handle.Completed += OnChooseSceneLoadComplete;
            }
            ~CheckChooseScene()
            {
            }

            private void OnChooseSceneLoadComplete(AsyncOperationHandle<GameObject> obj)
            {
                chooseSceneObj = obj.Result;
                var chooseScene = chooseSceneObj.GetComponent<Baidu.VR.Zion.DeveloperTool.ChooseScene>();
                chooseScene.Clear();
                chooseScene.btnClose.onClick.AddListener(OnBtnClick);
                chooseScene.onClick += OnChooseScene;
                onChooseSceneLoaded?.Invoke(chooseSceneObj);
                Singleton2<UIManager>.Instance.Open(chooseSceneObj);
            }

            private void OnChooseScene(int index, string name)
            {
                Singleton2<UIManager>.Instance.Close(chooseSceneObj);
                GameObject.Destroy(chooseSceneObj);
                // Invoked without a null check, so onChooseScene must be set before the user can
                // pick.
                onChooseScene.Invoke(index);
                m_isDone = true;
            }

            private void OnBtnClick()
            {
                Singleton2<UIManager>.Instance.Close(chooseSceneObj);
                GameObject.Destroy(chooseSceneObj);
                m_isDone = true;
            }
        }

        /// <summary>
        /// Write-only teleport switch; it acts only on VR and only when a MoveTeleport is in the
        /// scene.
        /// </summary>
        private bool CanMoveInBalcony
        {
            set
            {
                if (DllMain.curPlatform == PlatformPath.VR)
                {
                    Baidu.VR.MoveTeleport moveTeleport = GameObject.FindObjectOfType<MoveTeleport>();
                    if (moveTeleport != null)
                        moveTeleport.Active = value;
                }
            }
        }

        public override void Update()
        {
        }

        /// <summary>
        /// Enters space 0, waits for arrival and for loading to end, then runs the three guide
        /// steps in order and sends AllGuideComplete before removing the balcony.
        /// </summary>
        private IEnumerator ShowGuide()
        {
            MainLogic.waitInitMainUI = true;
            MainLogic.allGuideCompleted = true;
            // Keeps this object, and so this coroutine, alive through the scene change that
            // entering the world causes.
            DontDestroyOnLoad(gameObject);
            DllMain.ApplyEnterWorldSpace(0, null);
            while (!inBigWorld)
            {
                yield return null;
            }
            while (ILoadingService.Service.IsLoading)
            {
                yield return null;
            }
            yield return new CheckGuide1Complete();
            yield return new CheckGuide2Complete();
            yield return new CheckGuideXiaoduComplete();
            MainLogic.allGuideCompleted = false;
            MessageDispatcher.SendMessage("AllGuideComplete", 0f);
            Destroy(BaseMono.gameObject);
        }

        void OnPlayerGuideComplete()
        {
        }
    }
}
