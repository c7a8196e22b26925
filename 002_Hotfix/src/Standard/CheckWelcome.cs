using Baidu.Meta.MCK.Login;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using UnityEngine;

namespace Hotfix.Standard
{
    /// <summary>
    /// Start-up step of the welcome speech: it opens the welcome window and finishes when the login
    /// service announces the end of the welcome speech (the window's look-around button).
    /// </summary>
    public class CheckWelcome : CheckMainProcess
    {
        private GameObject window;

        public CheckWelcome()
        {
            ILoginService.Service.EventCenter.AddLisnter(OnLoginEvent);
            UnityEngine.AddressableAssets.InternalAddressable
                .LoadAssetAsync<GameObject>(Singleton<AssetsCenter>.Instance.GetAssetsPath("UI/WelcomeSpeech.prefab")).Completed += obj =>
            {
                window = Object.Instantiate(obj.Result);
                Singleton<UIManager>.Instance.Open(window);
            };
        }

        private void OnLoginEvent(EventType eventType, object data)
        {
            if (eventType == EventType.WelecomeSpeechEnd)
            {
                ILoginService.Service.EventCenter.RemoveListener(OnLoginEvent);
                if (window != null)
                {
                    Singleton<UIManager>.Instance.Close(window);
                    Object.Destroy(window);
                }
                m_isDone = true;
            }
        }
    }
}
