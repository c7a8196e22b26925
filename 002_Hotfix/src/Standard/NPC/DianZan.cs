/*
 * When the object in the first extra data slot is clicked, sends a NewOpenWeb message whose URL is
 * the behaviour's OtherData string, read once in Awake.
 */
using Baidu.Meta.MCK.MetaCore.Message;
using com.ootii.Messages;

namespace Hotfix.Standard.NPC
{
    public class DianZan : Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour
    {
        private TeleportEventListener teleportEventListenerLike;
        private string url;

        public override void Awake()
        {
            url = this.BaseMono.OtherData;
            teleportEventListenerLike = BaseMono.ExtralDatas[0].parama
                .GetComponent<TeleportEventListener>();
            teleportEventListenerLike.onTriggerClick += teleportEventListener_Like;
        }

        private void teleportEventListener_Like(Teleport.GazeType gt)
        {
            OpenWeb content = new OpenWeb();
            content.url = url;
            MessageDispatcher.SendMessageData(MessageType.NewOpenWeb.ToString(), content);
        }
    }
}
