/*
 * Holds per-space UI and feature switches whose defaults come from field initializers. Init
 * overlays a JsonData object on them section by section. Each Read helper looks up a top-level key
 * named after the field with nameof and, when it is present, reads nested keys using the current
 * value as the fallback. Because values are changed in place, a second Init call layers new JSON
 * over the earlier result instead of restoring defaults. The nested classes at the end define the
 * shape of each section.
 */
using UnityEngine.SceneManagement;
using Baidu.APPFramework;
using Baidu.VR;
using Baidu.VR.LitJson;
using Baidu.APPFramework.Protocol;
using Baidu.Meta.MCK.SCSceneLoader;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.CloudController;
using Baidu.Meta.MCK.CloudController.Protocol;


namespace Hotfix.Standard {
    public class SpaceConfig
    {
        public MainUIArea mainUIArea = new MainUIArea();
        public Pipeline pipeline = new Pipeline();
        public Loading loading = new Loading();
        /// <summary>
        /// Both start disabled, unlike most switches below, which default to on.
        /// </summary>
        public SpaceMap spaceMap = new SpaceMap(false);
        public Trans trans = new Trans(false);

        //div_main_ui
        public CommonShow download = new CommonShow(true);
        public CommonShow activity = new CommonShow(true);
        public CommonShow nft = new CommonShow(true);
        public CommonEnable micphone = new CommonEnable(true);
        /// <summary>
        /// Radio is split into an enable key and a separate show key, so it can be visible yet off,
        /// which is the default.
        /// </summary>
        public CommonEnable radio = new CommonEnable(false);
        public CommonShow radioShow = new CommonShow(true);
        public CommonShow friend = new CommonShow(true);
        public CommonEnable clickAvatar = new CommonEnable(true);
        public CommonShow photo = new CommonShow(true);
        public CommonShow user = new CommonShow(true);
        public Avatar avatar = new Avatar();
        public CommonShow settings = new CommonShow(true);
        public CommonShow channel = new CommonShow(true);
        public CommonShow equip = new CommonShow(true);
        public CommonEnable audioAssitant = new CommonEnable(true);
        public CommonShow emoji = new CommonShow(true);
        public CommonShow takePhoto = new CommonShow(true);
        public CommonShow package = new CommonShow(true);
        public CommonShow back = new CommonShow(true);
        public CommonShow avatarMuteBtn = new CommonShow(true);

        /// <summary>
        /// Any key missing at top level or nested keeps the constructor default.
        /// </summary>
        public void Init(JsonData data)
        {
            ReadMainUIArea(data, mainUIArea);
            ReadPipeline(data, pipeline);
            ReadSpaceMap(data, spaceMap);
            ReadTrans(data, trans);
            ReadLoading(data, loading);

            // The JSON key is the field name itself through nameof, so renaming a field, even a
            // spelling like micphone, changes which key is read.
            ReadCommonShow(data, download, nameof(download));
            ReadCommonShow(data, activity, nameof(activity));
            ReadCommonShow(data, nft, nameof(nft));
            ReadCommonEnable(data, micphone, nameof(micphone));
            ReadCommonEnable(data, radio, nameof(radio));

            ReadCommonShow(data, radioShow, nameof(radioShow));
            ReadCommonShow(data, friend, nameof(friend));
            ReadCommonShow(data, photo, nameof(photo));
            ReadCommonShow(data, user, nameof(user));
            ReadAvatar(data, avatar);
            ReadCommonShow(data, settings, nameof(settings));
            ReadCommonShow(data, channel, nameof(channel));
            ReadCommonShow(data, equip, nameof(equip));
            ReadCommonEnable(data, audioAssitant, nameof(audioAssitant));
            ReadCommonEnable(data, clickAvatar, nameof(clickAvatar));
            ReadCommonShow(data, emoji, nameof(emoji));
            ReadCommonShow(data, takePhoto, nameof(takePhoto));
            ReadCommonShow(data, package, nameof(package));
            ReadCommonShow(data, back, nameof(back));
            ReadCommonShow(data, avatarMuteBtn, nameof(avatarMuteBtn));


        }

        public void ReadCommonEnable(JsonData data, CommonEnable commonEnable, string key)
        {
            // For example {"radio":{"enable":true}} turns radio on, while {"radio":{}} or no
            // "radio" key keeps the current value.
            if(data.TryGetValue(key,out var json))
            {
                commonEnable.enable = json.GetValue(nameof(commonEnable.enable), commonEnable.enable);
            }
        }

        public void ReadCommonShow(JsonData data, CommonShow commonShow, string key)
        {
            if (data.TryGetValue(key, out var json))
            {
                commonShow.show = json.GetValue(nameof(commonShow.show), commonShow.show);
            }
        }

        /// <summary>
        /// Reads both flags from one nested object, each falling back to its current value
        /// independently.
        /// </summary>
        public void ReadCommonEnableShow(JsonData data, CommonEnableShow commonEnableShow, string key)
        {
            if (data.TryGetValue(key, out var json))
            {
                commonEnableShow.enable = json.GetValue(nameof(commonEnableShow.enable), commonEnableShow.enable);
                commonEnableShow.show = json.GetValue(nameof(commonEnableShow.show), commonEnableShow.show);
            }
        }



        public void ReadMainUIArea(JsonData data, MainUIArea mainUIArea)
        {
            // The outer key is "mainUIArea", and the sub-keys such as "miniMap" are read from the
            // inner object, for example {"mainUIArea":{"miniMap":{"show":true}}}.
            if(data.TryGetValue(nameof(mainUIArea),out var json))
            {
                ReadCommonShow(json, mainUIArea.lowLeft, nameof(mainUIArea.lowLeft));
                ReadCommonShow(json, mainUIArea.lowRight, nameof(mainUIArea.lowRight));
                ReadCommonShow(json, mainUIArea.topLeft, nameof(mainUIArea.topLeft));
                ReadCommonShow(json, mainUIArea.topRight, nameof(mainUIArea.topRight));
                ReadCommonShow(json, mainUIArea.miniMap, nameof(mainUIArea.miniMap));
                ReadCommonShow(json, mainUIArea.left, nameof(mainUIArea.left));
            }
        }

        public void ReadPipeline(JsonData data, Pipeline pipeline)
        {
            if (data.TryGetValue(nameof(pipeline), out var json))
            {
                pipeline.name = json.GetValue(nameof(pipeline.name), pipeline.name);
            }
        }

        public void ReadLoading(JsonData data, Loading loading)
        {
            if (data.TryGetValue(nameof(loading), out var json))
            {
                // manualClose is stored before the enum is parsed, so it keeps its new value even
                // if the parse below throws.
                loading.manualClose = json.GetValue(nameof(loading.manualClose), loading.manualClose);

                string loadingType = json.GetValue(nameof(loading.loadingType), loading.loadingType.ToString());
                // Enum.Parse is case-sensitive and throws for a name that is not a LoadingType
                // member. Init has no catch, so the sections read after loading then keep their
                // earlier values.
                loading.loadingType = (LoadingType)System.Enum.Parse(typeof(LoadingType), loadingType);
            }
        }

        public void ReadSpaceMap(JsonData data, SpaceMap spaceMap)
        {
            if (data.TryGetValue(nameof(spaceMap), out var json))
            {
                // enable is the inherited CommonEnable flag and shares the same "enable" key name.
                spaceMap.enable = json.GetValue(nameof(spaceMap.enable), spaceMap.enable);
                spaceMap.map2D = json.GetValue(nameof(spaceMap.map2D), spaceMap.map2D);
                spaceMap.map3D = json.GetValue(nameof(spaceMap.map3D), spaceMap.map3D);
                spaceMap.ad = json.GetValue(nameof(spaceMap.ad), spaceMap.ad);
            }
        }

        public void ReadTrans(JsonData data, Trans trans)
        {
            if (data.TryGetValue(nameof(trans), out var json))
            {
                // Only cloudControl is read, so trans.enable always keeps its constructor value of
                // false.
                trans.cloudControl = json.GetValue(nameof(trans.cloudControl), trans.cloudControl);
            }
        }

        public void ReadAvatar(JsonData data, Avatar avatar)
        {
            if (data.TryGetValue(nameof(avatar), out var json))
            {
                // A missing "animationController" leaves it null, because Avatar has no
                // constructor that sets a default.
                avatar.animation = json.GetValue(nameof(avatar.animation), avatar.animation);
                avatar.animationController = json.GetValue(nameof(avatar.animationController), avatar.animationController);
            }
        }

        #region 配置类

        public class CommonShow
        {
            public bool show;
            public CommonShow(bool _show)
            {
                show = _show;
            }
        }

        public class CommonEnable
        {
            public bool enable;
            public CommonEnable(bool _enable)
            {
                enable = _enable;
            }
        }

        /// <summary>
        /// Carries both an enable and a show flag for entries that need each one set on its own.
        /// </summary>
        public class CommonEnableShow
        {
            public bool enable;
            public bool show;
            public CommonEnableShow(bool _enable, bool _show)
            {
                enable = _enable;
                show = _show;
            }
        }

        public class MainUIArea
        {
            public CommonShow lowRight = new CommonShow(true);
            public CommonShow lowLeft = new CommonShow(true);
            public CommonShow topRight = new CommonShow(true);
            public CommonShow topLeft = new CommonShow(true);
            /// <summary>
            /// The minimap is the only area hidden by default.
            /// </summary>
            public CommonShow miniMap = new CommonShow(false);
            public CommonShow left = new CommonShow(true);
        }

        public class Pipeline
        {
            public string name;
            public Pipeline()
            {
                name = string.Empty;
            }
        }

        public class Loading
        {
            public bool manualClose;
            public LoadingType loadingType;
            public Loading()
            {
                manualClose = false;
                // Lerp is also the name that ReadLoading falls back to when no "loadingType" key
                // is present.
                loadingType = LoadingType.Lerp;
            }
        }

        /// <summary>
        /// Extends CommonEnable, so the map's master switch is the shared enable field and the
        /// three flags add finer control.
        /// </summary>
        public class SpaceMap : CommonEnable
        {
            public bool map2D;
            public bool map3D;
            public bool ad;

            public SpaceMap(bool _enable) : base(_enable)
            {
                map2D = false;
                map3D = false;
                ad = false;
            }
        }

        public class Trans : CommonEnable
        {
            public string cloudControl;
            public Trans(bool _enable) : base(_enable)
            {
                cloudControl = string.Empty;
            }
        }

        /// <summary>
        /// Without a constructor, animation starts false and animationController starts null.
        /// </summary>
        public class Avatar
        {
            public bool animation;
            public string animationController;
        }

        #endregion
    }
}
