#if !UNITY_EDITOR
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Baidu.APPFramework;
using Baidu.StorageAws.Protocol;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Global.Message;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using Newtonsoft.Json;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.RestApi.Protocol;
using JsonType = Baidu.VR.LitJson.JsonType;

namespace Hotfix.Standard.Event
{
    public class MaterialEvent
    {
        private const string BUCKET_NAME = "sample-media-bucket";
        private static MaterialEvent instance;

        public static void RegisterListener()
        {
            if (instance == null)
                instance = new MaterialEvent();
            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            if (instance != null)
                instance.RemoveListener();
        }

        void AddListener()
        {
            MessageDispatcher.AddListener(MetaCoreEvent.UploadPhoto.ToString(), OnUploadPhoto, true);
            MessageDispatcher.AddListener(MetaCoreEvent.MaterialUpload.ToString(), OnMaterialUpload, true);
            MessageDispatcher.AddListener(MetaCoreEvent.MaterialShare.ToString(), OnMaterialShare, true);
            MessageDispatcher.AddListener(MetaCoreEvent.MaterialDelete.ToString(), OnMaterialDelete, true);
            MessageDispatcher.AddListener(MetaCoreEvent.ShareMaterialDelete.ToString(), OnShareMaterialDelete, true);
            MessageDispatcher.AddListener(MetaCoreEvent.GetMaterialList.ToString(), OnGetMaterialList, true);
            MessageDispatcher.AddListener(MetaCoreEvent.GetMaterialDetail.ToString(), OnGetMaterialDetail, true);
            MessageDispatcher.AddListener(MetaCoreEvent.GetMaterialShareList.ToString(), OnGetMaterialShareList, true);
            MessageDispatcher.AddListener(MetaCoreEvent.SaveDevelopConfig.ToString(), OnSaveDevelopConfig, true);
            MessageDispatcher.AddListener(MetaCoreEvent.GetDevelopMaterialList.ToString(), OnGetDevelopMaterialList, true);
            MessageDispatcher.AddListener(MetaCoreEvent.MessageNotify.ToString(), OnGetMessageNotify, true);
        }

        void RemoveListener()
        {
            MessageDispatcher.RemoveListener(MetaCoreEvent.UploadPhoto.ToString(), OnUploadPhoto, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.MaterialUpload.ToString(), OnMaterialUpload, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.MaterialShare.ToString(), OnMaterialShare, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.MaterialDelete.ToString(), OnMaterialDelete, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.ShareMaterialDelete.ToString(), OnShareMaterialDelete, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.GetMaterialList.ToString(), OnGetMaterialList, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.GetMaterialDetail.ToString(), OnGetMaterialDetail, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.GetMaterialShareList.ToString(), OnGetMaterialShareList, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.SaveDevelopConfig.ToString(), OnSaveDevelopConfig, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.GetDevelopMaterialList.ToString(), OnGetDevelopMaterialList, true);
            MessageDispatcher.RemoveListener(MetaCoreEvent.MessageNotify.ToString(), OnGetMessageNotify, true);
        }

        private void OnUploadPhoto(IMessage rMessage)
        {
            UploadPhoto up = (UploadPhoto)rMessage.Data;
            JsonData jd = new JsonData();
            jd["role_id"] = GlobalData.Instance.Me.NetworkId.ToString();
            jd["world_id"] = (int)GlobalData.Instance.GetCurWorldId();
            jd["img"] = up.photo;
            string jsonStr = JsonMapper.ToJson(jd);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(HttpProtocol.MATERIAL_UPLOAD_PHOTO_URL, "POST", jsonStr, headers,
                    (responseCode, headers, message) =>
                    {
                        try
                        {
                            GlobalData.SendCoreEvent(MetaCoreEvent.UploadPhotoSuccessed.ToString(), "", true);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] OnUploadPhoto Exception :{e.ToString()}");
                            GlobalData.SendCoreEvent(MetaCoreEvent.UploadPhotoFailed.ToString(), e.ToString(), true);
                        }
                    },
                    (responseCode, message) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] OnUploadPhoto Failed :{message}");
                        GlobalData.SendCoreEvent(MetaCoreEvent.UploadPhotoFailed.ToString(), message, true);
                    }, 0, true));
        }

        private void OnMaterialUpload(IMessage rMessage)
        {
            MaterialUpload materialUpload = (MaterialUpload)rMessage.Data;
            UnityEngine.Debug.Log($"[Zion] OnMaterialUpload");
            GetAKSK_REST(HttpProtocol.MATERIAL_BOSTOKEN_URL, (bucket) =>
            {
                string bucketKey = "errorCode";
                string bucketPathKey = "bosPathPrefix";
                string developIdKey = "developId";
                int code;
                if (!bucket.ContainsKey(bucketKey) || !int.TryParse(bucket[bucketKey], out code))
                {
                    code = -1;
                }
                string path = SafeGetValue(bucket, bucketPathKey);
                string developId = SafeGetValue(bucket, developIdKey);
                UnityEngine.Debug.Log($"[Zion] MaterialUpload GetAKSK: {code} {path}");
                if (code == 0)
                {
                    string name = $"{path.Replace("https://bj.bcebos.com/v1/sample-media-bucket", "")}/{developId}/upload";
                    if (materialUpload.type == MaterialType.IMAGE)
                        name += ".png";
                    else if (materialUpload.type == MaterialType.VIDEO)
                        name += ".mp4";
                    else if (materialUpload.type == MaterialType.VOICE)
                        name += ".pcm";
                    UnityEngine.Debug.Log($"[Zion] BosObjName:{name}");
                    Loom.QueueOnMainThread(() =>
                    {
                        UnityEngine.Debug.Log("[Zion] Loom.QueueOnMainThread: BosUpload" + materialUpload.bytes.Length);
                        BosUpload_REST(bucket, name, materialUpload.bytes,
                            progress =>
                            {
                                materialUpload.progress?.Invoke(progress);
                            },
                            msg =>
                            {
                                UnityEngine.Debug.Log($"[Zion] MaterialUpload BosUpload success");
                                string url = $"https://bj.bcebos.com/v1/sample-media-bucket{name}";
                                DoUploadMaterial(materialUpload, url,
                                    msg =>
                                    {
                                        try
                                        {
                                            UserMaterialUploadResponse sr = JsonConvert.DeserializeObject<UserMaterialUploadResponse>(msg);
                                            int errCode = sr.code;
                                            if (sr.data == null)
                                            {
                                                materialUpload.response?.Invoke(errCode, "");
                                                return;
                                            }
                                            sr.data.material_type = (int)materialUpload.type;
                                            if (materialUpload.type == MaterialType.IMAGE)
                                            {
                                                sr.data.list_img_url = url;
                                            }
                                            else if (materialUpload.type == MaterialType.VIDEO || materialUpload.type == MaterialType.VOICE)
                                            {
                                                sr.data.play_url = url;
                                            }
                                            materialUpload.response?.Invoke(errCode, sr.data);
                                        }
                                        catch (Exception e)
                                        {
                                            UnityEngine.Debug.LogError($"[Zion] MaterialUpload Response Exception:{e.ToString()}");
                                            materialUpload.response?.Invoke(-1, e.ToString());
                                        }
                                    },
                                    msg =>
                                    {
                                        materialUpload.response?.Invoke(-1, msg);
                                    });
                            },
                            message =>
                            {
                                UnityEngine.Debug.LogError($"[Zion] MaterialUpload BosUpload error:{message}");
                                materialUpload.response?.Invoke(-1, message);
                            });
                    });
                }
                else
                {
                    materialUpload.response?.Invoke(code, "");
                }
            });

        }

        private void OnMaterialShare(IMessage rMessage)
        {
            MaterialShare materialShare = (MaterialShare)rMessage.Data;

            JsonData jd = new JsonData();
            jd["from_role_id"] = GlobalData.Instance.Me.NetworkId.ToString();
            jd["risk"] = MetaEntrance.GetRiskJson(true);

            if (materialShare.userIds != null)
            {
                JsonData userIdArrayData = new JsonData();
                userIdArrayData.SetJsonType(JsonType.Array);
                foreach (ulong userId in materialShare.userIds)
                {
                    userIdArrayData.Add(userId.ToString());
                }
                jd["role_ids"] = userIdArrayData;
            }

            if (materialShare.materialIds != null)
            {
                JsonData materialIdArrayData = new JsonData();
                materialIdArrayData.SetJsonType(JsonType.Array);
                foreach (string materialId in materialShare.materialIds)
                {
                    materialIdArrayData.Add(materialId);
                }
                jd["material_ids"] = materialIdArrayData;
            }

            string jsonStr = jd.ToJson();
            UnityEngine.Debug.Log($"[Zion] OnMaterialShare json:{jsonStr}");
            Dictionary<string, string> headers = new Dictionary<string, string>();
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(HttpProtocol.MATERIAL_SHARE_URL, "POST", jsonStr, headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] MaterialShare Response message:{message}");
                        try
                        {
                            BasicHttpResponse sr = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                            int errCode = sr.code;
                            string msg = sr.message;
                            materialShare.response?.Invoke(errCode, msg);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] materialShare Response Exception:{e.ToString()}");
                            materialShare.response?.Invoke(-1, e.ToString());
                        }
                    },
                    (responseCode, message) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] materialShare Response Error:{message}");
                        materialShare.response?.Invoke(-1, "");
                    }, 0, true));
        }

        private void OnGetMessageNotify(IMessage rMessage)
        {
            Args2 d = rMessage.Data as Args2;
            if (d != null)
            {
                if (d.arg1.ToString() == "GetCopyID")
                {
                    Action<ulong> callback = (Action<ulong>)d.arg2;
                    callback?.Invoke(NetworkManager.Instance.CurSpaceCopyId);
                }
                else if (d.arg1.ToString() == "GetIsInMySpace")
                {
                    Action<bool> callback = (Action<bool>)d.arg2;
                    callback?.Invoke(NetworkManager.Instance.CurSpaceCopyId == NetworkManager.Instance.MySpaceCopyId);
                }
            }
            else
            {
                Args5 d2 = rMessage.Data as Args5;
                if (d2 != null)
                {
                    if (d2.arg1.ToString() == "sceneConfig")
                    {
                        MaterialUpload mat = new MaterialUpload();
                        mat.type = MaterialType.ALL;
                        mat.bytes = Encoding.UTF8.GetBytes(d2.arg2.ToString());
                        mat.progress = (Action<float>)d2.arg3;
                        mat.response = (Action<int, object>)d2.arg4;
                        mat.createdTime = Convert.ToInt64(d2.arg5);
                        mat.path = "";
                        mat.duration = 0;

                        GetAKSK_REST(HttpProtocol.MATERIAL_BOSTOKEN_SCENE_CONFIG_URL, (bucket) =>
                        {
                            string bucketKey = "errorCode";
                            string bucketPathKey = "bosPathPrefix";
                            string developIdKey = "developId";
                            int code;
                            if (!bucket.ContainsKey(bucketKey) || !int.TryParse(bucket[bucketKey], out code))
                            {
                                code = -1;
                            }
                            string path = SafeGetValue(bucket, bucketPathKey);
                            string developId = SafeGetValue(bucket, developIdKey);
                            UnityEngine.Debug.Log($"[Zion] MaterialUpload GetAKSK: {code} {path}");
                            if (code == 0)
                            {
                                string name = $"{path.Replace("https://bj.bcebos.com/v1/sample-media-bucket", "")}/{developId}";
                                name += "/scene_config.json";
                                UnityEngine.Debug.Log($"[Zion] BosObjName:{name}   {developId}");
                                Loom.QueueOnMainThread(() =>
                                {
                                    UnityEngine.Debug.Log("[Zion] Loom.QueueOnMainThread: BosUpload" + mat.bytes.Length);
                                    BosUpload_REST(bucket, name, mat.bytes,
                                        progress =>
                                        {
                                            mat.progress?.Invoke(progress);
                                        },
                                        message =>
                                        {
                                            string url = $"https://bj.bcebos.com/v1/sample-media-bucket{name}";
                                            UnityEngine.Debug.Log($"[Zion] MaterialUpload BosUpload success:{url}");
                                            mat.response?.Invoke(0, url);
                                        },
                                        message =>
                                        {
                                            UnityEngine.Debug.LogError($"[Zion] MaterialUpload BosUpload error:{message}");
                                            mat.response?.Invoke(-1, message);
                                        });
                                });
                            }
                            else
                            {
                                mat.response?.Invoke(code, "");
                            }
                        });
                    }
                }
            }
        }

        private void OnMaterialDelete(IMessage rMessage)
        {
            MaterialDelete materialDelete = (MaterialDelete)rMessage.Data;
            UnityEngine.Debug.Log($"[Zion] OnMaterialDelete materialId:{materialDelete.materialId}");

            string jsonStr = string.Format("{{\"material_id\":\"{0}\"}}", materialDelete.materialId);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(HttpProtocol.MATERIAL_DELETE_URL, "POST", jsonStr, headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] MaterialDelete Response message:{message}");
                        try
                        {
                            BasicHttpResponse sr = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                            int errCode = sr.code;
                            string msg = sr.message;
                            materialDelete.response?.Invoke(errCode, msg);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] MaterialDelete Response Exception:{e.ToString()}");
                            materialDelete.response?.Invoke(-1, e.ToString());
                        }
                    },
                    (responseCode, message) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] MaterialDelete Response Error:{message}");
                        materialDelete.response?.Invoke(-1, "");
                    }, 0, true));
        }

        private void OnShareMaterialDelete(IMessage rMessage)
        {
            MaterialDelete materialDelete = (MaterialDelete)rMessage.Data;
            UnityEngine.Debug.Log($"[Zion] OnShareMaterialDelete materialId:{materialDelete.materialId}");

            string jsonStr = string.Format("{{\"material_id\":\"{0}\"}}", materialDelete.materialId);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(HttpProtocol.MATERIAL_SHARE_DELETE_URL, "POST", jsonStr, headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] OnShareMaterialDelete Response message:{message}");
                        try
                        {
                            BasicHttpResponse sr = JsonConvert.DeserializeObject<BasicHttpResponse>(message);
                            int errCode = sr.code;
                            string msg = sr.message;
                            materialDelete.response?.Invoke(errCode, msg);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] OnShareMaterialDelete Response Exception:{e.ToString()}");
                            materialDelete.response?.Invoke(-1, e.ToString());
                        }
                    },
                    (responseCode, message) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] OnShareMaterialDelete Response Error:{message}");
                        materialDelete.response?.Invoke(-1, "");
                    }, 0, true));
        }

        private void OnGetMaterialList(IMessage rMessage)
        {
            GetMaterialList getMaterialList = (GetMaterialList)rMessage.Data;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string url = string.Format(@"{0}?material_type={1}&per_page={2}&from={3}",
                HttpProtocol.MATERIAL_LIST_URL,
                getMaterialList.type == MaterialType.ALL ? "" : ((int)getMaterialList.type).ToString(),
                getMaterialList.per_page,
                getMaterialList.from);
            UnityEngine.Debug.Log($"[Zion] OnGetMaterialList url:{url}");
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(url, "GET", "", headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] GetMaterialList Response:{message}");
                        try
                        {
                            UserMaterialListResponse sr = JsonConvert.DeserializeObject<UserMaterialListResponse>(message);
                            getMaterialList.response?.Invoke(sr.code, sr);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] GetMaterialList Response Exception:{e.ToString()}");
                            getMaterialList.response?.Invoke(-1, e.ToString());
                        }
                    },
                    (responseCode, error) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] GetMaterialList Response Error:{error}");
                        getMaterialList.response?.Invoke(-1, error);
                    }, 0, true));
        }

        private void OnGetMaterialDetail(IMessage rMessage)
        {
            GetMaterialDetail getMaterialDetail = (GetMaterialDetail)rMessage.Data;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string url = string.Format("{0}?material_id={1}",
                getMaterialDetail.isShare ? HttpProtocol.MATERIAL_SHARE_DETAIL_URL : HttpProtocol.MATERIAL_DETAIL_URL,
                getMaterialDetail.materialId);
            UnityEngine.Debug.Log($"[Zion] OnGetMaterialDetail url:{url}");
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(url, "GET", "", headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] GetMaterialDetail Response:{message}");
                        try
                        {
                            UserMaterialDetailResponse sr = JsonConvert.DeserializeObject<UserMaterialDetailResponse>(message);
                            getMaterialDetail.response?.Invoke(sr.code, (object)sr.data ?? "");
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] GetMaterialDetail Response Exception:{e.ToString()}");
                            getMaterialDetail.response?.Invoke(-1, e.ToString());
                        }
                    },
                    (responseCode, error) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] GetMaterialDetail Response Error:{error}");
                        getMaterialDetail.response?.Invoke(-1, error);
                    }, 0, true));
        }

        private void OnGetMaterialShareList(IMessage rMessage)
        {
            GetMaterialShareList getMaterialShareList = (GetMaterialShareList)rMessage.Data;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string url = string.Format(@"{0}?material_type={1}&per_page={2}&offset={3}&auto_read={4}",
                HttpProtocol.MATERIAL_SHARE_LIST_URL,
                getMaterialShareList.type == MaterialType.ALL ? "" : ((int)getMaterialShareList.type).ToString(),
                getMaterialShareList.per_page,
                getMaterialShareList.offset,
                getMaterialShareList.auto_read);
            UnityEngine.Debug.Log($"[Zion] OnGetMaterialShareList url:{url}");
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(url, "GET", "", headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] GetMaterialShareList Response:{message}");
                        try
                        {
                            UserMaterialListResponse sr = JsonConvert.DeserializeObject<UserMaterialListResponse>(message);
                            getMaterialShareList.response?.Invoke(sr.code, sr);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError($"[Zion] GetMaterialShareList Response Exception:{e.ToString()}");
                            getMaterialShareList.response?.Invoke(-1, e.ToString());
                        }
                    },
                    (responseCode, error) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] GetMaterialShareList Response Error:{error}");
                        getMaterialShareList.response?.Invoke(-1, error);
                    }, 0, true));
        }

        private void OnGetDevelopMaterialList(IMessage rMessage)
        {
            GetDevelopMaterialList getDevelopMaterialList = (GetDevelopMaterialList)rMessage.Data;

            //在线拉取文件列表
            Dictionary<string, string> bucket = new Dictionary<string, string>();
            string pathPrefix = HttpProtocol.GET_RESOURCE_LIST_BY_PROJECT_NAME + "?project_name=" +
                                                     MetaEntrance.Instance.develop_project_name;
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(pathPrefix, "GET", "", bucket,
                (responseCode, dictionary, message) =>
                {
                    UnityEngine.Debug.Log($"[Zion] OnGetDevelopMaterialList:{message}");
                    try
                    {
                        // 获取文件列表请求接口
                        DevelopMaterialListResponse sr =
                            JsonConvert.DeserializeObject<DevelopMaterialListResponse>(message);
                        getDevelopMaterialList.response?.Invoke(sr.code, sr);
                    }
                    catch (Exception e1)
                    {
                        DevelopMaterialListResponse listResponse = new DevelopMaterialListResponse
                            { code = -1, message = "", data = new DevelopMaterial[] { } };
                        getDevelopMaterialList.response?.Invoke(-1, listResponse);
                    }
                },
                (responseCode, s) =>
                {
                    DevelopMaterialListResponse devMLR = new DevelopMaterialListResponse
                        { code = -1, message = s, data = new DevelopMaterial[] { } };
                    getDevelopMaterialList.response?.Invoke(-1, devMLR);
                }, 0, true));
        }

        private void OnSaveDevelopConfig(IMessage rMessage)
        {
            string config = (string)rMessage.Data;

            UnityEngine.Debug.Log($"[Zion] OnSaveDevelopConfig");
            GetAKSK_REST(HttpProtocol.CUSTOM_DEVELOP_ASSETS_AK_SK_URL, (bucket) =>
            {
                string bucketKey = "errorCode";
                string bucketPathKey = "bosPathPrefix";
                string developIdKey = "developId";
                int code;
                if (!bucket.ContainsKey(bucketKey) || !int.TryParse(bucket[bucketKey], out code))
                {
                    code = -1;
                }
                string path = SafeGetValue(bucket, bucketPathKey);
                string developId = SafeGetValue(bucket, developIdKey);
                UnityEngine.Debug.Log($"[Zion] SaveDevelopConfig GetAKSK: {code} {path}");
                if (code == 0)
                {
                    string url = $"{path}/{developId}/{MetaEntrance.Instance.develop_project_name}/dev_config.json";
                    byte[] bytes = Encoding.UTF8.GetBytes(config);
                    Loom.QueueOnMainThread(() =>
                    {
                        UnityEngine.Debug.Log("[Zion] Loom.QueueOnMainThread: BosUpload" + bytes.Length);
                        UnityEngine.Debug.Log($"[Zion] SaveDevelopConfig BOS url {url}");
                        Dictionary<string, string> headers = GetBosHeaders(bucket, url, "PUT");
                        UnityEngine.Debug.Log("[Zion] SaveDevelopConfig GetBosHeaders done");
                        CoroutineZion.Instance.StartCoroutine(PutObject(headers, url, bytes,
                            progress =>
                            {
                            },
                            message =>
                            {
                                UnityEngine.Debug.Log($"[Zion] SaveDevelopConfig BosUpload success");
                            },
                            message =>
                            {
                                UnityEngine.Debug.LogError($"[Zion] SaveDevelopConfig BosUpload error:{message}");
                            }));
                    });
                }
            });
        }

        private IEnumerator PutObject(Dictionary<string, string> headers, string url, byte[] data, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail)
        {
            UnityEngine.Debug.Log("[Zion] PutObject REST");

            using (UnityWebRequest request = UnityWebRequest.Put(url, data))
            {
                if (headers != null)
                {
                    foreach (string key in headers.Keys)
                    {
                        request.SetRequestHeader(key, headers[key]);
                    }
                }

                request.SendWebRequest();
                yield return null;

                while (true)
                {
                    if (request.isHttpError || request.isNetworkError)
                    {
                        UnityEngine.Debug.LogError($"[Zion] PutObject request.error:" + request.error);
                        onFail?.Invoke(request.uploadHandler.data.Length.ToString());
                        break;
                    }
                    else if (request.isDone)
                    {
                        UnityEngine.Debug.Log($"[Zion] PutObject request.upload Length:" + request.uploadHandler.data.Length);
                        onSuccess?.Invoke(request.uploadHandler.data.Length.ToString());
                        break;
                    }
                    else
                    {
                        UnityEngine.Debug.Log($"[Zion] PutObject request.uploadHandler.progress:" + request.uploadHandler.progress);
                        onProgress?.Invoke(request.uploadHandler.progress);
                        yield return null;
                    }
                }
            }
        }

        private Dictionary<string, string> GetBosHeaders(Dictionary<string, string> bucket, string url, string Method = "GET")
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            string Authorization = NetUtils.GetBaiduAuthentication(bucket["accessKeyId"], bucket["secretAccessKey"], url, Method);
            headers.Add("Authorization", Authorization);
            headers.Add("x-bce-security-token", bucket["sessionToken"]);

            string formattedDateTime;
            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.ToUniversalTime();
            formattedDateTime = dateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK");
            headers.Add("x-bce-date", formattedDateTime);
            return headers;
        }

        private void DoUploadMaterial(MaterialUpload material, string url, Action<string> onSuccess, Action<string> onFail)
        {
            JsonData p = new JsonData();
            p["role_id"] = GlobalData.Instance.Me.NetworkId.ToString();
            p["role_name"] = GlobalData.Instance.Me.name;
            p["location"] = GlobalData.Instance.GetCurSpace().name;
            p["world_id"] = (int)GlobalData.Instance.GetCurWorldId();
            p["world_name"] = GlobalData.Instance.GetCurWorld().name;
            p["material_type"] = (int)material.type;
            p["material_url"] = url;
            p["duration"] = material.duration;
            p["created_time"] = material.createdTime;
            string jsonStr = JsonMapper.ToJson(p);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(HttpProtocol.MATERIAL_UPLOAD_URL, "POST", jsonStr, headers,
                    (responseCode, headers, message) =>
                    {
                        UnityEngine.Debug.Log($"[Zion] DoUploadMaterial Succeeded :{message}");
                        onSuccess?.Invoke(message);
                    },
                    (responseCode, message) =>
                    {
                        UnityEngine.Debug.LogError($"[Zion] DoUploadMaterial Failed :{message}");
                        onFail?.Invoke(message);
                    }, 0, true));

        }

        private void GetAKSK_REST(string path, Action<Dictionary<string, string>> callback)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            Dictionary<string, string> bceParams = new Dictionary<string, string>();
            CoroutineZion.Instance.StartCoroutine(RestApiManager._http(path, "GET", "", headers,
                (responseCode, headers, message) =>
                {
                    try
                    {
                        JsonData jd = JsonMapper.ToObject(message);
                        bceParams["accessKeyId"] = jd.GetValue("code", -1).ToString();
                        if (jd.GetValue("code", -1) == 0 && jd.Keys.Contains("data"))
                        {
                            JsonData data = jd["data"];
                            string path = data.GetValue("bosPathPrefix", "").Replace("/*", "");
                            string[] arr = path.Split('/');
                            bceParams["accessKeyId"] = data.GetValue("accessKeyId", "");
                            bceParams["secretAccessKey"] = data.GetValue("secretAccessKey", "");
                            bceParams["sessionToken"] = data.GetValue("sessionToken", "");
                            if (arr.Length > 1)
                            {
                                path = arr[arr.Length - 1];
                                bceParams["bosPathPrefix"] = "https://bj.bcebos.com/v1/" + data.GetValue("bosPathPrefix", "").Replace("/*", "").Replace("/" + path, "");
                                bceParams["developId"] = path;
                            }
                            else
                            {
                                bceParams["bosPathPrefix"] = "https://bj.bcebos.com/v1/" + data.GetValue("bosPathPrefix", "").Replace("/*", "");
                            }
                            bceParams["errorCode"] = "0";
                            callback(bceParams);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"[Zion] GetAkSk Failed 1:{message}");
                            bceParams["errorCode"] = "-1";
                            callback(bceParams);
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError($"[Zion] GetAkSk Failed 2:{e.Message}");
                        bceParams["errorCode"] = "-1";
                        callback(bceParams);
                    }
                },
                (responseCode, message) =>
                {
                    UnityEngine.Debug.LogError($"[Zion] GetAkSk Failed 3:{message}");
                    bceParams["errorCode"] = "-1";
                    callback(bceParams);
                }, 0, true)
            );
        }

        private void BosUpload_REST(Dictionary<string, string> bucket, string name, byte[] bytes, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail)
        {
            UnityEngine.Debug.Log("[Zion] BosUpload_REST in MetaEntrance");
            string bucketName = BUCKET_NAME;
            string fileName = name;
            fileName = fileName.Substring(1, fileName.Length - 1);
            var service = ServiceManager.Get<IStorageManagerAws>();
            var bosAccount = bucket;
            string accessKeyID = bosAccount["accessKeyId"];
            string secretAccessKey = bosAccount["secretAccessKey"];
            string sessionToken = bosAccount["sessionToken"];
            string filePath = "";

            var config = new AmazonS3Config();
            config.RegionEndpoint = Amazon.RegionEndpoint.CNNorth1;
            config.AuthenticationRegion = "bj";
            config.ServiceURL = HttpProtocol.S3_ENDPOINT;
            config.ForcePathStyle = true;
            config.DisableLogging = true;

            UnityEngine.Debug.Log($"Start new AmazonS3Client ........................");
            Amazon.S3.IAmazonS3 client;
            client = new Amazon.S3.AmazonS3Client(accessKeyID, secretAccessKey, sessionToken, config);
            service.Init(client);
            MemoryStream s = new MemoryStream(bytes);
            UnityEngine.Debug.Log("Start Upload Material.............................");
            service.UploadObjectByStream(bucketName, fileName, s, filePath, "", "", onProgress, onSuccess, onFail);
            service.Dispose();
        }

        private string SafeGetValue(Dictionary<string, string> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else
                return string.Empty;
        }
    }

}
#endif
