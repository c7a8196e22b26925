// Stand-in of the app's network object (global namespace): an object synchronised with the game server, whose pushes arrive through its Receive methods.
using System;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using UnityEngine;

/// <summary>An object synchronised with the server: the server's pushes arrive through the Receive* methods, which raise the events.</summary>
public class NetworkObject : MonoBehaviour
{
    public ulong Id { get; set; }
    public ulong StaticId { get; set; }
    public ulong OwnerId { get; set; }
    public bool IsStatic { get; set; } = true;
    public bool Inited { get; set; }
    public VarPool Pool { get; } = new VarPool();
    public List<ClientFunction> ClientFunctions { get; private set; } = new List<ClientFunction>();

    public Action<ulong> OnIDChanged;
    public event Action<VarPool, ulong> OnReceiveVarPool;
    public event Action<List<ClientFunction>> OnReceiveClientFunction;
    public event Action<string> OnReceiveInteractionUpd;
    public event Action<InstantiateNPCMessage> onEnableNet;
    public event Action onDisableNet;
    public event Action<Vector3, Quaternion> OnApplyTransform;
    public float LastTweenDuration { get; private set; }

    /// <summary>Merges the pushed variables into <see cref="Pool"/> and raises <see cref="OnReceiveVarPool"/>.</summary>
    public void ReceiveVarPool(VarPool pool, ulong timeStamp)
    {
        if (pool == null)
        {
            return;
        }
        foreach (var v in pool.AllVars)
        {
            Pool.AllVars[v.Key] = v.Value;
        }
        foreach (var d in pool.DelVars)
        {
            Pool.AllVars.Remove(d);
        }
        OnReceiveVarPool?.Invoke(pool, timeStamp);
    }

    public void ReceiveClientFunctions(List<ClientFunction> functions)
    {
        ClientFunctions = functions ?? new List<ClientFunction>();
        OnReceiveClientFunction?.Invoke(ClientFunctions);
    }

    public void ReceiveInteractionUpd(string data) => OnReceiveInteractionUpd?.Invoke(data);
    public void ApplyTransform(Vector3 position, Quaternion rotation) => OnApplyTransform?.Invoke(position, rotation);

    /// <summary>Takes an update of the NPC from the server: ids, variables and placement.</summary>
    public void ReceiveData(NpcInfo info, ulong timeStamp)
    {
        if (info == null)
        {
            return;
        }
        Id = info.Id;
        OwnerId = info.OwnerId;
        ReceiveVarPool(info.Pool, timeStamp);
        if (info.TransInfo != null)
        {
            ApplyTransform(info.TransInfo.Position, info.TransInfo.Direction == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(info.TransInfo.Direction));
        }
    }

    /// <summary>Starts the server-driven move of the object (recorded; the stand-in does not move it).</summary>
    public void TweenMove(float duration, float speed) => LastTweenDuration = duration;
    public void EnableNet(InstantiateNPCMessage message) => onEnableNet?.Invoke(message);

    public void SendInteractionRequest(string cmd, Action<NetworkErrorCode, string> response = null) => NetworkManager.Instance.SendInteractionRequest(Id, cmd, 0, response);
}
