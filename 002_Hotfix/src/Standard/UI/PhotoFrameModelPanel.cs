/*
 * Previews the current photo frame style. Show opens the panel through the UIManager, gets the
 * style for the WallFrameMgr's current frame id, shows its name and instantiates its UI prefab
 * under photoStyleRoot in Display mode. The edit button opens a PhotoFrameEditorPanel with this
 * style and a close callback that calls Show again. Hide closes the panel but keeps it, destroying
 * only the style UI, while Close also releases the WallFrameMgr's render texture container and
 * destroys the panel object.
 */
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class PhotoFrameModelPanel : XRBehaviour
    {
        private Text txtTitleNode;
        private RawImage rtModel;
        private Text txtName;
        private Button btnClose;
        private Button btnEditor;
        private Transform photoStyleRoot;

        private Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameStyle style;

        private GameObject curPhotoFrameModel;
        private PhotoFrameStyleBase curPhotoFrameStyleUI;

        public override void Awake()
        {
            this.txtTitleNode = Utils.Get(1, this).GetComponent<Text>();
            this.rtModel = Utils.Get(2, this).GetComponent<RawImage>();
            this.txtName = Utils.Get(3, this).GetComponent<Text>();
            this.btnClose = Utils.Get(4, this).GetComponent<Button>();
            this.btnEditor = Utils.Get(5, this).GetComponent<Button>();
            this.photoStyleRoot = Utils.Get(6, this).transform;

            this.btnClose.onClick.AddListener(() => {
                Close();
            });

            this.btnEditor.onClick.AddListener(() => {
                OpenPhotoFrameEditorPanel();
            });
        }

        private void SetStyle(Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameStyle style)
        {
            this.style = style;
            if (style != null)
            {
                this.txtName.text = style.name;
                this.SetModelImage(style);
            }
        }

        public void Show()
        {
            Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Open(this.gameObject);
            var style = Singleton<Interactive.WallFrameMgr>.Inst.GetStyle(Singleton<Interactive.WallFrameMgr>.Inst.CurPhotoFrameId);
            if (style != null)
            {
                this.SetStyle(style);
            }
        }

        public void Hide()
        {
            Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Close(this.gameObject);
            this.ClearCurModel();
        }

        public void Close()
        {
            Baidu.VR.Singleton2<Baidu.Meta.MCK.UI.UIManager>.Instance.Close(this.gameObject);
            Singleton<Interactive.WallFrameMgr>.Inst.ReleaseGenerateRTContainer();
            GameObject.Destroy(this.BaseMono.gameObject);
        }

        /// <summary>
        /// 自定义相框
        /// </summary>
        public void OpenPhotoFrameEditorPanel()
        {
            UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync(Baidu.VR.Singleton2<AssetsCenter>.Instance.GetAssetsPath("UI/PhotoFrameEditorPanel.prefab"), null).Completed += delegate (UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
            {
                var editPanel = obj.Result.GetComponent<PhotoFrameEditorPanel>();
                editPanel.Show();
                editPanel.SetStyle(this.style);
                // The close callback re-runs Show, which looks the style up again by the current
                // frame id instead of reusing this.style, so the panel then shows whichever style
                // that id names.
                editPanel.SetOnClose(() => {
                    this.Show();
                });

                // Hide runs last, after the editor is shown, and clears this panel's style UI so
                // the later Show builds a fresh one under an empty root.
                this.Hide();
            };
        }

        private void SetModelImage(Baidu.Meta.MCK.Config.Define.PhotoFrame.PhotoFrameStyle style)
        {
            UnityEngine.AddressableAssets.InternalAddressable.InstantiateAsync(style.ui_path, null).Completed += delegate (UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
            {
                // The instance is parented with worldPositionStays false, so its placement comes
                // only from the style: it is raised by pos_y_display and scaled evenly by
                // scale_display, e.g. 0.8 gives a scale of (0.8, 0.8, 0.8).
                this.curPhotoFrameStyleUI = obj.Result.GetComponent<PhotoFrameStyleBase>();
                obj.Result.transform.SetParent(this.photoStyleRoot, false);
                obj.Result.transform.localPosition = new Vector3(0f, style.pos_y_display, 0f);
                obj.Result.transform.localRotation = Quaternion.identity;
                obj.Result.transform.localScale = Vector3.one * style.scale_display;

                this.curPhotoFrameStyleUI?.SetUIMode(PhotoUIMode.Display);
                this.curPhotoFrameStyleUI?.Show();
            };
        }

        private IEnumerator RefreshRoleImage()
        {
            // Each side of the render texture is the RawImage rect size cast to int and so
            // truncated, e.g. 300.6 by 200.4 gives 300 by 200; the image stays disabled until the
            // end of that frame.
            this.rtModel.color = Color.white;
            this.rtModel.enabled = false;
            this.rtModel.texture = Singleton<Interactive.WallFrameMgr>.Inst.CreateRenderTexture((int)this.rtModel.rectTransform.rect.width, (int)this.rtModel.rectTransform.rect.height);
            Singleton<Interactive.WallFrameMgr>.Inst.SetRenderTextureActive(true);

            yield return new WaitForEndOfFrame();

            if (this.rtModel != null)
                this.rtModel.enabled = true;
        }

        private void ClearCurModel()
        {
            // DestroyImmediate removes the objects within this call; the fields are not reset, but
            // Unity's null comparison reports destroyed objects as null, so a repeat call skips
            // them.
            if (this.curPhotoFrameStyleUI != null)
            {
                GameObject.DestroyImmediate(this.curPhotoFrameStyleUI.gameObject);
            }

            if (this.curPhotoFrameModel != null)
            {
                GameObject.DestroyImmediate(this.curPhotoFrameModel);
            }
        }
    }
}
