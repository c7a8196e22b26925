// Stand-in of MetaCore's connection to the game server: NetworkManager (calls recorded, replies delivered by whoever plays the server), error codes, network objects and their variable pools.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Baidu.Meta.MCK.MetaCore
{
    public enum NetworkErrorCode
    {
        OK = 0,
        SUCCESS = 0,
        Success = 0,
        NetworkSuccess = 0,
        kNoError = 0,
        NetworkErrorCode_MSG_SUCCESS = 0,
        QOS_CODE_NONE = 0,
        ERROR_PROHIBITED = 1,
        PICK_UP_EXCEPTION,
        NetworkErrorCode_MSG_NPCInteractive,
        PerformanceRspRoleMax,
        SCENE_CHARACTER_CAPTURED_ERROR,
        RspError_30010044_Tag_InProgress,
        RspError_30010101_SCPermissionNotInMeeting,
        RspError_30010112_SCNeedToRedeemVoucherToExchangeProps,
        RspError_30010117_SCKickedByOperator,
        RspError_30010129_SCTransModelURLIsEmpty,
        Timeout,
    }

    /// <summary>One call sent over the game's connection: its name, its arguments and the callback that takes the reply.</summary>
    public class NetworkCall
    {
        public string Name;
        public object[] Args;
        public Delegate Callback;

        /// <summary>Delivers the server's reply through the callback the caller gave.</summary>
        public void Reply(params object[] args) => Callback?.DynamicInvoke(args);
    }

    /// <summary>The game server connection. Every request is recorded in <see cref="Sent"/>; a test answers through <see cref="NetworkCall.Reply"/>.</summary>
    public class NetworkManager
    {
        public static NetworkManager Instance => Baidu.VR.Singleton2<NetworkManager>.Instance;

        public List<NetworkCall> Sent { get; } = new List<NetworkCall>();
        public bool bExpire { get; set; }
        public int forbidCnt { get; set; }
        public ulong CurSpaceCopyId { get; set; }
        public ulong MySpaceCopyId { get; set; }
        public NetworkSpace CurrentSpace { get; set; } = new NetworkSpace();
        public string CurrentSpaceInitParams { get; set; } = "";

        private NetworkCall Record(string name, Delegate callback, params object[] args)
        {
            var call = new NetworkCall { Name = name, Args = args, Callback = callback };
            Sent.Add(call);
            Debug.Log($"[app] game server call: {name}");
            return call;
        }

        public void CreateNetworkObject(ulong staticId, int objectType, Transform parent, Vector3 position, Quaternion rotation, Action<NetworkErrorCode, string, global::NetworkObject> response) => Record(nameof(CreateNetworkObject), response, staticId, objectType, parent, position, rotation);
        public void DeleteNetworkObject(ulong instanceId, int objectType, Action<NetworkErrorCode, string> response) => Record(nameof(DeleteNetworkObject), response, instanceId, objectType);
        public void SendInteractionRequest(ulong id, string cmd, int objectType, Action<NetworkErrorCode, string> response) => Record(nameof(SendInteractionRequest), response, id, cmd, objectType);
        public void SendInteractionRequest(ulong id, string cmd, MCKBase.Proto.GameObject.EnumGameObjectType objectType, Action<NetworkErrorCode, string> response) => SendInteractionRequest(id, cmd, (int)objectType, response);
        public void ChangeRole(string name, bool hasStaticId, ulong staticId, bool hasGender, int gender, bool hasFaceModeId, int faceModeId, string faces, string equipment, string strSurfaceEx, Action<NetworkErrorCode, string> response) => Record(nameof(ChangeRole), response, name, hasStaticId, staticId, hasGender, gender, hasFaceModeId, faceModeId, faces, equipment, strSurfaceEx);
        public void CreateRole(string name, ulong staticId, int gender, int faceModeId, string faces, string equipment, string strSurfaceEx, Action<NetworkErrorCode, string> response) => Record(nameof(CreateRole), response, name, staticId, gender, faceModeId, faces, equipment, strSurfaceEx);
        public void CheckUserName(string name, Action<NetworkErrorCode, string> response) => Record(nameof(CheckUserName), response, name);
        public void GetRoleList(Action<NetworkErrorCode, string> response) => Record(nameof(GetRoleList), response);
        /// <summary>The spaces of the world to enter; the reply is a <see cref="WorldInfo"/> as JSON.</summary>
        public void GetWorldSpaceList(Action<NetworkErrorCode, string> response) => Record(nameof(GetWorldSpaceList), response);
        public void ApplyEnterWorldSpace(ulong spaceId, Action<NetworkErrorCode, string> response) => Record(nameof(ApplyEnterWorldSpace), response, spaceId);
        public void GetCion(Action<NetworkErrorCode, string> response) => Record(nameof(GetCion), response);
        public void PackItemDelNew(ulong id, Action<NetworkErrorCode, string> response) => Record(nameof(PackItemDelNew), response, id);
        public void PackItemsDelNew(List<ulong> ids, Action<NetworkErrorCode, string> response) => Record(nameof(PackItemsDelNew), response, ids);
        public void QueryUserInfo(ulong id, string fuzzyName, Action<NetworkErrorCode, object> response) => Record(nameof(QueryUserInfo), response, id, fuzzyName);
        public void IntimacyDo(ulong id, string actName, Action<NetworkErrorCode, string> response) => Record(nameof(IntimacyDo), response, id, actName);
        public void SendPlayerWalk(PlayerWalkData data) => Record(nameof(SendPlayerWalk), null, data);
        public void SendPoseChange(ulong playerId, int partId, Vector3 position, Vector3 direction) => Record(nameof(SendPoseChange), null, playerId, partId, position, direction);
    }

    public class NetworkSpace
    {
        public VarPool Pool { get; set; } = new VarPool();
    }

    public class PlayerWalkData
    {
        public ulong PlayerId { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 StartPos { get; set; }
        public Vector3 EndPos { get; set; }
        public bool IsRelativeMove { get; set; }
    }

    /// <summary>One synchronised variable.</summary>
    public class VarObj
    {
        public object Var;
        public bool IsDirty;
        public bool IsPersist;
        public bool IsPrivate;

        public VarObj() { }
        public VarObj(object value, bool isDirty, bool isPersist, bool isPrivate)
        {
            Var = value;
            IsDirty = isDirty;
            IsPersist = isPersist;
            IsPrivate = isPrivate;
        }
    }

    /// <summary>The synchronised variables of a space or object.</summary>
    public class VarPool
    {
        public Dictionary<string, VarObj> AllVars { get; set; } = new Dictionary<string, VarObj>();
        public List<string> DelVars { get; set; } = new List<string>();
    }

    public class ObjectInfo
    {
        public ulong Id { get; set; }
        public ulong OwnerId { get; set; }
        public VarPool Pool { get; set; } = new VarPool();
    }

    /// <summary>An object placed on the map: its network object and its placement.</summary>
    public class MapObjectInfo
    {
        public ObjectInfo Object { get; set; } = new ObjectInfo();
        public VarPool Pool
        {
            get => Object?.Pool;
            set
            {
                Object ??= new ObjectInfo();
                Object.Pool = value;
            }
        }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
    }

    public class TransInfo
    {
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
    }

    public class NpcInfo : MapObjectInfo
    {
        public ulong Id { get => Object.Id; set => Object.Id = value; }
        public ulong OwnerId { get => Object.OwnerId; set => Object.OwnerId = value; }
        public List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction> ClientFunctions { get; set; } = new List<Baidu.Meta.MCK.World.Protocol.Defines.ClientFunction>();
        public int LocalSkinID { get; set; }
        public TransInfo TransInfo { get; set; } = new TransInfo();
    }

    /// <summary>The data with which the server asks for an NPC.</summary>
    public class InstantiateNPCMessage
    {
        public NpcInfo info = new NpcInfo();
        public ulong instanceId;
        public ulong staticId;
        public ulong timeStamp;
        public bool skinChanged;
        public Action onComplete;
    }

    public class NetworkNpc
    {
        public NpcInfo Info { get; }
        public global::NetworkObject Object { get; }
        public NetworkNpc(NpcInfo info, global::NetworkObject obj)
        {
            Info = info;
            Object = obj;
        }
    }

    public class NetworkPlayer
    {
        public NetworkAvatar Avatar { get; set; }
    }

    public class PlayerInfomation
    {
        public ulong UserId { get; set; }
    }

    /// <summary>The objects, players and NPCs the connection knows.</summary>
    public class NetworkSetting
    {
        public static NetworkSetting Instance => Baidu.VR.Singleton2<NetworkSetting>.Instance;

        public Dictionary<ulong, global::NetworkObject> Objects { get; } = new Dictionary<ulong, global::NetworkObject>();
        public Dictionary<ulong, NetworkPlayer> Players { get; } = new Dictionary<ulong, NetworkPlayer>();
        public Dictionary<ulong, NpcInfo> Npcs { get; } = new Dictionary<ulong, NpcInfo>();
        public List<NetworkNpc> NetworkNpcs { get; } = new List<NetworkNpc>();

        public global::NetworkObject GetObject(ulong id) => Objects.TryGetValue(id, out var o) ? o : null;
        public Dictionary<ulong, global::NetworkObject> GetAllObjects() => Objects;
        public Dictionary<ulong, NetworkPlayer> GetAllPlayer() => Players;
        public NetworkPlayer GetPlayer(ulong id) => Players.TryGetValue(id, out var p) ? p : null;
        public NpcInfo GetNearbyNPC(ulong id) => Npcs.TryGetValue(id, out var n) ? n : null;
        public void AddObject(global::NetworkObject obj, InstantiateNPCMessage data) => Objects[data.info.Id] = obj;
        public void AddNpc(NetworkNpc npc)
        {
            NetworkNpcs.Add(npc);
            Npcs[npc.Info.Id] = npc.Info;
        }
    }

    /// <summary>The avatar of a player on the network; its requests go through <see cref="NetworkManager"/>.</summary>
    public class NetworkAvatar : MonoBehaviour
    {
        public ulong Id { get; set; }
        public Transform emojiPos;
        public Transform HeadAnchor;
        public PlayerInfomation PlayerInfomation { get; set; } = new PlayerInfomation();
        public event Action<string> OnReceiveInteractionUpd;
        public void SendInteractionRequest(string cmd, Action<NetworkErrorCode, string> response = null) => NetworkManager.Instance.SendInteractionRequest(Id, cmd, 0, response);

        /// <summary>Delivers an interaction update pushed by the server.</summary>
        public void ReceiveInteractionUpd(string data) => OnReceiveInteractionUpd?.Invoke(data);
    }

    /// <summary>A transfer point on the network: it announces itself on Awake (the data is its object); entering it raises <see cref="OnEnter"/>.</summary>
    public class NetworkTransferNPC : global::NetworkObject
    {
        public Action OnEnter;

        void Awake() => com.ootii.Messages.MessageDispatcher.SendMessageData(MetaEngineMsg.NetworkTransferNPCAwake.ToString(), gameObject, 0f);
    }

    public class Friend
    {
    }

    public class FriendList
    {
        public Friend[] friends = new Friend[0];
    }

    /// <summary>An item of the backpack.</summary>
    public class PackItemZData : Baidu.Meta.MCK.Config.Protocol.ZData
    {
        public ulong nId;
        public ulong nStaticId;
        public ulong staticId { get => nStaticId; set => nStaticId = value; }
        public ulong limitTime;
        public int count;
        public Baidu.Meta.MCK.Config.Define.BackPack.BackpackItemsDetailsConfig cfg;
        public Baidu.Meta.MCK.Config.Define.BackPack.PropNFTConfig NFTCfg;
        public bool IsNFT => NFTCfg != null;
    }
}
