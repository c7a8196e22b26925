/*
 * Subscribes one static instance to two NPC message names through the ootii MessageDispatcher. On
 * "DeleteNpcFromServer" it checks whether the local player is a child of the given NPC transform.
 * If so, it moves the player to the scene root so the player no longer sits under that NPC.
 */
using Baidu.VR;
using com.ootii.Messages;
using UnityEngine;

namespace Hotfix.Standard.Event
{
    public class NpcEvent
    {
        private static NpcEvent instance;
        public static void RegisterListener()
        {
            if (null == instance)
                instance = new NpcEvent();
            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            instance?.RemoveListener();
        }

        private void AddListener()
        {
            MessageDispatcher.AddListener("NpcLoadComplete", OnNpcLoadComplete, true);
            MessageDispatcher.AddListener("DeleteNpcFromServer", DeleteNpcFromServerHandler, true);
        }
        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener("NpcLoadComplete", OnNpcLoadComplete, true);
            MessageDispatcher.RemoveListener("DeleteNpcFromServer", DeleteNpcFromServerHandler, true);

        }

        private void OnNpcLoadComplete(IMessage rMessage)
        {
        }

        private void DeleteNpcFromServerHandler(IMessage message)
        {
            Transform npcTransform = (Transform)message.Data;
            Transform playerGameObject = Singleton2<Player>.Instance.transform;

            // Only a player parented directly to the NPC is affected. A null Data also matches a
            // player that has no parent, so that case takes the branch below too.
            if (playerGameObject.parent != npcTransform)
            {
                return;
            }
            // Detaching comes first because DontDestroyOnLoad only applies to root objects;
            // together the two calls keep the player across scene loads.
            playerGameObject.SetParent(null);
            Object.DontDestroyOnLoad(playerGameObject);
        }
    }

}
