/*
 * Runs the hotfix startup sequence as a coroutine behind a lazily created singleton. It loads and
 * instantiates the UI canvas and a head-top manager prefab, reads a channel number from a
 * streaming file, then loads the main config and six module config managers one after another, and
 * finally invokes the callback given to InitAsync. Callers should start it through InitAsync and
 * wait for that callback, since uiCanvas stays null until the coroutine has instantiated the
 * canvas.
 */
using UnityEngine;
using Baidu.VR;
using Baidu.Meta.MCK;
using UnityEngine.AddressableAssets;
using System;
using System.Collections;
using Baidu.Meta.MCK.Config;
using Baidu.Meta.MCK.UI;
using Hotfix.Standard.UI;
using Baidu.Meta.MCK.Config.Define;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using Baidu.Meta.MCK.BackPack;
using Baidu.Meta.MCK.Task;
using Baidu.Meta.MCK.NavMap;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.AvatarEmoji;
using UnityEngine.Networking;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.BuiltinAvatar;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using GlobalData = Baidu.Meta.MCK.MetaCore.GlobalData;
using Localization = Baidu.Meta.MCK.MetaCore.Localization;
namespace Hotfix.Standard
{
    public class Zion
    {
        private static Zion _instance;
        /// <summary>
        /// Created on first access and reused afterwards; the constructor takes no arguments and
        /// sets nothing up by itself.
        /// </summary>
        public static Zion Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Zion();
                }
                return _instance;
            }
        }
        private UICanvas _uiCanvas;
        private HeadTopManager _headTopManager;
        private Action _initCallBack;
        /// <summary>
        /// Filled from the channel file during Init; stays 0 when the file text is not an integer.
        /// </summary>
        public int ChannelID;
        public IConfigManager _mainConfig;
        public IConfigManager MainConfig
        {
            get
            {
                // Built on first read and also stored in GlobalData, so code that reads the config
                // through GlobalData sees this same manager.
                if(_mainConfig==null)
                {
                    _mainConfig = ConfigManagerFactory.Create();
                    Singleton<GlobalData>.Instance.MainConfig = _mainConfig;  
                }
                return _mainConfig;
            }
        }
         public UICanvas uiCanvas
        {
            get
            {
                return _uiCanvas;
            }
        }
        public void InitAsync(Action callBack)
        {
            // Only one callback is kept; calling InitAsync again replaces it and starts a second
            // coroutine.
            _initCallBack = callBack;
            Singleton2<CoroutineZion>.Instance.StartCoroutine(Init());
        }
        private IEnumerator Init()
        {
            Baidu.Meta.MCK.MetaCore.Singleton<Localization>.Instance();
            string canvasPath = Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/Canvas.prefab");
            AsyncOperationHandle<GameObject> initCanvas = Addressables.LoadAssetAsync<GameObject>(canvasPath);
            yield return initCanvas;
            // Loaded by the fixed address "NameManager", not through GetAssetsPath as the canvas
            // is.
            AsyncOperationHandle<GameObject> initSceneObjectManager = Addressables.LoadAssetAsync<GameObject>("NameManager");
            yield return initSceneObjectManager;
            GameObject sceneObjectManager = UnityEngine.GameObject.Instantiate(initSceneObjectManager.Result);
            _headTopManager = sceneObjectManager.GetComponent<HeadTopManager>();
            GameObject target = GameObject.Instantiate(initCanvas.Result);
            _uiCanvas = target.GetComponent<UICanvas>();
            // Keeps the canvas alive across scene loads; the NameManager instance is not marked
            // this way.
            GameObject.DontDestroyOnLoad(target);
            // Only on Pico does the UIManager get a delegate for the headset transform.
            if (DllMain.curPlatform == DllMain.PlatformType.Pico)
            {
                UIManager manager = target.GetComponent<UIManager>();
                manager.GetHmdTrans = MetaEntrance.GetHmdTrans;
            }
            string path = PathUtils.GetStreamingFilePath("channel.txt");
            UnityWebRequest requestHandler = UnityWebRequest.Get(path);
            yield return requestHandler.SendWebRequest();
            try
            {
                // TryParse does not throw on bad text; it returns false and leaves ChannelID at 0,
                // so "12" gives 12 while "abc" or an empty body gives 0.
                int.TryParse(requestHandler.downloadHandler.text, out ChannelID);
            }
            catch
            {
                LoggerUtils.LogError("##### channel parse error");
            }
            string configPath = PlatformPath.GetEachPlatformConfigPrefix("configs.json");

            // Fully qualified type names passed as the second argument of LoadAllConfig.
            List<string> delays = new List<string>
            {
                "Baidu.Meta.MCK.Config.Define.Avatar.CharacterRandomAvatarData",
                "Baidu.Meta.MCK.Config.Define.LuoBoPathData",
                "Baidu.Meta.MCK.Config.Define.XiaoDuTags",
                "Baidu.Meta.MCK.Config.Define.Task.TaskTypeConfig",
                "Baidu.Meta.MCK.Config.Define.Task.TaskViewConfig",
                "Baidu.Meta.MCK.Config.Define.BackPack.FurnitureType",
                "Baidu.Meta.MCK.Config.Define.BackPack.FurnitureSCType",
                "Baidu.Meta.MCK.Config.Define.BackPack.PropLocalModelZData",
                "Baidu.Meta.MCK.Config.Define.ZiWU.ZiWUFloorDataList",
                "Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarFaceNodeData",
            };
            // Two more names are added only when the "protocol" preference equals 1; any other
            // value, including the default 0, keeps the list at ten entries.
            int protocolDone = PlayerPrefs.GetInt("protocol", 0);
            if (protocolDone == 1)
            {
                delays.Add("Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarControlData");
                delays.Add("Baidu.Meta.MCK.Config.Define.Avatar.CustomizationAvatarHandlerData");
            }
            // Reading MainConfig here creates the config manager if nothing has read it yet.
            LoadAllConfigOperation loadConfigHandler = Instance.MainConfig.LoadAllConfig(configPath, delays);
            yield return loadConfigHandler;
            //backpack config
            LoadAllConfigOperation backPackConfigHandler = Singleton<BackPackConfigManager>.Instance.LoadAllConfig();
            yield return backPackConfigHandler;
            //task config
            LoadAllConfigOperation TaskConfigHandler = Singleton<TaskConfigManager>.Instance.LoadAllConfig();
            yield return TaskConfigHandler;
            //navmap config
            LoadAllConfigOperation NavMapConfigHandler = Singleton<NavMapConfigManager>.Instance.LoadAllConfig();
            yield return NavMapConfigHandler;
            //avatar config
            LoadAllConfigOperation AvatarConfigHandler = Singleton<AvatarConfigManager>.Instance.LoadAllConfig();
            yield return AvatarConfigHandler;
            //AvatarEmoji config
            LoadAllConfigOperation AvatarEmojiConfigHandler = Singleton<AvatarEmojiConfigManager>.Instance.LoadAllConfig();
            yield return AvatarEmojiConfigHandler;
            LoadAllConfigOperation builtinAvatarConfigManager = Singleton<BuiltinAvatarConfigManager>.Instance.LoadAllConfig();
            yield return builtinAvatarConfigManager;
            // Runs only after all seven config loads have been yielded; a null callback is
            // skipped.
            if (_initCallBack != null)
            {
                _initCallBack();
            }
        }
    }
}
