// Stand-in of the app's avatar modules: creation (Avatar.Create), customization (AvatarCustomizationLogic), their adaptor interfaces and the avatar protocol (Avatar.Protocol).
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.APPFramework;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.Config.Protocol;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Baidu.Meta.MCK.AvatarCustomizationLogic
{
    /// <summary>A customized human NPC described by its JSON text; making it instantiates a blank placeholder model.</summary>
    public class CustomizationHuman
    {
        public string Json { get; }
        public CustomizationHuman(string json) { Json = json; }

        public void MakeNPCHuman(Action<AsyncOperationHandle<GameObject>> callback)
        {
            var handle = Addressables.InstantiateAsync("CustomizationHuman");
            if (callback != null) handle.Completed += callback;
        }
    }
}

namespace Baidu.Meta.MCK.AvatarCustomizationLogic.Adaptor
{
    /// <summary>What the avatar customization module asks of the hot-update layer.</summary>
    public interface IAvatarCustomizationLogicAdaptor : Baidu.Meta.MCK.MetaCore.Adaptor.IAdaptor
    {
        IConfigManager MainConfig { get; }
        CustomizationAvatarFaceNodeData FaceNodeData { get; }
        CustomizationAvatarControlData CustomAvatarCtrlData { get; }
        TemplateAvatarHandlerData TemplateAvatarData { get; }
        CustomizationAvatarHandlerData CustomAvatarHandlerData { get; }
        int RoleCnt { get; }
        string RoleName { get; set; }
        Action CloudPhoneManagerOnGotImageInfo { get; set; }
        string CloudPhoneManagerImageUrl { get; set; }
        string GetPathFromWindowsExplorer();
        void OpenFolder(string path);
        void FolderBrowserHelperSelectFile(Action<string> OnOpenGallery);
        void ShowAvatarEditorError(string boneName, string boneNameGenerate);
        void ShowPopTip(string name, string tile, Action cb);
        void ShowPopTipOneBtn(string name, string tile, Action cb);
        Texture2D LoadImageAtPath(string path, int size, bool markTextureNonReadable);
        void CloudPhoneManagerRequestImageInfo();
        void AvatarParamReset();
        void ReportAvatar(string p1001 = "", string p1003 = "", string p1004 = "", string p1005 = "");
        void SelectFile(Action<string> fileExistsCallback, Action<string> fileNotExistsCallback, string fileName = "", string filter = "所有文件(*.*)\0*.*");
        void ReportEditorRole(string p1003, string p1004, string p1006);
        void ReportCreateRole(string p1001, string p1002);
        void OnAvatarCreateEndOnVR();
        void ReportPrivacyUsage(string content);
    }
}

namespace Baidu.Meta.MCK.Avatar.Protocol
{
    /// <summary>An avatar model as the avatar module sees it.</summary>
    public interface IAvatarModel
    {
        ulong StaticId { get; }
        Transform RootBone { get; }
    }

    /// <summary>The starting pose of one bone.</summary>
    public class BoneIniData
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;
    }

    /// <summary>The starting bone poses of a model, read from its bones.</summary>
    public static class AvatarBoneIniData
    {
        public static Dictionary<string, BoneIniData> GetIniBoneData(ulong staticId, Transform rootBone)
        {
            var result = new Dictionary<string, BoneIniData>();
            Add(rootBone, result);
            return result;
        }

        private static void Add(Transform t, Dictionary<string, BoneIniData> result)
        {
            if (t == null) return;
            result[t.name] = new BoneIniData { localPosition = t.localPosition, localRotation = t.localRotation, localScale = t.localScale };
            for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i), result);
        }
    }
}

namespace Baidu.Meta.MCK.Avatar.Create
{
    /// <summary>
    /// The app's avatar creation entry points. The flow is the app's: the stand-in records each
    /// request and finishes it at once.
    /// </summary>
    public interface IAvatarCreateService
    {
        static readonly List<string> Calls = new List<string>();

        static IEnumerator ChangeRole(GameObject balcony)
        {
            Calls.Add($"ChangeRole {balcony?.name}");
            yield break;
        }

        static IEnumerator CreateRole(GameObject balcony)
        {
            Calls.Add($"CreateRole {balcony?.name}");
            yield break;
        }

        static void CloseUI(bool open) => Calls.Add($"CloseUI {open}");
    }
}

namespace Baidu.Meta.MCK.Avatar.Create.Adaptor
{
    using WelcomeScene;

    /// <summary>What the avatar creation module asks of the hot-update layer.</summary>
    public interface IAvatarCreateServiceAdaptor : Baidu.Meta.MCK.MetaCore.Adaptor.IAdaptor
    {
        int RoleCnt { get; }
        void CreatePlayerAvatar_Refresh();
        void CreatePlayerAvatar_MakeModel(AvatarModelBase curAvatarModel, List<BoneItem> myBones);
        void CreatePlayerAvatar_OnBack();
        void AvatarChooseGender_Start();
        void OnCustomizationAvatarPanelLoaded(GameObject obj, CreatePlayerAvatar PlayerAvatar, GameObject backPanel, GameObject balcony);
        void OnCreateNameComplete(GameObject balcony);
        void OnCreateNameLoadComplete(bool isFirstCreateRole);
        void CreateRole_Loop();
        void CreateRoleEnd();
        void ChangeRole_Loop();
        void ChangeRoleEnd();
        void CustomizationAvatarSelectModelPanel_Start();
        int AvatarCnt { get; }
        void CustomizationAvatarSelectModelPanel_OpenNextPanelLoaded(GameObject _panel, CustomizationAvatarSelectModelPanel selectPanel, GameObject returnPanelObj, GameObject backpanel, int selectID);
        void AvatarSelectBtn_MakeModel(AvatarModelBase curAvatarModel, List<BoneItem> myBones);
        RandomNameData RandomNameData { get; }
        void GetAvartarHeadIcon(RawImage img, string userID);
        string RoleName { get; set; }
        void CheckUserName(string roleName, Action<int, string> action);
        void ChangePipline(bool isAvatarPipeLine, Action action);
        void CraeteName_OnClickNext_OnChangePipeline();
        void CraeteName_OnClickNext_OnCheckUserName();
        void CreateName_OnCloseClick();
    }
}
