/*
 * Keeps a shared list of interactive scene objects and turns message-bus events into scene
 * behaviour. Creating the singleton subscribes its handlers through Utils.OnReceive, and the
 * finalizer resets and then unsubscribes them. Leave-UI, leave-space and leave-world messages all
 * funnel into Reset. Core events for entering or leaving a space or world also end in Reset. Reset
 * calls OnPlayerTriggerExit on the current object and on every registered object that is still
 * switched on. The other handlers take a GameObject, or an ArrayList of them, from the message
 * data and either add an interaction component to it or load a display-board prefab beneath it.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Net.Http;
using Baidu.Meta.MCK.Login;
using UnityEngine.UI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.Task;
using Baidu.Meta.MCK.BuiltinAvatar;
using Baidu.Meta.MCK.AvatarEmoji;
using DG.Tweening;
using com.ootii.Messages;
using UnityEngine.EventSystems;
using Baidu.Meta.MCK.Environment;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.Config.Define.Task;
using Baidu.Meta.MCK.Config.Define.MetaMsg;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.Meta.MCK.Avatar;
using System;
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.Friend;
using Baidu.Meta.MCK.Config.Define.Avatar;
using System.Linq;
using Baidu.Meta.MCK.Loading;
using Newtonsoft.Json;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.AvatarCustomizationLogic;
using Baidu.Meta.MCK.InfiniteMap;
using Baidu.Meta.MCK.BackPack;
using WallFrameMgr = Hotfix.Standard.UI.Interactive.WallFrameMgr;
using PersonalPhotoFrameInfo = Hotfix.Standard.UI.Interactive.PersonalPhotoFrameInfo;
using Timer = Baidu.Meta.MCK.MetaCore.Timer;
using Color = UnityEngine.Color;
using Hotfix.Standard;
using Hotfix.Standard.UI;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;
using System.Collections;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 物体交互
    /// </summary>
    public class InteractiveMngr : Singleton<InteractiveMngr>
    {
        /// <summary>
        /// 物体列表
        /// </summary>
        public List<BaseInteractiveObj> ObjList = new List<BaseInteractiveObj>();
        /// <summary>
        /// 当前触发的物体
        /// </summary>
        public BaseInteractiveObj CurInteractiveObj = null;
        /// <summary>
        /// Because subscription happens in the constructor, the handlers are live as soon as the
        /// singleton instance is first created. The same message names and delegates are listed
        /// again in _msgUnRegister, so the two lists must stay in step.
        /// </summary>
        public InteractiveMngr()
        {
            this._msgRegister();
        }
        /// <summary>
        /// This runs only when the garbage collector finalizes the instance. It closes any open
        /// interaction before removing the subscriptions.
        /// </summary>
        ~InteractiveMngr()
        {
            this.Reset(null);
            this._msgUnRegister();
        }
        /// <summary>
        /// 关闭交互物体
        /// </summary>
        public void Reset(IMessage rMessage)
        {
            // The current object is exited first and the field cleared, so a later trigger can set
            // a new one.
            if (CurInteractiveObj != null)
            {
                CurInteractiveObj.OnPlayerTriggerExit(null);
                CurInteractiveObj = null;
            }
            // Objects get an exit call only while IsOn is true, so objects that are already off
            // are left untouched. The Collider passed is null because no physics contact caused
            // this exit.
            for (int i = 0; i < ObjList.Count; i++)
            {
                //解决DestroyImmediate报错问题
                if (ObjList[i] != null && ObjList[i].IsOn)
                {
                    ObjList[i].OnPlayerTriggerExit(null);
                }
            }
        }
        /// <summary>
        /// 告诉管理器我这个物体是varialbe
        /// </summary>
        /// <param name="obj"></param>
        public void Register(BaseInteractiveObj obj)
        {
            // The Contains check means registering the same object again adds no duplicate entry.
            if (!this.ObjList.Contains(obj))
            {
                this.ObjList.Add(obj);
            }
        }
        /// <summary>
        /// 告诉管理器我这个物体已经卸载了
        /// </summary>
        /// <param name="obj"></param>
        public void UnRegister(BaseInteractiveObj obj)
        {
            // A null argument is ignored. Removing an object that was never registered leaves the
            // list unchanged, because List.Remove then just returns false.
            if (obj != null)
            {
                this.ObjList.Remove(obj);
            }
        }

        private void _msgRegister()
        {
            // Three lifecycle messages share the Reset handler, which is why Reset takes an
            // IMessage it never reads.
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(LogicMsg.OnLeaveUI.ToString(), Reset);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(LogicMsg.LeaveSpace.ToString(), Reset);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(LogicMsg.LeaveWorld.ToString(), Reset);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(InteractiveObj.InteractiveObj_Chair40.ToString(), OnChair40Msg);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(InteractiveObj.InteractiveObj_Chair40SwitchCamera.ToString(), OnChair40MsgSwitchCamera);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(InteractiveObj.InteractiveObj_HotEventsBoard.ToString(), OnHotEventsBoardMsg);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(InteractiveObj.InteractiveObj_PopularRecommendationBoard.ToString(), OnRecommendationBoardMsg);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(InteractiveObj.InteractiveObj_WallFrame.ToString(), OnEditorWallWallFrameMsg);
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive(InteractiveObj.InteractiveObj_CabinetComponent.ToString(), OnCabinetComponentMsg);
            // NewCoreEvent is subscribed by its literal name rather than by an enum value.
            // OnCoreEvent then filters which core event types matter.
            Baidu.Meta.MCK.MetaCore.Utils.OnReceive("NewCoreEvent", OnCoreEvent);
        }
        private void _msgUnRegister()
        {
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(LogicMsg.OnLeaveUI.ToString(), Reset);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(LogicMsg.LeaveSpace.ToString(), Reset);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(LogicMsg.LeaveWorld.ToString(), Reset);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(InteractiveObj.InteractiveObj_Chair40.ToString(), OnChair40Msg);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(InteractiveObj.InteractiveObj_Chair40SwitchCamera.ToString(), OnChair40MsgSwitchCamera);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(InteractiveObj.InteractiveObj_HotEventsBoard.ToString(), OnHotEventsBoardMsg);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(InteractiveObj.InteractiveObj_PopularRecommendationBoard.ToString(), OnRecommendationBoardMsg);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(InteractiveObj.InteractiveObj_WallFrame.ToString(), OnEditorWallWallFrameMsg);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved(InteractiveObj.InteractiveObj_CabinetComponent.ToString(), OnCabinetComponentMsg);
            Baidu.Meta.MCK.MetaCore.Utils.BeRemoved("NewCoreEvent", OnCoreEvent);
        }

        private void OnCoreEvent(IMessage rMessage)
        {
            // The message data must be a CoreEvent; any other payload makes this cast throw.
            var msg = (Baidu.Meta.MCK.MetaCore.Message.CoreEvent)rMessage.Data;
            // Only the four space and world enter or leave types trigger a reset. The type field
            // is compared as a string against each enum name.
            if(msg.type== CorePlayerEvent.LeaveSpace.ToString()
                || msg.type== CorePlayerEvent.LeaveWorld.ToString()
                || msg.type == CorePlayerEvent.EnterSpace.ToString()
                || msg.type== CorePlayerEvent.EnterWorld.ToString())
            {
                _onSwitchSpace();
            }
        }

        private void _onSwitchSpace()
        {
            Reset(null);
        }

        public void OnChair40Msg(IMessage rMessage)
        {
            // The payload is the scene GameObject itself, and adding Chair40 to it is what makes
            // it interactive. AddComponent attaches a new component on every call, so each message
            // adds one more.
            GameObject go = (GameObject)rMessage.Data;
            go.AddComponent<Chair40>();
        }

        public void OnChair40MsgSwitchCamera(IMessage rMessage)
        {
            GameObject go = (GameObject)rMessage.Data;
            go.AddComponent<Chair40SwitchCamera>();
        }

        public void OnHotEventsBoardMsg(IMessage rMessage)
        {
            GameObject board = (GameObject)rMessage.Data;
            
            // The prefab loads asynchronously, so the display appears only once loading completes.
            // It is parented to the board at local z -0.02, with rotation and scale reset to match
            // the board.
            Utils.InstantiateAsyncCommon("UI/HotEventsDisplayBoard.prefab", (AsyncOperationHandle<GameObject> obj) =>
            {
                GameObject go = obj.Result;
                go.transform.parent = board.transform;
                go.transform.localPosition = new Vector3(0, 0, -0.02f);
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
            });

        }
        public void OnRecommendationBoardMsg(IMessage rMessage)
        {
            GameObject board = (GameObject)rMessage.Data;

            // This uses the same placement as the hot-events board: local position (0, 0, -0.02),
            // identity rotation and unit scale.
            Utils.InstantiateAsyncCommon("UI/PopularRecommendationDisplayBoard.prefab", (AsyncOperationHandle<GameObject> obj) =>
            {
                GameObject go = obj.Result;
                go.transform.parent = board.transform;
                go.transform.localPosition = new Vector3(0, 0, -0.02f);
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
            });
        }
        public void OnEditorWallWallFrameMsg(IMessage rMessage)
        {
            GameObject board = (GameObject)rMessage.Data;
            LoggerUtils.Log($"OnEditorWallWallFrameMsg: board={board}", "WallFrame");
            // WallFrame's own Awake registers it with WallFrameMgr, so this single AddComponent is
            // enough to activate the photo wall.
            board.AddComponent<WallFrame>();
        }
        public void OnCabinetComponentMsg(IMessage rMessage)
        {
            // The ArrayList must hold, in this order, the cabinet object, the item root and the
            // camera root. The component is created on the cabinet object and then given all three
            // references.
            var data = (ArrayList)rMessage.Data;
            GameObject cabinetObj = (GameObject)data[0];
            GameObject itemRoot = (GameObject)data[1];
            GameObject cameraRoot = (GameObject)data[2];
            var comp = cabinetObj.AddComponent<CabinetComponent>();
            comp.cabinetObj= cabinetObj;
            comp.itemRoot= itemRoot;
            comp.cameraRoot= cameraRoot;
        }
    }
}
