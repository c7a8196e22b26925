// Stand-in of MetaCore's message payloads and message names (the data that travels through the dispatcher).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Baidu.Meta.MCK.MetaCore.Message
{
    public enum CoreEventType { EnterWorld, LeaveWorld, EnterSpace, LeaveSpace, Spaceinfo }

    public enum NewMessageType { EnterSpace, LeaveSpace }

    public enum I_MessageMgrEvent { NewSyncObject, NewOpenWeb }

    public enum NetKeys { NewSyncObject }

    public enum MetaCoreMessageType
    {
        NewCoreEvent, NewInternalCoreEvent, OnBigWorldFirstTimeLoadFinished, VoiceUserBan, ControlPlayerCollider,
        EnterWorld, LeaveWorld, EnterSpace, LeaveSpace, SceneLoaded, StartVoice, EndVoice, VoiceForbid,
    }

    public enum MetaCoreEvent
    {
        UploadPhoto, UploadPhotoSuccessed, UploadPhotoFailed, MaterialUpload, MaterialShare, MaterialDelete, ShareMaterialDelete,
        GetMaterialList, GetMaterialDetail, GetMaterialShareList, GetDevelopMaterialList, SaveDevelopConfig, MessageNotify,
    }

    public enum MaterialType { ALL = 0, IMAGE = 1, Image = 1, VIDEO = 2, VOICE = 3 }

    public enum SceneLoadingStatus { InstantiateAsync, LoadSceneAsync, Finish, Error }

    /// <summary>An event of the core: its type name and its data.</summary>
    public class CoreEvent
    {
        public string type;
        public object data;
    }

    public class Role
    {
        public string name;
        public ulong staticid;
        public int gender;
        public int faceModeId;
        public string faces;
        public string equipment;
        public string strSurfaceEx;
        public bool expire;
    }

    public class ChangeRole
    {
        public Role role = new Role();
        public bool has_staticid;
        public bool has_gender;
        public bool has_faceModeId;
    }

    public class PackItemDelNew
    {
        public ulong id;
        public Action<NetworkErrorCode, string> response;
    }

    public class PackItemsDelNew
    {
        public List<ulong> ids = new List<ulong>();
        public Action<NetworkErrorCode, string> response;
    }

    public class QueryUserInfo
    {
        public ulong id;
        public string fuzzyName;
        public Action<NetworkErrorCode, object> response;
    }

    public class IntimacyDo
    {
        public ulong id;
        public string actName;
        public Action<NetworkErrorCode, string> response;
    }

    public class MovePlayer
    {
        public ulong playerId;
        public Vector3 from;
        public Vector3 position;
        public Vector3 rotation;
        public bool IsRelativeMove;
    }

    public class SyncPlayerPose
    {
        public ulong playerId;
        public int partId;
        public Vector3 position;
        public Vector3 direction;
    }

    public class SyncObject
    {
        public ulong id;
        public string cmd;
        public MCKBase.Proto.GameObject.EnumGameObjectType objectType;
        public List<ulong> instanceIds = new List<ulong>();
        public Action<NetworkErrorCode, string> response;
    }

    public class InviteCodeBind
    {
        public string code;
    }

    public class WorldSpaceInfo
    {
        public ulong spaceId;
    }

    public class OpenWeb
    {
        public string url;
        public bool lite;
    }

    public class UploadPhoto
    {
        public string photo;
    }

    public class MaterialUpload
    {
        public MaterialType type;
        public byte[] bytes;
        public string path;
        public long createdTime;
        public float duration;
        public Action<float> progress;
        public Action<int, object> response;
    }

    public class MaterialShare
    {
        public List<string> materialIds = new List<string>();
        public List<ulong> userIds = new List<ulong>();
        public Action<int, object> response;
    }

    public class MaterialDelete
    {
        public string materialId;
        public Action<int, object> response;
    }

    public class GetMaterialList
    {
        public MaterialType type;
        public int from;
        public int per_page;
        public Action<int, object> response;
    }

    public class GetMaterialDetail
    {
        public string materialId;
        public bool isShare;
        public Action<int, object> response;
    }

    public class GetMaterialShareList
    {
        public MaterialType type;
        public int offset;
        public int per_page;
        public bool auto_read;
        public Action<int, object> response;
    }

    public class GetDevelopMaterialList
    {
        public Action<int, object> response;
    }

    public class GetActivityList
    {
        public ulong spaceId;
        public ulong areaId;
        public bool useSpaceId;
        public bool useAreaId;
        public Action<int, object> response;
    }

    public class GetConfig
    {
        public string config_name;
        public Action<int, object> response;
    }

    public class GetMapNaviData
    {
        public Vector3 startPos;
        public Vector3 endPos;
        public Action<int, object> response;
    }

    public class DataAnalysisUpload
    {
        public System.Collections.Hashtable table = new System.Collections.Hashtable();
        public float delay;
        public bool hasTimeStamp;
        public bool hasSpaceId;
        public bool hasSpaceName;
        public bool hasUUID;
        public bool immediately;
    }

    public class StartVoice
    {
        public bool enableMic;
        public bool enableSpeaker;
    }

    public class VoiceForbid
    {
        public bool forbid;
        public int countdown;
        public int num;
    }

    public class SceneLoading
    {
        public SceneLoadingStatus status;
    }

    /// <summary>A remote procedure call from the app: its id, type and parameter (JSON).</summary>
    public class RpcCall
    {
        public string id;
        public string type;
        public string param;
    }

    /// <summary>The reply to a <see cref="RpcCall"/>; reserve marks one of several replies.</summary>
    public class RpcCallback
    {
        public string id;
        public string type;
        public int errorCode;
        public string param;
        public bool reserve;
    }

    /// <summary>A plain HTTP request handed to the app.</summary>
    public class HTTP
    {
        public string url;
        public string method;
        public string param;
        public Action<int, string> response;
    }
}
