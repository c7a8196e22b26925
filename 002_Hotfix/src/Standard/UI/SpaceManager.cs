/*
 * Keeps project metadata fetched over HTTP in two static dictionaries, one keyed by project id and
 * one by each space id a project contains. It also persists the user's list of local project ids
 * and each project's download progress in PlayerPrefs. `ToProjectData` parses server JSON and
 * merges the saved progress, and `SetProjectData` registers the result. Download start and stop,
 * cache removal and update checks go out through `Core.InternalRpc.Send` as JSON bodies, and
 * progress replies update the shared `ProjectData` and are saved back. `GetLocalProjectList`
 * returns only ids already present in `projItems`, so the server data has to be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Baidu.APPFramework.Utility;
using Baidu.VR.LitJson;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 包括两部分
    /// 1.缓存服务器数据 ProjectData
    /// 2.缓存本地PlayerPrefs
    /// </summary>
    public class SpaceManager
    {
        //----------------------------------
        //Http服务器数据
        //----------------------------------
        public static Dictionary<long, ProjectData> projItems = new Dictionary<long, ProjectData>();
        /// <summary>
        /// Maps each space id to the ProjectData that lists it. Several keys can point to one
        /// object, so edits made through one key are seen through the others.
        /// </summary>
        public static Dictionary<long, ProjectData> spaceItems = new Dictionary<long, ProjectData>();
        /// <summary>
        /// 获取  project list  从服务器
        /// </summary>
        /// <param name="onGet"></param>
        public static void GetNetProjectList(Action<int, List<ProjectData>> onGet)
        {
            Core.InternalRpc.Http(HotfixHttpProtocol.PROJECT_LIST, "GET", "", (int errorCode, string message) =>
            {
                // A nonzero errorCode is a transport failure and still calls onGet with an empty
                // list. A nonzero "code" in the body only logs, and onGet is not called.
                if (errorCode == 0)
                {
                    JsonData root = JsonMapper.ToObject(message);
                    // A missing "code" defaults to -1 and is treated as failure.
                    int code = root.GetValue("code", -1);
                    if (code == 0)
                    {
                        // 服务器上面有的project
                        JsonData jd = root["data"];
                        List<ProjectData> retList = new List<ProjectData>();
                        for (int i = 0; i < jd.Count; i++)
                        {
                            ProjectData tmpData = ToProjectData(jd[i]);
                            // index records the project's position in the server's order.
                            tmpData.index = i;
                            retList.Add(tmpData);

                            // SetProjectData keeps any existing projItems entry for this id but
                            // always points spaceItems at the new object. After a second fetch,
                            // projItems and spaceItems can therefore hold different objects for
                            // the same project.
                            SetProjectData(tmpData, true);
                        }

                        onGet?.Invoke(errorCode, retList);

                    }
                    else
                    {
                        LoggerUtils.LogError("SpaceManager::GetProjectListAll code:" + code + " message:" + message);
                    }
                }
                else
                {
                    LoggerUtils.LogError("SpaceManager::GetProjectListAll Error:" + message);
                    onGet?.Invoke(errorCode, new List<ProjectData>());
                }
            }, true, false);
        }

        #region 缓存ProjectList
        //----------------------------------
        //本地缓存数据
        //----------------------------------
        public static List<long> localProjects = new List<long>();

        private static string LocalProjectList_Key
        {
            get
            {
                return "SpaceList";
            }
        }

        private static string LocalProjectList_Value
        {
            get
            {
                // Returns an empty string when nothing has been saved yet.
                return PlayerPrefs.GetString(LocalProjectList_Key, string.Empty);
            }

            set
            {
                PlayerPrefs.SetString(LocalProjectList_Key, value);
            }
        }
        #endregion

        #region 缓存Project信息

        private static string LocalProjectItem_Key(long proj)
        {
            // For example, project 42 maps to the key "SpaceItem_42".
            return string.Format("SpaceItem_{0}", proj);
        }

        private static string LocalProjectItem_GetValue(long proj)
        {
            return PlayerPrefs.GetString(LocalProjectItem_Key(proj), string.Empty);
        }

        private static void LocalProjectItem_SetValue(long proj, string value)
        {
            PlayerPrefs.SetString(LocalProjectItem_Key(proj), value);
        }
        #endregion

        #region 缓存ProjectList相关

        /// <summary>
        /// GetProjectList  从本地列表中获取
        /// </summary>
        /// <param name="onGet"></param>
        public static void GetLocalProjectList(Action<int, List<ProjectData>> onGet)
        {
            // localProjects is rebuilt from the saved string on every call.
            localProjects.Clear();
            //1.获取本地保存的地图信息
            string strCache = LocalProjectList_Value;
            if (!string.IsNullOrEmpty(strCache))
            {
                JsonData root = JsonMapper.ToObject(strCache);
                // The saved value has the shape {"list":[id,...]}, as written by
                // SaveLocalProjectList.
                JsonData jd = root["list"];
                List<ProjectData> retList = new List<ProjectData>();

                //debug
                System.Text.StringBuilder tsb = new StringBuilder(jd.Count);
                System.Text.StringBuilder tsb2 = new StringBuilder(jd.Count);
                //debug

                for (int i = 0; i < jd.Count; i++)
                {
                    long pid = jd[i].ToLong();

                    tsb.Append($"{pid}  ");

                    // Saved ids not yet in projItems are skipped and left out of localProjects.
                    // The next SaveLocalProjectList therefore drops them from PlayerPrefs.
                    if (projItems.ContainsKey(pid))
                    {
                        retList.Add(projItems[pid]);
                        localProjects.Add(pid);
                        tsb2.Append($"{pid}, totalSize={projItems[pid].totalSize} ");
                    }


                }
                LoggerUtils.Log($"GetProjectList  PlayerPrefs.GetString(SpaceList)= {tsb} InMapDownloadDataAll list= {tsb2}");
                // Result 0 means a saved list existed, even if no ids matched. Result 1 below
                // means nothing was saved.
                onGet?.Invoke(0, retList);
                return;
            }

            onGet?.Invoke(1, new List<ProjectData>());
        }


        /// <summary>
        /// 为本地缓存列表添加一个，并刷新本地缓存
        /// </summary>
        public static void AddLocalProject(long projectId, Action<int, ProjectData> callback)
        {
            // An unknown project returns without calling the callback.
            if (!projItems.ContainsKey(projectId))
            {
                return;
            }

            //更新数据
            if (!localProjects.Contains(projectId))
            {
                localProjects.Add(projectId);
            }
            // The whole list is rewritten on every call, even when the id was already present.
            SaveLocalProjectList();
            callback?.Invoke(0, projItems[projectId]);
        }

        /// <summary>
        /// 删除Project,同时会取消下载
        /// </summary>
        /// <param name="projectId"></param>
        public static void RemoveLocalProject(long projectId)
        {
            if (!localProjects.Contains(projectId))
            {
                LoggerUtils.LogError($"@ SpaceManager RemoveProject Error, {projectId} not exist!");
                return;
            }


            // 更新数据
            localProjects.Remove(projectId);
            // RemoveProjectCache reads resourceDir from projItems, so it runs while the entry
            // still exists.
            RemoveProjectCache(projectId);

            // 更新本地缓存
            LocalProjectItem_SetValue(projectId, string.Empty);
            if (projItems.ContainsKey(projectId))
            {
                ParseFromLocalProjectData(projItems[projectId]);
                if(projItems[projectId].spaceIdList!=null)
                {
                    // Resets the objects held in spaceItems for each space too, since they can
                    // differ from the projItems object.
                    foreach(var item in projItems[projectId].spaceIdList)
                    {
                        ParseFromLocalProjectData(spaceItems[item]);
                    }
                }
                
            }

            SaveLocalProjectList();
        }

        #endregion


        /// <summary>
        /// 获取project的详细数据
        /// </summary>
        /// <param name="spaceId"></param>
        /// <param name="callback">callback(errorcode,ProjectData)</param>
        public static void GetNetProjectInfo(long spaceId, Action<int, ProjectData> callback)
        {
            // A transport failure passes null data. A nonzero server code passes errorCode 0 with
            // a new, blank ProjectData, so callers see success paired with empty fields.
            Core.InternalRpc.Http(HotfixHttpProtocol.GetProjectInfo(spaceId, DllMain.curPlatform), "GET", "", (int errorCode, string message) =>
            {
                if (errorCode == 0)
                {
                    JsonData root = JsonMapper.ToObject(message);
                    int code = root.GetValue("code", -1);
                    if (code == 0)
                    {
                        JsonData jd = root["data"];
                        ProjectData data = ToProjectData(jd);
                        SetProjectData(data, true);
                        callback?.Invoke(errorCode, data);
                    }
                    else
                    {
                        callback?.Invoke(errorCode, new ProjectData());
                        LoggerUtils.Log($"SpaceManager::GetProjectInfo spaceID: {spaceId} code:{code} message:{message}", "SpaceManager");
                    }
                }
                else
                {
                    LoggerUtils.LogError("SpaceManager::GetProjectInfo Error:" + message);
                    callback?.Invoke(errorCode, null);
                }
            }, true, false);
        }

        public static void GetProjectInfo(long spaceId, Action<int, ProjectData> callback)
        {
            // Returns without calling the callback until the download UI manager reports it has
            // initialized.
            if (!ZoneDownload_UIManager.Inst.isInitSuccess)
                return;

            if (spaceItems.ContainsKey(spaceId))
            {
                ProjectData data = spaceItems[spaceId];
                // A totalSize of 0 is treated as details not yet loaded and triggers a network
                // fetch. Any other value answers from the cache.
                if (data.totalSize == 0)
                {
                    GetNetProjectInfo(spaceId, callback);
                }
                else
                {
                    callback(0, data);
                }
            }
            else
            {
                GetNetProjectInfo(spaceId, callback);
            }
        }

        static void SetProjectData(ProjectData item, bool addToProjItems = true)
        {
            if (item == null)
                return;

            if (addToProjItems && !projItems.ContainsKey(item.projectId))
            {
                projItems[item.projectId] = item;
            }

            // Every space id of the project is re-pointed at this item, overwriting earlier
            // entries.
            for (int i = 0; i < item.spaceIdList.Count; i++)
            {
                spaceItems[item.spaceIdList[i]] = item;
            }
        }


        /// <summary>
        /// 开始下载Project
        /// </summary>
        /// <param name="projectId"></param>
        public static void StartDownloadTask(long projectId, Action<int, ProjectData> callback)
        {
            JsonData root = new JsonData();
            root["projectId"] = projectId;
            // An unknown project sends an empty resourceDir.
            root["resourceDir"] = projItems.ContainsKey(projectId) ? projItems[projectId].resourceDir : "";
            Core.InternalRpc.Send(Core.InternalRpc.Type.StartDownload, root.ToJson(), (int errorCode, string message) =>
            {
                if (errorCode == 0)
                {

                    // Progress replies for projects not in localProjects are logged and dropped,
                    // so the project must be added through AddLocalProject before downloading.
                    if (!localProjects.Contains(projectId))
                    {
                        LoggerUtils.LogError($"SpaceManager::StartDownloadTask message Error, {projectId} not exist!");
                        return;
                    }

                    //更新数据
                    JsonData msgRoot = JsonMapper.ToObject(message);
                    var type = msgRoot.GetValue<int>("type", 0);
                    var msg = msgRoot.GetValue<string>("message", string.Empty);
                    var process = msgRoot.GetValue<float>("process", 0f);
                    var updateSize = msgRoot.GetValue<long>("updateSize", 0L);
                    var totalSize = msgRoot.GetValue<long>("totalSize", 0L);
                    var downloadBusy = msgRoot.GetValue<bool>("downloadBusy", false);

                    var data = projItems[projectId];
                    data.totalSize = totalSize;

                    // Only reply types 2 and 3 change curSize. Other types update just totalSize
                    // and downloadBusy.
                    if (type == 2 || type == 3)
                    {
                        // Counts the part not being updated as done, plus the finished fraction of
                        // the update. For example, totalSize 1000, updateSize 400 and process 0.5
                        // give 600 + 200 = 800.
                        var finishedSize = totalSize - updateSize + (long)(updateSize * process);
                        if (finishedSize != data.curSize)
                            data.curSize = finishedSize;

                    }

                    data.downloadBusy = downloadBusy;
                    // The callback's first argument is the reply type, not an error code.
                    callback?.Invoke(type, data);

                    // Progress is written to PlayerPrefs after every reply.
                    SaveLocalProjectData(data);
                }

            });

        }

        /// <summary>
        /// 停止下载Project
        /// </summary>
        /// <param name="projectId"></param>
        public static void StopDownloadTask(long projectId)
        {
            JsonData root = new JsonData();
            root["projectId"] = projectId;
            // Clears the UI manager's continue flag before the stop request is sent. No reply is
            // awaited.
            ZoneDownload_UIManager.Inst.CanGoOnDownLoad = false;
            Core.InternalRpc.Send(Core.InternalRpc.Type.StopDownload, root.ToJson());
        }

        /// <summary>
        /// 清除下载缓存文件
        /// </summary> 
        public static void RemoveProjectCache(long projectId)
        {
            JsonData root = new JsonData();
            root["projectId"] = projectId;
            root["resourceDir"] = projItems.ContainsKey(projectId) ? projItems[projectId].resourceDir : "";
            Core.InternalRpc.Send(Core.InternalRpc.Type.RemoveCache, root.ToJson());
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="spaceId"></param>
        /// <param name="callback"></param>
        public static void CheckUpdate(long spaceId, Action<long, bool, long, long> callback)
        {
            JsonData jd = new JsonData();
            jd["spaceId"] = spaceId;
            // Always fetches project info from the network rather than the cache, because the RPC
            // needs resourceDir. Any failure reports project id 0 with no update.
            GetNetProjectInfo(spaceId, (int errorCode, ProjectData data) =>
            {
                if (errorCode == 0)
                {
                    jd["resourceDir"] = data.resourceDir;
                    Core.InternalRpc.Send(Core.InternalRpc.Type.CheckUpdate, jd.ToJson(), (int err, string message) =>
                    {
                        if (err == 0)
                        {
                            JsonData root = JsonMapper.ToObject(message);
                            var needUpdate = root.GetValue("needUpdate", false);
                            var updateSize = root.GetValue("updateSize", 0L);
                            var totalSize = root.GetValue<long>("totalSize", 0L);
                            callback?.Invoke(data.projectId, needUpdate, updateSize, totalSize);
                        }
                        else
                        {
                            callback?.Invoke(0, false, 0, 0);
                        }
                    });
                }
                else
                {
                    callback?.Invoke(0, false, 0, 0);
                }
            });
        }


        /// <summary>
        /// 解析服务器数据
        /// </summary>
        /// <param name="jdNet"></param>
        /// <returns></returns>
        static ProjectData ToProjectData(JsonData jdNet)
        {
            ProjectData data = new ProjectData();
            //解析 project && space 数据
            data.projectId = jdNet.GetValue("project_id", 0L);
            data.developId = jdNet.GetValue("develop_id", "");
            data.resourceDir = jdNet.GetValue("resource_dir", "");
            data.iconUrl = jdNet.GetValue("icon_url", "");
            data.des = jdNet.GetValue("description", "");
            data.totalSize = jdNet.GetValue("total_size", 0L);
            // Divided by 1024 in float and truncated. For example, 5000 becomes 4 (4.88 rounded
            // down).
            data.totalSize = (long)(data.totalSize / 1024.0f);
            data.name = jdNet.GetValue("name", "");
            data.exitPosition = Vector3.zero;
            data.exitDirection = Vector3.zero;

            // Exit position and direction stay zero vectors when the server omits them.
            if (jdNet.TryGetValue("exitPositionInfo", out JsonData jdPos))
            {
                float startX = jdPos.GetValue("start_x", 0.0f);
                float startY = jdPos.GetValue("start_y", 0.0f);
                float startZ = jdPos.GetValue("start_z", 0.0f);
                float directionX = jdPos.GetValue("direction_x", 0.0f);
                float directionY = jdPos.GetValue("direction_y", 0.0f);
                float directionZ = jdPos.GetValue("direction_z", 0.0f);
                data.exitPosition = new Vector3(startX, startY, startZ);
                data.exitDirection = new Vector3(directionX, directionY, directionZ);
            }

            // The flags accumulate across all spaces of the project.
            var compatible2021SpaceLinearMetaCore = false;
            var compatible2021SpaceLinearMCKData = false;
            var compatible2021SpaceLinear = false;
            var compatible2021Space = false;

            if (jdNet.TryGetValue("space_info", out JsonData jdSpace))
            {
                for (int i2 = 0; i2 < jdSpace.Count; i2++)
                {
                    long spaceId = jdSpace[i2].GetValue("id", 0L);
                    data.spaceIdList.Add(spaceId);

                    // World2021LinearMetaCore BdeSpaceContent
                    if (DllMain.CheckCompatible2021SpaceLinearMetaCore((ulong)spaceId))
                    {
                        compatible2021SpaceLinearMetaCore = true;
                    }
                    //world2021linearMCKData migrationv2Content
                    if (DllMain.CheckCompatible2021SpaceLinearMCKData((ulong)spaceId))
                    {
                        compatible2021SpaceLinearMCKData = true;
                    }
                    //World2021Linear slAssetContent
                    if (DllMain.CheckCompatible2021SpaceLinear((ulong)spaceId))
                    {
                        compatible2021SpaceLinear = true;
                    }
                    //World2021 assetContent
                    if (DllMain.CheckCompatible2021Space((ulong)spaceId))
                    {
                        compatible2021Space = true;
                    }
                }
            }

            // Only one suffix is appended, checked in this order. If one space passes the MetaCore
            // check and another the plain 2021 check, resourceDir gets "2021LinearMetaCore".
            if (compatible2021SpaceLinearMetaCore)
            {
                data.resourceDir += "2021LinearMetaCore";
            }
            else if (compatible2021SpaceLinearMCKData)
            {
                data.resourceDir += "2021LinearMCKData";
            }
            else if (compatible2021SpaceLinear)
            {
                data.resourceDir += "2021Linear";
            }
            else if (compatible2021Space)
            {
                data.resourceDir += "2021";
            }

            // Merges the saved download progress into the fresh server object.
            ParseFromLocalProjectData(data);

            return data;
        }

        private static bool CompareVersion(string resourceDir, string newVersion)
        {
            // Returns true, meaning an update is needed, unless newVersion is empty or the local
            // version_config.json holds a version at least as new. Missing or empty files,
            // unreadable JSON and unparsable versions all fall through to true via the empty
            // catch. Version compares numerically, so local "1.2.0" against "1.10" returns true.
            if (string.IsNullOrEmpty(newVersion))
                return false;

            var file = $"{Application.persistentDataPath}/{resourceDir}/version_config.json";
            try
            {
                if (System.IO.File.Exists(file))
                {
                    string json = System.IO.File.ReadAllText(file);
                    if (!string.IsNullOrEmpty(json))
                    {
                        JsonData root = JsonMapper.ToObject(json);
                        var version = root.GetValue("version_num", string.Empty);
                        if (new Version(version) >= new Version(newVersion))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return true;
        }

        /// <summary>
        /// 保存 download 数据到本地缓存
        /// </summary>
        /// <param name="data"></param>
        public static void SaveLocalProjectData(ProjectData data)
        {
            JsonData root = new JsonData();
            root["status"] = (int)data.status;
            root["curSize"] = data.curSize;
            // totalSize is stored but not read back by ParseFromLocalProjectData, so that value
            // comes from the server.
            root["totalSize"] = data.totalSize;
            root["isNew"] = data.isNew;
            root["time"] = data.time;
            root["triggerTime"] = data.triggerTime;
            root["successTime"] = data.successTime;



            LocalProjectItem_SetValue(data.projectId, root.ToJson());

        }

        /// <summary>
        /// 解析 download 数据从本地缓存
        /// </summary>
        /// <param name="data"></param>
        public static void ParseFromLocalProjectData(ProjectData data)
        {
            // 获取本地缓存
            string json = LocalProjectItem_GetValue(data.projectId);

            if (!string.IsNullOrEmpty(json))
            {
                JsonData root = JsonMapper.ToObject(json);
                // When a record exists but lacks "status", the status defaults to COMPLETED. When
                // there is no record at all, the else branch sets DEFAULT.
                data.status = (DownLoadStatus)root.GetValue("status", (int)DownLoadStatus.COMPLETED);
                data.curSize = root.GetValue("curSize", 0L);
                data.isNew = root.GetValue("isNew", false);
                data.time = root.GetValue("time", 0L);
                data.triggerTime = root.GetValue("triggerTime", 0L);
                data.successTime = root.GetValue("successTime", 0L);

            }
            else
            {
                data.status = DownLoadStatus.DEFAULT;
                data.curSize = 0;
                data.isNew = false;
                data.time = 0L;
                data.triggerTime = 0L;
                data.successTime = 0L;
            }
        }
        public static void SaveLocalProjectList()
        {
            // Writes the {"list":[...]} shape that GetLocalProjectList and IsInLocalProjectList
            // parse.
            JsonData root = new JsonData();
            root.SetJsonType(JsonType.Array);
            for (int i = 0; i < localProjects.Count; i++)
            {
                root.Add(localProjects[i]);
            }
            JsonData jd = new JsonData();
            jd["list"] = root;
            LocalProjectList_Value = jd.ToJson();
        }

        public static void CheckAddProject(ProjectData data)
        {
            string strCache = LocalProjectList_Value;
            // Loads the saved list first when memory is empty but a save exists. Without this,
            // AddLocalProject would overwrite the stored ids with a list holding only this
            // project.
            if (!string.IsNullOrEmpty(strCache) && localProjects.Count == 0)
            {
                GetLocalProjectList(null);
            }

            // AddLocalProject does nothing for ids missing from projItems, but the UI manager is
            // notified regardless.
            AddLocalProject(data.projectId, null);
            ZoneDownload_UIManager.Inst.CheckAddDownloadedProject(data);
        }

        public static bool IsSpaceExist(long id)
        {
            return spaceItems.ContainsKey(id);
        }

        /// <summary>
        /// 该projectid是否是已下载的
        /// </summary>
        /// <param name="projectId"></param>
        public static bool IsInLocalProjectList(long projectId)
        {
            // Reads PlayerPrefs rather than localProjects, so the answer reflects the last save.
            string strCache = LocalProjectList_Value;
            if (!string.IsNullOrEmpty(strCache))
            {
                JsonData root = JsonMapper.ToObject(strCache);
                JsonData jd = root["list"];
                List<ProjectData> retList = new List<ProjectData>();
                for (int i = 0; i < jd.Count; i++)
                {
                    var nProjectId = jd[i].ToLong();
                    if (projectId == nProjectId)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used when no callback is needed. An unknown space is fetched, registered and added to
        /// the local list. A known one is added only if its project is not already saved.
        /// </summary>
        public static void GetProjectInfo(long spaceId)
        {
            if (!spaceItems.ContainsKey(spaceId))
            {
                Core.InternalRpc.Http(HotfixHttpProtocol.GetProjectInfo(spaceId, DllMain.curPlatform), "GET", "", (int errorCode, string message) =>
                {
                    if (errorCode == 0)
                    {
                        JsonData root = JsonMapper.ToObject(message);
                        int code = root.GetValue("code", -1);
                        if (code == 0)
                        {
                            JsonData jd = root["data"];
                            ProjectData data = ToProjectData(jd);
                            SetProjectData(data, true);
                            CheckAddProject(data);
                        }
                        else
                        {
                            LoggerUtils.LogError($"GetProjectInfoInSpace SpaceManager::GetProjectInfo spaceID: {spaceId} code:{code} message:{message}");
                        }
                    }
                    else
                    {
                        LoggerUtils.LogError("SpaceManager::GetProjectInfo Error:" + message);
                    }
                }, true, false);
            }
            else
            {
                var projectId = spaceItems[spaceId].projectId;
                if (!IsInLocalProjectList(projectId))
                {
                    CheckAddProject(spaceItems[spaceId]);
                }
            }
        }
    }
}
