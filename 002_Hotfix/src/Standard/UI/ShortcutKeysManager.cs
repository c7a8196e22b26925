/*
 * Static state for keyboard shortcuts that toggle feature windows. _currType records which
 * shortcut window counts as open, and _currObj holds an optional object for it. SwitchOnOff sends
 * a key to a per-feature handler: when nothing is tracked, the handler usually opens the feature
 * through the main status bar; when the same feature is tracked, it closes it, usually with a
 * message. Every entry point does nothing until SetIsWorking(true), and SetIsWorking(false)
 * forgets the tracked window. Other code reports opens and closes through ShowingWindow,
 * HidingWindow, or the HidingWindow message registered by Init.
 */
using System;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using com.ootii.Messages;
using Hotfix.Standard.UI;
using UnityEngine;
using MainUI = Baidu.Meta.MCK.MainUI;

namespace Hotfix.Standard.UI
{
    public class ShortcutKeysManager
    {
        #region KEYS

        /// <summary>
        /// Message names sent to close or toggle the matching windows. CouponInputWindow closes on
        /// KEY_PROFILE.
        /// </summary>
        public const string KEY_RADIO = "ShortcutKey_Radio";
        public const string KEY_TRANSFER = "ShortcutKey_Transfer";
        public const string KEY_FRIEND = "ShortcutKey_Friend";
        public const string KEY_AlBUM = "ShortcutKey_Album";
        public const string KEY_PHOTO = "ShortcutKey_Photo";
        public const string KEY_BAG = "ShortcutKey_Bag";
        public const string KEY_CHAT = "ShortcutKey_Chat";
        public const string KEY_SETTING = "ShortcutKey_Setting";
        public const string KEY_PROFILE = "ShortcutKey_Profile";
        public const string KEY_MAP_SHOW = "ShortcutKey_Map_Show";
        public const string KEY_MAP_HIDE = "ShortcutKey_Map_Hide";

        #endregion

        /// <summary>
        /// HidingWindow message data is parsed into this enum, so a name such as "Map" or a number
        /// such as "3" both work.
        /// </summary>
        public enum KeyType : int
        {
            None = (int)0,
            Microphone = (int)1,
            Radio = (int)2,
            Map = (int)3,
            Transfer = (int)4,
            Friend = (int)5,
            Album = (int)6,
            Profile = (int)7,
            Setting = (int)8,
            Chat = (int)9,
            VoiceAI = (int)10,
            Photo = (int)11,
            Bag = (int)12,
            GoBigWorld = (int)13,
            GoMySpace = (int)14,
            Guide = (int)15,
        }

        /// <summary>
        /// Master switch: while false, every public entry point returns at once.
        /// </summary>
        static bool isWorking = false;
        public static bool IsWorking { get => isWorking; }

        /// <summary>
        /// None means no shortcut window is tracked, which is the only state in which CanOpened is
        /// true.
        /// </summary>
        static KeyType _currType = KeyType.None;
        static GameObject _currObj;

        public static void Init()
        {
            MessageDispatcher.AddListener("HidingWindow", OnHidingWindowEvent);
        }

        static void OnHidingWindowEvent(IMessage rMessage)
        {
            // A parse failure or the None value is ignored.
            var typeStr = (string)rMessage.Data;
            if (Enum.TryParse(typeStr, out KeyType type))
            {
                if (type == KeyType.None) { return; }
                HidingWindow(type);
            }
        }

        public static void SetIsWorking(bool b)
        {
            isWorking = b;
            if (!isWorking)
            {
                _currType = KeyType.None;
                _currObj = null;
            }
        }

        public static void ShowingWindow(KeyType type, GameObject go = null)
        {
            if (!isWorking) return;
            _currType = type;
            _currObj = go;
        }

        /// <summary>
        /// The type argument is ignored: any call resets to None, and _currObj is left unchanged.
        /// </summary>
        public static void HidingWindow(KeyType type = KeyType.None)
        {
            if (!isWorking) return;
            _currType = KeyType.None;
        }

        static bool CanOpened()
        {
            return _currType == KeyType.None;
        }

        /// <summary>
        /// True if any active child of UIManager's panel root has a name containing the text. For
        /// example, "TinyMap" matches a child named "TinyMap(Clone)".
        /// </summary>
        static bool FindChild(string name)
        {
            var count = UIManager.Instance.panelTrans.childCount;
            if (count == 0) return false;

            for (int i = 0; i < count; i++)
            {
                var child = UIManager.Instance.panelTrans.GetChild(i).gameObject;
                if (child != null && child.name.Contains(name) && child.activeSelf)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Open and Close window
        /// </summary>
        public static void SwitchOnOff(KeyType key)
        {
            if (!isWorking) return;

            // When nothing is tracked but other UI is open, the key is swallowed. That means two
            // or more windows and panels, or exactly one that is not FriendRequest. If the tiny
            // map or settings is among them, _currType adopts it. Example: pressing any key with
            // TinyMap open sets Map and returns, and the next Map press closes the map.
            if (_currType == KeyType.None)
            {
                var count = UIManager.Instance.GetUIWindowCount() + UIManager.Instance.GetUIPanelCount();
                if (count > 1 || (count == 1 && !FindChild("FriendRequest")))//好友申请窗口不算
                {
                    if (FindChild("TinyMap"))
                    {
                        _currType = KeyType.Map;
                    }
                    else if(FindChild("SettingsWindow"))
                    {
                        _currType = KeyType.Setting;
                    }
                    return;
                }
            }

            // GoBigWorld, Guide and None have no case here, so those keys do nothing.
            switch (key)
            {
                case KeyType.Microphone:
                    ON_OFF_Microphone();
                    break;
                case KeyType.Radio:
                    DisplayItem(key, KEY_RADIO, "Open_RadioFeature");
                    break;
                case KeyType.Map:
                    DisPlayMap();
                    break;
                case KeyType.Transfer:
                    DisplayItem(key, KEY_TRANSFER, "To_Meeting");
                    break;
                case KeyType.Friend:
                    DisplayItem(key, KEY_FRIEND, "Open_FriendList");
                    break;
                case KeyType.Album:
                    DisplayItem(key, KEY_AlBUM, "Open_Photo");
                    break;
                case KeyType.Profile:
                    DisplayProfile();
                    break;
                case KeyType.Setting:
                    DisplaySetting();
                    break;
                case KeyType.Chat:
                    DisplayChat(key, "Open_FriendChat");
                    break;
                case KeyType.VoiceAI:
                    DisPlayXiaodu();
                    break;
                case KeyType.Photo:
                    DisplayItem(key, KEY_PHOTO, "Open_TakePhoto");
                    break;
                case KeyType.Bag:
                    DisplayItem(key, KEY_BAG, "OpenBackpack");
                    break;
                case KeyType.GoMySpace:
                    GoMySpace(KeyType.GoMySpace);
                    break;
            }
        }

        public static void OnConfirm()
        {
            if (!isWorking) return;
            // With the GoMySpace dialog tracked and the player already in their own space copy,
            // the code shows a tip, resets position, and closes and destroys the dialog.
            // Otherwise, if the dialog exists, it sends the transfer request to the player's space
            // copy.
            if (_currType == KeyType.GoMySpace)
            {
                if (DllMain.IsInPersonSpace && DllMain.IsInMyCopy)
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips("已经在自己的空间了");
                    Singleton<NPCTrans.TransUIMgr>.Inst.InitPosInSpace();

                    HidingWindow(KeyType.GoMySpace);
                    Singleton2<UIManager>.Instance.Close(_currObj);
                    UnityEngine.Object.Destroy(_currObj);
                }
                else if (_currObj)
                {
                    Singleton2<Baidu.VR.Player>.Instance.GetComponentInChildren<NetworkAvatar>().SendInteractionRequest($"#trans_personal_copy  {Singleton2<NetworkManager>.Instance.MySpaceCopyId}", (errorCode, message) =>
                    {
                    });

                    // The state is cleared right after sending, without waiting for the reply.
                    _currObj = null;
                    _currType = KeyType.None;
                }
            } else
            {
                // Any key other than GoMySpace opens chat, but only when nothing is tracked.
                if (CanOpened()) SwitchOnOff(KeyType.Chat);
            }
        }

        public static void OnEscTriggered()
        {
            if (!isWorking) return;
            // Esc acts only on chat, sending KEY_CHAT for the chat window to handle.
            if (_currType == KeyType.Chat)
            {
                MessageDispatcher.SendMessage(KEY_CHAT);
            }
        }

        /// <summary>
        /// With nothing tracked, GoMySpace calls DllMain.ResetScene. With the GoMySpace dialog
        /// tracked, the same key closes and destroys it. Any other tracked window makes the key do
        /// nothing.
        /// </summary>
        static void GoMySpace(KeyType currType)
        {
            if (_currObj == null && _currType == KeyType.None)
            {
                DllMain.ResetScene();
            }
            else
            {
                if (_currType == currType)
                {
                    UIManager.Instance.Close(_currObj);
                    UnityEngine.Object.Destroy(_currObj);
                    _currType = KeyType.None;
                }
            }
        }

        /// <summary>
        /// Toggle used by most features: it opens by passing uiTypeName to the status bar as a UI
        /// event and closes by sending the feature's message. _currType is not set here, so the
        /// close branch fires only after something has recorded the type through ShowingWindow.
        /// </summary>
        static void DisplayItem(KeyType type, string message, string uiTypeName)
        {
            if (CanOpened())
            {
                MainUI.StatusBar.Instance.OnUIEventListener(uiTypeName, null);
            }
            else if (_currType == type)
            {
                MessageDispatcher.SendMessage(message);
            }
        }

        static void DisplayChat(KeyType type, string uiTypeName)
        {
            // Chat records its type before opening, and a second press does nothing; it is closed
            // through Esc via OnEscTriggered.
            if (_currType != KeyType.Chat)
            {
                _currType = type;
                MainUI.StatusBar.Instance.OnUIEventListener(uiTypeName, null);
            }
        }

        static void DisplaySetting()
        {
            if (CanOpened())
            {
                MainUI.StatusBar.Instance.OnSettingsBtnClicked();
            }
            else if (_currType == KeyType.Setting)
            {
                // Settings closes by sending KEY_SETTING and, if an object was recorded, also
                // closing and destroying it.
                MessageDispatcher.SendMessage(KEY_SETTING);

                if (_currObj)
                {
                    UIManager.Instance.Close(_currObj);
                    UnityEngine.Object.Destroy(_currObj);
                    _currObj = null;
                }
            }
        }

        static void DisplayProfile()
        {
            // Unlike DisplayItem, Profile records its own type on open and resets it on close.
            if (CanOpened())
            {
                MainUI.StatusBar.Instance.OpenIntegratedPanel();
                _currType = KeyType.Profile;
            }
            else if (_currType == KeyType.Profile)
            {
                MessageDispatcher.SendMessage(KEY_PROFILE);
                _currType = KeyType.None;
            }
        }

        static void DisPlayXiaodu()
        {
            // Opening records VoiceAI; closing goes through VoiceCheck.CloseXiaoDuAI and does not
            // change _currType here.
            if (CanOpened())
            {
                MainUI.StatusBar.Instance.WakeUpXiaodu();
                _currType = KeyType.VoiceAI;
            }
            else if (_currType == KeyType.VoiceAI)
            {
                Singleton2<VoiceCheck>.Instance.CloseXiaoDuAI();
            }
        }

        static void DisPlayMap()
        {
            if (CanOpened())
            {
                // Opening relies on the map reporting itself (or on SwitchOnOff adopting TinyMap)
                // for the close branch to become reachable.
                MessageDispatcher.SendMessage(KEY_MAP_SHOW);
            }
            else if (_currType == KeyType.Map)
            {
                MessageDispatcher.SendMessage(KEY_MAP_HIDE);
                _currType = KeyType.None;
            }
        }

        static void ON_OFF_Microphone()
        {
            // Toggles on the status bar's current mic flag and ignores CanOpened and _currType.
            if (MainUI.StatusBar.Instance.micEnabled)
            {
                MainUI.StatusBar.Instance.MuteMicroPhone();
            }
            else
            {
                MainUI.StatusBar.Instance.OpenMicroPhone();
            }
        }
    }
}
