/*
 * Keeps the per-space link between placed cabinet components and backpack items, and turns
 * scene-component events into change reports. The constructor subscribes to dispatcher messages.
 * When a scene load finishes, Init fetches the scene-component service and a coroutine waits for a
 * space copy id. It then downloads the association config into AssociationConfigDic and loads a
 * model into each matching cabinet. Edit sessions run from OpenCabinetEditPanel through
 * CreateModelCamera and RotateModelCamera to SaveModel or OnUserEditCabinet, which write the
 * dictionary back with SaveAssociationConfig, and QuitCabinetEditMode clears the edit state;
 * SCMService is dropped on leaving a space and re-fetched on demand.
 */
using System;
using Baidu.APPFramework;
using Baidu.VR;
using Baidu.Meta.MCK.Config.Define;
using Hotfix.Core;
using Baidu.VR.LitJson;
using Baidu.Meta.MCK.Settings;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.VR.Zion.Global.Message;
using Hotfix.Standard.UI;
using Baidu.Meta.MCK.RestApi;
using Baidu.Meta.MCK.BackPack;
using com.ootii.Messages;
using Baidu.Meta.MCK.SCSceneLoader.Protocol;
using Baidu.Meta.MCK.MetaCore.Message;
using System.Collections.Generic;
using Baidu.Meta.MCK.SCSceneLoader;
using UnityEngine;

namespace Hotfix.Standard.SCComponent
{
    public class SCManager : Singleton<SCManager>
    {
        /// <summary>
        /// Both load messages, the success one and the error one, are routed to
        /// OnSCSceneLoadComplete, so the association config is fetched either way.
        /// </summary>
        private const string SCENE_LOAD_COMPLETE_MESSAGE = "sceneLoadCompleteMessage";
        private const string SCENE_LOAD_COMPLETE_WITH_ERROR_MESSAGE = "sceneLoadCompleteWithErrorMessage";
        private const string USER_SAVE_COMPONENT_SUCCESS_MESSAGE = "userSaveSceneSuccessMessage";
        private const string USER_DELETE_COMPONENT_SUCCESS_MESSAGE = "userDeleteSceneSuccessMessage";
        /// <summary>
        /// Message sent by UseProp after a component is placed; its Args2 carries the new object's
        /// InstanceID in arg1 and the GameObject in arg2.
        /// </summary>
        private readonly string EVENT_CREATEOBJ = "EVENT_CREATE_OBJ";
        /// <summary>
        /// Set by Init and cleared on LeaveSpace; the public entry points call Init when it is
        /// null, but GetComponentObjId uses it directly whenever a component has no cached id.
        /// </summary>
        private ISCSceneManagerService SCMService;
        /// <summary>
        /// Keyed by component object id (the scene object instance id written as "id" in the saved
        /// JSON). It is replaced wholesale by LoadAssociationConfig and pruned by
        /// SaveAssociationConfig.
        /// </summary>
        public Dictionary<string, CabinetItemData> AssociationConfigDic { get; set; } = new Dictionary<string, CabinetItemData>();
        public List<CabinetComponent> cabinetComponents = new List<CabinetComponent>();
        /// <summary>
        /// IsCabinetComponent treats ids in this list as cabinets even when no entry in
        /// cabinetComponents matches any more.
        /// </summary>
        public List<string> removedComponentObjIds = new List<string>();
        private Transform cameraRoot;
        private GameObject interactCabinetObj;

        public void Init()
        {
            // Registers the fetcher only when no ISCSceneManagerService exists yet, so calling
            // Init again reuses the registered service and just resets its HTTP delegate.
            if (!ServiceManager.TryGet<ISCSceneManagerService>(out var SCMService))
            {
                ServiceManager.RegisterService<ISCSceneManagerService>(new SCSceneLoader.SCSceneManagerFetcher());
            }
            this.SCMService = ServiceManager.Get<ISCSceneManagerService>();
            this.SCMService.SetHttpDelegate(SCHttpProxy.Instance.Http);
        }

        ~SCManager()
        {

            // Removes the same five subscriptions the constructor adds, with the same handlers.
            MessageDispatcher.RemoveListener($"{"NewCoreEvent"}", OnCoreEvent, true);

            MessageDispatcher.RemoveListener(SCENE_LOAD_COMPLETE_MESSAGE, OnSCSceneLoadComplete, true);
            MessageDispatcher.RemoveListener(SCENE_LOAD_COMPLETE_WITH_ERROR_MESSAGE, OnSCSceneLoadComplete, true);

            MessageDispatcher.RemoveListener(USER_SAVE_COMPONENT_SUCCESS_MESSAGE, OnUserSaveComponent, true);
            MessageDispatcher.RemoveListener(USER_DELETE_COMPONENT_SUCCESS_MESSAGE, OnUserDeleteComponent, true);
        }

        public SCManager()
        {
            MessageDispatcher.AddListener($"{"NewCoreEvent"}", OnCoreEvent, true);

            MessageDispatcher.AddListener(SCENE_LOAD_COMPLETE_MESSAGE, OnSCSceneLoadComplete, true);
            MessageDispatcher.AddListener(SCENE_LOAD_COMPLETE_WITH_ERROR_MESSAGE, OnSCSceneLoadComplete, true);

            MessageDispatcher.AddListener(USER_SAVE_COMPONENT_SUCCESS_MESSAGE, OnUserSaveComponent, true);
            MessageDispatcher.AddListener(USER_DELETE_COMPONENT_SUCCESS_MESSAGE, OnUserDeleteComponent, true);
        }


        private void OnCoreEvent(IMessage rMessage)
        {
            CoreEvent coreEvent = (CoreEvent)rMessage.Data;
            // Only LeaveSpace is handled; dropping SCMService makes the next UseProp,
            // IsSCDownloaded or SCDownload call run Init again.
            if (coreEvent.type == NewMessageType.LeaveSpace.ToString())
            {
                SCMService = null;
            }
        }

        //组件Component列表使用, 添加进场景
        public void UseProp(PackItemZData Info)
        {
            if (SCMService == null)
            {
                Init();
            }

            // Unity's integer Random.Range excludes its max, so the spawn is 1 or 2 units ahead
            // and -3 to 2 units sideways; e.g. rolls of 2 and -1 give position + forward*2 -
            // right.
            Vector3 pos = Player.Instance.transform.forward * UnityEngine.Random.Range(1, 3) + Player.Instance.transform.right * UnityEngine.Random.Range(-3, 3) + Player.Instance.transform.position;
            // The callback runs when the service finishes; errorCode 0 means success, and only
            // then is EVENT_CREATEOBJ sent, and only if the returned object is a GameObject.
            SCMService.AddComponent(Info.cfg.Component_ID, new SCTransform(pos, Vector3.zero, Vector3.one), delegate (int errorCode, object obj)
            {
                UnityEngine.Debug.Log($"AddComponent:{Info.cfg.Component_ID}  {errorCode}");
                if (errorCode == 0)
                {
                    GameObject go = obj as GameObject;
                    if (go != null)
                    {
                        MessageDispatcher.SendMessageData(EVENT_CREATEOBJ, new Args2 { arg1 = go.GetComponent<SCComponentObject>().InstanceID, arg2 = go });
                    }
                }
            });
            // Closes the props panel right away, without waiting for AddComponent to report back.
            Singleton<PropUIManager>.Inst.UIPropsPanel.Close();
        }

        //暴露给老Meta API
        public void IsSCDownloaded(string Component_ID, Action<bool> calback)
        {
            if (SCMService == null)
            {
                Init();
            }
            // The callback is handed to the service unchanged; Init runs first if the service was
            // dropped.
            SCMService.CheckComponentDownload(Component_ID, calback);

        }
        //暴露给老Meta API
        public void SCDownload(string Component_ID, Action<int, float> callback)
        {
            if (SCMService == null)
            {
                Init();
            }
            SCMService.DownloadComponent(Component_ID, callback);
        }

        private void ShowTips(PackItemZData Info)
        {
            // The tip text is built synchronously, but it is shown only when GetPropIcon delivers
            // the sprite, which may happen after the panel below has already closed.
            string info = Utils.GetText("Prop_Use_Success1", Info.cfg.ItemName);
            Utils.GetPropIcon(Info.cfg, (sprite) =>
            {
                Utils.ShowPropTips("", sprite, info);
            });
            Singleton<PropUIManager>.Inst.UIPropsPanel.Close();
        }


        private void OnUserSaveComponent(IMessage rMessage)
        {
            // Payload layout: arg1 is the component id used for the backpack lookup, arg2 is the
            // scene object id used as the AssociationConfigDic key.
            Args2 rData = (Args2)rMessage.Data;
            var componentId = (string)rData.arg1;
            string componentObjId = (string)rData.arg2;
            GetItemIdByComponentId(componentId, (itemId) =>
            {
                // The association nId is reported only when the object is a cabinet and already
                // has a config entry; otherwise an empty string goes in its place. An itemId of 0
                // means the lookup found nothing and is sent as "".
                if (IsCabinetComponent(componentObjId) && AssociationConfigDic.ContainsKey(componentObjId))
                {
                    // "1" marks a save here, while OnUserDeleteComponent passes "2"; the other
                    // arguments are built the same way.
                    DllMain.ReportPersonalSpaceComponentChange("1", componentId, (itemId == 0) ? "" : itemId.ToString(), AssociationConfigDic[componentObjId].nId);
                    LoggerUtils.Log($"OnUserComponentSave componentId:{componentId} itemId:{itemId} Association nId:{AssociationConfigDic[componentObjId].nId}");
                }
                else
                {
                    DllMain.ReportPersonalSpaceComponentChange("1", componentId, (itemId == 0) ? "" : itemId.ToString(), "");
                    LoggerUtils.Log($"OnUserComponentSave componentId:{componentId} itemId:{itemId}");
                }
            });
        }

        private void OnUserDeleteComponent(IMessage rMessage)
        {
            Args2 rData = (Args2)rMessage.Data;
            string componentId = (string)rData.arg1;
            string componentObjId = (string)rData.arg2;
            GetItemIdByComponentId(componentId, (itemId) =>
            {
                if (IsCabinetComponent(componentObjId) && AssociationConfigDic.ContainsKey(componentObjId))
                {
                    DllMain.ReportPersonalSpaceComponentChange("2", componentId, (itemId == 0) ? "" : itemId.ToString(), AssociationConfigDic[componentObjId].nId);
                    LoggerUtils.Log($"OnUserComponentDelete componentId:{componentId} itemId:{itemId} Association nId:{AssociationConfigDic[componentObjId].nId}");
                }
                else
                {
                    DllMain.ReportPersonalSpaceComponentChange("2", componentId, (itemId == 0) ? "" : itemId.ToString(), "");
                    LoggerUtils.Log($"OnUserComponentDelete componentId:{componentId} itemId:{itemId}");
                }
            });
            // This check and the save it triggers run at once, before the item-id request above
            // returns, so the report callback sees the dictionary as it is after the save's
            // pruning.
            if (IsCabinetComponent(componentObjId))
            {
                OnUserRemoveCabinet(componentObjId);
            }
        }

        public Camera ModelCamera { get; set; }
        public CabinetComponent InteractCabinet { get; set; }

        private void OnSCSceneLoadComplete(IMessage msg)
        {
            // Init runs again because a new scene may need the service even if a previous
            // LeaveSpace cleared it.
            Init();
            CoroutineZion.Instance.StartCoroutine(GetAssociationConfig());
        }

        private System.Collections.IEnumerator GetAssociationConfig()
        {
            // Waits one frame at a time until a copy id exists, because the config request URL is
            // built from CurSpaceCopyId; if it stays 0 the coroutine keeps yielding.
            while (true)
            {
                if (NetworkManager.Instance.CurSpaceCopyId != 0)
                    break;
                yield return null;
            }
            GetAssociationConfig(() =>
            {
                // Only cabinets whose object id has an entry with a non-empty staticId get a
                // model; entries added empty by OnUserEditCabinet are skipped.
                for (int i = 0; i < cabinetComponents.Count; i++)
                {
                    string objId = GetComponentObjId(cabinetComponents[i]);
                    if (AssociationConfigDic.ContainsKey(objId) && !string.IsNullOrEmpty(AssociationConfigDic[objId].staticId))
                    {
                        // In the user's own copy the model is loaded by item id with the item's
                        // nId; in anyone else's copy it is built from the URLs stored in the
                        // config entry.
                        if (DllMain.IsInMyCopy)
                        {
                            cabinetComponents[i].LoadModelByItemId(AssociationConfigDic[objId].staticId, AssociationConfigDic[objId].nId, () => { });
                        }
                        else
                        {
                            cabinetComponents[i].LoadModelFromAssociationConfig(AssociationConfigDic[objId]);
                        }
                    }
                }
            });
        }
        /// <summary>
        /// onFinish runs only when the transport code is 0 and the body's error_code is "suc0000";
        /// on any other outcome the error is logged and the callback is never called, so no cabinet
        /// models load.
        /// </summary>
        public void GetAssociationConfig(Action onFinish)
        {
            Core.InternalRpc.Http(HotfixHttpProtocol.GET_CABINET_ASSOCIATION_CONFIG(NetworkManager.Instance.CurSpaceCopyId.ToString()), "GET", "", (code, msg) =>
            {
                if (code == 0)
                {
                    JsonData jsonObj = JsonMapper.ToObject(msg);
                    LoggerUtils.Log("Get association config data: " + jsonObj.ToJson(), "SCManager");
                    string errorCode = jsonObj.GetValue("error_code", "");
                    if (errorCode == "suc0000")
                    {
                        var associaitonConfig = jsonObj.GetValue("data");
                        LoadAssociationConfig(associaitonConfig);
                        onFinish?.Invoke();
                    }
                    else
                    {
                        string message = jsonObj.GetValue("error_msg", "");
                        LoggerUtils.LogError("GetAssociationConfig error: code: " + errorCode + " message: " + message, "SCManager");
                    }
                }
                else
                {
                    LoggerUtils.LogError($"GetAssociationConfig error: errorCode: {code} message: {msg}", "SCManager");
                }
            }, true, false);
        }

        private void LoadAssociationConfig(JsonData data)
        {
            // Clearing first makes the server response the only content; if "components" is
            // missing or not an array, the dictionary stays empty.
            AssociationConfigDic.Clear();
            var bundleConfig = data.GetValue("association_config");
            var components = bundleConfig.GetValue("components");
            if (components != null && components.GetJsonType() == JsonType.Array)
            {
                for (int i = 0; i < components.Count; i++)
                {
                    CabinetItemData configData = new CabinetItemData();
                    configData.staticId = components[i].GetValue("itemStaticId", "");
                    configData.nId = components[i].GetValue("itemId", "");
                    // An itemType other than "Souvenir" or "NFT" leaves type at the default value
                    // of CabinetItemData.
                    if (components[i].GetValue("itemType", "") == "Souvenir")
                        configData.type = CabinetItemType.Souvenir;
                    else if (components[i].GetValue("itemType", "") == "NFT")
                        configData.type = CabinetItemType.NFT;
                    var modelConfig = components[i].GetValue("model");
                    // Without a "model" object every URL field keeps whatever value a new
                    // CabinetItemData starts with.
                    if (modelConfig != null)
                    {
                        configData.bundlePath = modelConfig.GetValue("bundle", "");
                        configData.windowsUrl = modelConfig.GetValue("windows", "");
                        configData.iosUrl = modelConfig.GetValue("ios", "");
                        configData.androidUrl = modelConfig.GetValue("android", "");
                        configData.vrUrl = modelConfig.GetValue("vr", "");
                        configData.macUrl = modelConfig.GetValue("mac", "");
                        configData.webUrl = modelConfig.GetValue("web", "");
                        configData.highModelUrl = modelConfig.GetValue("high_model", "");
                        configData.lowModelUrl = modelConfig.GetValue("low_model", "");
                    }
                    // Dictionary.Add throws ArgumentException if the response repeats an id, which
                    // stops the loop part way through.
                    AssociationConfigDic.Add(components[i].GetValue("id", ""), configData);
                }
            }
        }

        private void SaveAssociationConfig()
        {
            // Keys are gathered first and removed afterwards because removing from a Dictionary
            // while enumerating it throws. Any entry whose key matches no current cabinet
            // component is dropped before saving.
            List<string> removeKeys = new List<string>();
            foreach (var pair in AssociationConfigDic)
            {
                var component = cabinetComponents.Find(component => GetComponentObjId(component) == pair.Key);
                if (component == null)
                {
                    removeKeys.Add(pair.Key);
                }
            }
            for (int i = 0; i < removeKeys.Count; i++)
            {
                AssociationConfigDic.Remove(removeKeys[i]);
            }

            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Array);
            // Writes each entry in the shape LoadAssociationConfig reads back. itemType is omitted
            // for other types, and empty model fields are left out rather than written as "".
            foreach (var pair in AssociationConfigDic)
            {
                JsonData componentObj = new JsonData();
                componentObj["id"] = pair.Key; //组件实例ID，scene的组件object实例ID
                componentObj["itemStaticId"] = string.IsNullOrEmpty(pair.Value.staticId) ? "" : pair.Value.staticId; //Item静态ID
                componentObj["itemId"] = string.IsNullOrEmpty(pair.Value.nId) ? "" : pair.Value.nId; //Item nId
                if (pair.Value.type == CabinetItemType.Souvenir)
                    componentObj["itemType"] = "Souvenir";
                else if (pair.Value.type == CabinetItemType.NFT)
                    componentObj["itemType"] = "NFT";
                JsonData modelObj = new JsonData(); //模型信息
                if (!string.IsNullOrEmpty(pair.Value.bundlePath)) modelObj["bundle"] = pair.Value.bundlePath; //bundle路径
                if (!string.IsNullOrEmpty(pair.Value.windowsUrl)) modelObj["windows"] = pair.Value.windowsUrl; //windows平台模型地址
                if (!string.IsNullOrEmpty(pair.Value.iosUrl)) modelObj["ios"] = pair.Value.iosUrl; //ios平台模型地址
                if (!string.IsNullOrEmpty(pair.Value.androidUrl)) modelObj["android"] = pair.Value.androidUrl; //android平台模型地址
                if (!string.IsNullOrEmpty(pair.Value.vrUrl)) modelObj["vr"] = pair.Value.vrUrl; //vr一体机模型地址
                if (!string.IsNullOrEmpty(pair.Value.macUrl)) modelObj["mac"] = pair.Value.macUrl; //mac平台模型地址
                if (!string.IsNullOrEmpty(pair.Value.webUrl)) modelObj["web"] = pair.Value.webUrl; //web平台模型地址
                if (!string.IsNullOrEmpty(pair.Value.highModelUrl)) modelObj["high_model"] = pair.Value.highModelUrl; //高精度模型的asset url
                if (!string.IsNullOrEmpty(pair.Value.lowModelUrl)) modelObj["low_model"] = pair.Value.lowModelUrl; //低精度模型的asset url
                componentObj["model"] = modelObj;
                data.Add(componentObj);
            }

            // Final body: {"copy_id": ..., "association_config": {"components": [...]}}, the same
            // nesting that LoadAssociationConfig expects under "data".
            JsonData bundle = new JsonData();
            bundle["copy_id"] = NetworkManager.Instance.CurSpaceCopyId.ToString(); //空间copy id
            JsonData associationConfig = new JsonData();
            associationConfig["components"] = data;
            bundle["association_config"] = associationConfig;
            LoggerUtils.Log("Saving association config: " + bundle.ToJson(), "SCManager");
            Core.InternalRpc.Http(HotfixHttpProtocol.SAVE_CABINET_ASSOCIATION_CONFIG, "POST", bundle.ToJson(), (code, msg) =>
            {
                // Success needs both transport code 0 and error_code "suc0000"; both failure paths
                // show the same failure tip, but only the transport failure logs the code.
                if (code == 0)
                {
                    JsonData jsonObj = JsonMapper.ToObject(msg);
                    string errorCode = jsonObj.GetValue("error_code", "");
                    if (errorCode == "suc0000")
                    {
                        Utils.ShowTips("保存成功");
                    }
                    else
                    {
                        Utils.ShowTips("保存失败");
                        LoggerUtils.Log("Save association config error, message: " + msg, "SCManager");
                    }
                }
                else
                {
                    Utils.ShowTips("保存失败");
                    LoggerUtils.Log($"Save association config error, code: {code}, message: {msg}", "SCManager");
                }
            },true,false);
        }

        /// <summary>
        /// Moving the whole cabinet hierarchy onto ModelRT lets the camera from CreateModelCamera,
        /// whose culling mask holds only that layer, render just this cabinet. cameraRoot is stored
        /// for CreateModelCamera and RotateModelCamera, and QuitCabinetEditMode must follow to undo
        /// this.
        /// </summary>
        public void OpenCabinetEditPanel(GameObject cabinetObj, Transform cameraRoot)
        {
            ChangeLayer(cabinetObj.transform, LayerMask.NameToLayer("ModelRT"));
            interactCabinetObj = cabinetObj;
            InteractCabinet = cabinetObj.GetComponent<CabinetComponent>();
            this.cameraRoot = cameraRoot;
            Utils.OpenPanel("UI/CabinetEditPanel.prefab", (ui) =>
            {
                ui.GetComponent<CabinetEditPanel>().InitCamera();
            }, false);
        }

        public void QuitCabinetEditMode()
        {
            // Needs interactCabinetObj from OpenCabinetEditPanel. Every non-Wall object in the
            // hierarchy goes to Default, whatever layer it had before the edit.
            ChangeLayer(interactCabinetObj.transform, LayerMask.NameToLayer("Default"));
            if (ModelCamera != null)
            {
                // The render texture is destroyed separately, since destroying the camera's
                // GameObject does not free a texture created with new RenderTexture.
                UnityEngine.Object.Destroy(ModelCamera.targetTexture);
                UnityEngine.Object.Destroy(ModelCamera.gameObject);
                UnityEngine.Object.Destroy(ModelCamera);
                ModelCamera = null;
            }
            interactCabinetObj = null;
            InteractCabinet = null;
            cameraRoot = null;
        }

        /// <summary>
        /// Recurses depth first, with children set before their parent; both branches apply the
        /// same rule, so objects on the Wall layer always keep their layer.
        /// </summary>
        private void ChangeLayer(Transform transform, int layer)
        {
            if (transform.childCount > 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    ChangeLayer(transform.GetChild(i), layer);
                }
                if (transform.gameObject.layer != LayerMask.NameToLayer("Wall"))
                    transform.gameObject.layer = layer;
            }
            else
            {
                if (transform.gameObject.layer != LayerMask.NameToLayer("Wall"))
                {
                    transform.gameObject.layer = layer;
                }
            }
        }

        public Camera CreateModelCamera(int width, int height)
        {
            GameObject obj = new GameObject();
            Camera camera = obj.AddComponent<Camera>();
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(0, 0, 0, 0);
            // The mask is a bit set indexed by layer number; e.g. if ModelRT were layer 8, the
            // mask would be 1 << 8 = 256.
            camera.cullingMask = 1 << LayerMask.NameToLayer("ModelRT");
            // When cameraRoot is set, the camera sits exactly at its origin with identity rotation
            // and scale, so moving or rotating the root's parent moves the view.
            if (cameraRoot != null)
            {
                camera.transform.parent = cameraRoot;
                camera.transform.localPosition = Vector3.zero;
                camera.transform.localRotation = Quaternion.identity;
                camera.transform.localScale = Vector3.one;
            }
            camera.targetTexture = new RenderTexture(width, height, 2, RenderTextureFormat.ARGB32);
            camera.name = "CabinetModelCamera";
            // Kept so QuitCabinetEditMode can destroy the camera and its texture later.
            ModelCamera = camera;
            return camera;
        }

        public void RotateModelCamera(float offset)
        {
            // Requires cameraRoot to be non-null, so it only works between OpenCabinetEditPanel
            // and QuitCabinetEditMode. Transform.Rotate defaults to local space, so the parent
            // spins offset degrees about its own up axis.
            if (cameraRoot.transform.parent != null)
            {
                cameraRoot.transform.parent.Rotate(Vector3.up * offset);
            }
        }

        public string GetComponentObjId(CabinetComponent component)
        {
            // The first lookup asks the service for the object id through the SCComponentObject
            // InstanceID and stores it on the component; later calls return the cached value
            // without touching SCMService.
            if (!string.IsNullOrEmpty(component.ComponentObjId))
            {
                return component.ComponentObjId;
            }
            else
            {
                string instanceId = component.GetComponent<SCComponentObject>().InstanceID;
                string componentObjId = SCMService.GetComponentObjectID(instanceId);
                component.ComponentObjId = componentObjId;
                return componentObjId;
            }
        }

        public void SaveModel()
        {
            if (InteractCabinet != null)
            {
                string objId = GetComponentObjId(InteractCabinet);
                string staticId = InteractCabinet.StaticId;
                string nId = InteractCabinet.NId;
                CabinetItemType itemType = InteractCabinet.type;
                // If the stored nId and staticId both match, nothing is sent and an already-saved
                // tip is shown; otherwise a fresh entry replaces the old one and the whole
                // dictionary is posted.
                if (AssociationConfigDic.ContainsKey(objId))
                {
                    if (AssociationConfigDic[objId].nId != nId || AssociationConfigDic[objId].staticId != staticId)
                    {
                        CabinetItemData data = new CabinetItemData();
                        data.staticId = staticId;
                        data.nId = nId;
                        data.type = itemType;
                        // The entry is filled from LoadFromBackpack before saving, so
                        // SaveAssociationConfig writes whatever model fields that call sets.
                        data.LoadFromBackpack();
                        AssociationConfigDic[objId] = data;
                        SaveAssociationConfig();
                    }
                    else
                    {
                        Utils.ShowTips("已保存");
                    }
                }
                else
                {
                    CabinetItemData data = new CabinetItemData();
                    data.staticId = staticId;
                    data.nId = nId;
                    data.type = itemType;
                    data.LoadFromBackpack();
                    AssociationConfigDic.Add(objId, data);
                    SaveAssociationConfig();
                }
            }
        }

        public void OnUserEditCabinet(string componentObjId)
        {
            // Adds an empty entry only for an unknown id and saves at once; SaveAssociationConfig
            // then prunes it again unless the object id matches a component in cabinetComponents.
            if (!AssociationConfigDic.ContainsKey(componentObjId))
            {
                AssociationConfigDic.Add(componentObjId,new CabinetItemData());
                SaveAssociationConfig();
                LoggerUtils.Log("Add cabinet component: componentId " + componentObjId, "SCManager");
            }
        }

        public void OnUserRemoveCabinet(string componentObjId)
        {
            // Saving is enough to drop the removed cabinet, because SaveAssociationConfig discards
            // every entry without a matching component in cabinetComponents; the id argument is
            // not used.
            SaveAssociationConfig();
        }

        private bool IsCabinetComponent(string componentObjId)
        {
            // Checks live components first, resolving and caching each one's object id on the way,
            // then the list of removed ids.
            for (int i = 0; i < cabinetComponents.Count; i++)
            {
                if (GetComponentObjId(cabinetComponents[i]) == componentObjId)
                {
                    return true;
                }
            }
            // Find returns null when no id matches, so the IsNullOrEmpty test turns "found" into
            // true.
            if (!Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(removedComponentObjIds.Find(id => id == componentObjId)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The callback is called once per response: with the "id" under "data" on success, and
        /// with 0 on a transport error, an unparsable body, a non-zero "code", or a missing "data"
        /// node. A "data" node with no "id" also yields 0, so callers cannot tell these cases
        /// apart.
        /// </summary>
        private void GetItemIdByComponentId(string componentId, Action<long> callback)
        {
            Core.InternalRpc.Http(HotfixHttpProtocol.GET_BACKPACK_ITME_DETAILS_BY_SCID(componentId), "GET", "", (code, msg) =>
            {
                if (code == 0)
                {
                    JsonData jsonObj = JsonMapper.ToObject(msg);
                    if (jsonObj != null)
                    {
                        if (jsonObj.GetValue("code", -1) == 0)
                        {
                            if (jsonObj.TryGetValue("data", out var resultNode))
                            {
                                long itemId = resultNode.GetValue("id", 0L);
                                callback?.Invoke(itemId);
                            }
                            else
                            {
                                callback?.Invoke(0);
                            }
                        }
                        else
                        {
                            LoggerUtils.LogError("GetItemIdByComponentId error, msg:" + msg);
                            callback?.Invoke(0);
                        }
                    }
                    else
                    {
                        LoggerUtils.LogError("GetItemIdByComponentId error, msg:" + msg);
                        callback?.Invoke(0);
                    }
                }
                else {
                    LoggerUtils.LogError($"OnUserComponentSave code:{code} msg:{msg}");
                    callback?.Invoke(0);
                }
            }, true, false);
        }
    }

}
