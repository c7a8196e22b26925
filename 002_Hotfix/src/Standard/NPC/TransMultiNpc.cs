/*
 * Trigger NPC that, while the player is inside, shows a window listing its transfer functions and
 * sends a transfer request for the one chosen. Entering opens the window through an asynchronous
 * load. Leaving closes it and, through a request counter, invalidates any load still pending. A
 * chosen function is first checked against a per-platform flag list in its trigger parameter, and
 * an unsupported one gets a reminder window instead of a request.
 */
namespace Hotfix.Standard.NPC
{
    using Baidu.APPFramework.Utility;
    using Baidu.Meta.MCK.MetaCore;
    using Baidu.Meta.MCK.UI;
    using Baidu.Meta.MCK.World.Protocol.Defines;
    using DG.Tweening;
    using Hotfix.Standard.UI;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using UnityEngine.UI;

    public class TransMultiNpc : TransBaseNpc
    {
        private GameObject _currentWindow;
        /// <summary>
        /// Incremented by each open and each close. A load callback acts only if this value still
        /// equals the one captured when its load started.
        /// </summary>
        private int _windowRequest = 0;

        public void Transfer( ClientFunction func ) {
            if ( func == null ) return;
            if ( CheckPlatformSupport(func) ) {
                // The request text is '#', the trigger type, a space and the function name; no
                // response callback is passed.
                SendInteractionRequest( "#" + func.TriggerType + " " + func.Name, null );
            }
            else {
                InternalAddressable.InstantiateAsync( AssetsCenter.Instance.GetAssetsPath( "UI/ServiceRetaining.prefab" ), null, false, true ).Completed += ( obj ) => {
                    GameObject go = obj.Result;
                    CommonRemindWindow window = go.GetComponent<CommonRemindWindow>();
                    window.Init( "", "当前客户端不支持该项目，请登录\n其他客户端体验", RemindWindowType.WithoutCancelBtn, "", "我知道了", RemindWindowColor.Blue );
                    // Confirming closes and destroys the reminder, which has no other button.
                    window.confirmBtn.onClick.AddListener( () => {
                        UIManager.Instance.Close( go );
                        Destroy( go );
                    } );
                    UIManager.Instance.Open( go );
                };
            }
        }

        protected override void OnResponse( NetworkErrorCode errorCode, string msg ) {
            base.OnResponse( errorCode, msg );
        }

        protected override void OnEnterHandler() {
            OpenUIWindow();
        }

        protected override void OnExitHandler() {
            CloseUIWindow();
        }

        protected override bool CheckPlatformAvalible() {
            // Always reports the platform as available; the per-function check is done by
            // CheckPlatformSupport when a function is chosen.
            return true;
        }

        /// <summary>
        /// Reads the part after the first '&amp;' as a comma list of platform flags, indexed from 1
        /// by DllMain.curPlatform. For example, TriggerParam
        /// "a&amp;trans_platform_available|1,0,1,1,1" with curPlatform 2 reads "0" and returns
        /// false. When there is no '&amp;' part, or there are fewer than five flags, the transfer
        /// is allowed.
        /// </summary>
        bool CheckPlatformSupport( ClientFunction func ) {
            string[] items = func.TriggerParam.Split( '&' );
            if ( items.Length > 1 ) {
                string str = items[1].Replace( "trans_platform_available|", "" );
                string[] plats = str.Split( ',' );
                if ( plats.Length < 5 ) {
                    LoggerUtils.LogError( "platform_available 格式错误", $"TransMultiNpc:{StaticId}" );
                    return true;
                }
                int aval = int.Parse( plats[ DllMain.curPlatform - 1 ] );
                return aval > 0;
            }
            return true;
        }

        private void OpenUIWindow() {
            string path = AssetsCenter.Instance.GetAssetsPath( "UI/TransMultiSpaceWindow.prefab" );
            int request = ++_windowRequest;
            InternalAddressable.LoadAssetAsync<GameObject>( path ).Completed += ( obj ) => {
                // A load that completes after the player has left opens nothing.
                if ( request == _windowRequest ) OnLoadMultWindowComplete( obj );
            };
        }

        private void CloseUIWindow() {
            _windowRequest++;
            if ( _currentWindow != null ) {
                UIManager.Instance.Close( _currentWindow );
                Destroy( _currentWindow );
                _currentWindow = null;
            }
        }

        private void OnLoadMultWindowComplete( AsyncOperationHandle<GameObject> obj ) {
            // Only one window exists at a time, so a second completed load is dropped.
            if ( _currentWindow != null ) return;
            var go = Instantiate( obj.Result );
            go.GetComponent<Baidu.Meta.MCK.UI.Protocol.BaseUI>().uiMode = Baidu.Meta.MCK.UI.Protocol.UIMode.Normal;
            UIManager.Instance.Open( go );
            // The window is moved to first sibling after it opens, so it draws behind its
            // siblings.
            go.transform.SetAsFirstSibling();
            _currentWindow = go.gameObject;
            var ui = go.GetComponent<TransMultiSpaceWindow>();
            ui.SetTransInfo(functionList);
            // A null item maps to a null function, which Transfer ignores. The window stays open
            // after a request is sent.
            ui.OnConfirmClick = (item) => {
                var func = item == null ? null : item.FuncData;
                Transfer(func);
            };
            ui.OnCancelClick = (item) => {
                CloseUIWindow();
            };
        }

        private void ShowTips(string msg) {
            InternalAddressable.LoadAssetAsync<GameObject>( AssetsCenter.Instance.GetAssetsPath( "UI/MeetingTips.prefab" ) ).Completed += ( obj ) => {
                GameObject go = GameObject.Instantiate( obj.Result );
                UIManager.Instance.Open( go );
                Image _image = go.GetComponent<Image>();
                Text text = go.transform.Find( "Content" ).GetComponent<Text>();
                text.text = msg;
                // The tip fades over five seconds and is destroyed when the image fade completes;
                // the text fade runs alongside it.
                _image.DOFade( 0, 5 ).OnComplete( () => {
                    GameObject.Destroy( go );
                } );
                text.DOFade( 0, 5 );
            };
        }
    }
}
