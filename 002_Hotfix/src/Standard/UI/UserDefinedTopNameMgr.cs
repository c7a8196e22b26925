/*
 * Collects objects given to AddObj and destroys all of them when a LeaveSpace core event arrives
 * or Clear is called. The constructor subscribes to that event.
 */
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public class UserDefinedTopNameMgr : Singleton<UserDefinedTopNameMgr>
    {
        public List<GameObject> ObjList = new List<GameObject>();
        public UserDefinedTopNameMgr()
        {
            MsgRegister();
        }

        public void AddObj(GameObject obj)
        {
            // Unity's bool conversion skips null or already destroyed objects.
            if(obj)
                ObjList.Add(obj);
        }

        private void MsgRegister()
        {
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive("NewCoreEvent", OnCoreEvent);
        }
        private void MsgUnRegister()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved("NewCoreEvent", OnCoreEvent);
        }

        private void OnCoreEvent(IMessage msg)
        {
            var coreEvent = (CoreEvent)msg.Data;
            if (coreEvent.type == "LeaveSpace")
            {
                OnLeaveSpace();
            }
        }
        private void OnLeaveSpace()
        {
            Clear();
        }

        /// <summary>
        /// Destroys the live entries, then empties the list for the next space.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < ObjList.Count; i++)
            {
                if (ObjList[i] != null)
                {
                    GameObject.Destroy(ObjList[i]);
                }
            }
            ObjList.Clear();
        }
    }
}
