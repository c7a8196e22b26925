using com.ootii.Messages;
using Baidu.Meta.MCK.MainUI;
using Hotfix.Standard.UI;

namespace Hotfix
{
    public class InterLayerBCH
    {
        /// <summary>
        /// Listeners are registered on construction and removed in OnDestroy.
        /// </summary>
        public InterLayerBCH()
        {
            MessageDispatcher.AddListener("CloseRedDot", new MessageHandler(CloseRedDot));
            MessageDispatcher.AddListener("HidingWindowFriend", new MessageHandler(HidingWindow));
            MessageDispatcher.AddListener("HidingWindowChat", new MessageHandler(HidingWindowChat));
        }

        private void CloseRedDot(IMessage message)
        {
            StatusBar.Instance.CloseRedDot();
        }

        private void HidingWindow(IMessage message)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Friend);
        }

        private void HidingWindowChat(IMessage message)
        {
            ShortcutKeysManager.HidingWindow(ShortcutKeysManager.KeyType.Chat);
        }

        public void Update()
        {
            // Sends the friend panel each frame with a zero delay.
            MessageDispatcher.SendMessageData("FriendNotificationUpdate", StatusBar._friendPanel, 0f);
        }

        public void OnDestroy()
        {
            MessageDispatcher.RemoveListener("CloseRedDot", new MessageHandler(CloseRedDot));
            MessageDispatcher.RemoveListener("HidingWindowFriend", new MessageHandler(HidingWindow));
            MessageDispatcher.RemoveListener("HidingWindowChat", new MessageHandler(HidingWindowChat));
        }
    }
}
