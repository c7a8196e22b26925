/*
 * Runs an info window. Awake reads five UI references from ExtralDatas in order (close button,
 * rule button, title, body text, button label), fills the texts from Lang keys and hooks both
 * buttons. The close button closes and destroys the window's own object. The rule button loads the
 * ProtocolWebView prefab from Addressables, points it at the SHELL_ACTIVE address, opens it, and
 * destroys it when its close event fires.
 */
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.UI;
using Baidu.Vuplex;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Hotfix.Standard
{
    public class ShellActive : XRBehaviour
    {
        private Button _closeBtn;
        private Button _activeRule;
        private Text _title;
        private TextMeshProUGUI _context;
        private Text _btnText;

        public override void Awake()
        {
            _closeBtn = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            _activeRule = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            _title = BaseMono.ExtralDatas[2].parama.GetComponent<Text>();
            _context = BaseMono.ExtralDatas[3].parama.GetComponent<TextMeshProUGUI>();
            _btnText = BaseMono.ExtralDatas[4].parama.GetComponent<Text>();
            _title.text = Baidu.Meta.MCK.MetaCore.Lang.Instance.FormatString("shell_active_title");
            _context.text = Baidu.Meta.MCK.MetaCore.Lang.Instance.FormatString("shell_active_content");
            _btnText.text = Baidu.Meta.MCK.MetaCore.Lang.Instance.FormatString("confirmBtn");
            _closeBtn.onClick.AddListener(CloseWindow);
            _activeRule.onClick.AddListener(OpenWebView);
        }

        private void CloseWindow()
        {
            //关闭子窗口并销毁
            UIManager.Instance.Close(BaseMono.gameObject);
            // Destroy takes effect at the end of the frame, after UIManager has been told to close
            // the window.
            Object.Destroy(BaseMono.gameObject);
        }

        private void OpenWebView()
        {
            Addressables.LoadAssetAsync<GameObject>(AssetsCenter.Instance.GetAssetsPath("UI/ProtocolWebView.prefab")).Completed += OnWindowLoadComplete;
        }

        private void OnWindowLoadComplete(AsyncOperationHandle<GameObject> obj)
        {
            GameObject win = Object.Instantiate(obj.Result);
            CommonWebView commonWebView = win.GetComponent<CommonWebView>();
            commonWebView.LoadUrl(Baidu.Meta.MCK.RestApi.Protocol.HttpProtocol.SHELL_ACTIVE);
            UIManager.Instance.Open(win);

            // The handler captures win, so each loaded copy closes and destroys only itself.
            commonWebView.closeClickEvent += () =>
            {
                UIManager.Instance.Close(win);
                Object.Destroy(win);
            };
        }
    }
}
