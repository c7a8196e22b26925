// Stand-in of the app's global messages (Baidu.VR.Zion.Global.Message): the message names and the payloads the developer layer sends.
using System;
using UnityEngine;

namespace Baidu.VR.Zion.Global.Message
{
    // Message payloads of one to eight values; each count its own type (MaterialEvent tells an Args5 from an Args2).
    public class Args1 { public object arg1; }
    public class Args2 { public object arg1, arg2; }
    public class Args3 { public object arg1, arg2, arg3; }
    public class Args4 { public object arg1, arg2, arg3, arg4; }
    public class Args5 { public object arg1, arg2, arg3, arg4, arg5; }
    public class Args6 { public object arg1, arg2, arg3, arg4, arg5, arg6; }
    public class Args7 { public object arg1, arg2, arg3, arg4, arg5, arg6, arg7; }
    public class Args8 { public object arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8; }

    public enum Type
    {
        CoreEvent, MovePlayer, SyncPlayerPose, CreateObject, DestroyObject, SyncObject, UIOpen, UIClose, MessageNotify,
        ASR, TTS, OpenWeb, SaveDevelopConfig, GetDevelopMaterialList, Rpc, Unknow,
    }

    public class CreateObject
    {
        public ulong staticid;
        public Transform parent;
        public Vector3 position;
        public Quaternion rotation;
        public Action<Baidu.Meta.MCK.MetaCore.NetworkErrorCode, string, Baidu.VR.Zion.NetworkObject> response;
    }

    public class DestroyObject
    {
        public ulong instanceId;
        public int objectType;
    }

    public class SyncObject
    {
        public ulong id;
        public string cmd;
        public int objectType;
        public Action<Baidu.Meta.MCK.MetaCore.NetworkErrorCode, string> response;
    }

    public class OpenWeb
    {
        public string url;
        public string domain;
        public bool hor;
        public bool lite;
    }

    public class TTS
    {
        public string text;
        public Action<int, byte[]> response;
    }

    public class ASR
    {
        public string audio;
        public Action<int, string> response;
    }
}

namespace Baidu.VR.Zion
{
    /// <summary>The developer layer's view of a networked object: passes on the var-pool pushes of the object's network object.</summary>
    public class NetworkObject : MonoBehaviour
    {
        public event Action<Baidu.Meta.MCK.MetaCore.VarPool, ulong> OnReceiveVarPool;

        void Awake()
        {
            var net = GetComponent<global::NetworkObject>();
            if (net != null)
            {
                net.OnReceiveVarPool += (pool, time) => OnReceiveVarPool?.Invoke(pool, time);
            }
        }
    }
}
