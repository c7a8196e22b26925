/*
 * Lets a player who walks into a mansion NPC's trigger either go straight to a space or pick one
 * from a list fetched from the server. Start hooks the NPC's enter and exit events to this
 * behaviour. On enter, the NPC's MansionType picks the path: "trans_copy" transfers at once.
 * "trans_isv" either uses a space id preset in DllMain or requests the space list over HTTP. A
 * successful reply is parsed into a MansionList and shown in a MansionPanel, which is created
 * through Addressables on first use and reused after that. Picking an item transfers to its
 * default space and closes the panel, and leaving the trigger closes the panel and voids any
 * pending list request.
 */
using UnityEngine;
using ZionData = Baidu.VR.LitJson.JsonData;
using XRBehaviour = Baidu.VR.Zion.Internal.ILRuntimeAddition.XRBehaviour;

using Baidu.VR.LitJson;
using Baidu.VR;
using Baidu.VR.Zion;

using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Hotfix.Core;
using Baidu.Meta.MCK.UI;
using Hotfix.Standard.NPC;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Protocol;
using UnityEngine.AddressableAssets;

using UnityEngine.ResourceManagement.AsyncOperations;

namespace Hotfix.Standard.Mansion
{
    public class MansionEntrance : XRBehaviour
    {
        /// <summary>
        /// Taken from this GameObject in Start, so Start must run before either trigger event can
        /// reach this class.
        /// </summary>
        TransMansionNpc m_npc;
        MansionPanel m_MansionUI;
        /// <summary>
        /// Request counter. Each "trans_isv" list request bumps it and captures the new value, and
        /// exit bumps it again. Example: enter captures 1, exit makes it 2, and the reply that
        /// captured 1 no longer matches.
        /// </summary>
        int m_listRequest;

        public override void Start()
        {
            m_npc = BaseMono.transform.GetComponent<TransMansionNpc>();
            m_npc.OnEnterEvent = MansionTriggerEnter;
            m_npc.OnExitEvent = MansionTriggerExit;
        }

        void MansionTriggerEnter()
        {
            var ip = string.Empty;
            // Any other MansionType, null included, matches no case and does nothing.
            switch (m_npc.MansionType)
            {
                case "trans_isv":
                    // flutterSetSpaceId works as a one-shot flag. When it is set, the preset
                    // flutterInitSpaceId is used instead of the list, and the flag is cleared so
                    // the next entry shows the list again.
                    if (!DllMain.flutterSetSpaceId)
                    {
                        ip = HotfixHttpProtocol.GET_ISV_SPACE_LIST;
                        // A reply that comes after the exit is dropped.
                        int request = ++m_listRequest;
                        InternalRpc.Http(ip, "GET", "", (errorCode, message) =>
                        {
                            if (request == m_listRequest) OnMansionListBack(errorCode, message);
                        }, true, false);
                        break;
                    }
                    DllMain.flutterSetSpaceId = false;
                    m_npc.Transfer(DllMain.flutterInitSpaceId.ToString());
                    break;
                case "trans_copy":
                    m_npc.Transfer();
                    break;
            }
        }

        void OnMansionListBack(int errorCode, string message)
        {
            // A nonzero error code is dropped without any message, and no panel opens.
            if (errorCode == 0)
            {
                MansionList listData = new MansionList();
                listData.ParseJson(message);
                OpenMansionList(listData);
            }
        }

        void OpenMansionList(ZData listData)
        {
            // The panel is created only once. The first list is captured by the completion
            // callback and applied when instantiation finishes, and later calls only refresh the
            // data and reopen the panel.
            if (m_MansionUI == null)
            {
                string bundlePath = AssetsCenter.Instance.GetAssetsPath("UI/MansionPanel.prefab");
                Addressables.InstantiateAsync(bundlePath).Completed += (AsyncOperationHandle<GameObject> obj) =>
                {
                    m_MansionUI = obj.Result.GetComponent<MansionPanel>();
                    // Subscribed only at creation, so each click reaches OnItemClick once even
                    // though the panel is reused.
                    m_MansionUI.OnItemClick += OnItemClick;
                    m_MansionUI.SetMansionListData(listData);
                    UIManager.Instance.Open(obj.Result);
                };

            }
            else
            {
                m_MansionUI.SetMansionListData(listData);
                UIManager.Instance.Open(m_MansionUI.BaseMono.gameObject);
            }
        }
        void OnItemClick(MansionItem item)
        {
            // The transfer starts before the panel closes. The panel object is kept and reopened
            // by the next list.
            m_npc.Transfer(item.defaultSpaceId);
            if (m_MansionUI != null)
            {
                UIManager.Instance.Close(m_MansionUI.BaseMono.gameObject);
            }
        }

        void MansionTriggerExit()
        {
            // Bumping the counter makes the value captured by any in-flight list request stale.
            m_listRequest++;
            if (m_MansionUI != null)
            {
                UIManager.Instance.Close(m_MansionUI.BaseMono.gameObject);
            }
        }

    }
}
