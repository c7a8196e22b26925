/*
 * Shows the local player's avatar in a UI preview. OnPanelOpen reads the player's standard avatar
 * id and transfiguration id, clears the shared CurAvatarModels, hides both roots, and starts a
 * preview coroutine for either the special or the generic style. PreviewAvatar waits for
 * AvatarModelManager to supply a high-detail model and parents it under the matching root. It then
 * applies faces and equipment, places the model camera from the player's collider height, and
 * switches the shared UI canvas to world space drawn by that camera. OnDisable returns the canvas
 * to screen-space overlay, and ResetParent reattaches the roots that the camera setup detached.
 */
using System.Collections;
using Baidu.Meta.MCK.AvatarLogic;
using Baidu.Meta.MCK.BuiltinAvatar;
using Baidu.Meta.MCK.Config.Define.Avatar;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.UI;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI.IntegratedPanels
{
    public class IntegratedPanel_ShowAvatar : XRBehaviour
    {
        public Transform standardModelRoot;
        public Transform specialModelRoot;
        public Transform currentModelRoot;
        public int showAvatar_AvatarId_Special;
        public int showAvatar_AvatarId_Standard;
        
        Coroutine avatarCor;
        Coroutine avatarSpecialCor;
        AvatarModelBase curAvatarModel = null;
        private Canvas canvas;


        private Transform standardParent;
        private Transform specialParent;
        /// <summary>
        /// Creates two empty roots under the host, so standard and special models can be shown or
        /// hidden as groups.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            standardModelRoot = new GameObject("standardRoot").transform;
            specialModelRoot = new GameObject("specialModelRoot").transform;
            standardModelRoot.transform.parent = BaseMono.transform;
            specialModelRoot.transform.parent = BaseMono.transform;
        }

        public void OnPanelOpen()
        {
            ulong standardID = GlobalData.Instance.Me.AvatarStaticId;
            ulong specialID = new AvatarTransformation(GlobalData.Instance.Me.transfiguration).avatar_id;
            showAvatar_AvatarId_Standard = (int)standardID;
            showAvatar_AvatarId_Special = (int)specialID;
            CurAvatarModels.ClearAll();
            HideAllAvatar();

            // specialID is a ulong, so only the upper bound decides the branch. An id of 7 takes
            // the special branch and indexes specialCharacterData.avatars, while 100000 or more
            // takes the generic branch.
            if (specialID >= 0 && specialID < 100000) //特殊形象
            {
                // Gender comes from the id's parity: id 7 gives (AvatarGender)1.
                ShowPreview((AvatarStyle)Baidu.Meta.MCK.MetaCore.Singleton<ClothingPropsManager>.Inst.specialCharacterData.avatars[(int)specialID].avatarType, (AvatarGender)(specialID % 2), (avatarmodel) =>
                {
                    CurAvatarModels.SetSpecialAvatar(avatarmodel, avatarmodel.itemStaticID);
                    ShowSpecialAvatar();
                });
            }
            else
            {
                ShowPreview(AvatarStyle.Generic, (AvatarGender)(standardID % 2), (avatarmodel) =>
                {
                    CurAvatarModels.SetAvatar(avatarmodel);
                    // In this branch specialID is always 100000 or more, so this check passes and
                    // ShowAvatar runs.
                    if (!(specialID < 100000))
                    {
                        ShowAvatar();
                    }
                });
            }
        }

        public void ShowAvatar()
        {
            standardModelRoot.gameObject.SetActive(true);
            specialModelRoot.gameObject.SetActive(false);
            // Showing the standard model also drops any special model held in CurAvatarModels.
            CurAvatarModels.ClearSpecialAvatar();
        }

        public void ShowSpecialAvatar()
        {
            standardModelRoot.gameObject.SetActive(false);
            specialModelRoot.gameObject.SetActive(true);
        }


        public void HideAllAvatar()
        {
            standardModelRoot.gameObject.SetActive(false);
            specialModelRoot.gameObject.SetActive(false);
        }



        /// <summary>
        /// Styles below Generic are special and use avatarSpecialCor, while the others use
        /// avatarCor. This lets one preview of each kind run at the same time.
        /// </summary>
        void ShowPreview(AvatarStyle myType, AvatarGender gender, System.Action<CurAvatarModel> callback = null)
        {
            if (myType < AvatarStyle.Generic)
            {
                // This handler is appended after the caller's callback. It clears the coroutine
                // field once the preview has delivered its model.
                callback += (CurAvatarModel temp) =>
                {
                    avatarSpecialCor = null;
                };
                if (avatarSpecialCor == null)
                {
                    avatarSpecialCor = BaseMono.StartCoroutine(PreviewAvatar(myType, gender, callback));
                }
                else
                {
                    // A running preview of the same kind is stopped and its model cleared before
                    // restarting, so only the latest request completes.
                    BaseMono.StopCoroutine(avatarSpecialCor);
                    CurAvatarModels.ClearSpecialAvatar();
                    avatarSpecialCor = BaseMono.StartCoroutine(PreviewAvatar(myType, gender, callback));
                }
            }
            else
            {

                callback += (CurAvatarModel temp) =>
                {
                    avatarCor = null;
                };
                if (avatarCor == null)
                {
                    avatarCor = BaseMono.StartCoroutine(PreviewAvatar(myType, gender, callback));
                }
                else
                {
                    BaseMono.StopCoroutine(avatarCor);
                    CurAvatarModels.ClearAvatar();
                    avatarCor = BaseMono.StartCoroutine(PreviewAvatar(myType, gender, callback));
                }
            }
        }

        /// <summary>
        /// 预览形象
        /// </summary>
        IEnumerator PreviewAvatar(AvatarStyle style, AvatarGender gender, System.Action<CurAvatarModel> callback, string equipmentStr = "", ulong equipStaticID = 0 )
        {
            string tempName = "";
            {
                Transform root;
                if (style >= AvatarStyle.Generic)
                {
                    root = standardModelRoot;
                    tempName = "Standard";
                }
                else
                {
                    root = specialModelRoot;
                    tempName = "Special";
                }


                // The model is created when the manager does not hold one for the requested style
                // and gender yet, and is then fetched for them.
                if (AvatarModelManager.Instance.GetHighAvatarModel(style, gender) == null)
                {

                    // Creation is asynchronous. The loop polls once per frame and keeps waiting
                    // for as long as the manager returns null.
                    AvatarModelManager.Instance.CreateHighAvatarModelAsync(style, gender, false);
                    while (AvatarModelManager.Instance.GetHighAvatarModel(style, gender) == null)
                        yield return new WaitForEndOfFrame();
                }

                curAvatarModel = AvatarModelManager.Instance.GetHighAvatarModel(style, gender);
                
                curAvatarModel.gameObject.SetActive(true);
                curAvatarModel.materialCtrl.ShowLoadSuccessEffect = false;
                // The model is reparented under the chosen root, so toggling that root shows or
                // hides it.
                curAvatarModel.transform.parent = root;
            }


            // On VR, the rotation is reset and one frame passes before the render texture is
            // turned on. On other platforms both happen at once.
            if (DllMain.curPlatform != PlatformPath.VR)
            {
                curAvatarModel?.SetRenderTextureActive(true);
                curAvatarModel?.ResetRotateModel();
            }
            else
            {
                curAvatarModel?.ResetRotateModel();
                yield return null;
                curAvatarModel?.SetRenderTextureActive(true);
            }

            curAvatarModel.ShowAvatarFace(GlobalData.Instance.Me.faces);

            if (style >= AvatarStyle.Generic)
            {
                curAvatarModel.AutoShowAvatarEquipment(null, equipmentStr);
                SetStandardCameraPosY(curAvatarModel);
            }
            else
            {
                curAvatarModel.AutoShowAvatarEquipment(null, null, equipmentStr);
                SetSpecialCameraPosY(curAvatarModel);
            }


            CurAvatarModel newModel = new CurAvatarModel(curAvatarModel, style, gender);
            // ShowPreview passes neither argument, so equipStaticID and equipmentStr keep their
            // defaults here.
            newModel.itemStaticID = equipStaticID;
            callback?.Invoke(newModel);

        }

        void SetSpecialCameraPosY(AvatarModelBase avatarModel)
        {
            var playerHigh = Singleton2<Player>.Instance.transform.GetComponentInChildren<CapsuleCollider>(true).height;

            // The camera height is a linear function of the player's capsule height. For a height
            // of 1.8: 1.8 * 1.25 - 0.685 = 1.565.
            var manPosY = playerHigh * 1.25f - 0.685f;
            var temp = avatarModel.GetModelCamera().transform.localPosition;
            avatarModel.GetModelCamera().transform.localPosition = new Vector3(-0.43f, manPosY, temp.z);
            SetUIWithCamera(true, avatarModel);
        }

        void SetStandardCameraPosY(AvatarModelBase avatarModel)
        {
            var playerHigh = Singleton2<Player>.Instance.transform.GetComponentInChildren<CapsuleCollider>(true).height;

            // Standard models use a different line. For a height of 1.8: 1.8 * 0.867907 - 0.06142
            // ≈ 1.5008.
            var manPosY = playerHigh * 0.867907f - 0.06142f;
            var temp = avatarModel.GetModelCamera().transform.localPosition;
            avatarModel.GetModelCamera().transform.localPosition = new Vector3(-0.43f, manPosY, temp.z);
            SetUIWithCamera(true, avatarModel);
        }

        void SetUIWithCamera(bool isCamera = true, AvatarModelBase avatarModel = null)
        {
            if (isCamera)
            {
                // Both roots are detached from the host and no longer follow it; ResetParent
                // reattaches them.
                standardModelRoot.parent = null;
                specialModelRoot.parent = null;
                avatarModel.GetModelCamera().farClipPlane = 1000;
                // Adds the ModelRT layer to the camera's culling mask. The canvas is then moved
                // onto that layer so this camera draws it.
                avatarModel.GetModelCamera().cullingMask |= 1 << LayerMask.NameToLayer("ModelRT");
                avatarModel.GetModelCamera().orthographicSize = 0.5f;

                //性能考量
                avatarModel.GetModelCamera().useOcclusionCulling = false;

                // The canvas is fetched from UIManager on first use and cached for both branches.
                if (canvas == null)
                {
                    canvas = Singleton2<UIManager>.Instance.mCanvas;
                }
                if (canvas != null)
                {
                    canvas.gameObject.layer = LayerMask.NameToLayer("ModelRT");
                    canvas.renderMode = RenderMode.WorldSpace;
                    canvas.worldCamera = avatarModel.GetModelCamera();
                }
            }
            else
            {
                if (canvas == null)
                {
                    canvas = Singleton2<UIManager>.Instance.mCanvas;
                }
                if (canvas != null)
                {
                    // Reverses the camera branch: the UI layer, no world camera, and screen-space
                    // overlay.
                    canvas.gameObject.layer = LayerMask.NameToLayer("UI");
                    canvas.worldCamera = null;
                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                }
            }
        }

        public void ResetParent()
        {
            standardModelRoot.parent = BaseMono.transform;
            specialModelRoot.parent = BaseMono.transform;
        }
        public override void OnDisable()
        {
            SetUIWithCamera(false);
        }
    }
}
