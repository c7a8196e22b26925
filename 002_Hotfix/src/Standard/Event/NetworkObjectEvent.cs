/*
 * Turns scene messages about networked objects into NetworkManager requests. One static instance
 * adds its handlers to the ootii MessageDispatcher in RegisterListener, and UnRegisterListener
 * removes those same handlers. Create and sync requests return the server result through the
 * response callback carried inside the message data. Destroy requests send no reply. Sync commands
 * refused with ERROR_PROHIBITED are also recorded through Report.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using com.ootii.Messages;
using UnityEngine;

namespace Hotfix.Standard.Event
{
    public class NetworkObjectEvent
    {
        /// <summary>
        /// Kept static so that RemoveListener gets delegates bound to the same object whose
        /// handlers were added; delegates on a different instance would not match.
        /// </summary>
        private static NetworkObjectEvent instance;
        public static void RegisterListener()
        {
            if (null == instance) instance = new NetworkObjectEvent();

            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            // Does nothing if RegisterListener has never run, because the instance is still null.
            instance?.RemoveListener();
        }

        private void AddListener()
        {
            MessageDispatcher.AddListener(Baidu.VR.Zion.Global.Message.Type.CreateObject.ToString(), OnCreateObject, true);
            MessageDispatcher.AddListener(Baidu.VR.Zion.Global.Message.Type.DestroyObject.ToString(), OnDestroyObject, true);
            MessageDispatcher.AddListener(Baidu.VR.Zion.Global.Message.Type.SyncObject.ToString(), OnSyncObject, true);
            // Keyed by a plain string instead of an enum name, and carries the MetaCore SyncObject
            // type.
            MessageDispatcher.AddListener("NewSyncObject", OnNewSyncObject, true);
        }

        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener(Baidu.VR.Zion.Global.Message.Type.CreateObject.ToString(), OnCreateObject, true);
            MessageDispatcher.RemoveListener(Baidu.VR.Zion.Global.Message.Type.DestroyObject.ToString(), OnDestroyObject, true);
            MessageDispatcher.RemoveListener(Baidu.VR.Zion.Global.Message.Type.SyncObject.ToString(), OnSyncObject, true);
            MessageDispatcher.RemoveListener("NewSyncObject", OnNewSyncObject, true);
        }

        private void OnCreateObject(IMessage rMessage)
        {
            // A direct cast, so data of any other type throws InvalidCastException instead of
            // being skipped.
            Baidu.VR.Zion.Global.Message.CreateObject createObject = (Baidu.VR.Zion.Global.Message.CreateObject)rMessage.Data;

            // Every create request passes 0 as the object type.
            int objectType = 0;

            NetworkManager.Instance.CreateNetworkObject(createObject.staticid, objectType, createObject.parent, createObject.position, createObject.rotation, delegate (NetworkErrorCode errorCode, string message, NetworkObject obj)
            {
                // The network object comes back as a plain component. Its Zion NetworkObject
                // component is fetched from the same GameObject and given to the caller (none on a
                // failed create).
                createObject.response?.Invoke(errorCode, message, obj?.GetComponent<Baidu.VR.Zion.NetworkObject>());
            });
        }
        private void OnDestroyObject(IMessage rMessage)
        {
            // The as cast turns data of any other type into null, so such messages are ignored
            // without error.
            Baidu.VR.Zion.Global.Message.DestroyObject destroyObject = rMessage.Data as Baidu.VR.Zion.Global.Message.DestroyObject;
            if (null != destroyObject)
            {
                // The completion callback is null, so no result reaches the sender.
                NetworkManager.Instance.DeleteNetworkObject(destroyObject.instanceId, destroyObject.objectType, null);
            }
        }

        private void OnSyncObject(IMessage rMessage)
        {
            // Null data passes this cast and is stopped by the check below; data of another type
            // throws.
            Baidu.VR.Zion.Global.Message.SyncObject sycnObjcet = (Baidu.VR.Zion.Global.Message.SyncObject)rMessage.Data;
            if (null != sycnObjcet)
            {
                NetworkManager.Instance.SendInteractionRequest(sycnObjcet.id, sycnObjcet.cmd, sycnObjcet.objectType, delegate (NetworkErrorCode code, string message)
                {
                    // The sender's callback runs first; after it, a prohibited command is recorded
                    // with its cmd and the server message.
                    sycnObjcet.response?.Invoke(code, message);
                    if (code == NetworkErrorCode.ERROR_PROHIBITED)
                    {
                        Report.Instance.RecordTaskRisk(sycnObjcet.cmd, message);
                    }
                });
            }
        }
        private void OnNewSyncObject(IMessage rMessage)
        {
            // Follows the same flow as OnSyncObject, but reads the MetaCore SyncObject type sent
            // under "NewSyncObject".
            Baidu.Meta.MCK.MetaCore.Message.SyncObject sycnObjcet = (Baidu.Meta.MCK.MetaCore.Message.SyncObject)rMessage.Data;
            if (null != sycnObjcet)
            {
                NetworkManager.Instance.SendInteractionRequest(sycnObjcet.id, sycnObjcet.cmd, sycnObjcet.objectType, delegate (NetworkErrorCode code, string message)
                {
                    sycnObjcet.response?.Invoke(code, message);
                    if (code == NetworkErrorCode.ERROR_PROHIBITED)
                    {
                        Report.Instance.RecordTaskRisk(sycnObjcet.cmd, message);
                    }
                });
            }
        }
    }

}
