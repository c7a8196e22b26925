/*
 * Root VR canvas that routes each BaseUI into a layer by its uiMode. Backgrounds, panels, windows,
 * suspensions, interactive items and tips each sit under their own transform, and panels, windows
 * and suspensions are handed to dedicated manager objects. Panels and windows opened by path are
 * instantiated through Addressables and cached by that path, so a later open of the same path
 * reuses the instance. On the VR platform, Update periodically repositions the canvas in front of
 * the headset, and Open snaps it there when no window or panel is showing. Window and blank clicks
 * arrive through OnUIEventListener and are forwarded to static actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MainUI.Bracelet;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.UI.Protocol;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.VR;
using Baidu.VR.IME.Keyboard;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR.Standard.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using LoggerUtils = Baidu.APPFramework.Utility.LoggerUtils;

namespace Hotfix.Standard.UI
{
public class UICanvas : XRBehaviour {
    public Transform panelTrans;
    public Transform windowTrans;
    public Transform tipsTrans;
    public Transform suspensionTrans;
    public Transform bgTrans;
    public Transform interactiveTrans;

    /// <summary>
    /// The managers are built in Awake from the layer transforms and track which panels, windows
    /// and suspensions are open; their counts decide whether Open re-centres the canvas.
    /// </summary>
    private WindowManager _windowManager;
    private PanelManager _panelManager;
    private SuspensionManagr _suspensionManager;

    private BraceletUI _braceletUI;
    public BraceletUI braceletUI {
        get => _braceletUI;
        set => _braceletUI = value;
    }

    private Canvas _canvas;

    public Camera UICamera => m_uiCamera;
    public Canvas mCanvas => _canvas;
    private Camera m_uiCamera;

    /// <summary>
    /// Both dictionaries map the path string used to open a UI to its BaseUI; in _winDict a null
    /// value marks a window whose load is still in progress.
    /// </summary>
    private Dictionary<string,BaseUI> _panelDict = new Dictionary<string, BaseUI>();
    private Dictionary<string,BaseUI> _winDict = new Dictionary<string, BaseUI>();

    /// <summary>
    /// UI_FAR is how far ahead of the headset the canvas is placed, and the look-at target is
    /// UI_FAR * DISTANCE = 6 units ahead; DISTANCE is also the drift that triggers repositioning.
    /// </summary>
    const float UI_HEIGHT = 0;
    const float UI_FAR = 3f;
    const float DISTANCE = 2f;
    /// <summary>
    /// Seconds between follow checks in Update; ChangeUiFollowTime replaces it.
    /// </summary>
    private float uiFollowTime = 1f;
    private VRUILocationType m_VRUILocationType = VRUILocationType.FixPos;

    #region 用户相关点击事件
    /// <summary>
    /// Half the canvas width, taken from sizeDelta.x in Awake; being static, it holds the value
    /// from the most recent Awake.
    /// </summary>
    public static float canvasW;
    public static Action OnWiondowClick;
    public static Action OnBlankClick;

    #endregion

    public override void Awake()
    {
        // Slots 0 to 3, 5 and 6 of ExtralDatas supply the layer roots; these must be assigned
        // before the managers below are constructed with them.
        panelTrans = BaseMono.ExtralDatas[0].parama;
        windowTrans = BaseMono.ExtralDatas[1].parama;
        tipsTrans = BaseMono.ExtralDatas[2].parama;
        suspensionTrans = BaseMono.ExtralDatas[3].parama;
        bgTrans = BaseMono.ExtralDatas[5].parama;
        interactiveTrans = BaseMono.ExtralDatas[6].parama;
        _windowManager = new WindowManager(windowTrans);
        _panelManager = new PanelManager(panelTrans);
        _suspensionManager = new SuspensionManagr(suspensionTrans);
        _canvas = BaseMono.GetComponent<Canvas>();
        canvasW = BaseMono.GetComponent<RectTransform>().sizeDelta.x / 2;
    }

    float passTime = 0;

    /// <summary>
    /// Following starts enabled, so on VR the canvas tracks the headset until StopMoveUI is called.
    /// </summary>
    private bool isMove = true;
    public void StartMoveUI() {
        isMove = true;
    }
    public void StopMoveUI() {
        // One final MoveUI runs when following stops, so the canvas is placed in front of the
        // player before it freezes.
        isMove = false;
        MoveUI();
    }

    public void ChangeUiFollowTime(float itime)
    {
        uiFollowTime = itime;
    }
    
    /// <summary>
    /// Moves the canvas to UI_FAR ahead of the headset only when it has drifted at least DISTANCE
    /// away, so small head motions leave it in place. For example, with the head at the origin
    /// facing +z and the canvas at (0,0,3), turning to face +x gives a target of (3,0,0). That is
    /// about 4.24 away, which is at least 2, so the canvas jumps.
    /// </summary>
    private void MoveUI()
    {
        Transform hmdTransform = Singleton2<Player>.Instance.hmdTransform;
        // The headset rotation is overwritten temporarily in the FixPos branch, so the original
        // angles are kept to restore it afterwards.
        Vector3 oldEuler = hmdTransform.eulerAngles;  //临时保存玩家面朝的方向信息
        // These first values keep the head's pitch and are used as-is only by FixCenter.
        Vector3 hmdPos = hmdTransform.position + hmdTransform.forward * UI_FAR;
        
        Vector3 targetPos = hmdTransform.position + hmdTransform.forward * UI_FAR * DISTANCE;
        switch (m_VRUILocationType) {
            case VRUILocationType.FixPos:
                // The forward point is taken with the yaw-only rotation (as Open does), so head
                // pitch does not pull the canvas nearer.
                hmdTransform.eulerAngles = new Vector3(0, hmdTransform.rotation.eulerAngles.y, 0);
                hmdPos = hmdTransform.position + hmdTransform.forward * UI_FAR;
                targetPos = hmdTransform.position + hmdTransform.forward * UI_FAR * DISTANCE;
                hmdTransform.eulerAngles = oldEuler;
                // The test point uses the headset's height rather than the pitched ray's height,
                // matching the height the canvas is given below, so looking up or down alone does
                // not trigger a move.
                var pos = new Vector3(hmdPos.x, hmdTransform.position.y - UI_HEIGHT, hmdPos.z);
                if (Vector3.Distance(pos ,BaseMono.transform.position) >= DISTANCE) {
                    BaseMono.transform.position = hmdPos;
                    // The canvas is placed at hmdPos before LookAt so it faces along the same ray,
                    // away from the viewer. Only its height is then replaced, which keeps the
                    // rotation.
                    BaseMono.transform.LookAt(targetPos); 
                    BaseMono.transform.position = new Vector3(hmdPos.x, hmdTransform.position.y - UI_HEIGHT, hmdPos.z);
                }
                break;
            // FixCenter uses the pitched forward, so the canvas can sit above or below eye level
            // and tilt with the gaze.
            case VRUILocationType.FixCenter:
                if (Vector3.Distance(hmdPos ,BaseMono.transform.position) >= DISTANCE) {
                    BaseMono.transform.position = hmdPos;
                    BaseMono.transform.LookAt(targetPos); 
                    BaseMono.transform.position = new Vector3(hmdPos.x, hmdPos.y - UI_HEIGHT, hmdPos.z);
                }
                break;
        }
    }

    /// <summary>
    /// On VR, while following is enabled, MoveUI runs once every uiFollowTime seconds; with 1
    /// second at 60 fps that is about every 60th frame.
    /// </summary>
    public override void Update()
    {
        var hmdTransform = Singleton2<Player>.Instance.hmdTransform;
        if (DllMain.curPlatform == PlatformPath.VR)
        {
            if (!isMove)
                return;

            passTime += Time.deltaTime;
            if (passTime >= uiFollowTime)
            {
                // The timer is reset to zero rather than reduced by uiFollowTime, so any overshoot
                // past the interval is dropped.
                passTime = 0;
                MoveUI();
            }
        }
    }

    /// <summary>
    /// Dispatches by the event name "Window" or "Blank" to the static actions; every path returns
    /// false.
    /// </summary>
    public override bool OnUIEventListener(string EventType, GameObject go)
    {
        if (EventType == "Window")
        {
            if (OnWiondowClick != null)
            {
                OnWiondowClick();
            }

            return false;
        }
        else if(EventType == "Blank")
        {
            if (OnBlankClick != null)
            {
                OnBlankClick();
            }
        }

        return false;
    }

    /// <summary>
    /// The Transform and GameObject overloads look up the BaseUI on the object and do nothing when
    /// none is attached.
    /// </summary>
    public void Open(Transform trans) {
        BaseUI ui = trans.GetComponent<BaseUI>();
        if (ui != null) {
            Open(ui);
        }
    }
    public void Open(GameObject go)
    {
        if (go == null) return;
        BaseUI ui = go.GetComponent<BaseUI>();
        if (ui != null)
        {
            Open(ui);
        }
    }

    /// <summary>
    /// Reuses the cached panel when one exists. Otherwise it resolves panelPath through
    /// AssetsCenter, instantiates it with Addressables and opens it through UIManager once loaded;
    /// the callback receives the BaseUI in both cases.
    /// </summary>
    public void OpenPanel(string panelPath, Action<BaseUI> callback = null)
    {
        if (_panelDict.ContainsKey(panelPath) && _panelDict[panelPath] != null) {
            if (_panelDict[panelPath] == null) {
                LoggerUtils.LogError("@UICanvas OpenPanel:" + panelPath + " null!");
            } else {
                Open(_panelDict[panelPath]);
                callback?.Invoke(_panelDict[panelPath]);
            }
        } else {
            if (!_panelDict.ContainsKey(panelPath) || _panelDict[panelPath] == null) {
                string absolutePath = Singleton2<AssetsCenter>.Instance.GetAssetsPath(panelPath);
                // Nothing is stored until the load completes, so a second call for the same path
                // during loading starts another load, and the later completion replaces the
                // dictionary entry.
                Addressables.InstantiateAsync(absolutePath).Completed += (obj) => {
                    GameObject instance = obj.Result;
                    _panelDict[panelPath] = instance.GetComponent<BaseUI>();
                    Singleton2<UIManager>.Instance.Open(instance);
                    callback?.Invoke(_panelDict[panelPath]);
                };
            }
        }
    }

    /// <summary>
    /// With absolutePath set, panelPath goes straight to Addressables without the AssetsCenter
    /// lookup; the cache key is panelPath either way.
    /// </summary>
    public void OpenPanel(string panelPath, Action<BaseUI> callback = null, bool absolutePath = false)
    {
        if (_panelDict.ContainsKey(panelPath) && _panelDict[panelPath] != null) {
            if (_panelDict[panelPath] == null) {
                LoggerUtils.LogError("@UICanvas OpenPanel:" + panelPath + " null!");
            } else {
                Open(_panelDict[panelPath]);
                callback?.Invoke(_panelDict[panelPath]);
            }
        } else {
            if (!_panelDict.ContainsKey(panelPath) || _panelDict[panelPath] == null) {
                string path = panelPath;
                if (!absolutePath) {
                    path = Singleton2<AssetsCenter>.Instance.GetAssetsPath(panelPath);
                }
                Addressables.InstantiateAsync(path).Completed += (obj) => {
                    GameObject instance = obj.Result;
                    _panelDict[panelPath] = instance.GetComponent<BaseUI>();
                    Singleton2<UIManager>.Instance.Open(instance);
                    callback?.Invoke(_panelDict[panelPath]);
                };
            }
        }
    }

    /// <summary>
    /// Returns null for a path that was never opened or has been destroyed.
    /// </summary>
    public BaseUI GetPanel(string panelPath)
    {
        if (_panelDict.ContainsKey(panelPath))
        {
            return _panelDict[panelPath];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Before loading, the path is recorded with a null entry, so a repeat call during the load
    /// neither starts another load nor opens anything, and that repeat call's callback is not
    /// invoked.
    /// </summary>
    public void OpenWindow(string winPath, Action<BaseUI> callback = null, bool absolutePath = false)
    {
        if (_winDict.ContainsKey(winPath) && _winDict[winPath] != null) {
            if (_winDict[winPath] == null) {
                LoggerUtils.LogError("@UICanvas OpenWindow:" + winPath + " null!");
            } else {
                Open(_winDict[winPath]);
                callback?.Invoke(_winDict[winPath]);
            }
        } else {
            if(!_winDict.ContainsKey(winPath)) {
                _winDict[winPath] = null;
                string path = winPath;
                if (!absolutePath) {
                    path = Singleton2<AssetsCenter>.Instance.GetAssetsPath(winPath);
                }
                Addressables.InstantiateAsync(path).Completed += (obj) => {
                    GameObject instance = obj.Result;
                    // If CloseWindowAndDestroy removed the entry while the load was running, the
                    // new instance is destroyed instead of being shown.
                    if (!_winDict.ContainsKey(winPath))
                    {
                        UnityEngine.Object.Destroy(instance);
                        return;
                    }
                    _winDict[winPath] = instance.GetComponent<BaseUI>();
                    Singleton2<UIManager>.Instance.Open(instance);
                    callback?.Invoke(_winDict[winPath]);
                };
            }
        }
    }

    /// <summary>
    /// Returns null both for an unknown path and for a window still loading.
    /// </summary>
    public BaseUI GetWindow(string winPath)
    {
        if (_winDict.ContainsKey(winPath))
        {
            return _winDict[winPath];
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// 关闭并销毁窗口
    /// </summary>
    public void CloseWindowAndDestroy(string path)
    {
        // A loaded window goes through Close first, so the window manager and joystick state are
        // updated before the object is destroyed.
        if (_winDict.ContainsKey(path))
        {
            // A window still loading has a null entry and is only removed here.
            if (_winDict[path] != null)
            {
                Close(_winDict[path]);
                UnityEngine.Object.Destroy(_winDict[path].gameObject);
            }

            _winDict.Remove(path);
        }
    }
    
    /// <summary>
    /// 关闭并销毁面板
    /// </summary>
    public void ClosePanelAndDestroy(string path)
    {
        if (_panelDict.ContainsKey(path))
        {
            Close(_panelDict[path]);
            if (_panelDict[path] != null)
            {
                UnityEngine.Object.Destroy(_panelDict[path].gameObject);
            }
            // The entry is dropped even when it held null, so the next OpenPanel for this path
            // loads afresh.
            _panelDict.Remove(path);
        }
    }
    
    /// <summary>
    /// With no names, every cached window is closed and removed, including ones still loading. With
    /// names, only loaded windows whose GameObject name matches are removed. Keys are copied to a
    /// list first because CloseWindowAndDestroy removes entries from _winDict during the loop.
    /// </summary>
    public void CloseAllWindowDestroy(params string[] names)
    {
        var keys = _winDict.Keys.ToList();
        for (int i = 0; i < keys.Count; i++)
        {
            if (names.Length > 0 && _winDict[keys[i]] != null && names.Contains(_winDict[keys[i]].gameObject.name))
            {
                CloseWindowAndDestroy(keys[i]);
            }
            else if (names.Length == 0)
            {
                CloseWindowAndDestroy(keys[i]);
            }
        }
    }
    
    /// <summary>
    /// Applies the same selection rule as CloseAllWindowDestroy to _panelDict, matching on the
    /// panel GameObject's name.
    /// </summary>
    public void CloseAllPanelDestroy(params string[] names)
    {
        var keys = _panelDict.Keys.ToList();
        for (int i = 0; i < keys.Count; i++)
        {
            if (names.Length > 0 && names.Contains(_panelDict[keys[i]].gameObject.name))
            {
                ClosePanelAndDestroy(keys[i]);
            }
            else if (names.Length == 0)
            {
                ClosePanelAndDestroy(keys[i]);
            }
        }
    }
    
    /// <summary>
    /// A null object is logged and ignored; an object without a BaseUI is ignored silently.
    /// </summary>
    public void Close(GameObject go)
    {
        if (go == null)
        {
            LoggerUtils.LogError("@UICanvas Close , go is null!");
            return;
        }
        BaseUI ui = go.GetComponent<BaseUI>();
        if (ui != null)
        {
            Close(ui);
        }
    }

    public void Close(Transform trans)
    {
        BaseUI ui = trans.GetComponent<BaseUI>();
        if (ui != null)
        {
            Close(ui);
        }
    }

    /// <summary>
    /// Closes what the three managers and PopUIManager hold; UIs parented directly to the
    /// background, interactive or tips layers, and both path caches, are left as they are.
    /// </summary>
    public void CloseAllUI()
    {
        _windowManager.CloseAll();
        _panelManager.CloseAll();
        _suspensionManager.CloseAll();
        
        //关闭单个继续弹出的
        Singleton<PopUIManager>.Inst.CloseAll();
    }

    /// <summary>
    /// Steps run in order: joystick state, location type for MoveUI, a possible canvas re-centre,
    /// then placement in a layer. HANDOP UIs leave joystick state untouched; others block or
    /// restore it according to playerCanMove.
    /// </summary>
    public void Open(BaseUI ui)
    {
        if (ui.uiMode != UIMode.HANDOP)
        {
            if (ui.playerCanMove == false)
            {
                // 禁止玩家摇杆操作
                DllMain.ForbidPlayerJoystickOp();
            }
            else
            {
                // 恢复玩家摇杆操作
                DllMain.ResumePlayerJoystickOp();
            }
        }
        
        // The most recently opened UI decides how later MoveUI calls position the canvas.
        m_VRUILocationType = ui.VRUiLocationType;
        if (DllMain.curPlatform == PlatformPath.VR)
        {
            // The canvas is re-centred only when no window or panel is open, so opening a second
            // UI does not move the one already showing.
            if (Singleton2<Player>.Instance.hmdTransform != null 
                && _windowManager.WindowCount == 0 
                && _panelManager.PanelCount == 0)
            {
                Transform hmdTransform = Singleton2<Player>.Instance.hmdTransform;
                Vector3 oldEuler = hmdTransform.eulerAngles;  //临时保存玩家面朝的方向信息
                hmdTransform.eulerAngles = new Vector3(0, hmdTransform.rotation.eulerAngles.y, 0);
                Vector3 hmdPos = hmdTransform.position + hmdTransform.forward * UI_FAR;
                Vector3 targetPos = hmdTransform.position + hmdTransform.forward * UI_FAR * DISTANCE;
                hmdTransform.eulerAngles = oldEuler;

                BaseMono.transform.position = hmdPos;
                BaseMono.transform.LookAt(targetPos);
                BaseMono.transform.position = new Vector3(hmdPos.x, hmdTransform.position.y - UI_HEIGHT, hmdPos.z);
                if (VRKeyboard.Instance != null)
                {
                    // The keyboard is put 1.5 units below hmdPos and 1 unit back along its
                    // previous direction from the headset, facing that direction. For example, a
                    // keyboard straight ahead on +z gives a normalised direction of (0,0,1), so it
                    // lands at hmdPos + (0,-1.5,-1).
                    var keyDir = VRKeyboard.Instance.transform.position - hmdTransform.position;
                    VRKeyboard.Instance.transform.position = hmdPos + new Vector3(0, -1.5f, 0) - keyDir.normalized * 1f;
                    VRKeyboard.Instance.transform.forward = keyDir;
                }
            }
        }
        

        if (ui.uiMode == UIMode.BG)
        {
            // Passing false keeps the UI's local layout under its new parent instead of preserving
            // its world position.
            ui.transform.SetParent(bgTrans, false);
            ui.transform.gameObject.SetActive(true);
        }
        else if(ui.uiMode == UIMode.PANEL)
        {
            if (ui.isSocketPanel)
            {
                // Socket panels are shown by the bracelet, so braceletUI must be assigned before
                // any such panel is opened.
                _braceletUI.ShowSocketUI(ui);
            }
            else
            {
                _panelManager.OpenPanel(ui);
            }
        }
        else if (ui.uiMode == UIMode.WINDOW)
        {
            _windowManager.OpenWindow(ui);
        }
        else if (ui.uiMode == UIMode.SUSPENSION)
        {
            _suspensionManager.OpenSuspention(ui);
        } 
        else if (ui.uiMode == UIMode.INTERACTIVE) {
            ui.transform.SetParent(interactiveTrans, false);
            ui.transform.gameObject.SetActive(true);
        }
        else
        {
            // Every mode not matched above ends up in the tips layer.
            ui.transform.SetParent(tipsTrans, false);
            ui.transform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Resumes joystick control only when the closing UI had blocked it, and hands the UI back to
    /// the same owner Open used. Background UIs fall through to the last branch and are simply
    /// deactivated.
    /// </summary>
    public void Close(BaseUI ui)
    {
        if (ui.uiMode != UIMode.HANDOP) {
            if (ui.playerCanMove == false)
                DllMain.ResumePlayerJoystickOp();
        }
        if (ui.uiMode == UIMode.PANEL)
        {
            if (ui.isSocketPanel)
            {
                _braceletUI.BackSocketUI();
            }
            else
            {
                _panelManager.BackPanel(ui);
            }
        }
        else if (ui.uiMode == UIMode.WINDOW )
        {
            _windowManager.HideWindow(ui);
        }
        else if (ui.uiMode == UIMode.SUSPENSION)
        {
            _suspensionManager.Hide(ui);
        }
        else if(ui.uiMode == UIMode.INTERACTIVE) {
            ui.gameObject.SetActive(false);
        }
        else
        {
            ui.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hiding turns off the panel, suspension and background roots and hides each cached window
    /// whose path key is not in names. Showing only reactivates the three roots, so hidden windows
    /// stay hidden. Here names are compared with dictionary keys, which are paths, not GameObject
    /// names.
    /// </summary>
    public void HideOrShowAllUI(bool bhide, params string[] names)
    {
        Utils.SetActive(panelTrans, !bhide);
        Utils.SetActive(suspensionTrans, !bhide);
        Utils.SetActive(bgTrans, !bhide);
        if (bhide)
        {
            foreach (var kv in _winDict)
            {
                if (names == null || !names.Contains(kv.Key))
                {
                    _windowManager.HideWindow(kv.Value);
                }
            }
        }
    }

    /// <summary>
    /// These counts come from the managers, and Open checks the window and panel counts to decide
    /// whether to re-centre the canvas.
    /// </summary>
    public int GetUIWindowCount()
    {
        return _windowManager.WindowCount;
    }
    public int GetUIPanelCount()
    {
        return _panelManager.PanelCount;
    }
    public int GetUISuspensionCount()
    {
        return _suspensionManager.Count;
    }
}
}
