/*
 * Places caller-supplied objects into UI containers and destroys them when the player leaves a
 * space. Objects passed to AddObj before either Init overload are queued and attached in arrival
 * order once Init runs; after that they are attached at once. On VR every object goes under the
 * bracelet root, while elsewhere its type selects one of the side containers. Attached objects are
 * tracked in UserDefinedObjList, which Clear empties, and the constructor subscribes to the core
 * event that calls it.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    public class UserDefinedBarMngr : Singleton<UserDefinedBarMngr>
    {
        private GameObject _leftTop;
        private GameObject _leftMiddle;
        private GameObject _leftBottom;
        private GameObject _rightTop;
        private GameObject _rightMiddle;
        private GameObject _rightBottom;
        private GameObject _braceleteRoot;
        
        /// <summary>
        /// Holds only objects that passed every check in _setParentIndex. Rejected objects are
        /// neither parented nor tracked.
        /// </summary>
        public List<GameObject> UserDefinedObjList = new List<GameObject>();
        /// <summary>
        /// Buffer for AddObj calls made before initialization.
        /// </summary>
        private Queue<UserDefinedBtnData> DataQue = new Queue<UserDefinedBtnData>();

        private bool _ini = false;
        
        public UserDefinedBarMngr()
        {
            _msgRegister();
        }

        /// <summary>
        /// Sets the side containers for non-VR layouts; any left null makes objects of that type
        /// log an error when added. It then marks the manager ready and flushes the queue.
        /// </summary>
        public void Init(GameObject lt = null, GameObject lm = null, GameObject lb = null,
            GameObject rt = null, GameObject rm = null, GameObject rb = null)
        {
            _leftTop = lt;
            _leftMiddle = lm;
            _leftBottom = lb;
            _rightTop = rt;
            _rightMiddle = rm;
            _rightBottom = rb;
            _ini = true;
            
            _solveQueData();
        }

        /// <summary>
        /// Sets only the VR root and leaves the side containers as they were, then marks the
        /// manager ready and flushes the queue.
        /// </summary>
        public void Init(GameObject root)
        {
            _braceleteRoot = root;
            
            _ini = true;
            
            _solveQueData();
        }

        public void AddObj(UserDefinedBtnData data)
        {
            // Before initialization the data is kept whole and replayed later by _solveQueData.
            if (!_ini)
            {
                DataQue.Enqueue(data);
            }
            else
            {
                _addObj(data.type, data.index, data.obj);
            }
        }
        
        private void _solveQueData()
        {
            while (DataQue.Count > 0)
            {
                var data = DataQue.Dequeue();
                _addObj(data.type, data.index, data.obj);
            }
        }

        /// <summary>
        /// Queued items reach here only after Init has set _ini, so this check matters only for
        /// direct calls.
        /// </summary>
        private void _addObj(UserDefinedUI type, int index, GameObject obj)
        {
            if (!_ini)
            {
                LoggerUtils.LogError("@UserDefinedBar AddObj Error, 还未初始化");
                return;
            }
            // On VR the type is ignored, and index is the only placement input.
            if (DllMain.curPlatform == PlatformPath.VR)
            {
                _setParentIndex(obj, _braceleteRoot, index);
            }
            else
            {
                switch (type)
                {
                    case UserDefinedUI.UserDefinedUI_LeftMiddle:
                        _setParentIndex(obj, _leftMiddle, index);
                        break;
                    case UserDefinedUI.UserDefinedUI_RightTop:
                        _setParentIndex(obj, _rightTop, index);
                        break;
                    case UserDefinedUI.UserDefinedUI_RightBottom:
                        _setParentIndex(obj, _rightBottom, index);
                        break;
                    case UserDefinedUI.UserDefinedUI_RightMiddle:
                        _setParentIndex(obj, _rightMiddle, index);
                        break;
                    case UserDefinedUI.UserDefinedUI_LeftBottom:
                        _setParentIndex(obj, _leftBottom, index);
                        break;
                    // LeftTop has no placement here and is logged as unsupported.
                    case UserDefinedUI.UserDefinedUI_LeftTop:
                    default:
                        LoggerUtils.LogError($"@UserDefinedBar AddObj Error, type: {type}" +
                            $",不支持的扩展类型");
                        break;
                }
            }
        }

        /// <summary>
        /// Rejects a negative index, a null object or a null parent with a logged error. Otherwise
        /// it reparents with worldPositionStays false, which keeps the object's local position,
        /// rotation and scale relative to the new parent, then sets its order among its siblings.
        /// </summary>
        private void _setParentIndex(GameObject obj, GameObject parent, int index)
        {
            if (index < 0)
            {
                LoggerUtils.LogError($"@UserDefinedBar _setParentIndex Error，index ：{index} not valid！");
                return;
            }

            if (obj == null)
            {
                LoggerUtils.LogError("@UserDefinedBar _setParentIndex Error，obj == null！");
                return;
            }

            if (parent == null)
            {
                LoggerUtils.LogError("@UserDefinedBar _setParentIndex Error，parent == null！");
                return;
            }
            obj.transform.SetParent(parent.transform, false);
            obj.transform.SetSiblingIndex(index);
            UserDefinedObjList.Add(obj);
        }

        private void _msgRegister()
        {
            // Subscribed once per instance, in the constructor. _msgUnRegister removes the same
            // handler.
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive("NewCoreEvent", OnCoreEvent);
        }
        
        private void _msgUnRegister()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved("NewCoreEvent", OnCoreEvent);
        }
        
        private void OnCoreEvent(IMessage msg)
        {
            // msg.Data is cast to CoreEvent directly, so every NewCoreEvent message must carry
            // one. Only type LeaveSpace has an effect.
            var coreEvent = (CoreEvent)msg.Data;
            if (coreEvent.type == "LeaveSpace")
            {
                _onLeaveSpace();
            }
        }
        
        private void _onLeaveSpace()
        {
            Clear();
        }

        /// <summary>
        /// Destroys every tracked object still alive; destroyed ones compare equal to null in Unity
        /// and are skipped. Initialization and containers remain, so later AddObj calls attach
        /// objects directly.
        /// </summary>
        public void Clear()
        {
            for(int i = 0; i < UserDefinedObjList.Count; i++)
            {
                if(UserDefinedObjList[i] != null)
                {
                    GameObject.Destroy(UserDefinedObjList[i]);
                }
            }
            
            UserDefinedObjList.Clear();
        }
    }
}
