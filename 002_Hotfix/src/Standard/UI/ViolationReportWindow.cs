/*
 * Collects a violation report made of free text and up to 9 images picked from the device gallery.
 * Each picked image becomes a thumbnail copied from a template under a group object, with its own
 * delete button, and imageCount tracks how many there are. The commit button is enabled only when
 * there is text and at least one image; committing closes the window and shows a tip. OnEnable
 * resets the counters and texts, and OnDisable destroys the thumbnails that were added.
 */
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    internal class ViolationReportWindow : XRBehaviour
    {
        private const int MaxCharacterCount = 200;
        private const int MaxImageCount = 9;

        private InputField inputField;
        private Button addImageBtn;
        private Button cancelBtn;
        private Button commitBtn;

        private GameObject imagePre;
        private GameObject imageGroupParent;

        private Text characterCountText;
        private Text imageCountText;

        private int imageCount = 0;

        public override void Awake()
        {
            base.Awake();

            inputField = Utils.Get(0, this).GetComponent<InputField>();

            cancelBtn = Utils.Get(1, this).GetComponent<Button>();
            commitBtn = Utils.Get(2, this).GetComponent<Button>();

            imagePre = Utils.Get(3, this);
            imageGroupParent = Utils.Get(4, this);

            addImageBtn = Utils.Get(5, this).GetComponent<Button>();
            characterCountText = Utils.Get(6, this).GetComponent<Text>();
            imageCountText = Utils.Get(7, this).GetComponent<Text>();

            addImageBtn.onClick.AddListener(OpenGallery);
            cancelBtn.onClick.AddListener(OnClickCancel);
            commitBtn.onClick.AddListener(OnClickCommit);

            inputField.onValueChanged.AddListener((string str) =>
            {
                // Each edit refreshes a counter such as "12/200" and checks again whether commit
                // is allowed.
                characterCountText.text = $"{str.Length}/{MaxCharacterCount}";
                SetCommitBtnState();
            });
        }

        public override void OnEnable()
        {
            base.OnEnable();
            inputField.text = "";
            // The count restarts at zero here because OnDisable has already destroyed the
            // thumbnails from the previous opening.
            imageCount = 0;
            addImageBtn.interactable = true;
            commitBtn.interactable = false;
            characterCountText.text = $"0/{MaxCharacterCount}";
            imageCountText.text = $"0/{MaxImageCount}";
        }

        public override void OnDisable()
        {
            base.OnDisable();

            // Destroy takes effect at the end of the frame, so childCount and the indices stay
            // stable during the loop. Children that carry a Button component are kept and all
            // others are removed.
            for (int i = 0; i < imageGroupParent.transform.childCount; i++)
            {
                if (!imageGroupParent.transform.GetChild(i).GetComponent<Button>())
                {
                    GameObject.Destroy(imageGroupParent.transform.GetChild(i).gameObject);
                }
            }
        }

        private void OpenGallery()
        {
            NativeGallery.Permission permission = NativeGallery.GetImagesFromGallery(
                (string[] paths) =>
                {
                    if (paths != null)
                    {
                        // At most the free slots are filled: with 7 images present and 5 picked, 9
                        // - 7 = 2 are added and the rest are ignored. A null result adds nothing.
                        var count = paths.Length > MaxImageCount - imageCount ? MaxImageCount - imageCount : paths.Length;
                        for (int i = 0; i < count; i++)
                        {
                            SetImage(paths[i]);
                        }
                    }

                    // Once the count reaches 9 the add button is disabled, and deleting a
                    // thumbnail enables it again.
                    if (imageCount >= MaxImageCount)
                    {
                        addImageBtn.interactable = false;
                    }

                }
                , "Select image", "image/*");
        }

        private void OnClickCancel()
        {
            UIManager.Instance.Close(this.BaseMono.gameObject);
        }

        private void OnClickCommit()
        {
            UIManager.Instance.Close(this.BaseMono.gameObject);
            Baidu.Meta.MCK.UI.Utils.ShowTips("举报已提交，我们会尽快对举报内容进行审核。您的反馈能帮助我们净化希壤网络环境，改善用户体验，感谢您的支持。");
        }

        private void SetImage(string path)
        {
            // Repeats the limit check so that no call adds a tenth image.
            if (imageCount >= MaxImageCount) return;

            //从路径生成图片
            Texture2D m_Texture = NativeGallery.LoadImageAtPath(path, 512);
            // The image was loaded with a maximum size of 512; a failed load is logged and skipped
            // without changing the count.
            if (m_Texture == null)
            {
                LoggerUtils.LogError("Couldn't load texture from " + path);
                return;
            }

            // The sprite covers the whole texture, with a centred pivot and 100 pixels per unit.
            Sprite sprite = Sprite.Create(m_Texture, new Rect(0.0f, 0.0f, m_Texture.width, m_Texture.height), new Vector2(0.5f, 0.5f), 100.0f);

            var image = GameObject.Instantiate(imagePre);
            image.transform.parent = imageGroupParent.transform;
            image.transform.Find("Image").GetComponent<Image>().sprite = sprite;
            image.SetActive(true);

            //删除按钮
            image.transform.Find("Delete").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Each delete button acts on its own thumbnail: it destroys it, lowers the count
                // and enables adding again, since a slot is now free.
                GameObject.Destroy(image);
                imageCount--;
                OnImageCountChanged();
                addImageBtn.interactable = true;
            });

            imageCount++;
            OnImageCountChanged();
        }

        private void OnImageCountChanged()
        {
            imageCountText.text = $"{imageCount}/{MaxImageCount}";
            SetCommitBtnState();
        }

        private void SetCommitBtnState()
        {
            // Commit stays disabled while there are no images or the text is empty, whichever one
            // changed last.
            if (imageCount == 0 || Baidu.APPFramework.Utility.Utils.IsNullOrEmpty(inputField.text))
            {
                commitBtn.interactable = false;
                return;
            }

            commitBtn.interactable = true;
        }
    }
}
