/*
 * Shows one item model inside a cabinet slot and offers an interaction panel to the local player
 * who walks up to it. Awake and OnDestroy add and remove the component in SCManager's
 * cabinetComponents list, and OnDestroy also records ComponentObjId in removedComponentObjIds. An
 * item id, backpack data or server association data is first resolved to either an Addressables
 * key or a model URL. A URL is downloaded through LocalCacheTools and then loaded by TriLib (zip
 * or any other extension) or by a glTFast coroutine (glb or gltf). Each finished load stops any
 * running glTF load, clears itemRoot, attaches the model under itemRoot and copies the ModelRT
 * layer when itemRoot uses it. The counter interactionRequest and the handles
 * cOnPlayerTriggerEnter and cLoadGltf let late coroutines and async callbacks be stopped or
 * discarded.
 */
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.AvatarLogic;
using DG.Tweening;
using UnityEngine;
using Baidu.VR;
using Baidu.Meta.MCK.UI;
using Baidu.Meta.MCK.World;
using Hotfix.Standard.UI;
using Hotfix.Standard.UI.Interactive;
using Hotfix.Standard.SCComponent;
using System;
using Baidu.APPFramework.Utility;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.Avatar;
using com.ootii.Messages;
using TriLibCore;
using GLTFast;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.AvatarCustomizationLogic;
using UnityEngine.AddressableAssets;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.UI
{
    public class CabinetComponent : BaseInteractiveObj
    {
        /// <summary>
        /// 类型
        /// </summary>
        public CabinetItemType type;

        /// <summary>
        /// 放置的物体
        /// </summary>
        public GameObject cabinetObj;

        /// <summary>
        /// 物品挂载
        /// </summary>
        public GameObject itemRoot;

        /// <summary>
        /// 星雪摄像机挂载
        /// </summary>
        public GameObject cameraRoot;

        /// <summary>
        /// 当前摆放的物品
        /// </summary>
        public string StaticId { get; set; } = "";

        /// <summary>
        /// 当前摆放的物品
        /// </summary>
        public string NId { get; set; } = "";

        /// <summary>
        /// 物体id
        /// </summary>
        public string ComponentObjId
        {
            get;
            set;
        }

        /// <summary>
        /// The panel instance now open, or null. It is set only in OpenInteractionUI's callback
        /// when that request is still current, and cleared by both open and close.
        /// </summary>
        public GameObject interactivePanel = null;

        /// <summary>
        /// Registration here is paired with removal in OnDestroy, so SCManager's list holds only
        /// live cabinets.
        /// </summary>
        public override void Awake()
        {
            Singleton<SCManager>.Inst.cabinetComponents.Add(this);
        }

        public override void OnDestroy()
        {
            // Any pending wait coroutine is stopped and the panel is closed before unregistering,
            // so nothing opens a panel for a destroyed cabinet.
            CloseLoadingInteraction();
            Singleton<SCManager>.Inst.cabinetComponents.Remove(this);
            Singleton<SCManager>.Inst.removedComponentObjIds.Add(ComponentObjId);
        }

        public override void DoAction()
        {
            // Hands the displayed object and the camera mount's transform to SCManager's edit
            // panel.
            Singleton<SCManager>.Inst.OpenCabinetEditPanel(cabinetObj, cameraRoot.transform);
        }

        public override void OnPlayerTriggerEnter(Collider other)
        {
            // Only non-VR platforms get the panel, so on VR entering the trigger does nothing
            // here.
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                cOnPlayerTriggerEnter = OnPlayerTriggerEnterCoroutine();
                CoroutineZion.Instance.StartCoroutine(cOnPlayerTriggerEnter);
            }
        }

        /// <summary>
        /// Handle to the running wait coroutine, so CloseLoadingInteraction can stop it. It is null
        /// when no wait is running.
        /// </summary>
        private IEnumerator cOnPlayerTriggerEnter;

        private IEnumerator OnPlayerTriggerEnterCoroutine()
        {
            // Checks once per frame until NetworkManager reports a non-zero CurSpaceCopyId, so
            // IsInMyCopy is read only after that value is set.
            while (true)
            {
                if (NetworkManager.Instance.CurSpaceCopyId != 0)
                    break;
                yield return null;
            }
            // The panel opens only when the player is in their own copy. Otherwise the coroutine
            // just ends.
            if (DllMain.IsInMyCopy)
            {
                OpenInteractionUI(this.gameObject);
            }
            // Cleared on completion so a later close does not try to stop a finished coroutine.
            cOnPlayerTriggerEnter = null;
        }

        public override void OnPlayerTriggerExit(Collider other)
        {
            CloseLoadingInteraction();
        }

        private void CloseLoadingInteraction()
        {
            // Mirrors the platform check in OnPlayerTriggerEnter, so on VR there is nothing to
            // stop or close.
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                if (cOnPlayerTriggerEnter != null)
                {
                    CoroutineZion.Instance.StopCoroutine(cOnPlayerTriggerEnter);
                    cOnPlayerTriggerEnter = null;
                }
                CloseInteractionUI();
            }
        }

        public override void UnDoAction() { }

        /// <summary>
        /// Any existing panel is destroyed before the async instantiate. The callback runs later,
        /// so a close that arrives in between finds no panel, and the callback then discards the
        /// new one.
        /// </summary>
        public void OpenInteractionUI(GameObject go)
        {
            if (interactivePanel != null)
            {
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }
            // Each open takes a new request number. Example: open takes 1, a close raises the
            // counter to 2, and the callback then sees 1 != 2 and destroys its instance.
            int request = ++interactionRequest;
            Utils.InstantiateAsyncCommon(@"UI/CabinetComponentInteractionPanel.prefab", obj =>
            {
                if (request != interactionRequest)
                {
                    UnityEngine.Object.Destroy(obj.Result);
                    return;
                }
                interactivePanel = obj.Result;
                interactivePanel.GetComponent<BaseInteractionPanel>().OnInit(this);
                // The UI manager's interactive transform is reset to unit scale before the panel
                // is opened into it.
                Singleton2<UIManager>.Instance.interactiveTrans.localScale = Vector3.one;
                Singleton2<UIManager>.Instance.Open(interactivePanel);
            });
        }

        /// <summary>
        /// Raised by both OpenInteractionUI and CloseInteractionUI. Only the instantiate callback
        /// whose number still matches keeps its panel.
        /// </summary>
        private int interactionRequest;

        public void CloseInteractionUI()
        {
            // Raising the counter invalidates any instantiate still in flight, even when no panel
            // exists yet.
            interactionRequest++;
            if (interactivePanel != null)
            {
                Singleton2<UIManager>.Instance.Close(interactivePanel);
                UnityEngine.Object.Destroy(interactivePanel);
                interactivePanel = null;
            }
        }

        /// <summary>
        /// 通过id 获取数据加载模型
        /// </summary>
        public void LoadModelByItemId(string staticId,string nId, Action onFail = null)
        {
            // The ids are stored before the async config lookup, so they hold the requested item
            // even if the lookup fails.
            StaticId = staticId;
            NId = nId;
            // The lookup answers through a callback. Its source value is used only in the error
            // log.
            Baidu.VR.Singleton<BackPackConfigManager>.Instance.MainConfig.GetConfig<BackpackTypeConfig>().GetItemsConfig(staticId, (src, itemConfig) =>
            {
                if (itemConfig == null)
                {
                    LoggerUtils.LogError(string.Format("@CabinetComponent LoadModel Error, {0} not exist in BackpackTypeConfig, source : {1}!", staticId, src), "CabinetComponent");
                    onFail?.Invoke();
                    return;
                }
                // Only these two config kinds change type. Any other kind leaves type unchanged
                // and still reaches LoadModelFromConfig, which loads nothing for it.
                if (itemConfig is PropItemConfig)
                {
                    type = CabinetItemType.Souvenir;
                }
                else if (itemConfig is PropNFTConfig)
                {
                    type = CabinetItemType.NFT;
                }
                // Only a failed lookup calls onFail. LoadModelFromConfig is called without
                // onFinish or onFail.
                LoadModelFromConfig(itemConfig, nId);
            });
        }

        /// <summary>
        /// 通过背包数据加载模型
        /// </summary>
        public void LoadModelFromItemData(PackItemZData data, Action onFinish = null, Action onFail = null)
        {
            // Non-NFT data goes through its config. NFT data uses the first non-empty URL in the
            // order platform, high, low. With no URL or a null NFTCfg, nothing loads and neither
            // callback runs.
            if (!data.IsNFT)
            {
                LoadModelFromConfig(data.cfg, data.nId.ToString(), onFinish, onFail);
            }
            else if (data.NFTCfg != null)
            {
                if (!string.IsNullOrEmpty(data.NFTCfg.PlatformModelUrl))
                    LoadModelFromUrl(data.NFTCfg.PlatformModelUrl, onFinish, onFail);
                else if (!string.IsNullOrEmpty(data.NFTCfg.highModelUrl))
                    LoadModelFromUrl(data.NFTCfg.highModelUrl, onFinish, onFail);
                else if (!string.IsNullOrEmpty(data.NFTCfg.lowModelUrl))
                    LoadModelFromUrl(data.NFTCfg.lowModelUrl, onFinish, onFail);
            }
        }

        /// <summary>
        /// 通过服务器联通配置数据加载模型
        /// </summary>
        /// <param name="data"></param>
        public void LoadModelFromAssociationConfig(CabinetItemData data)
        {
            // bundlePath wins over ModelUrl. If both are empty, nothing loads. No callbacks are
            // passed either way.
            if (!string.IsNullOrEmpty(data.bundlePath))
                LoadLocalModel(data.bundlePath);
            else if (!string.IsNullOrEmpty(data.ModelUrl))
                LoadModelFromUrl(data.ModelUrl);
        }

        /// <summary>
        /// Turns a backpack config into a load. Prop items need a bundle entry in ItemUrl, and NFTs
        /// need a matching entry in the player's NFT bag. Any other case loads nothing and calls no
        /// callback.
        /// </summary>
        private void LoadModelFromConfig(BackpackItemsDetailsConfig cfg, string nid, Action onFinish = null, Action onFail = null)
        {
            if (cfg is PropItemConfig)
            {
                if (!Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(cfg.ItemUrl))
                {
                    // ItemUrl is comma-separated. Only when the first part is exactly "[bundle]"
                    // is the second part used as the Addressables key. For example,
                    // "[bundle],Models/Cup.prefab" loads "Models/Cup.prefab".
                    var url = cfg.ItemUrl.Split(',');
                    if (url[0] == "[bundle]")
                    {
                        LoadLocalModel(url[1], onFinish, onFail);
                    }
                }
            }
            else if (cfg is PropNFTConfig)
            {
                // For NFTs the model URL comes from the NFT bag entry whose nId, as a string,
                // equals nid.
                List<PackItemZData> list = BackpackDataManager.Instance.GetDataList((int)(Baidu.VR.MckEntrance.BackpackBag_ShowTypes.NFTBAG));
                var zdata = list.Find(item => item.nId.ToString() == nid);
                if (zdata != null && zdata.NFTCfg != null)
                {
                    if (!string.IsNullOrEmpty(zdata.NFTCfg.PlatformModelUrl))
                        LoadModelFromUrl(zdata.NFTCfg.PlatformModelUrl, onFinish, onFail);
                    else if (!string.IsNullOrEmpty(zdata.NFTCfg.highModelUrl))
                        LoadModelFromUrl(zdata.NFTCfg.highModelUrl, onFinish, onFail);
                    else if (!string.IsNullOrEmpty(zdata.NFTCfg.lowModelUrl))
                        LoadModelFromUrl(zdata.NFTCfg.lowModelUrl, onFinish, onFail);
                }
            }
        }

        private void LoadLocalModel(string assetPath, Action onFinish = null, Action onFail = null)
        {
            try
            {
                // The instance is created without a parent and reparented in the callback. The
                // try/catch only covers exceptions thrown while starting the request, not those
                // raised inside Completed.
                Addressables.InstantiateAsync(assetPath, null, false, true).Completed += obj =>
                {
                    // A glTF load still running is stopped and the old children are removed first,
                    // so the most recent completed load is what stays shown.
                    StopGltfLoad();
                    UnloadModel();
                    GameObject box = obj.Result;
                    if (box == null)
                    {
                        onFail?.Invoke();
                        return;
                    }
                    // The model is placed at itemRoot's origin with no rotation and unit scale.
                    box.transform.parent = itemRoot.transform;
                    box.transform.localPosition = Vector3.zero;
                    box.transform.localRotation = Quaternion.identity;
                    box.transform.localScale = Vector3.one;
                    ///摄像机下特殊渲染,层级需指定为ModelRT
                    if (itemRoot.layer == LayerMask.NameToLayer("ModelRT"))
                    {
                        // Objects under a ModelRT itemRoot must share that layer to be drawn by
                        // the slot's camera.
                        ChangeLayer(box.transform, LayerMask.NameToLayer("ModelRT"));
                    }
                    onFinish?.Invoke();
                };
            }
            catch (Exception e)
            {
                LoggerUtils.Log("Load local model failed, error: " + e.Message, "CabinetComponent");
                onFail?.Invoke();
            }
        }

        public void LoadModelFromUrl(string url, Action onFinish = null, Action onFail = null)
        {
            // The text after the last '.' picks the loader: "zip" goes to TriLib's zip loader,
            // "glb" or "gltf" to the glTFast coroutine, and anything else to TriLib's file loader.
            // For example, ".../cup.glb" gives "glb". The comparison is case-sensitive, so "GLB"
            // takes the TriLib file branch.
            var ext = UrlExtension(url);
            LoggerUtils.Log("LoadModelFromUrl " + url + " ext: " + ext, "CabinetComponent");
            if (ext == "zip")
            {
                // The file is fetched into a local cache first. Code 0 means success, and path is
                // the local file.
                LocalCacheTools.Instance.LoadFilePath(url, (code, path) =>
                {
                    if (code != 0)
                    {
                        onFail?.Invoke();
                    }
                    else
                    {
                        var assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions();
                        var filePath = path;
                        var onProgress = new System.Action<AssetLoaderContext, float>((AssetLoaderContext obj, float progress) => {
                        });
                        // onLoad is null, and the lambda sits in TriLib's materials-loaded slot,
                        // so the model is attached only after its materials are loaded.
                        AssetLoaderZip.LoadModelFromZipFile(filePath, null/*onLoad*/, (AssetLoaderContext obj) => {
                            StopGltfLoad();
                            UnloadModel();
                            GameObject rootObj = obj.RootGameObject;
                            // A null root in this branch calls neither onFinish nor onFail.
                            if (rootObj != null)
                            {
                                rootObj.name = "CabinetItemObj";
                                rootObj.transform.parent = itemRoot.transform;
                                rootObj.transform.localPosition = Vector3.zero;
                                rootObj.transform.localRotation = Quaternion.identity;
                                rootObj.transform.localScale = Vector3.one;
                                ///摄像机下特殊渲染,层级需指定为ModelRT
                                if (itemRoot.layer == LayerMask.NameToLayer("ModelRT"))
                                {
                                    ChangeLayer(rootObj.transform, LayerMask.NameToLayer("ModelRT"));
                                }
                                onFinish?.Invoke();
                            }

                        }, onProgress , (IContextualizedError error) => {
                            onFail?.Invoke();
                            LoggerUtils.LogError("LoadModelFromUrl error " + error.GetInnerException().Message + " + " + error.GetInnerException().StackTrace, "");
                        }, null, assetLoaderOptions);
                    }
                });
            }
            else if (ext == "glb" || ext == "gltf")
            {
                // Unlike the other branches, the glTF branch clears the slot before downloading,
                // so it stays empty while the file is fetched.
                UnloadModel();
                LocalCacheTools.Instance.LoadFilePath(url, (code, path) =>
                {
                    if (code == 0)
                    {
                        // A glTF coroutine that is still running is stopped, and a new one
                        // starts for this request.
                        StopGltfLoad();
                        // The local cached path, not the remote URL, becomes the GltfAsset url.
                        cLoadGltf = LoadGltf(path, onFinish);
                        CoroutineZion.Instance.StartCoroutine(cLoadGltf);
                    }
                    else
                    {
                        LoggerUtils.LogError(string.Format("LoadModelFromUrl load file error code {0}", code), "CabinetComponent");
                        onFail?.Invoke();
                    }
                });
            }
            else
            {
                LocalCacheTools.Instance.LoadFilePath(url, (code, path) =>
                {
                    if (code != 0)
                    {
                        onFail?.Invoke();
                        LoggerUtils.LogError(string.Format("LoadModelFromUrl load file error code {0}", code), "CabinetComponent");
                    }
                    else
                    {
                        var assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions();
                        var filePath = path;
                        var onProgress = new System.Action<AssetLoaderContext, float>((AssetLoaderContext obj, float progress) => {
                            LoggerUtils.Log("LoadModelFromUrl progress " + progress, "CabinetComponent");
                        });
                        AssetLoader.LoadModelFromFile(filePath, null/*onLoad*/, (AssetLoaderContext obj) => {
                            StopGltfLoad();
                            UnloadModel();
                            GameObject rootObj = obj.RootGameObject;
                            // A null root is logged, and neither callback runs.
                            if (rootObj == null)
                            {
                                LoggerUtils.LogError("LoadModelFromUrl error obj.RootGameObject is null", "CabinetComponent");
                                return;
                            }
                            rootObj.name = "CabinetItemObj";
                            rootObj.transform.parent = itemRoot.transform;
                            rootObj.transform.localPosition = Vector3.zero;
                            rootObj.transform.localRotation = Quaternion.identity;
                            rootObj.transform.localScale = Vector3.one;
                            ///摄像机下特殊渲染,层级需指定为ModelRT
                            if (itemRoot.layer == LayerMask.NameToLayer("ModelRT"))
                            {
                                ChangeLayer(rootObj.transform, LayerMask.NameToLayer("ModelRT"));
                            }
                            onFinish?.Invoke();
                        }, onProgress , (IContextualizedError error) => {
                            onFail?.Invoke();
                            LoggerUtils.LogError("LoadModelFromUrl error " + error.GetInnerException().Message + " + " + error.GetInnerException().StackTrace, "CabinetComponent");
                        }, null, assetLoaderOptions);
                    }
                });
            }
        }

        /// <summary>
        /// Handle to the glTF coroutine, or null. While it is non-null, itemRoot is still pushed
        /// back by 10000, and StopGltfLoad relies on that.
        /// </summary>
        IEnumerator cLoadGltf;
        private IEnumerator LoadGltf(string url, Action onFinish)
        {
            UnloadModel();
            // The GltfAsset component is added to itemRoot with the local path. The coroutine then
            // only waits for the resulting child object.
            var gltf = itemRoot.AddComponent<GltfAsset>();
            gltf.url = url;
            // itemRoot is pushed 10000 units along local z while loading, so the model's first
            // frames are off-screen. The end of the load moves it back. If the coroutine is stopped
            // between the two, StopGltfLoad moves it back.
            itemRoot.transform.localPosition -= new Vector3(0, 0, 10000);
            yield return null;
            // Any child of itemRoot counts as the loaded model. There is no timeout, so the wait
            // lasts until a child appears or the coroutine is stopped.
            while (itemRoot.transform.childCount == 0)
            {
                yield return null;
            }
            Transform itemModel = itemRoot.transform.GetChild(0);
            itemModel.name = "CabinetItemObj";
            itemModel.transform.parent = itemRoot.transform;
            // glTF models are raised by 0.1 and scaled to 0.002, unlike the unit scale used by the
            // other loaders.
            itemModel.transform.localPosition = new Vector3(0, .1f, 0);
            itemModel.transform.localRotation = Quaternion.identity;
            itemModel.transform.localScale = Vector3.one * 0.002f;
            if (itemRoot.layer == LayerMask.NameToLayer("ModelRT"))
            {
                ChangeLayer(itemModel.transform, LayerMask.NameToLayer("ModelRT"));
            }
            // Undoes the push-back from the start of the load, so itemRoot ends where it began.
            itemRoot.transform.localPosition += new Vector3(0, 0, 10000);
            onFinish?.Invoke();
            // Cleared before returning so StopGltfLoad does not move itemRoot a second time.
            cLoadGltf = null;
        }

        /// <summary>
        /// Walks the subtree depth-first and sets the layer on every node except those on the
        /// "Wall" layer, which keep theirs. Both branches apply the same rule.
        /// </summary>
        private void ChangeLayer(Transform transform, int layer)
        {
            if (transform.childCount > 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    ChangeLayer(transform.GetChild(i), layer);
                }
                if(transform.gameObject.layer != LayerMask.NameToLayer("Wall"))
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

        private void UnloadModel()
        {
            // Removes the displayed children and the GltfAsset component, so the next glTF load
            // adds a fresh component.
            Utils.DestoryAllChild(itemRoot.transform);
            var gltf = itemRoot.GetComponent<GltfAsset>();
            if (gltf != null)
                GameObject.Destroy(gltf);
        }

        private void StopGltfLoad()
        {
            // itemRoot is moved back only when a glTF coroutine is in flight. Example: stopped
            // mid-load, local z goes from z-10000 back to z.
            if (cLoadGltf == null)
                return;
            CoroutineZion.Instance.StopCoroutine(cLoadGltf);
            cLoadGltf = null;
            itemRoot.transform.localPosition += new Vector3(0, 0, 10000);
        }

        private string UrlExtension(string url)
        {
            // A URL without a '.' yields the whole string, which then falls to the TriLib file
            // branch.
            var arr = url.Split('.');
            return arr[arr.Length - 1];
        }
    }
}
