// Stand-in of the app's MainUI module: the main UI, its status bar, panel registry, bracelet, meeting manager and service.
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Core;
using com.ootii.Messages;
using UnityEngine;

namespace Baidu.Meta.MCK.MainUI
{
    public enum LogicMsg { DestroyBalconyWindow }

    /// <summary>The main UI: its parts are shown and hidden through flags a test can read.</summary>
    public class MainUI : MonoBehaviour
    {
        private static MainUI instance;
        public static MainUI Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("MainUI").AddComponent<MainUI>();
                }
                return instance;
            }
        }

        public Transform PhoneOperationWindow;
        public bool MainUIShown { get; private set; } = true;
        public bool MiniMapShown { get; private set; } = true;
        public bool PanelOpen { get; private set; }
        public bool OnlyJoyStick { get; private set; }
        public string DisplayedParts { get; private set; } = "";

        private void Awake()
        {
            instance = this;
            PhoneOperationWindow = new GameObject("PhoneOperationWindow").transform;
            PhoneOperationWindow.SetParent(transform, false);
        }

        public void OpenMainUIPanel() => PanelOpen = true;
        public void CloseMainUIPanel() => PanelOpen = false;
        public void DisplayMainUIParts(string parts) => DisplayedParts = parts;
        public void SetAvatarActionBtnsState() { }
        public void SetOnlyShowJoyStick(bool only) => OnlyJoyStick = only;
        public void showMainUI(IMessage msg) => MainUIShown = true;
        public void hideMainUI(IMessage msg) => MainUIShown = false;
        public void showMiniMap(IMessage msg) => MiniMapShown = true;
        public void hideMiniMap(IMessage msg) => MiniMapShown = false;
    }

    /// <summary>The status bar of the main UI (microphone, bag, emoji, settings buttons).</summary>
    public class StatusBar : MonoBehaviour
    {
        private static StatusBar instance;
        public static StatusBar Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("StatusBar").AddComponent<StatusBar>();
                }
                return instance;
            }
        }

        public static GameObject _friendPanel;
        public static int PhotoRedDot { get; private set; }
        public static void SetPhotoRedDot(int count) => PhotoRedDot = count;

        public bool micEnabled;
        public bool needMuteMic;
        public int MuteCountDown { get; private set; }
        public List<string> Events { get; } = new List<string>();

        private void Awake() => instance = this;

        public void MuteMicroPhone() => micEnabled = false;
        public void OpenMicroPhone() => micEnabled = true;
        public void StartMuteCountDown(int seconds) => MuteCountDown = seconds;
        public void CloseRedDot() => Events.Add(nameof(CloseRedDot));
        public void OpenBag() => Events.Add(nameof(OpenBag));
        public void ShowEmojiPanel() => Events.Add(nameof(ShowEmojiPanel));
        public void OpenIntegratedPanel() => Events.Add(nameof(OpenIntegratedPanel));
        public void OnSettingsBtnClicked() => Events.Add(nameof(OnSettingsBtnClicked));
        public void WakeUpXiaodu() => Events.Add(nameof(WakeUpXiaodu));
        public void OnUIEventListener(string name, object data) => Events.Add(name);
    }

    /// <summary>The main UI's panels by name.</summary>
    public class UIManager
    {
        public static UIManager Instance { get; } = new UIManager();
        private readonly Dictionary<string, GameObject> panels = new Dictionary<string, GameObject>();
        public void AddPanel(string name, GameObject panel) => panels[name] = panel;
        public GameObject GetPanel(string name) => panels.TryGetValue(name, out var p) ? p : null;
    }

    public class PlayerUI
    {
        public bool ShellCountActive { get; private set; }
        public void SetShellConutActive(bool active) => ShellCountActive = active;
    }

    /// <summary>The main UI service of the app.</summary>
    [ServiceReference("MainUI", "MainUI")]
    public interface IMainUIService : Baidu.APPFramework.Protocol.IService
    {
        void ShowVRBracelet(Action<GameObject> onLoaded);
    }

    public class MainUIService : IMainUIService
    {
        /// <summary>Hands a blank bracelet placeholder over on the next frame.</summary>
        public void ShowVRBracelet(Action<GameObject> onLoaded) => EngineLoop.Post(() => onLoaded?.Invoke(GameObject.Placeholder("Bracelet")));
    }

    [ServiceProvider("MainUI", "MainUI")]
    public class MainUIServiceFetcher : CachedServiceFetcher<IMainUIService>
    {
        protected override IMainUIService CreateService() => new MainUIService();
    }
}

namespace Baidu.Meta.MCK.MainUI.Adaptor
{
    public interface IMainUIServiceAdaptor : Baidu.Meta.MCK.MetaCore.Adaptor.IAdaptor { }
}

namespace Baidu.Meta.MCK.MainUI.Bracelet
{
    /// <summary>The wrist bracelet model: its trigger is opened and closed.</summary>
    public class BraceletModel
    {
        public static BraceletModel Instance { get; } = new BraceletModel();
        public bool TriggerOpen { get; private set; }
        public void OpenTrigger() => TriggerOpen = true;
        public void CloseTrigger() => TriggerOpen = false;
    }

    public class BraceletSocket
    {
        public bool MainActive { get; private set; }
        public void SetBracelteMainActive(bool active) => MainActive = active;
    }

    /// <summary>The bracelet UI: messages and socket panels it holds.</summary>
    public class BraceletUI : MonoBehaviour
    {
        public BraceletSocket SocketUITrans = new BraceletSocket();
        public List<GameObject> Messages { get; } = new List<GameObject>();
        public Baidu.Meta.MCK.UI.Protocol.BaseUI SocketUI { get; private set; }
        public void AddMessage(GameObject message) => Messages.Add(message);
        public void ShowSocketUI(Baidu.Meta.MCK.UI.Protocol.BaseUI ui) => SocketUI = ui;
        public void BackSocketUI() => SocketUI = null;
    }
}

namespace Baidu.Meta.MCK.MainUI.Meeting
{
    public enum MeetingMsg { UpdateEntrance }

    public class MeetingManager
    {
        public static MeetingManager Inst => Baidu.Meta.MCK.MetaCore.Singleton<MeetingManager>.Inst;
        public int MeetId { get; set; }
        public List<int> Requested { get; } = new List<int>();

        /// <summary>Asks to go to the conference hall of the meeting (recorded; the switch follows as core events).</summary>
        public void GotoConferenceHall(int meetId)
        {
            MeetId = meetId;
            Requested.Add(meetId);
        }
    }
}
