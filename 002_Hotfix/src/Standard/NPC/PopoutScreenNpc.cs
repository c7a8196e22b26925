/*
 * Opens a 2D web page when the player clicks this object, using a URL the network variable pool
 * supplies. Awake takes the network object from the first extra-data slot and the click listener
 * from the second, then subscribes to both. Each variable-pool update may replace the stored URL.
 * Each click adds a timestamp query to that URL and dispatches it as a "NewOpenWeb" message. The
 * click is ignored while the player is navigating. Until a pool update supplies a URL, the field
 * keeps its initial value.
 */
using Baidu.Meta.MCK;
using com.ootii.Messages;
using UnityEngine;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.NavMap;
using Baidu.APPFramework.InputSDK;
using Baidu.APPFramework.Utility;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;


namespace Hotfix.Standard.NPC
{
    public class PopoutScreenNpc : XRBehaviour
    {
        private string popoutWindowUrl = "";

        public override void Awake()
        {
            _obj = BaseMono.ExtralDatas[0].parama.GetComponent<NetworkObject>();
            _eventListener = BaseMono.ExtralDatas[1].parama.GetComponent<TeleportEventListener>();
            _obj.OnReceiveVarPool += OnReceiveVarPool;
            _eventListener.onTriggerClick += PopoutWindow;
        }

        public void PopoutWindow(Teleport.GazeType gt)
        {
            // Looked up on every click rather than cached in Awake.
            playerNaviController = Player.Instance.GetComponent<PlayerNaviController>();
            if (playerNaviController != null)
            {
                // Both manual and automatic navigation block the page, so it cannot pop up
                // mid-route.
                if (playerNaviController.IsNaving() || playerNaviController.IsAutoNaving())
                {
                    LoggerUtils.LogError("导航中，不弹出页面");
                    return;
                }
            }
            string timestamp = CommonInfo.currentTime.ToString();
            OpenWeb openweb = new OpenWeb();
            // The URL "page" with current time 1700 becomes "page?timestamp=1700".
            openweb.url = string.Format("{0}?timestamp={1}", popoutWindowUrl, timestamp);
            MessageDispatcher.SendMessageData("NewOpenWeb", openweb);
        }
        
        void OnReceiveVarPool(VarPool varPool, ulong timeStamp)
        {
            if (varPool.AllVars.TryGetValue("usr.url.2dwebpage", out VarObj varObjUrl))
            {
                // A non-string value is ignored, and the last URL received stays in use.
                if (varObjUrl != null && varObjUrl.Var is string)
                {
                    popoutWindowUrl = (string)varObjUrl.Var;
                }
            }
        }

        private NetworkObject _obj;
        private TeleportEventListener _eventListener;

        private PlayerNaviController playerNaviController;
    }

}
