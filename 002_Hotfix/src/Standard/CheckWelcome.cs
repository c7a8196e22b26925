using Baidu.Meta.MCK.Login;

namespace Hotfix.Standard
{
    /// <summary>
    /// Start-up step of the welcome speech: it finishes when the login service announces the end
    /// of the welcome speech.
    /// </summary>
    public class CheckWelcome : CheckMainProcess
    {
        public CheckWelcome()
        {
            ILoginService.Service.EventCenter.AddLisnter(OnLoginEvent);
        }

        private void OnLoginEvent(EventType eventType, object data)
        {
            if (eventType == EventType.WelecomeSpeechEnd)
            {
                ILoginService.Service.EventCenter.RemoveListener(OnLoginEvent);
                m_isDone = true;
            }
        }
    }
}
