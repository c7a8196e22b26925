// Stand-in of the app's UI module: the UI manager (opens and closes windows), tips, remind windows and other UI components.
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.MainUI.Bracelet;
using Baidu.Meta.MCK.UI.Protocol;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Baidu.Meta.MCK.UI
{
    /// <summary>Shows and hides the app's windows and panels; windows loaded by path are blank placeholders.</summary>
    public class UIManager : MonoBehaviour
    {
        public static UIManager Instance => Baidu.VR.Singleton2<UIManager>.Instance;

        public Transform panelTrans;
        public Transform interactiveTrans;
        public Canvas mCanvas;
        public BraceletUI braceletUI;
        public Func<Transform> GetHmdTrans;
        public List<GameObject> Opened { get; } = new List<GameObject>();
        private readonly Dictionary<string, BaseUI> panels = new Dictionary<string, BaseUI>();
        private readonly Dictionary<string, BaseUI> windows = new Dictionary<string, BaseUI>();

        private void Awake()
        {
            panelTrans = new GameObject("Panels").transform;
            panelTrans.SetParent(transform, false);
            interactiveTrans = new GameObject("Interactive").transform;
            interactiveTrans.SetParent(transform, false);
            braceletUI = new GameObject("Bracelet").AddComponent<BraceletUI>();
            braceletUI.transform.SetParent(transform, false);
        }

        public void Open(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            go.SetActive(true);
            if (!Opened.Contains(go))
            {
                Debug.Log($"[app] window open: {go.name}");
                Opened.Add(go);
            }
        }

        public void Open(Transform t) => Open(t != null ? t.gameObject : null);
        public void Open(BaseUI ui) => Open(ui != null ? ui.gameObject : null);

        public void Close(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            go.SetActive(false);
            Opened.Remove(go);
        }

        public void Close(Transform t) => Close(t != null ? t.gameObject : null);
        public void Close(BaseUI ui) => Close(ui != null ? ui.gameObject : null);

        public void CloseAllUI()
        {
            foreach (var go in Opened.ToArray())
            {
                Close(go);
            }
        }

        public void OpenPanel(string path, Action<BaseUI> callback = null, bool absolutePath = false) => Load(path, panels, callback);
        public void OpenPanel(string path, GameObject panel)
        {
            var ui = panel.GetComponent<BaseUI>();
            panels[path] = ui;
            Open(panel);
        }
        public BaseUI GetPanel(string path) => panels.TryGetValue(path, out var ui) ? ui : null;
        public void OpenWindow(string path, Action<BaseUI> callback = null, bool absolutePath = false) => Load(path, windows, callback);
        public BaseUI GetWindow(string path) => windows.TryGetValue(path, out var ui) ? ui : null;
        public int GetUIWindowCount() => OpenCount(windows);
        public int GetUIPanelCount() => OpenCount(panels);

        public void CloseAllWindowDestroy() => DestroyAll(windows);
        public void CloseAllPanelDestroy() => DestroyAll(panels);

        public void HideOrShowAllUI(bool hide, params string[] names)
        {
            foreach (var go in Opened)
            {
                go.SetActive(!hide);
            }
        }

        public void HideOrShowOtherLayerExceptThisUI(bool hide, string name) { }

        /// <summary>Opens a blank placeholder named after the path on the next frame.</summary>
        private void Load(string path, Dictionary<string, BaseUI> into, Action<BaseUI> callback)
        {
            EngineLoop.Post(() =>
            {
                if (!into.TryGetValue(path, out var ui) || ui == null)
                {
                    ui = GameObject.Placeholder(path).GetComponent<BaseUI>();
                    into[path] = ui;
                }
                Open(ui);
                callback?.Invoke(ui);
            });
        }

        private int OpenCount(Dictionary<string, BaseUI> uis)
        {
            int count = 0;
            foreach (var ui in uis.Values)
            {
                if (ui != null && Opened.Contains(ui.gameObject))
                {
                    count++;
                }
            }
            return count;
        }

        private void DestroyAll(Dictionary<string, BaseUI> uis)
        {
            foreach (var ui in uis.Values)
            {
                if (ui != null)
                {
                    Close(ui);
                    Destroy(ui.gameObject);
                }
            }
            uis.Clear();
        }
    }

    /// <summary>Toast tips: recorded in <see cref="Shown"/> and written to the log.</summary>
    public static class Utils
    {
        public static List<string> Shown { get; } = new List<string>();

        public static void ShowTips(string text)
        {
            Shown.Add(text);
            Debug.Log("[Tips] " + text);
        }
    }

    public static class Tips
    {
        public static void ShowTips(string text) => Utils.ShowTips(text);
    }

    /// <summary>Prop tips: the text around the prop's icon, shown as a tip.</summary>
    public static class PropTips
    {
        public static void ShowTips(string left, Sprite icon, string right) => Utils.ShowTips(left + right);
    }

    public enum RemindWindowType
    {
        Confirm, DoubleBtn, Dual, Full, One, OneButton, OneChoose, OnlyConfirm, SigleBtn, TextWithTwoButtons, Two, TwoChoose,
        TwoChoosen, WithoutCancelBtn, oneBtnAndTitle,
    }

    public enum RemindWindowColor { Normal, Blue, Dark, Green, Red, White, TipsOpenScoiancConfirmColor }

    /// <summary>The common message box: its buttons raise the confirm and cancel events.</summary>
    public class CommonRemindWindow : MonoBehaviour
    {
        public Button confirmBtn;
        public Button cancelBtn;
        public Text titleText;
        public Text content;
        public Text cancelBtnTxt;
        public Text confirmBtnTxt;
        public Text remainTimeTxt;
        public UnityEvent onConfirmClick = new UnityEvent();
        public UnityEvent onCancelClick = new UnityEvent();
        public RemindWindowType Type { get; private set; }
        public RemindWindowColor Color { get; private set; }

        private void Awake()
        {
            confirmBtn ??= transform.Find("ConfirmBtn")?.GetComponent<Button>() ?? new GameObject("ConfirmBtn").AddComponent<Button>();
            cancelBtn ??= transform.Find("CancelBtn")?.GetComponent<Button>() ?? new GameObject("CancelBtn").AddComponent<Button>();
            titleText ??= transform.Find("Title")?.GetComponent<Text>();
            content ??= transform.Find("Content")?.GetComponent<Text>();
            confirmBtnTxt ??= confirmBtn.transform.Find("Text")?.GetComponent<Text>();
            remainTimeTxt ??= transform.Find("RemainTime")?.GetComponent<Text>();
            confirmBtn.onClick.AddListener(() => onConfirmClick.Invoke());
            cancelBtn.onClick.AddListener(() => onCancelClick.Invoke());
        }

        public void Init(string title, string content, RemindWindowType type, string cancelText, string confirmText, RemindWindowColor color = RemindWindowColor.Normal)
        {
            Type = type;
            Color = color;
            if (titleText != null)
            {
                titleText.text = title;
            }
            if (this.content != null)
            {
                this.content.text = content;
            }
            if (cancelBtnTxt != null)
            {
                cancelBtnTxt.text = cancelText;
            }
            if (confirmBtnTxt != null)
            {
                confirmBtnTxt.text = confirmText;
            }
        }
    }

    /// <summary>The privacy agreement window.</summary>
    public class PrivacyProtection : MonoBehaviour
    {
        public UnityEvent onAgreeClick = new UnityEvent();
        public UnityEvent onDisagreeClick = new UnityEvent();
    }

    /// <summary>The queue window shown while waiting to enter.</summary>
    public class WaitPanel : MonoBehaviour
    {
        public AudioSource audioSource;
        public Button continueBtn;
        public Button logOutBtn;
        public Button muteBtn;
        public Button noticeBtn;
        public GameObject musicMute;
        public GameObject musicUnmute;
        public Text version;

        private void Awake()
        {
            T Part<T>(string name) where T : Component => transform.Find(name)?.GetComponent<T>() ?? new GameObject(name).AddComponent<T>();
            audioSource ??= GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            continueBtn ??= Part<Button>("ContinueBtn");
            logOutBtn ??= Part<Button>("LogOutBtn");
            muteBtn ??= Part<Button>("MuteBtn");
            noticeBtn ??= Part<Button>("NoticeBtn");
            musicMute ??= transform.Find("MusicMute")?.gameObject ?? new GameObject("MusicMute");
            musicUnmute ??= transform.Find("MusicUnmute")?.gameObject ?? new GameObject("MusicUnmute");
            version ??= Part<Text>("Version");
        }
    }

    /// <summary>A notice window: a title and a text.</summary>
    public class UINoticePanel : MonoBehaviour
    {
        public string Title { get; private set; }
        public string Content { get; private set; }

        public void Init(string title, string content)
        {
            Title = title;
            Content = content;
        }
    }

    public class VoiceInterationWindow : MonoBehaviour
    {
        public int FirstTipsShown { get; private set; }
        public void ShowFirstTips() => FirstTipsShown++;
    }

    /// <summary>Raises <see cref="onDrag"/> for drags over its object.</summary>
    public class UIDragHandler : MonoBehaviour
    {
        public Action<PointerEventData> onDrag;
    }
}
