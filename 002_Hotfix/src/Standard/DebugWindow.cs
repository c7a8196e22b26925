/*
 * Drives a debug overlay whose UI components are bound by index from BaseMono.ExtralDatas, with a
 * layout that depends on the runtime platform. While picking is enabled, Update turns a left click
 * into a raycast on the NPC layer that records the hit NetworkObject id in dstobj, and it
 * refreshes the player-position label every frame. A Confirm event copies the typed text into
 * command and raises onConfirm, which lets listeners read command and dstobj before the target is
 * cleared. Version labels come from persistent version_config.json files, with a streaming-assets
 * coroutine used when the app file is absent. The window also shows the connection settings as
 * JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using com.ootii.Messages;
using Baidu.APPFramework;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.VR;
using Baidu.VR.IME;
using Baidu.APPFramework.Protocol;
using Baidu.APPFramework.Utility;
using Baidu.VR.LitJson;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.Meta.MCK.CloudController.Protocol;
using Baidu.Meta.MCK.MainUI;

namespace Hotfix.Standard {
    internal class DebugWindow : XRBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers only to the most recently awakened
        /// window.
        /// </summary>
        public static DebugWindow Instance;
        Text text;
        Text text_playerPos; // 用于显示玩家位置
        Text versionInfo;
        VrInputField vrInputField;
        InputField inputField;
        Text dstTest;
        public string command;
        /// <summary>
        /// Holds the id of the last NPC picked by a click. Zero means no target, and it is reset to
        /// zero after every Confirm.
        /// </summary>
        public ulong dstobj;
        /// <summary>
        /// Gates click picking and the position label in Update. It becomes true only after Awake
        /// has bound the components.
        /// </summary>
        bool enable = false;
        public UnityEvent onClose = new UnityEvent();
        /// <summary>
        /// Invoked after command is filled and before dstobj is reset, so handlers still see the
        /// picked target.
        /// </summary>
        public UnityEvent onConfirm = new UnityEvent();
        public override void Awake()
        {
            Instance = this;

            // 使用UI_DebugWin的ExtralDatas中的obj字段初始化下面当前类的相应字段，避免使用gameobject.find、FindChild等查找UI组建
            text = BaseMono.ExtralDatas[0].parama.gameObject.GetComponent<Text>();
            // On VRPlayer, indices 1–3 hold the VR input, position and version labels. The
            // desktop-like platforms use 1–4 because of the extra target label at 2, and any other
            // platform binds only text.
            if (DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.VRPlayer)
            {
                vrInputField = BaseMono.ExtralDatas[1].parama.gameObject.GetComponent<VrInputField>();
                text_playerPos = BaseMono.ExtralDatas[2].parama.gameObject.GetComponent<Text>();
                versionInfo = BaseMono.ExtralDatas[3].parama.gameObject.GetComponent<Text>();
            }
            else if (DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Desktop ||
                DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Vive ||
                DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Rift ||
                DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.PICOProducts)
            {
                inputField = BaseMono.ExtralDatas[1].parama.gameObject.GetComponent<InputField>();
                inputField.caretBlinkRate = 1f; //插入光标闪烁率为秒的倒数
                dstTest = BaseMono.ExtralDatas[2].parama.gameObject.GetComponent<Text>();
                text_playerPos = BaseMono.ExtralDatas[3].parama.gameObject.GetComponent<Text>();
                versionInfo = BaseMono.ExtralDatas[4].parama.gameObject.GetComponent<Text>();

                dstTest.text = "";
                dstobj = 0;
            }
            // Passes the current DllMain values back in, which leaves them unchanged but fills the
            // config label.
            SetText(DllMain.version, DllMain.ip, DllMain.port);

            enable = true;

            // Paired with ConferenceEnableAWSD in OnDestroy, so this flag stays toggled for the
            // lifetime of the window.
            MessageDispatcher.SendMessage("ConferenceDisableAWSD", 0.0f);
        }


        public override void OnEnable()
        {
            ShowVersionInfo();
        }

        public override void OnDestroy() 
        {
            MessageDispatcher.SendMessage("ConferenceEnableAWSD", 0.0f);
            Instance = null;
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            // Every event disables picking. Only Confirm turns it back on at the end, so after
            // Close or any other event type Update stays idle.
            enable = false;
            if (EventType == "Close")
            {
                onClose?.Invoke();
            }
            else if (EventType == "Confirm")
            {
                if (DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.VRPlayer)
                {
                    command = vrInputField.text;
                }
                else if (DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Desktop ||
                    DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Vive ||
                    DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Rift ||
                    DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.PICOProducts)
                {
                    command = inputField.text;
                }
                onConfirm?.Invoke();

                dstobj = 0;
                if (dstTest) dstTest.text = "";

                enable = true;
            }
            // Returns false for every event type.
            return false;
        }

        public override void Update()
        {
            if (!enable) return;

            if (Input.GetMouseButtonDown(0)){
                NetworkObject tmp = null;
                // The ray is cast from the player's third-person camera and tested only against
                // the NPC layer bit; for example, if NameToLayer returns 9 the mask is 1 << 9 =
                // 512. The maximum distance is 1000 units.
                Camera thirdCamera = Singleton2<Player>.Instance.GetComponent<PlayerThirdCamera>().GetThirdCamera();
                Ray ray = thirdCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out RaycastHit hit, 1000.0f, 1 << LayerMask.NameToLayer( "NPC" ))){
                    // GetComponentInChildren also checks the hit object itself, so the collider's
                    // own NetworkObject counts.
                    tmp = hit.transform.GetComponentInChildren<NetworkObject>();
                }

                // A click that hits nothing keeps the previous target and label.
                if(tmp != null) {
                    if(dstTest) dstTest.text = tmp.Id.ToString();
                    dstobj = tmp.Id;
                }
            }

            if (text_playerPos)
            {
                // The N2 format gives two decimals with group separators in the current culture,
                // for example 1234.5 becomes "1,234.50".
                text_playerPos.text = string.Format("({0:N2} , {1:N2} , {2:N2})", Singleton2<Player>.Instance.transform.position.x, Singleton2<Player>.Instance.transform.position.y, Singleton2<Player>.Instance.transform.position.z);

            }
        }

        /// <summary>
        /// Builds the label in the order App label, AppRes version, then the resource-directory
        /// version, each separated by a space.
        /// </summary>
        private void ShowVersionInfo() 
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<color=#ff0000>App-</color>");
            sb.Append(" ");
            string appResPre = "<color=#ff0000>AppRes-</color>";
            string fullPath = PathUtils.GetPersistentDataPath("baidu/version_config.json");
            if (File.Exists(fullPath))
            {
                var content = File.ReadAllText(fullPath);
                JsonData data = JsonMapper.ToObject(content);
                sb.Append($"{appResPre}" + data.GetValue("version_num", "NA") + "(remote)");
            }
            else 
            {
                // The coroutine runs only until its request is sent, so the local AppRes text is
                // appended later, after the trailing parts below, and the label is rewritten when
                // the coroutine finishes.
                StartCoroutine(LoadLocalVersion(sb, appResPre));
            }
            sb.Append(" ");
            string resDir = ServiceManager.Get<IAssetsManager>().GetAssets().ResourceDir;
            fullPath = PathUtils.GetPersistentDataPath(resDir + "/version_config.json");

            //处理远程包AppRes
            if (File.Exists(fullPath))
            {
                // The label is the last path segment of ResourceDir, for example "res/hall" gives
                // "hall-". A directory with no '/' skips this part even if the file exists.
                int index = resDir.LastIndexOf('/');
                if (index != -1)
                {
                    string scene_name = "<color=#ff0000>" + resDir.Substring(index + 1) + "-</color>";
                    var content = File.ReadAllText(fullPath);
                    JsonData data = JsonMapper.ToObject(content);
                    sb.Append(scene_name + data.GetValue("version_num", "NA"));
                }
            }
            sb.Append(" ");
            // Shown immediately. In the fallback case LoadLocalVersion overwrites this with the
            // extended builder.
            versionInfo.text = string.Format("Ver: {0}", sb);
        }

        IEnumerator LoadLocalVersion(StringBuilder sb, string appResPre) 
        {
            string path = PathUtils.GetStreamingFilePath("local/version_config.json");

            UnityWebRequest webRequest = UnityWebRequest.Get(path);
            yield return webRequest.SendWebRequest();
            string content = webRequest.downloadHandler.text;
            // An empty download body falls back to "NA(Local)".
            if (!Utils.IsNullOrEmpty(content))
            {
                var data = JsonMapper.ToObject(content);
                sb.Append($"{appResPre}" + data.GetValue("version_num", "NA") + "(Local)");
                data = null;
            }
            else 
            {
                sb.Append($"{appResPre}" + "NA" + "(Local)");
            }
            versionInfo.text = string.Format("Ver: {0}", sb);
        }

        /// <summary>
        /// Writes into whichever input field the platform bound in Awake; on other platforms the
        /// text is ignored.
        /// </summary>
        public void SetInputText(string text) 
        {
            if (DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.VRPlayer)
            {
                vrInputField.text = text;
            }
            else if (DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Desktop ||
                DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Vive ||
                DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.Rift ||
                DllMain.curPlatform == Baidu.VR.Define.RuntimeMode.PICOProducts)
            {
                inputField.text = text;
            }
        }

        /// <summary>
        /// Stores the three values into the DllMain statics first, so later readers see them. It
        /// then serializes env, log, ip, port, version, appId and appSecretId into one JSON object,
        /// which is both shown in text and returned.
        /// </summary>
        public string SetText(int version, string ip, int port)
        {
            DllMain.version = version;
            DllMain.ip = ip;
            DllMain.port = port;

            JsonData data = new JsonData();
            data["env"] = (int)Singleton2<MetaEntrance>.Instance.environment;
            data["log"] = DllMain.log;
            data["ip"] = DllMain.ip;
            data["port"] = DllMain.port;
            data["version"] = DllMain.version;
            data["appId"] = DllMain.appId;
            data["appSecretId"] = DllMain.appSecretId;
            text.text = data.ToJson();
            return data.ToJson();
        }
    }
}
