using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using com.ootii.Messages;
using Newtonsoft.Json;
using Baidu.VR.LitJson;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.Meta.MCK.Config.Define.PhotoFrame;
using Baidu.Meta.MCK.Config.Define.BackPack;
using Baidu.Meta.MCK.CameraShoot;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Hotfix.Core;
using MCK = Baidu.Meta.MCK;
using MetaCore = Baidu.Meta.MCK.MetaCore;
using BackPack = Baidu.Meta.MCK.BackPack;
using ILRuntimeAddition = Baidu.VR.Zion.DeveloperTool.ILRuntimeAddition;
using Internal = Baidu.VR.Zion.Internal;

namespace Hotfix.Standard.UI.Interactive
{
    //墙框相关管理类
    public class WallFrameMgr : Singleton<WallFrameMgr>
    {
        public int CurPhotoFrameId = 1;
        public List<PersonalPhotoFrameInfo> PersonalPhotoFrameList = new List<PersonalPhotoFrameInfo>();
        public Dictionary<string, Texture> PersonalPhotoFrameTextureCache = new Dictionary<string, Texture>();
        public Vector2 CurPhotoItemSize = Vector2.one;
        private GameObject gennerateRTRoot;
        private RenderTexture modelRenderTexture;
        private bool isInitSpaceParams = false;
        public WallFrame PhotoFrameBoard { get; set; }
        public GameObject CurPhotoFrameObject { get; set; }
        public GameObject GenerateRTContainer { get; set; }

        public Camera GenerateRTCamera { get; set; }

        public List<UserMaterial> PhotoAlbumList = new List<UserMaterial>();
        public Dictionary<ulong, string> nftPictureUrls = new Dictionary<ulong, string>();

        public WallFrameMgr()
        {
            MessageDispatcher.AddListener("NewCoreEvent", OnCoreEvent, true);
        }

        private void OnCoreEvent(IMessage msg)
        {
            var eData = (CoreEvent)msg.Data;
            if (eData.type == "LeaveSpace" ||
                eData.type == "LeaveWorld" ||
                eData.type == "EnterSpace" ||
                eData.type == "EnterWorld")
            {
                Clear();
            }
            else if (eData.type == "SpaceParamChangeUpd")
            {
                string varJson = eData.data.ToString();
                JsonData varObj = JsonMapper.ToObject(varJson);
                JsonData varJd = varObj.GetValue("AllVars");
                if (varJd != null)
                {
                    string paramKey = string.Format("personal_copy.pic_frame_{0}", CurPhotoFrameId);
                    string photoFrameJson = varJd.GetValue(paramKey, "");
                    SetSpaceFramePhotoInfo(photoFrameJson);
                }
            }
        }

        /// <summary>
        /// 初始化场景墙的数据
        /// </summary>
        /// <param name="pool"></param>
        public void SetSpaceFramePhotoInfo(MetaCore.VarPool pool)
        {
            if (isInitSpaceParams) return;
            string photoFrameJson = GetVarString(pool, string.Format("personal_copy.pic_frame_{0}", CurPhotoFrameId));
            LoggerUtils.Log("SpaceParam Init: " + photoFrameJson, "WallFrameMgr");
            if (!string.IsNullOrEmpty(photoFrameJson))
            {
                var varData = JsonConvert.DeserializeObject<PersonalPhotoFrameInfo>(photoFrameJson);
                if (varData != null)
                {
                    var itemIndex = Singleton<WallFrameMgr>.Inst.PersonalPhotoFrameList.FindIndex(item => item.id == varData.id);
                    if (itemIndex != -1)
                    {
                        Singleton<WallFrameMgr>.Inst.PersonalPhotoFrameList[itemIndex] = varData;
                    }
                    else
                    {
                        Singleton<WallFrameMgr>.Inst.PersonalPhotoFrameList.Add(varData);
                    }
                    Singleton<WallFrameMgr>.Inst.SetScenePhotoFrameList();
                    isInitSpaceParams = true;
                }
            }
        }

        //photoFrameJson e.g. {"id":1, "pic":[{"index":1,"material_id":""}], "style":1}
        public void SetSpaceFramePhotoInfo(string photoFrameJson)
        {
            if (!string.IsNullOrEmpty(photoFrameJson))
            {
                LoggerUtils.Log("Change Spaceparams=" + photoFrameJson, "WallFrameMgr");
                var varData = JsonConvert.DeserializeObject<PersonalPhotoFrameInfo>(photoFrameJson);
                //兼容图片位不足的问题
                PhotoFrameStyle photoFrameStyle = varData != null ? GetStyleById(varData.style) : null;
                if (photoFrameStyle != null)
                {
                    for(int i = varData.pic.Count - 1; i >= 0; i--)
                    {
                        if (varData.pic[i].index > photoFrameStyle.pic_num)
                            varData.pic.RemoveAt(i);
                    }
                }

                if (varData != null)
                {
                    var itemIndex = Singleton<WallFrameMgr>.Inst.PersonalPhotoFrameList.FindIndex(item => item.id == varData.id);
                    if (itemIndex != -1)
                    {
                        Singleton<WallFrameMgr>.Inst.PersonalPhotoFrameList[itemIndex] = varData;
                    }
                    else
                    {
                        Singleton<WallFrameMgr>.Inst.PersonalPhotoFrameList.Add(varData);
                    }
                    Singleton<WallFrameMgr>.Inst.SetScenePhotoFrameList();
                    isInitSpaceParams = true;
                }
            }
        }
        private string GetVarString(MetaCore.VarPool varPool, string paramKey)
        {
            MetaCore.VarObj varObj;
            if (varPool.AllVars.TryGetValue(paramKey, out varObj))
            {
                return varObj.Var?.ToString();
            }
            return string.Empty;
        }
        public PersonalPhotoFrameInfo CurPhotoFrameInfo
        {
            get => GetInfo(CurPhotoFrameId);
        }
        public PersonalPhotoFrameInfo GetInfo(int photoFrameId)
        {
            return PersonalPhotoFrameList.Find(item => item.id == photoFrameId);
        }

        public PhotoFrameStyle GetStyle(int photoFrameId)
        {
            PersonalPhotoFrameInfo varInfo = GetInfo(photoFrameId);
            if (varInfo != null)
            {
                return GetStyleById(varInfo.style);
            }
            return null;
        }

        public PhotoFrameStyle GetStyleById(int styleId)
        {
            var mainConfig = Zion.Instance.MainConfig;
            PhotoFrameConfig photoFrameConfig = mainConfig.GetConfig<PhotoFrameConfig>();
            if (photoFrameConfig != null)
            {
                return photoFrameConfig.config.Find(item => item.id == styleId);
            }
            return null;
        }
        public void UpdatePersonalPhotoFrameInfo(PersonalPhotoFrameInfo src)
        {
            PersonalPhotoFrameInfo info = GetInfo(src.id);
            if (info != null)
            {
                info.style = src.style;
                info.pic = src.pic;
                SetScenePhotoFrameOne(info);
            }
        }

        //主入场景时调用
        public void SetScenePhotoFrameList()
        {
            var ls = PersonalPhotoFrameList;
            for (int i = 0, c = ls.Count; i < c; i++)
            {
                SetScenePhotoFrameOne(ls[i]);
            }
        }
        public void SetScenePhotoFrameOne(PersonalPhotoFrameInfo data)
        {
            if (data == null) return;
            var style = GetStyle(data.id);
            
            if (style != null)
            {
                Addressables.InstantiateAsync(style.model_path, null, false, true).Completed += (obj) =>
                {
                    var model = obj.Result;
                    //deal with post res loading complete
                    if (PhotoFrameBoard != null && model != null)
                    {
                        if (CurPhotoFrameObject != null)
                        {
                            MonoBehaviour.DestroyImmediate(CurPhotoFrameObject);
                            CurPhotoFrameObject = null;
                        }
                        model.transform.SetParent(PhotoFrameBoard.transform, false);
                        model.transform.localPosition = Vector3.zero;
                        model.transform.localRotation = Quaternion.identity;
                        model.transform.localScale = Vector3.one;
                        CurPhotoFrameObject = model;
                        int curGOID = CurPhotoFrameObject.GetInstanceID();
                        // 设置图片
                        SetPhotoTextureList(model, data, () =>
                        {
                            //返回true：继续执行下面的操作，返回false：不继续执行下面的操作，销毁资源
                            //GameObject销毁了
                            if (CurPhotoFrameObject == null)
                                return false;

                            return curGOID == CurPhotoFrameObject.GetInstanceID();
                        });
                    }
                };
            }
        }
        public void SetPhotoImageList(GameObject modeUI, PersonalPhotoFrameInfo data)
        {
#if !UNITY_EDITOR || ILRUNTIME
            if (modeUI.GetComponent<ILRuntimeAddition.XRBehaviourUnity>() == null)
            {
                var xrBex = modeUI.GetComponent<Internal.ILRuntimeAddition.XRBehaviourUnity>();
                if (xrBex != null && data != null)
                {
                    for (int i = 0; i < data.pic.Count; i++)
                    {
                        int photoIndex = data.pic[i].index - 1;
                        if (photoIndex < xrBex.ExtralDatas.Count)
                        {
                            var photoStyleItem = xrBex.ExtralDatas[photoIndex].parama.gameObject.GetComponent<PhotoFrameStyleItem>();
                            //material_id、collection_id、nft_info任意有一个即可找到对应图片
                            //material_id表示从素材库设置，可以从photoFrameData.material_dict中找到对应素材信息，id为material_id
                            string material_id = data.pic[i].material_id;
                            if (!string.IsNullOrEmpty(material_id))
                            {
                                SetPhotoImage(photoStyleItem, material_id);
                            }
                            else if (!string.IsNullOrEmpty(data.pic[i].collection_id))
                            {
                                string local = Singleton<Collection.CollectionManager>.Inst.GetResourcePath(data.pic[i].collection_id);
                                SetPhotoImage(photoStyleItem, local);
                            }
                            else if (!string.IsNullOrEmpty(data.pic[i].nft_info))
                            {
                                if (ulong.TryParse(data.pic[i].nft_info.Split(','.ToString().ToCharArray()[0])[0], out ulong itemId))
                                {
                                    SetPhotoImage(photoStyleItem, itemId.ToString());
                                }
                            }
                        }
                    }
                }
            }
            else
#endif
            {
                var xrBex = modeUI.GetComponent<ILRuntimeAddition.XRBehaviourUnity>();
                if (xrBex != null && data != null)
                {
                    for (int i = 0; i < data.pic.Count; i++)
                    {
                        int photoIndex = data.pic[i].index - 1;
                        if (photoIndex < xrBex.ExtralDatas.Count)
                        {
                            var photoStyleItem = xrBex.ExtralDatas[photoIndex].parama.gameObject.GetComponent<PhotoFrameStyleItem>();
                            //material_id、collection_id、nft_info任意有一个即可找到对应图片
                            //material_id表示从素材库设置，可以从photoFrameData.material_dict中找到对应素材信息，id为material_id
                            string material_id = data.pic[i].material_id;
                            if (!string.IsNullOrEmpty(material_id))
                            {
                                SetPhotoImage(photoStyleItem, material_id);
                            }
                            else if (!string.IsNullOrEmpty(data.pic[i].collection_id))
                            {
                                string local = Singleton<Collection.CollectionManager>.Inst.GetResourcePath(data.pic[i].collection_id);
                                SetPhotoImage(photoStyleItem, local);
                            }
                            else if (!string.IsNullOrEmpty(data.pic[i].nft_info))
                            {
                                if (ulong.TryParse(data.pic[i].nft_info.Split(','.ToString().ToCharArray()[0])[0], out ulong itemId))
                                {
                                    SetPhotoImage(photoStyleItem, itemId.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

        public void SetPhotoImage(PhotoFrameStyleItem photoStyleItem, string materailId)
        {
            if (string.IsNullOrEmpty(materailId)) return;
            if (PersonalPhotoFrameTextureCache.ContainsKey(materailId))
            {
                var texture = PersonalPhotoFrameTextureCache[materailId];
                photoStyleItem.SetPhotoImage(texture as Texture2D, false);
            }

        }
        public void SetPhotoTextureList(GameObject model, PersonalPhotoFrameInfo data, Func<bool> canContinueCall)
        {
            var xrBex = model.GetComponent<ILRuntimeAddition.XRBehaviourUnity>();
            if (xrBex != null && data != null)
            {
                for (int i = 0; i < data.pic.Count; i++)
                {
                    int photoIndex = data.pic[i].index - 1;
                    if (photoIndex < xrBex.ExtralDatas.Count)
                    {
                        var photoItem = xrBex.ExtralDatas[photoIndex].parama.gameObject;

                        CurPhotoItemSize.x = photoItem.transform.localScale.x;
                        CurPhotoItemSize.y = photoItem.transform.localScale.y;
                        LoggerUtils.Log(string.Format("CurPhotoItemSize:{0}", CurPhotoItemSize), "WallFrameMgr");
                        string material_id = data.pic[i].material_id;
                        if (!string.IsNullOrEmpty(material_id))
                        {
                            SetPhotoTexture(photoItem, material_id, canContinueCall);
                        }
                        else if (!string.IsNullOrEmpty(data.pic[i].collection_id))
                        {
                            string local = Singleton<Collection.CollectionManager>.Inst.GetResourcePath(data.pic[i].collection_id);
                            SetCollectionPhotoTexture(photoItem, local, canContinueCall);
                        }
                        else if (!string.IsNullOrEmpty(data.pic[i].nft_info))
                        {
                            string[] szStrings = data.pic[i].nft_info.Split(','.ToString().ToCharArray()[0]);
                            if (szStrings.Length == 2 && ulong.TryParse(szStrings[0], out ulong itemId))
                            {
                                SetNFTPhotoTexture(photoItem, itemId, szStrings[1], canContinueCall);
                            }
                        }
                    }
                }
            }
        }
        public void SetPhotoTexture(GameObject photoMat, string materailId, Func<bool> canContinueCall)
        {
            if (string.IsNullOrEmpty(materailId)) return;
            if (PersonalPhotoFrameTextureCache.ContainsKey(materailId))
            {
                var texture = PersonalPhotoFrameTextureCache[materailId];
                SetPhotoMat(photoMat, texture);

            }
            else
            {
                GetMaterailDetail(materailId, canContinueCall, (detail) =>
                {
                    if (detail != null)
                    {
                        OnMaterailDetail(materailId, canContinueCall, photoMat, detail);
                    }
                });
            }
        }

        public void SetCollectionPhotoTexture(GameObject photoMat, string localPath, Func<bool> canContinueCall)
        {
            if (string.IsNullOrEmpty(localPath)) return;
            if (PersonalPhotoFrameTextureCache.ContainsKey(localPath))
            {
                var texture = PersonalPhotoFrameTextureCache[localPath];
                SetPhotoMat(photoMat, texture);
            }
            else
            {
                InternalAddressable.LoadAssetAsync<Sprite>(localPath).Completed += (result) =>
                  {
                      if (!canContinueCall())
                          return;
                      if (!PersonalPhotoFrameTextureCache.ContainsKey(localPath))
                          PersonalPhotoFrameTextureCache[localPath] = result.Result.texture;
                      SetPhotoMat(photoMat, result.Result.texture);
                  };
            }
        }

        public void SetNFTPhotoTexture(GameObject photoMat, ulong nftItemId, string nftAssetId, Func<bool> canContinueCall)
        {
            if (PersonalPhotoFrameTextureCache.ContainsKey(nftItemId.ToString()))
            {
                var texture = PersonalPhotoFrameTextureCache[nftItemId.ToString()];
                SetPhotoMat(photoMat, texture);
            }
            else
            {
                InternalRpc.Http(HotfixHttpProtocol.GET_NFT_IMG_URL(nftAssetId), "GET", "",
                    (errorCode, message) =>
                    {
                        if (errorCode == 0)
                        {
                            JsonData json = JsonMapper.ToObject(message);
                            int code = json.GetValue("code", -1);
                            if (code == 0)
                            {
                                try
                                {
                                    string url = json.GetValue("data").GetValue("scale_info").GetValue("asset_ext").GetValue("picture", "");
                                    LoggerUtils.Log("Load NFT Image: " + url, "WallFrameMgr");
                                    LocalCacheTools.Instance.LoadTexture2D(url, (err, tex) =>
                                    {
                                        if (!canContinueCall())
                                            return;
                                        if (err == 0 && tex != null)
                                        {
                                            if (!PersonalPhotoFrameTextureCache.ContainsKey(nftItemId.ToString()))
                                                PersonalPhotoFrameTextureCache[nftItemId.ToString()] = tex;
                                            SetPhotoMat(photoMat, tex);
                                        }
                                    });
                                }
                                catch (Exception ex)
                                {
                                    LoggerUtils.LogError("Get NFT Image, parse json error: " + ex.Message, "WallFrameMgr");
                                }
                            }
                            else
                            {
                                LoggerUtils.LogError(string.Format("Get NFT Image error: url {0}, code: {1}",
                                    HotfixHttpProtocol.GET_NFT_IMG_URL(nftAssetId), code), "WallFrameMgr");
                            }
                        }
                        else
                        {
                            LoggerUtils.LogError(string.Format("Get NFT Image error: url {0}, errorCode: {1} message: {2}",
                                HotfixHttpProtocol.GET_NFT_IMG_URL(nftAssetId), errorCode, message), "WallFrameMgr");
                        }
                    });
            }
        }
        public void GetMaterailDetail(string material_id, Func<bool> canContinueCall, Action<UserMaterialDetail> OnMaterialDetail)
        {
            InternalRpc.Http(HotfixHttpProtocol.GetMaterialDetail(material_id), "GET", "",
                (errorCode, message) =>
                {
                    if (!canContinueCall())
                        return;
                    if (errorCode == 0)
                    {
                        JsonData json = JsonMapper.ToObject(message);
                        JsonData modelData = json.GetValue("data");
                        UserMaterialDetail userMaterialDetail = JsonConvert.DeserializeObject<UserMaterialDetail>(modelData.ToJson());                      
                        OnMaterialDetail?.Invoke(userMaterialDetail);
                    }
                    else
                    {
                        LoggerUtils.LogError(string.Format("GET material detail error: errorcode:{0}, message:{1}",
                         errorCode, message), "WallFrameMgr");
                        OnMaterialDetail?.Invoke(null);
                    }
                });
        }
        void OnMaterailDetail(string materialId, Func<bool> canContinueCall, GameObject photoItem, UserMaterialDetail detail)
        {
            PhotoFileCache photoFileCache = new PhotoFileCache(detail);
            string url = detail.detail_img_url;
            LoggerUtils.Log("OnMaterailDetail detail_img_url:" + url, "WallFrameMgr");
            CoroutineTaskQueue.Instance.Add(PhotoDefine.DownLoadThumbMaterial(url, photoFileCache, (t) =>
            {
                if (!canContinueCall() || t == null)
                    return;
                if (!PersonalPhotoFrameTextureCache.ContainsKey(materialId))
                    PersonalPhotoFrameTextureCache[materialId] = t;
                SetPhotoMat(photoItem, t);
            }));
        }

        public void SetPhotoMat(GameObject photoMat, Texture t)
        {
            var matTrans = photoMat.GetComponent<Renderer>().material;
            if (matTrans.HasProperty("_BaseMap"))
            {
                matTrans.SetTexture("_BaseMap", t);
            }
            if (matTrans.HasProperty("_MainTex"))
            {
                matTrans.SetTexture("_MainTex", t);
            }
            AutoSizePhotoMesh(photoMat, t);
        }

        //自适应图片大小
        private void AutoSizePhotoMesh(GameObject photoMat, Texture t)
        {
            Vector3 localScale = photoMat.transform.localScale;
            float imgScale = Mathf.Abs((float)t.width / t.height);
            Vector2 resScale = CurPhotoItemSize;
            if (imgScale * CurPhotoItemSize.y > Mathf.Abs(CurPhotoItemSize.x))
            {
                resScale.x = CurPhotoItemSize.x;
                resScale.y = Mathf.Abs(CurPhotoItemSize.x / imgScale);
            }
            else
            {
                int nFlag = CurPhotoItemSize.x > 0 ? 1 : -1;
                resScale.x = imgScale * CurPhotoItemSize.y * nFlag;
                resScale.y = CurPhotoItemSize.y;
            }

            localScale.x = resScale.x;
            localScale.y = resScale.y;
            photoMat.transform.localScale = localScale;
        }

        //进入默认墙框的时候，隐藏模型的画框显示，确保照片显示与墙框资源无关
        private void HideDefaultWallFrame()
        {
            var photo_frame = PhotoFrameBoard.transform.Find("PhotoFrame_Style");
            photo_frame.gameObject.SetActive(false);
        }

        public void CreateGenerateRTContainer(Action<GameObject> onResult)
        {
            if (GenerateRTContainer != null)
            {
                onResult?.Invoke(GenerateRTContainer);
            }
            else
            {
                Addressables.InstantiateAsync("PhotoFrame/PhotoFrameModelRT.prefab", null, false, true).Completed += (obj) =>
                {
                    if (obj.Result != null)
                    {
                        gennerateRTRoot = obj.Result;
                        var xrBex = obj.Result.GetComponent<ILRuntimeAddition.XRBehaviourUnity>();
                        GenerateRTCamera = xrBex.ExtralDatas[0].parama.transform.GetComponent<Camera>();
                        GenerateRTContainer = xrBex.ExtralDatas[1].parama.gameObject;
                        onResult?.Invoke(GenerateRTContainer);
                    }
                };
            }
        }

        public void ReleaseGenerateRTContainer()
        {
            if (gennerateRTRoot != null)
            {
                GameObject.Destroy(gennerateRTRoot);
                ReleaseCurRenderTexture();
                GenerateRTContainer = null;
                GenerateRTCamera = null;
                gennerateRTRoot = null;
            }
        }

        public RenderTexture CreateRenderTexture(int width, int height)
        {
            ReleaseCurRenderTexture();
            modelRenderTexture = new RenderTexture(width, height, 0, UnityEngine.RenderTextureFormat.ARGB1555);
            modelRenderTexture.autoGenerateMips = false;
            modelRenderTexture.useMipMap = false;
            GenerateRTCamera.targetTexture = modelRenderTexture;
            return modelRenderTexture;
        }

        public void SetRenderTextureActive(bool active)
        {
            if (GenerateRTCamera != null)
            {
                GenerateRTCamera.gameObject.SetActive(active);
            }
        }

        private void ReleaseCurRenderTexture()
        {
            if (modelRenderTexture != null)
            {
                GameObject.Destroy(modelRenderTexture);
            }
        }

        //获取相册数据
        public void GetPhotoAlbumData()
        {
            PhotoDefine.GetMaterialList(default(MaterialType), 20, 0, (code, data) =>
            {
                if(code == 0)
                {
                    var photoListResponse = (UserMaterialListResponse)data;
                    var list = photoListResponse.data;
                    if (list != null && list.list != null)
                    {
                        PhotoAlbumList.Clear();
                        PhotoAlbumList.AddRange(list.list);
                        //返回图片类型素材
                        PhotoAlbumList = PhotoAlbumList.FindAll(item => item.material_type == 1);
                        MessageDispatcher.SendMessage("OnPhotoAlbumData");
                    }
                }            
            });
        }

        // 获取藏品数据
        public void GetCollectionData()
        {
            Collection.CollectionManager.Inst.InitConfigData();
            Collection.CollectionManager.Inst.GetCollectionData(() =>
            {
                MessageDispatcher.SendMessage("OnCollectionDataLoaded", 0f);
            });
        }

        //缓存NFT相关信息
        public void GetNFTCollectionData()
        {
            nftPictureUrls.Clear();
            List<PackItemZData> nftDataList = BackPack.BackpackDataManager.Instance.GetDataList(3);
            for (int i = 0; i < nftDataList.Count; ++i)
            {
                if (nftDataList[i].NFTCfg != null && !Utils.IsNullOrEmpty(nftDataList[i].NFTCfg.pictureUrl))
                {
                    nftPictureUrls.Add(nftDataList[i].nId, nftDataList[i].NFTCfg.pictureUrl);
                }
            }
        }

        //缩略图返回
        public void GetThumbImg(UserMaterial userMaterial, System.Action<Texture2D> callback)
        {
            string url = "";
            if (userMaterial != null)
            {
                MCK.CameraShoot.PhotoFileCache cache = new MCK.CameraShoot.PhotoFileCache(userMaterial);
                if (userMaterial.thumb_img_encoded != null && userMaterial.thumb_img_encoded.astc != null && (DllMain.curPlatform == PlatformPath.ANDROID || DllMain.curPlatform == PlatformPath.IOS))
                {
                    CoroutineTaskQueue.Instance.Add(PhotoDefine.DownloadThumbASTC(userMaterial.thumb_img_encoded.astc, cache, callback));//先使用压缩格式缩略图，提升页面加载速度
                }
                else
                {
                    if (!string.IsNullOrEmpty(userMaterial.thumbnail_img_url))
                    {
                        url = userMaterial.thumbnail_img_url;
                    }
                    else if (!string.IsNullOrEmpty(userMaterial.thumb_img_url))
                    {
                        url = userMaterial.thumb_img_url;
                    }
                    else if (!string.IsNullOrEmpty(userMaterial.list_img_url))
                    {
                        url = userMaterial.list_img_url;
                    }
                    CoroutineTaskQueue.Instance.Add(PhotoDefine.DownLoadThumbMaterial(url, cache, callback));
                }
            }
        }

        public void ReqPhotoFrameStyle(int frameStyleId, Action<MetaCore.NetworkErrorCode, string> response)
        {
            string cmd = string.Format("#personal_copy_pic_frame_style {0} {1}", CurPhotoFrameId, frameStyleId);
            LoggerUtils.Log("ReqPhotoFrameStyle cmd:" + cmd, "WallFrameMgr");
            SendInteractionRequest(cmd, response);
        }
        public void ReqSetPhoto(PhotoFrameSaveInfo photoDict, Action<MetaCore.NetworkErrorCode, string> response)
        {
            string pathValue = JsonConvert.SerializeObject(photoDict);
            string cmd = string.Format("#personal_copy_pic_frame_set {0} {1}", CurPhotoFrameId, pathValue);
            LoggerUtils.Log("ReqSetPhoto cmd:" + cmd, "WallFrameMgr");
            SendInteractionRequest(cmd, response);
        }
        private void SendInteractionRequest(string cmd, Action<MetaCore.NetworkErrorCode, string> response)
        {
            MetaCore.Message.SyncObject syncObject = new MetaCore.Message.SyncObject();
            syncObject.objectType = MCKBase.Proto.GameObject.EnumGameObjectType.UI;
            syncObject.cmd = cmd;
            syncObject.response = response;
            MessageDispatcher.SendMessageData(
                "NewSyncObject", syncObject
            );
        }

        public void Clear()
        {
            PersonalPhotoFrameTextureCache.Clear();
            isInitSpaceParams = false;
        }
    }
}
