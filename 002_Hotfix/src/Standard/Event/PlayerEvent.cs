/*
 * Forwards player-related scene messages (coin refresh, clearing new-item marks, user lookup,
 * intimacy actions, movement and pose) to NetworkManager. A single static instance is subscribed
 * on the ootii MessageDispatcher by RegisterListener and unsubscribed by UnRegisterListener. Most
 * handlers cast the message data to the matching MetaCore message type, log the request and send
 * it. When the reply arrives they log it and pass it to the response callback stored in that
 * message. The movement and pose handlers send fire-and-forget updates with no reply.
 */
using Baidu.Meta.MCK.MetaCore;
using com.ootii.Messages;
using UnityEngine;

namespace Hotfix.Standard.Event
{
    public class PlayerEvent
    {
        private static PlayerEvent instance;
        public static void RegisterListener()
        {
            if (null == instance) instance = new PlayerEvent();

            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            // Safe to call before registration: a null instance makes this a no-op.
            instance?.RemoveListener();
        }

        private void AddListener()
        {
            MessageDispatcher.AddListener("UpdateXirangCoin", OnUpdateXirangCoin, true);
            MessageDispatcher.AddListener("PackItemDelNew", OnPackItemDelNew, true);
            MessageDispatcher.AddListener("PackItemsDelNew", OnPackItemsDelNew, true);
            MessageDispatcher.AddListener("QueryUserInfo", OnQueryUserInfo, true);
            MessageDispatcher.AddListener("IntimacyDo", OnIntimacyDo, true);
            MessageDispatcher.AddListener("MovePlayer", OnMovePlayer, true);
            MessageDispatcher.AddListener("SyncPlayerPose", OnSyncPlayerPose, true);
        }
        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener("UpdateXirangCoin", OnUpdateXirangCoin, true);
            MessageDispatcher.RemoveListener("PackItemDelNew", OnPackItemDelNew, true);
            MessageDispatcher.RemoveListener("PackItemsDelNew", OnPackItemsDelNew, true);
            MessageDispatcher.RemoveListener("QueryUserInfo", OnQueryUserInfo, true);
            MessageDispatcher.RemoveListener("IntimacyDo", OnIntimacyDo, true);
            MessageDispatcher.RemoveListener("MovePlayer", OnMovePlayer, true);
            MessageDispatcher.RemoveListener("SyncPlayerPose", OnSyncPlayerPose, true);
        }

        private void OnUpdateXirangCoin(IMessage rmessage)
        {
            // Passes no callback, so the result is not returned to whoever sent the message.
            NetworkManager.Instance.GetCion(null);
        }

        private void OnPackItemDelNew(IMessage rMessage)
        {
            // A direct cast: a null Data throws when message.id is read, and a wrong type throws
            // on the cast.
            Baidu.Meta.MCK.MetaCore.Message.PackItemDelNew message = (Baidu.Meta.MCK.MetaCore.Message.PackItemDelNew)rMessage.Data;
            Debug.Log("[Zion] OnPackItemDelNew id:" + message.id);
            NetworkManager.Instance.PackItemDelNew(message.id, (code, _message) =>
            {
                Debug.Log("[Zion] OnPackItemDelNew Response id:" + message.id + " code:" + code);
                message.response?.Invoke(code, _message);
            });
        }

        private void OnPackItemsDelNew(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.PackItemsDelNew message = (Baidu.Meta.MCK.MetaCore.Message.PackItemsDelNew)rMessage.Data;
            // The list count is read here and again in the callback, so a null ids list throws
            // before any request is sent.
            Debug.Log("[Zion] OnPackItemsDelNew, count:" + message.ids.Count);
            NetworkManager.Instance.PackItemsDelNew(message.ids, (code, _message) =>
            {
                Debug.Log("[Zion] OnPackItemDelNew Response, count:" + message.ids.Count + " code:" + code);
                message.response?.Invoke(code, _message);
            });
        }

        private void OnQueryUserInfo(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.QueryUserInfo message = (Baidu.Meta.MCK.MetaCore.Message.QueryUserInfo)rMessage.Data;
            Debug.Log("[Zion] OnQueryUserInfo id:" + message.id + " fuzzyName:" + message.fuzzyName);
            NetworkManager.Instance.QueryUserInfo(message.id, message.fuzzyName, (code, obj) =>
            {
                // Only on OK is the object cast to FriendList, and only to log how many friends
                // came back.
                if (code == NetworkErrorCode.OK)
                {
                    Baidu.Meta.MCK.MetaCore.FriendList data = (Baidu.Meta.MCK.MetaCore.FriendList)obj;
                    Debug.Log("[Zion] QueryUserInfo Response id:" + message.id + " count:" + data.friends.Length);
                }
                else
                {
                    Debug.LogError("[Zion] QueryUserInfo Response id:" + message.id + " code:" + code);
                }
                // Runs for every code, so the sender gets the raw object whether the request
                // succeeded or failed.
                message.response?.Invoke(code, obj);
            });
        }
        private void OnIntimacyDo(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.IntimacyDo message = (Baidu.Meta.MCK.MetaCore.Message.IntimacyDo)rMessage.Data;
            Debug.Log("[Zion] OnIntimacyDo id:" + message.id + " actName:" + message.actName);
            NetworkManager.Instance.IntimacyDo(message.id, message.actName, (code, _message) =>
            {
                Debug.Log("[Zion] IntimacyDo Response id:" + message.id + " code:" + code);
                message.response?.Invoke(code, _message);
            });
        }

        private void OnMovePlayer(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.MovePlayer message = (Baidu.Meta.MCK.MetaCore.Message.MovePlayer)rMessage.Data;
            // Maps rotation to Direction, from to StartPos and position to EndPos; the
            // relative-move flag is copied unchanged.
            var walkData = new PlayerWalkData
            {
                PlayerId = message.playerId,
                Direction = message.rotation,
                StartPos = message.from,
                EndPos = message.position,
                IsRelativeMove = message.IsRelativeMove
            };
            // No callback is involved, so the sender learns nothing about the outcome.
            NetworkManager.Instance.SendPlayerWalk(walkData);
        }
        private void OnSyncPlayerPose(IMessage rMessage)
        {
            var message = (Baidu.Meta.MCK.MetaCore.Message.SyncPlayerPose)rMessage.Data;
            // Null data skips the send. The other handlers here read fields straight after the
            // cast and would throw on null.
            if (null != message)
                NetworkManager.Instance.SendPoseChange(message.playerId, message.partId, message.position, message.direction);
        }
    }

}
