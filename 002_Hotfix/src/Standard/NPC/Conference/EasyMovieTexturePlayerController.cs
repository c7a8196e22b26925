/*
 * Relays each variable-pool update received by the NetworkObject on the first ExtralDatas entry to
 * the message dispatcher. Awake subscribes once; OnReceiveVarPool forwards the pool under
 * Defines.NPC_Wigwam and ignores the timestamp.
 */
namespace Hotfix.Standard.NPC.Conference
{
    using Baidu.Meta.MCK.World.Protocol.Defines;
    using Baidu.VR.Zion;
    using Baidu.VR.Zion.Internal.ILRuntimeAddition;
    using com.ootii.Messages;
    using Baidu.Meta.MCK.MetaCore;

    public class EasyMovieTexturePlayerController : XRBehaviour
    {
        NetworkObject _networkObject;
        public override void Awake() {
            // ExtralDatas[0].parama's GameObject must have a NetworkObject, or this throws.
            _networkObject = BaseMono.ExtralDatas[ 0 ].parama.gameObject.GetComponent<NetworkObject>();
            _networkObject.OnReceiveVarPool += OnReceiveVarPool;
        }

        public void OnReceiveVarPool( VarPool data, ulong timeStamp ) {
            MessageDispatcher.SendMessageData( Defines.NPC_Wigwam, data );
        }
    }
}
