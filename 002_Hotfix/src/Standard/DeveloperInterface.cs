/*
 * Routes developer customisation requests from the main project to UI services. Creating the
 * singleton subscribes OnMainUIDIYInvoke to the "Type_MainUIDIY" message, and the finalizer
 * removes it. A message whose data is an Args1 naming the open-backpack action opens the bag.
 * Otherwise the data is read as an Args2: arg1 is a JSON string whose "Type" field picks the
 * action, and arg2 carries the payload, which is a GameObject, a text key, a layer name or a bool.
 * TopNameBrandDIY hands a GameObject to the top-name manager. Test polls keys on repeating timers,
 * and TestDIYBtn posts the same messages, so the handler is driven end to end.
 */
using System;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using com.ootii.Messages;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Global.Message;
using Hotfix.Core;
using Hotfix.Standard.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UIManager = Baidu.Meta.MCK.UI.UIManager;

namespace Hotfix.Standard
{
    /// <summary>
    /// 原主工程 -> 开发者模块 接口管理
    /// </summary>
    public class DeveloperInterface: Singleton<DeveloperInterface>
    {
        /// <summary>
        /// Registering here means the listener is live as soon as the singleton instance is first
        /// created, with no separate init call.
        /// </summary>
        public DeveloperInterface()
        {
            _msgRegister();
        }

        /// <summary>
        /// The listener is removed only when the garbage collector finalizes this instance; no
        /// other method here unregisters it.
        /// </summary>
        ~DeveloperInterface()
        {
            _msgUnRegister();
        }

        private void _msgRegister()
        {
            // TestDIYBtn posts to this same key, so the two strings must stay identical.
            MessageDispatcher.AddListener("Type_MainUIDIY", OnMainUIDIYInvoke);
        }

        private void _msgUnRegister()
        {
            // The same method group must be passed so the dispatcher can match the registration
            // made in _msgRegister.
            MessageDispatcher.RemoveListener("Type_MainUIDIY", OnMainUIDIYInvoke);
        }

        /// <summary>
        /// 开发者自定义MainUI的监听接口
        /// </summary>
        /// <param name="rMessage"></param>
        private void OnMainUIDIYInvoke(IMessage rMessage)
        {
            //特殊处理，打开背包
            Args1 arg1 = rMessage.Data as Args1;
            // The "as" cast gives null for any payload that is not an Args1, so such messages skip
            // this block and go to the JSON path.
            if (arg1 != null)
            {
                // Compares enum names as strings, so arg1 only needs a ToString of
                // "DeveloperDIY_OpenBackPack". The return keeps this message away from the Args2
                // cast below.
                if (arg1.arg1.ToString() == DeveloperDIYFunc.DeveloperDIY_OpenBackPack.ToString())
                {
                    StatusBar.Instance.OpenBag();
                    return;
                }
            }

            // A null Data casts to null and is reported by the check below.
            Args2 args = (Args2) rMessage.Data;

            if (args == null)
            {
                LoggerUtils.LogError("@DeveloperInterface OnMainUIDIYInvoke Error, data == null!");
                return;
            }
            // arg1 must be a JSON string such as
            // {"Type":"DeveloperDIY_Button","UserDefinedUI":<int>,"Index":0}, which is what
            // TestDIYBtn builds.
            JsonData data = JsonMapper.ToObject((string)args.arg1);

            // A missing "Type" gives an empty string, which matches no branch, so the message is
            // ignored.
            string type = data.GetValue("Type", string.Empty);
            if (type == DeveloperDIYFunc.DeveloperDIY_Button.ToString())
            {
                // A missing Index defaults to 0, and a missing UserDefinedUI defaults to
                // LeftMainUIDown.
                int btnIndex = data.GetValue("Index", 0);
                // The position travels through JSON as an int and is cast back to the enum here.
                UserDefinedUI dIYType = (UserDefinedUI) data.GetValue("UserDefinedUI", (int)UserDefinedUI.LeftMainUIDown);
                UserDefinedBtnData btnData = new UserDefinedBtnData();

                btnData.type = dIYType;
                btnData.index = btnIndex;
                btnData.obj = (GameObject)args.arg2;
                // Placement of the button is left to the shared bar manager singleton.
                Singleton<UserDefinedBarMngr>.Inst.AddObj(btnData);
            }
            else if (type == DeveloperDIYFunc.DeveloperDIY_VRTip.ToString())
            {
                // A missing Time defaults to 0. TestDIYBtn sends 10 here.
                float time = data.GetValue("Time", 0);
                GameObject go = (GameObject)args.arg2;
                TipsManager.Instance.ShowVRTips(go, time);
            }
            else if (type == DeveloperDIYFunc.DeveloperDIY_OpenPanel.ToString())
            {
                string path = data.GetValue("Path", string.Empty);
                GameObject go = (GameObject)args.arg2;
                // A null arg2 skips the panel silently.
                if (go != null)
                {
                    Utils.OpenPanel(path, go);
                }
            }
            else if (type == DeveloperDIYFunc.DeveloperDIY_HideMainUI.ToString())
            {
                // A Show of 0, which is also the default when the field is missing, passes true to
                // both calls below. Any other value passes false.
                int showOrHide = data.GetValue("Show", 0);
                // The string form of arg2 is passed as the UI to exclude.
                Utils.HideOrShowOtherLayerExceptThisUI(showOrHide == 0, args.arg2.ToString());
                MainUI.Instance.SetOnlyShowJoyStick(showOrHide==0);
            }
            else if (type == DeveloperDIYFunc.DeveloperDIY_ShowTips.ToString())
            {
                // arg2 is a text key and is resolved to display text before the tip is shown.
                string tipText = Utils.GetText(args.arg2.ToString());
                Baidu.Meta.MCK.UI.Utils.ShowTips(tipText);
            }
            else if (type == DeveloperDIYFunc.DeveloperDIY_IsEdiotrMode.ToString())
            {
                // arg2 must be a boxed bool. It is turned into one of two dispatcher messages,
                // each sent with zero delay.
                bool isEdiotrMode = (bool) args.arg2;
                if (isEdiotrMode)
                {
                    MessageDispatcher.SendMessage("InEditorMode", 0f);
                }
                else
                {
                    MessageDispatcher.SendMessage("ExitEditorMode", 0f);
                }
            }

        }

        /// <summary>
        /// 原主工程 -> 开发者模块 定制化接口
        /// </summary>
        /// <param name="rMessage"></param>
        public void TopNameBrandDIY(IMessage rMessage)
        {
            // Expects an Args1 whose arg1 is a GameObject. A null Data is logged and ignored.
            Args1 args = (Args1) rMessage.Data;

            if (args == null)
            {
                LoggerUtils.LogError("@DeveloperInterface TopNameBrandDIY Error, data == null!");
                return;
            }

            Singleton<UserDefinedTopNameMgr>.Inst.AddObj((GameObject)args.arg1);
        }

        /// <summary>
        /// Starts two repeating key-polling timers, one at about 1/30 s (0.0333) and one at 0.01 s,
        /// each given -1 as its count.
        /// </summary>
        public void Test()
        {
            Utils.InvokeRepeat(0.0333333351f, () =>
            {
                // Key 2 loads the remind-window prefab asynchronously and wires its confirm
                // button.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha2))
                {
                    AsyncOperationHandle<GameObject> asyncOperationHandle = InternalAddressable.LoadAssetAsync<GameObject>(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/ServiceRetaining.prefab"));
                    // The window is set up and opened only after the load completes.
                    asyncOperationHandle.Completed += (obj) =>
                    {
                        GameObject prefab = GameObject.Instantiate(obj.Result);
                        CommonRemindWindow window = prefab.GetComponent<CommonRemindWindow>();
                        window.Init(Lang.Instance.FormatString("error_prompt"), Lang.Instance.FormatString("network_exception"), RemindWindowType.Confirm, "", Lang.Instance.FormatString("retry"), RemindWindowColor.Normal);
                        Singleton2<UIManager>.Instance.Open(prefab);
                        // Confirm closes and destroys the window, then calls DllMain.ReStart(true,
                        // true).
                        window.onConfirmClick.AddListener(() =>
                        {
                            Singleton2<UIManager>.Instance.Close(prefab);
                            GameObject.Destroy(prefab);
                            DllMain.ReStart(true, true);
                        });
                        // The joystick is forbidden as soon as the window opens, before any
                        // confirm click.
                        DllMain.ForbidPlayerJoystickOp();
                    };

                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha3))
                {
                    // Key 3 loads the update window synchronously from Resources.
                    GameObject go = UnityEngine.Resources.Load<GameObject>(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/UpdateWindow"));
                    Utils.Open(go);
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha4))
                {
                    AsyncOperationHandle<GameObject> asyncOperationHandle = InternalAddressable.LoadAssetAsync<GameObject>(Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/PrivacyProtection.prefab"));
                    GameObject go = asyncOperationHandle.Result;
                    Utils.Open(go);
                }
            }, -1);

            Utils.InvokeRepeat(0.01f, () =>
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha9))
                {
                    Utils.LogRed("发送消息");
                    string cmd = "add_item " + Utils.GetText("testprop") + " 1";
                    cmd = $"add_item {6000000088L} 10";
                    cmd = $"add_item {6000000195L} 10";
                    // Each GM command has the form "add_item <id> <count>", and every id in this
                    // block is added with count 10.
                    Utils.GMCmd(cmd);

                    cmd = $"add_item {6000000282L} 10";
                    Utils.GMCmd(cmd);

                    cmd = $"add_item {6000000289L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000280L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000279L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000265L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000259L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000756L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000787L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000756L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000817L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000424L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000392L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000738L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000737L} 10";
                    Utils.GMCmd(cmd);
                    cmd = $"add_item {6000000735L} 10";
                    Utils.GMCmd(cmd);

                    // After the adds, a GetPropNum RPC carries the type and a prop id. Its
                    // callback ignores the reply.
                    JsonData json = new JsonData();
                    json["type"] = "GetPropNum";
                    json["propId"] = "6000000088";
                    Rpc.Send(Rpc.Type.GetPropNum, json.ToJson(), (errorCode, param) =>
                    {
                    });
                }

                // J runs the button test and the emoji test together.
                if(UnityEngine.Input.GetKeyDown(KeyCode.J))
                {
                    TestDIYBtn();
                    TestPlayEmoj();
                }

                // Key 8 removes one of each of two items using the delet_item GM verb.
                if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha8))
                {
                    string cmd = $"delet_item {6000000162L} 1";
                    Utils.GMCmd(cmd);
                    cmd = $"delet_item {6000000088L} 1";
                    Utils.GMCmd(cmd);

                }
            }, -1);
        }

        /// <summary>
        /// Makes the avatar sit and adds one item. It then instantiates the prefab five times; as
        /// each load completes, a Type_MainUIDIY message is posted. Four are buttons, one at each
        /// left position with index 0, and one is a 10-unit VR tip, so OnMainUIDIYInvoke receives
        /// them in completion order.
        /// </summary>
        public void TestDIYBtn()
        {
            TestSit1();

            string cmd = "add_item " + Utils.GetText("testprop") + " 1";

            cmd = $"add_item {6000000162L} 1";
            Utils.GMCmd(cmd);

            //自定义按钮 - icon 
            AsyncOperationHandle<GameObject> obj= InternalAddressable.InstantiateAsync("vr/UI/ToMeeting/Icon1.prefab");
            obj.Completed += (obj) =>
            {
                Args2 param = new Args2();
                JsonData data = new JsonData();
                data["Type"] = DeveloperDIYFunc.DeveloperDIY_Button.ToString();
                data["UserDefinedUI"] = (int)UserDefinedUI.LeftMainUICenter;
                data["Index"] = 0;
                param.arg1 = JsonMapper.ToJson(data);
                param.arg2 = obj.Result;
                MessageDispatcher.SendMessageData("Type_MainUIDIY", param, 0.0f);
            };

            // Reassigning obj does not affect earlier loads, because each Completed handler was
            // already attached to its own handle.
            obj = InternalAddressable.InstantiateAsync("vr/UI/ToMeeting/Icon1.prefab");
            obj.Completed += (obj) =>
            {
                Args2 param = new Args2();
                JsonData data = new JsonData();
                data["Type"] = DeveloperDIYFunc.DeveloperDIY_Button.ToString();
                data["UserDefinedUI"] = (int)UserDefinedUI.LeftMainUIBottom;
                data["Index"] = 0;
                param.arg1 = JsonMapper.ToJson(data);
                param.arg2 = obj.Result;
                MessageDispatcher.SendMessageData("Type_MainUIDIY", param, 0.0f);
            };

            obj = InternalAddressable.InstantiateAsync("vr/UI/ToMeeting/Icon1.prefab");
            obj.Completed += (obj) =>
            {
                Args2 param = new Args2();
                JsonData data = new JsonData();
                data["Type"] = DeveloperDIYFunc.DeveloperDIY_Button.ToString();
                data["UserDefinedUI"] = (int)UserDefinedUI.LeftMainUIUp;
                data["Index"] = 0;
                param.arg1 = JsonMapper.ToJson(data);
                param.arg2 = obj.Result;
                MessageDispatcher.SendMessageData("Type_MainUIDIY", param, 0.0f);
            };

            obj = InternalAddressable.InstantiateAsync("vr/UI/ToMeeting/Icon1.prefab");
            obj.Completed += (obj) =>
            {
                Args2 param = new Args2();
                JsonData data = new JsonData();
                data["Type"] = DeveloperDIYFunc.DeveloperDIY_Button.ToString();
                data["UserDefinedUI"] = (int)UserDefinedUI.LeftMainUIDown;
                data["Index"] = 0;
                param.arg1 = JsonMapper.ToJson(data);
                param.arg2 = obj.Result;
                MessageDispatcher.SendMessageData("Type_MainUIDIY", param, 0.0f);
            };

            //自定义vr提示TIP
            obj = InternalAddressable.InstantiateAsync("vr/UI/ToMeeting/Icon1.prefab");
            obj.Completed += (obj) =>
            {
                Args2 param = new Args2();
                JsonData data = new JsonData();
                data["Type"] = DeveloperDIYFunc.DeveloperDIY_VRTip.ToString();
                data["Time"] = 10d;
                param.arg1 = JsonMapper.ToJson(data);
                param.arg2 = obj.Result;
                MessageDispatcher.SendMessageData("Type_MainUIDIY", param, 0.0f);
            };
        }

        public void TestSit()
        {
            object obj = 1;
            // Sends a boxed 1 as the action payload.
            MessageDispatcher.SendMessageData("PlayerDoAction", obj, 0.0f);
        }
//AvatarDoAction
        public void TestSit1()
        {
            // Pairs the local avatar's network id with action 1 for the AvatarDoAction message.
            Args2 obj = new Args2();
            obj.arg1 = SelfAvatarModel.Model.networkAvatar.Id;
            obj.arg2 = 1;

            MessageDispatcher.SendMessageData("AvatarDoAction", obj, 0.0f);
        }

        /// <summary>
        /// test功能：播放第一个动作表情
        /// </summary>
        public void TestPlayEmoj()
        {
            // Plays the action emoji whose id is "1".
            AvatarUtil.SelfAvatar.PlayActionEmoj("1");
        }
    }
}
