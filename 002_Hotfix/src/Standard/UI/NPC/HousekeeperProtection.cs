/*
 * Runs the housekeeper consent panel: Awake looks up its text and buttons in the host object's
 * extra-data slots, remembers a user's agreement in PlayerPrefs, and opens the usage or privacy
 * agreement page in a way that depends on the current platform. The agree, disagree and close
 * click events are exposed for outside code to subscribe to. These properties work only after
 * Awake has filled the button fields.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace Hotfix.Standard.UI.NPC
{
    public class HousekeeperProtection : XRBehaviour
    {
        private TextMeshProUGUI _content;
        private Button _agreeBtn;
        private Button closeBtn;
        private Button _disagreeBtn;
        private Button _protocolBtn;
        private Button _protectedBtn;
        /// <summary>
        /// Set by the protocol and privacy clicks before a window opens. The Windows window
        /// callbacks read it when the prefab has opened, so it holds whichever page was clicked
        /// last.
        /// </summary>
        private string _currentOpenUrl;

        private bool isAgree = false;
        /// <summary>
        /// Exposes the button's own UnityEvent, so listeners added here fire alongside the agree
        /// handler bound in Awake.
        /// </summary>
        public UnityEvent onAgreeClick => _agreeBtn.onClick;
        public UnityEvent onDisagreeClick => _disagreeBtn.onClick;
        public UnityEvent onCloseClick => closeBtn.onClick;

        /// <summary>
        /// Falls back to an empty string when there is no global data or current user; the
        /// agreement key is then just the suffix.
        /// </summary>
        private string UserId => Baidu.VR.Singleton<GlobalData>.Instance?.Me?.HashId ?? "";

        public void Awake()
        {
            // Slots 0 to 5 must hold, in this order, the content text and the agree, close,
            // disagree, protocol and privacy objects; a slot in the wrong place gives GetComponent
            // nothing of the requested type.
            _content = BaseMono.ExtralDatas[0].parama.GetComponent<TextMeshProUGUI>();
            _agreeBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            closeBtn = BaseMono.ExtralDatas[2].parama.GetComponent<Button>();
            _disagreeBtn = BaseMono.ExtralDatas[3].parama.GetComponent<Button>();
            _protocolBtn = BaseMono.ExtralDatas[4].parama.GetComponent<Button>();
            _protectedBtn = BaseMono.ExtralDatas[5].parama.GetComponent<Button>();
            
            _agreeBtn.onClick.AddListener(() =>
            {
                isAgree = true;
                var key = UserId + "HousekeeperUseAgree";
                // Stores the string "True" under a per-user key; disagreeing writes nothing here.
                PlayerPrefs.SetString(key, isAgree.ToString());
            });

            _protocolBtn.onClick.AddListener(() =>
            {
                _currentOpenUrl = MetaLogic.HOUSEKEEPERAGREEMENT_TEXT;
                var platform = DllMain.curPlatform;
                // Android and iOS open the page in the Flutter web view, Windows opens a window
                // prefab, and any other platform opens nothing.
                if (platform == PlatformPath.ANDROID || platform == PlatformPath.IOS)
                    WebView.OpenFlutterWeb(MetaLogic.HOUSEKEEPERAGREEMENT_TEXT);
                if (platform == PlatformPath.WINDOWS)
                    OpenUseAgreementWebView();
            });
            
            _protectedBtn.onClick.AddListener(() =>
            {
                _currentOpenUrl = MetaLogic.HOUSEKEEPERPRIVACYAGREEMENT_TEXT;
                var platform = DllMain.curPlatform;
                if (platform == PlatformPath.ANDROID || platform == PlatformPath.IOS)
                    WebView.OpenFlutterWeb(MetaLogic.HOUSEKEEPERPRIVACYAGREEMENT_TEXT);
                if (platform == PlatformPath.WINDOWS)
                    OpenPrivacyWebView();
            });
        }

        private void OpenUseAgreementWebView()
        {
            Utils.OpenWindow("Assets/Prefabs/PC/UI/HousekeeperPrivacyWebView.prefab", obj =>
            { 
                var webView = obj.GetComponent<Baidu.Vuplex.CommonWebView>();
                webView.LoadUrl(_currentOpenUrl);
                webView.closeClickEvent += () =>
                {
                    Utils.Close(obj);
                };
            }, true); 
        }  
        
        private void OpenPrivacyWebView()
        {
            Utils.OpenWindow("Assets/Prefabs/PC/UI/HousekeeperWebView.prefab", obj => 
            { 
                var webView = obj.GetComponent<Baidu.Vuplex.CommonWebView>();
                webView.LoadUrl(_currentOpenUrl);
                webView.closeClickEvent += () =>
                {
                    Utils.Close(obj);
                };
            }, true); 
        }   
    }
}
