/*
 * A plain serializable record for one world project, whose defaults give empty strings for the
 * name, resource directory and developer id, an empty space id list, and a DEFAULT download
 * status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 世界详细资料
    /// </summary>
    [Serializable]
    public class ProjectData
    {
        public int index;
        public long curSize;
        public long projectId;
        public string name = "";
        public long totalSize;
        public string resourceDir = "";
        public string iconUrl;
        public string developId = "";
        public string des;
        public List<long> spaceIdList = new List<long>();
        public Vector3 exitPosition;
        public Vector3 exitDirection;
        public long time;
        public long triggerTime;
        public long successTime;
        public long distance;
        public bool isDeleteClicked;
        public bool isNew;//是否是新的世界项目
        public bool downloadBusy;//是否可以下载
        public DownLoadStatus status = DownLoadStatus.DEFAULT;
    }


}
