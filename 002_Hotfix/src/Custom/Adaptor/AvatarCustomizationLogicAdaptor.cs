/*
 * Implements the avatar-customization adaptor by forwarding each request to objects shared across
 * the app. These are the config tables in Zion.Instance.MainConfig, the role array in
 * DllMain.roles, the CloudPhoneManager singleton, FolderBrowserHelper file dialogs, NativeGallery
 * image loading, the Standard popup helper and the DllMain report calls. The class holds no
 * fields. Every property reads or writes through to those shared objects on each access, so
 * nothing is cached and each value reflects what they hold at the moment of the call.
 */
using System;
using Hotfix.DataUpload;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.Meta.MCK.AvatarCustomizationLogic.Adaptor;
using Baidu.Meta.MCK.Config.Protocol;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Assets.Scripts.Internal.Utils;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.MainUI;
using Baidu.Meta.MCK.AvatarLogic;
using Hotfix.Standard;

namespace Hotfix.Custom.Adaptor
{
    public class AvatarCustomizationLogicAdaptor : IAvatarCustomizationLogicAdaptor
    {
        public IConfigManager MainConfig
        {
            get
            {
                return Zion.Instance.MainConfig;
            }
        }
        /// <summary>
        /// Looked up from MainConfig on every get rather than stored, as are the other config
        /// tables below.
        /// </summary>
        public CustomizationAvatarFaceNodeData FaceNodeData
        {
            get
            {
                return Zion.Instance.MainConfig.GetConfig<CustomizationAvatarFaceNodeData>();
            }
        }

        public CustomizationAvatarControlData CustomAvatarCtrlData
        {
            get
            {
                return Zion.Instance.MainConfig.GetConfig<CustomizationAvatarControlData>();
            }
        }

        public TemplateAvatarHandlerData TemplateAvatarData
        {
            get
            {
                return Zion.Instance.MainConfig.GetConfig<TemplateAvatarHandlerData>();
            }
        }

        /// <summary>
        /// Unlike the other tables, this one is fetched through the data type's own static
        /// GetConfig, which is given the main config manager.
        /// </summary>
        public CustomizationAvatarHandlerData CustomAvatarHandlerData
        {
            get
            {
                return CustomizationAvatarHandlerData.GetConfig(Zion.Instance.MainConfig);
            }
        }

        /// <summary>
        /// A null role array counts as zero roles, so callers need no null check of their own.
        /// </summary>
        public int RoleCnt
        {
            get
            {
                if(DllMain.roles != null)
                    return DllMain.roles.Length;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Only the first role is read or written. With a null or empty array the getter returns an
        /// empty string, and the setter drops the value without any error.
        /// </summary>
        public string RoleName { 
            get 
            {
                if (DllMain.roles != null && DllMain.roles.Length > 0)
                {
                    return DllMain.roles[0].name;
                }
                return string.Empty;
            } 
            set 
            {
                if (DllMain.roles != null && DllMain.roles.Length > 0)
                {
                    DllMain.roles[0].name = value;
                }
            } 
        }

        /// <summary>
        /// Exposes the manager's delegate directly, so assigning replaces whatever delegate it held
        /// instead of adding to it.
        /// </summary>
        public Action CloudPhoneManagerOnGotImageInfo
        {
            get
            {
                return Baidu.VR.Singleton<CloudPhoneManager>.Instance.OnGotImageInfo;
            }
            set
            {
                Baidu.VR.Singleton<CloudPhoneManager>.Instance.OnGotImageInfo = value;
            }
        }

        public string CloudPhoneManagerImageUrl
        {
            get
            {
                return Baidu.VR.Singleton<CloudPhoneManager>.Instance.imageUrl;
            }
            set
            {
                Baidu.VR.Singleton<CloudPhoneManager>.Instance.imageUrl = value;
            }
        }

        public string GetPathFromWindowsExplorer()
        {
            return FolderBrowserHelper.GetPathFromWindowsExplorer("请选择路径");
        }

        public void OpenFolder(string path)
        {
            FolderBrowserHelper.OpenFolder(path);
        }
        /// <summary>
        /// Limits the dialog to jpg and png files; in the filter string a null character separates
        /// the description from the pattern. If the chosen path does not exist, only an error is
        /// logged and OnOpenGallery is not called.
        /// </summary>
        public void FolderBrowserHelperSelectFile(Action<string> OnOpenGallery)
        {
            FolderBrowserHelper.SelectFile(OnOpenGallery, (dir) => {
                LoggerUtils.LogError("@TakePhotoPanel OnOpenGalleryButtonClick, " + dir + " not exist!!", "TakePhotoPanel", LoggerUtils.Colour.Red);
            }, "", "图片文件(*.jpg;*.png)\0*.jpg;*.png");
        }

        /// <summary>
        /// One-button error popup that names both bone names that were searched for, so the message
        /// shows each lookup that failed.
        /// </summary>
        public void ShowAvatarEditorError(string boneName, string boneNameGenerate)
        {
            Standard.Utils.ShowPop(new Standard.UI.PopObj
            {
                PopTyp = Standard.UI.PopTyp.POP_ONE_BUTTON,
                Title = "错误提示",
                LeftBtnText = "确认",
                Text = "骨骼数据中不存在：" + boneName + "以及" + boneNameGenerate + "\n请检查！",
            });
        }

        /// <summary>
        /// Two-button confirmation popup; cb is handed to the popup as its CallBack.
        /// </summary>
        public void ShowPopTip(string name, string tile, Action cb)
        {
            Standard.Utils.ShowPop(new Standard.UI.PopObj
            {
                PopTyp = Standard.UI.PopTyp.POP_TWO_BUTTON,
                Title = name,
                Text = tile,
                CallBack = cb,
                RightBtnText = "取消",
                LeftBtnText = "确认"
            });
        }

        /// <summary>
        /// Same fields as ShowPopTip, including cb as CallBack, but with the one-button popup type.
        /// </summary>
        public void ShowPopTipOneBtn(string name, string tile, Action cb)
        {
            Standard.Utils.ShowPop(new Standard.UI.PopObj
            {
                PopTyp = Standard.UI.PopTyp.POP_ONE_BUTTON,
                Title = name,
                Text = tile,
                CallBack = cb,
                RightBtnText = "取消",
                LeftBtnText = "确认"
            });
        }

        /// <summary>
        /// The size argument is passed on as the maximum size for the loaded image.
        /// </summary>
        public Texture2D LoadImageAtPath(string path, int size, bool markTextureNonReadable)
        {
            // The last two NativeGallery flags are fixed here, so callers choose only the path,
            // the maximum size and readability.
            return NativeGallery.LoadImageAtPath(path, size, markTextureNonReadable, true, false);
        }

        public void CloudPhoneManagerRequestImageInfo()
        {
            Baidu.VR.Singleton<CloudPhoneManager>.Instance.RequestImageInfo();
        }

        /// <summary>
        /// Clears the avatar parameters that the data-upload manager collects.
        /// </summary>
        public void AvatarParamReset()
        {
            Standard.Singleton<DataUploadMngr>.Inst.AvatarParam.Reset();
        }

        /// <summary>
        /// The empty-string defaults let callers omit fields, which are then passed on as "".
        /// </summary>
        public void ReportAvatar(string p1001 = "", string p1003 = "", string p1004 = "", string p1005 = "")
        {
            DllMain.ReportAvatar(p1001, p1003, p1004, p1005);
        }

        /// <summary>
        /// The dialog opens with the given fileName and filter.
        /// </summary>
        public void SelectFile(Action<string> fileExistsCallback, Action<string> fileNotExistsCallback, string fileName = "", string filter = "所有文件(*.*)\0*.*")
        {
            FolderBrowserHelper.SelectFile(fileExistsCallback, fileNotExistsCallback, fileName, filter);
        }

        public void ReportEditorRole(string p1003, string p1004, string p1006)
        {
            DllMain.ReportEditorRole(p1003, p1004, p1006);
        }

        public void ReportCreateRole(string p1001, string p1002)
        {
            DllMain.ReportCreateRole(p1001, p1002);
        }

        /// <summary>
        /// Tears down the VR creation scene, and only one branch runs per call. If Balcony is set,
        /// the object held in entry 1 of its Balcony component's ExtralDatas is hidden and Balcony
        /// is cleared; BigWorld is left as it is. Otherwise the BigWorld skybox is hidden through
        /// null-conditional calls, so a missing world, controller or skybox is skipped, and
        /// BigWorld is set to null.
        /// </summary>
        public void OnAvatarCreateEndOnVR()
        {
            if (AvatarUtil.Balcony != null)
            {
                AvatarUtil.Balcony.GetComponent<Balcony>().BaseMono.ExtralDatas[1].parama.gameObject.SetActive(false);
                AvatarUtil.Balcony = null;
            }
            else
            {
                AvatarUtil.BigWorld?.GetComponent<SkyBoxController>()?.skybox?.SetActive(false);
                AvatarUtil.BigWorld = null;
            }
        }

        public void ReportPrivacyUsage(string content)
        {
            // The second report argument is always an empty string.
            DllMain.ReportPrivacyUsage(content, "");
        }
    }
}
