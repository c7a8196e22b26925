/*
 * Handles role messages (listing, name check, creation and change) by calling NetworkManager and
 * publishing each result as a core event through GlobalData.SendCoreEvent. One static instance
 * holds the handlers, so UnRegisterListener can remove exactly what RegisterListener added.
 * Results travel back as events, not callbacks: "code|data" strings for creation and name checks,
 * and only the code name for a change. A successful role list also refreshes the GlobalData role
 * table and the expiry flag on NetworkManager.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.VR;
using com.ootii.Messages;
using UnityEngine;

namespace Hotfix.Standard.Event
{
    public class RoleEvent
    {
        private static RoleEvent instance;
        public static void RegisterListener()
        {
            if (null == instance) instance = new RoleEvent();

            instance.AddListener();
        }

        public static void UnRegisterListener()
        {
            instance?.RemoveListener();
        }

        private void AddListener()
        {
            MessageDispatcher.AddListener("GetRoleList", OnGetRoleList, true);
            MessageDispatcher.AddListener("CheckUserName", OnCheckUserName, true);
            MessageDispatcher.AddListener("CreateRole", OnCreateRole, true);
            MessageDispatcher.AddListener("ChangeRole", OnChangeRole, true);
        }
        private void RemoveListener()
        {
            MessageDispatcher.RemoveListener("GetRoleList", OnGetRoleList, true);
            MessageDispatcher.RemoveListener("CheckUserName", OnCheckUserName, true);
            MessageDispatcher.RemoveListener("CreateRole", OnCreateRole, true);
            MessageDispatcher.RemoveListener("ChangeRole", OnChangeRole, true);
        }

        private void OnChangeRole(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.ChangeRole change = (Baidu.Meta.MCK.MetaCore.Message.ChangeRole)rMessage.Data;
            // Each optional field is sent together with its has_ flag from the message.
            NetworkManager.Instance.ChangeRole(change.role.name, change.has_staticid, change.role.staticid, change.has_gender, change.role.gender, change.has_faceModeId, change.role.faceModeId, change.role.faces, change.role.equipment, change.role.strSurfaceEx, (code, data) =>
            {
                Debug.Log("[Zion] OnChangeRole name:" + change.role.name + " code:" + code + " data:" + data);
                // Only the code name, such as "OK", is published; the returned data is only
                // logged.
                GlobalData.SendCoreEvent("ChangeRole", code.ToString(), false);
            });
        }

        private void OnCreateRole(IMessage rMessage)
        {
            Baidu.Meta.MCK.MetaCore.Message.Role message = (Baidu.Meta.MCK.MetaCore.Message.Role)rMessage.Data;
            NetworkManager.Instance.CreateRole(message.name, message.staticid, message.gender, message.faceModeId, message.faces, message.equipment, message.strSurfaceEx, (code, data) =>
            {
                Debug.Log("[Zion] OnCreateRole name:" + message.name + " code:" + code + " data:" + data);
                // For example, code OK with data "abc" becomes "OK|abc", because formatting the
                // enum gives its name.
                string resultData = string.Format("{0}|{1}", code, data);
                GlobalData.SendCoreEvent("CreateRole", resultData, false);
            });
        }

        private void OnCheckUserName(IMessage rMessage)
        {
            string name = (string)rMessage.Data;
            NetworkManager.Instance.CheckUserName(name, (code, data) =>
            {
                Debug.Log("[Zion] OnCheckUserName name:" + name + " data:" + data);
                // Uses the same "code|data" layout as CreateRole, published under "CheckUserName".
                string resultData = string.Format("{0}|{1}", code, data);
                GlobalData.SendCoreEvent("CheckUserName", resultData, false);
            });
        }

        private void OnGetRoleList(IMessage rMessage)
        {
            NetworkManager.Instance.GetRoleList((code, data) =>
            {
                if (code == NetworkErrorCode.OK)
                {
                    Debug.Log("[Zion] OnGetRoleList data:" + data);
                    // Cleared only on success, so a failed request keeps the roles from the last
                    // successful one.
                    Singleton<GlobalData>.Instance.Role.Clear();
                    var rolelist = Newtonsoft.Json.JsonConvert.DeserializeObject<RoleList>(data);
                    Role[] roles = new Role[rolelist.list.Length];
                    Baidu.Meta.MCK.MetaCore.Message.Role[] messageRoles = new Baidu.Meta.MCK.MetaCore.Message.Role[rolelist.list.Length];
                    for (int i = 0; i < rolelist.list.Length; ++i)
                    {
                        roles[i] = new Role();
                        messageRoles[i] = new Baidu.Meta.MCK.MetaCore.Message.Role();
                        roles[i].name = rolelist.list[i].name;
                        messageRoles[i].name = rolelist.list[i].name;
                        roles[i].gender = rolelist.list[i].gender;
                        messageRoles[i].gender = rolelist.list[i].gender;
                        roles[i].staticid = rolelist.list[i].staticid;
                        messageRoles[i].staticid = rolelist.list[i].staticid;
                        roles[i].expire = rolelist.list[i].expire;
                        messageRoles[i].expire = rolelist.list[i].expire;
                        // Overwritten on each pass, so after the loop the flag follows the last
                        // role. For example, expire values true then false leave it false. An
                        // empty list leaves it unchanged.
                        if (messageRoles[i].expire)
                            Singleton2<NetworkManager>.Instance.bExpire = true;
                        else
                            Singleton2<NetworkManager>.Instance.bExpire = false;

                        // Keyed by name, so a later role with a duplicate name replaces an earlier
                        // one. The stored value is the deserialized entry itself, not the copies
                        // made above.
                        Singleton<GlobalData>.Instance.Role[rolelist.list[i].name] = rolelist.list[i];
                    }
                    // Listeners receive the Message.Role copies carrying name, gender, staticid
                    // and expire. An empty list sends an empty array.
                    GlobalData.SendCoreEvent("GetRoleListSuccessed", messageRoles, false);
                }
                else
                {
                    Debug.LogError("[Zion] OnGetRoleList error:" + code);
                    // Failure publishes only the code name under a separate event.
                    GlobalData.SendCoreEvent("GetRoleListFailed", code.ToString(), false);
                }
            });
        }
    }

}
