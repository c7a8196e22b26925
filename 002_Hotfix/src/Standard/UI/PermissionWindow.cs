/*
 * A permission prompt that fills its content text and confirm label from Lang and exposes the
 * confirm button's click event through onConfirmClick. The agreement and privacy buttons each
 * store a URL in _currentOpenUrl and load the web view prefab. When loading completes, a new copy
 * is instantiated, pointed at that URL and opened through UIManager, and its close event closes
 * and destroys that copy.
 */
using TMPro;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.UI;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Vuplex;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils = Baidu.Meta.MCK.UI.Utils;

namespace Hotfix.Standard.UI
{
    public class PermissionWindow : XRBehaviour
    {
        private TextMeshProUGUI _content;
        private UnityEngine.UI.Button _confirmBtn;
        private UnityEngine.UI.Button _protocolBtn;
        private UnityEngine.UI.Button _protectedBtn;

        private string _currentOpenUrl;
    
        /// <summary>
        /// Reads _confirmBtn, so it can only be used after Awake has run.
        /// </summary>
        public UnityEvent onConfirmClick
        {
            get { return _confirmBtn.onClick; }
        }

        public override void Awake()
        {
            // ExtralDatas slots 0 to 3 must hold the content text, the confirm button, the
            // agreement button and the privacy button, in that order.
            _content = BaseMono.ExtralDatas[0].parama.GetComponent<TextMeshProUGUI>();
            _confirmBtn = BaseMono.ExtralDatas[1].parama.GetComponent<UnityEngine.UI.Button>();
            _confirmBtn.GetComponentInChildren<Text>().text = Lang.Instance.FormatString("confirm");
            _protocolBtn = BaseMono.ExtralDatas[2].parama.GetComponent<UnityEngine.UI.Button>();
            _protectedBtn = BaseMono.ExtralDatas[3].parama.GetComponent<UnityEngine.UI.Button>();

            _content.text = Lang.Instance.FormatString("permission_content");
            _protocolBtn.onClick.AddListener(() =>
            {
                _currentOpenUrl = MetaLogic.USERAGREEMENT;
                OpenWebView();
            });
            _protectedBtn.onClick.AddListener(() =>
            {
                _currentOpenUrl = MetaLogic.PRIVACYGREEMENT;
                OpenWebView();
            });
        }

        private void OpenWebView()
        {
            InternalAddressable.LoadAssetAsync<GameObject>(
                        AssetsCenter.Instance.GetAssetsPath("UI/ProtocolWebView.prefab")).Completed +=
                    OnWindowLoadComplete;
        }

        private void OnWindowLoadComplete(AsyncOperationHandle<GameObject> obj)
        {
            // _currentOpenUrl is read only here, so the page loaded is the one for whichever
            // button was pressed last before this load finished. Each click adds another web view
            // copy.
            var go = GameObject.Instantiate(obj.Result);
            CommonWebView uiInteration = go.GetComponent<CommonWebView>();
            uiInteration.LoadUrl(_currentOpenUrl);

            UIManager.Instance.Open(go);
            uiInteration.closeClickEvent += () =>
            {
                UIManager.Instance.Close(go);
                GameObject.Destroy(go);
            };
        }
    }
}
