/*
 * Routes each callback of the avatar-creation flow to the hotfix side: the role array on DllMain,
 * the avatar pipeline manager, the customization panel, the welcome screen and the data-upload
 * manager. Role counts and names come from DllMain.roles, which DllMain's core event handler sets
 * on GetRoleListSuccessed, so they stay empty until a role list has arrived. Timing is shared with
 * DllMain: the role loops stamp beginLoginTimeStamp, and the matching End methods report world
 * entry with a duration measured from that stamp.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.AvatarCustomizationLogic;
using Baidu.Meta.MCK.Avatar.Create;
using Baidu.Meta.MCK.Avatar.Create.Adaptor;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.Config.Define;
using Baidu.Meta.MCK.MetaCore.Adaptor;
using Baidu.VR.Zion;
using UnityEngine.UI;
using UnityEngine;
using WelcomeScene;
using Hotfix.Standard;
using Hotfix.DataUpload;
using Baidu.Meta.MCK.AvatarLogic;
using System.Collections.Generic;
using System;
using Hotfix.Core;
using Baidu.Meta.MCK.Login;
namespace Hotfix.Custom.Adaptor
{
    using DllMain = Hotfix.DllMain;

    public class AvatarCreateServiceAdaptor : IAvatarCreateServiceAdaptor
    {
        /// <summary>
        /// A null array and an empty one both give 0, so callers need no null check.
        /// </summary>
        public int RoleCnt { get => DllMain.roles==null?0: DllMain.roles.Length; }

        public void CreatePlayerAvatar_Refresh()
        {
            // With no roles the welcome logo is hidden, but the switch to the avatar pipeline
            // below runs in every case.
            if (DllMain.roles == null || DllMain.roles.Length==0)
            {
                Baidu.VR.Singleton2<Welcome>.Instance.SetLogoActive(false);
            }
            Singleton<AvatarPiplineMngr>.Inst.ChangePipline(true);
        }

        public void CreatePlayerAvatar_MakeModel(AvatarModelBase curAvatarModel, List<BoneItem> myBones)
        {
            CustomizationAvatarPanel.MakeAvatarBodyFace(curAvatarModel, myBones);
        }

        public void CreatePlayerAvatar_OnBack()
        {
            Baidu.Meta.MCK.MainUI.MainUI.Instance?.OpenMainUIPanel();
            // Opens the main UI first, if one exists, then switches the pipeline with false, the
            // opposite of CreatePlayerAvatar_Refresh.
            Singleton<AvatarPiplineMngr>.Inst.ChangePipline(false);
        }

        public void AvatarChooseGender_Start()
        {
            Singleton<DataUploadMngr>.Inst.AvatarParam.Reset();
            // True maps to "1" and false to "2". OnCreateNameLoadComplete is the only writer of
            // this flag in this class, and the value is read after Reset.
            var avatarCreate = Singleton<DataUploadMngr>.Inst.AvatarParam.IsFirstCreate ? "1" : "2";
            LoggerUtils.Log($"进入捏脸，是否首次创建：{Singleton<DataUploadMngr>.Inst.AvatarParam.IsFirstCreate}：{avatarCreate}", "DataUpload", LoggerUtils.Colour.FIREBRICK);
            // ReportAvatar uploads an "avatar" event with keys 1001, 1003, 1004 and 1005 set to
            // these four arguments. For example, when IsFirstCreate is false it sends 1001="1" and
            // 1004="2", with the other two empty.
            DllMain.ReportAvatar("1", "", avatarCreate, "");
        }

        public void OnCustomizationAvatarPanelLoaded(UnityEngine.GameObject obj, CreatePlayerAvatar PlayerAvatar, UnityEngine.GameObject backPanel, UnityEngine.GameObject balcony)
        {
            var customizationAvatarPanel = obj.GetComponent<CustomizationAvatarPanel>();
            // InitAll runs before backpanel and balcony are assigned here, whereas the
            // select-model path assigns its references before calling InitAll.
            customizationAvatarPanel.InitAll(PlayerAvatar.CurrentID, PlayerAvatar);
            customizationAvatarPanel.backpanel = backPanel;
            customizationAvatarPanel.balcony = balcony;
        }

        public void OnCreateNameComplete(UnityEngine.GameObject balcony)
        {
            Baidu.Meta.MCK.MainUI.MainUI.Instance?.OpenMainUIPanel();
        }

        public void OnCreateNameLoadComplete(bool isFirstCreateRole)
        {
            Singleton<DataUploadMngr>.Inst.AvatarParam.IsFirstCreate = isFirstCreateRole;
        }

        public void CreateRole_Loop()
        {
            // Stamps the start of role creation; CreateRoleEnd's report, whose first key starts
            // with "007", measures its duration from this stamp.
            DllMain.beginLoginTimeStamp = DllMain.GetCurrentTime();
        }

        public void CreateRoleEnd()
        {
            // ReportEnterWorld picks beginLoginTimeStamp because the first key starts with "007".
            // It appends a duration only when the stamp is non-zero: a stamp of 1000 and a current
            // time of 1800 add "duration"="800".
            DllMain.ReportEnterWorld(0, new string[] { "007001", "1", "007002", "1" });
        }

        public void ChangeRole_Loop()
        {
            // Same stamp as CreateRole_Loop, consumed by ChangeRoleEnd.
            DllMain.beginLoginTimeStamp = DllMain.GetCurrentTime();
        }

        public void ChangeRoleEnd()
        {
            DllMain.ReportEnterWorld(0, new string[] { "007001", "1", "007002", "1" });
        }

        public void CustomizationAvatarSelectModelPanel_Start()
        {
            if (App.IsVR)//vr中有其他场景
            {
                if (Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony == null)//vr、兼容性
                {
                    Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony = GameObject.Find("Balcony");
                    // The cached Balcony is kept only when its Balcony component's second
                    // extra-data object exists, and that object is then activated. Otherwise the
                    // cache is cleared so the sky box branch below takes over.
                    if (Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony != null && Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony?.GetComponent<Balcony>().BaseMono.ExtralDatas[1].parama!=null) Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony?.GetComponent<Balcony>().BaseMono.ExtralDatas[1].parama.gameObject.SetActive(true);
                    else Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony = null;
                }
                // Reached both when no Balcony object was found and when it lacked that object;
                // the sky box is then shown instead.
                if (Baidu.Meta.MCK.AvatarLogic.AvatarUtil.Balcony == null)
                {
                    Baidu.Meta.MCK.AvatarLogic.AvatarUtil.BigWorld = GameObject.Find("SkyBoxController");//vr、兼容性
                    if (Baidu.Meta.MCK.AvatarLogic.AvatarUtil.BigWorld?.GetComponent<SkyBoxController>()?.skybox != null) Baidu.Meta.MCK.AvatarLogic.AvatarUtil.BigWorld?.GetComponent<SkyBoxController>()?.skybox.SetActive(true);
                }
            }
        }
        /// <summary>
        /// Recomputed from the main config on every read.
        /// </summary>
        public int AvatarCnt => CustomizationAvatarHandlerData.GetConfig(Standard.Zion.Instance.MainConfig).count;

        public void CustomizationAvatarSelectModelPanel_OpenNextPanelLoaded(UnityEngine.GameObject _panel, CustomizationAvatarSelectModelPanel selectPanel, UnityEngine.GameObject returnPanelObj, UnityEngine.GameObject backpanel,int selectID)
        {
            var customizationAvatarPanel = _panel.GetComponent<CustomizationAvatarPanel>();
            customizationAvatarPanel.customizationAvatarSelectModelPanel = selectPanel;
            customizationAvatarPanel.returnPanelObj = returnPanelObj;
            customizationAvatarPanel.backpanel = backpanel;
            // The panel's references are assigned before InitAll is called with the chosen model
            // ID.
            customizationAvatarPanel.InitAll(selectID);
        }

        public void AvatarSelectBtn_MakeModel(AvatarModelBase curAvatarModel, List<BoneItem> myBones)
        {
            CustomizationAvatarPanel.MakeAvatarBodyFace(curAvatarModel, myBones);    
        }

        public RandomNameData RandomNameData => Standard.Zion.Instance.MainConfig.GetConfig<RandomNameData>();

        public void GetAvartarHeadIcon(RawImage img, string userID)
        {
            Standard.Utils.GetAvartarHeadIcon(img, userID);
        }

        public string RoleName
        {
            get
            {
                // Like RoleCnt a null array counts as zero roles;
                // with zero roles it returns empty and a set is ignored.
                if (DllMain.roles != null && DllMain.roles.Length!=0)
                {
                    // Only the first role's name is used.
                    return DllMain.roles[0].name;
                }
                return string.Empty;
            }
            set
            {
                if (DllMain.roles != null && DllMain.roles.Length!=0)
                {
                    DllMain.roles[0].name = value;
                }
            }
        }

        public void CheckUserName(string roleName, Action<int, string> action)
        {
            // The answer arrives through action as an int and a string from
            // InternalRpc.CheckUserName.
            InternalRpc.CheckUserName(roleName, action);
        }

        public void ChangePipline(bool isAvatarPipeLine, Action action)
        {
            Singleton<AvatarPiplineMngr>.Inst.ChangePipline(isAvatarPipeLine, action);
        }

        public void CraeteName_OnClickNext_OnChangePipeline()
        {
            // The Unity bool check on Instance treats a destroyed panel as absent.
            if (CustomizationAvatarPanel.Instance && CustomizationAvatarPanel.Instance.gameObject != null)
            {
                if (CustomizationAvatarPanel.Instance.backpanel != null)
                {
                    // The back panel is reached through the panel, so it is destroyed first.
                    // DestroyImmediate removes both at once rather than at the end of the frame.
                    GameObject.DestroyImmediate(CustomizationAvatarPanel.Instance.backpanel);
                }
                GameObject.DestroyImmediate(CustomizationAvatarPanel.Instance.gameObject);
            }
        }

        public void CraeteName_OnClickNext_OnCheckUserName()
        {
            // Uploads the current AvatarParam, the same object that AvatarChooseGender_Start
            // resets.
            Singleton<DataUploadMngr>.Inst.UpdataAvatarData(Singleton<DataUploadMngr>.Inst.AvatarParam);
        }

        public void CreateName_OnCloseClick()
        {
            // Reactivates the customization panel, so it must not have been destroyed by
            // CraeteName_OnClickNext_OnChangePipeline beforehand.
            CustomizationAvatarPanel.Instance.gameObject.SetActive(true);
        }
    }
}
