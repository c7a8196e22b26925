/*
 * One photo slot in a picker. After Awake binds its six ExtralDatas children, one of SetInfo,
 * SetCollectionInfo or SetNFTInfo fills the RawImage from a thumbnail, an Addressables sprite or a
 * texture loaded from a URL. Each loader works asynchronously; when its callback fires, it hides
 * the loading background and sets isLoaded, which stops Update from spinning the loading circle.
 * Clicks on the photo and cancel buttons are forwarded with this item to the OnSelected and
 * OnCancel delegates, and SetSelected toggles the cancel button and the selection border together.
 */
using Baidu.Meta.MCK.RestApi.Protocol;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    public class PhotoFrameItem : XRBehaviour
    {
        public Interactive.PhotoType type;

        private Button btnPhoto;
        private RawImage imgPhoto;
        private Button btnCancel;
        private Image imgSelectedBorder;
        private Transform loadingBg;
        private Transform loadingCircle;

        public Action<PhotoFrameItem> OnSelected;
        public Action<PhotoFrameItem> OnCancel;


        private UserMaterial info;
        public string collectionResourcePath;
        public string collectionId;
        public ulong nftItemId;
        public string nftAssetId;
        public string nftPictureUrl;
        public UserMaterial Info { get { return info; } }
        private bool isSelected = false;
        private bool isLoaded = false;
        public bool IsSelected { get { return isSelected; } }
        public Texture Texture { get { return imgPhoto.texture; } }
        /// <summary>
        /// True only when the material carries an ASTC-encoded thumbnail and the current platform
        /// is Android or iOS; SetInfo then turns the photo 180 degrees about its X axis, flipping
        /// it upside down.
        /// </summary>
        public bool IsTextureRotY180
        {
            get
            {
                if (info != null && info.thumb_img_encoded != null && info.thumb_img_encoded.astc != null &&
                    (DllMain.curPlatform == PlatformPath.ANDROID || DllMain.curPlatform == PlatformPath.IOS))
                {
                    return true;
                }
                return false;
            }
        }

        public override void Awake()
        {
            this.btnPhoto = BaseMono.ExtralDatas[0].parama.GetComponent<Button>();
            this.imgPhoto = BaseMono.ExtralDatas[1].parama.GetComponent<RawImage>();
            this.btnCancel = BaseMono.ExtralDatas[2].parama.GetComponent<Button>();
            this.imgSelectedBorder = BaseMono.ExtralDatas[3].parama.GetComponent<Image>();
            this.loadingBg = BaseMono.ExtralDatas[4].parama.transform;
            this.loadingCircle = BaseMono.ExtralDatas[5].parama.transform;

            // The handlers only raise the delegates; what selecting or cancelling means is left to
            // whoever assigns OnSelected and OnCancel.
            this.btnPhoto.onClick.AddListener(() =>
            {
                this.OnSelected?.Invoke(this);
            });
            this.btnCancel.onClick.AddListener(() =>
            {
                this.OnCancel?.Invoke(this);
            });
        }

        public override void Update()
        {
            // Spins the loading circle at 240 degrees per second until a loader callback sets
            // isLoaded, e.g. at 60 fps each frame adds 4 degrees.
            if (!isLoaded)
                this.loadingCircle.transform.Rotate(Vector3.back, 240 * Time.deltaTime);
        }

        public void SetInfo(UserMaterial info)
        {
            this.info = info;
            // Scale is reset to one before loading; the other two loaders do the same.
            base.BaseMono.transform.localScale = Vector3.one;
            Singleton<Interactive.WallFrameMgr>.Inst.GetThumbImg(info, t =>
            {
                // The null check covers a callback that arrives after the RawImage is gone;
                // setting the color to white shows the texture without tint.
                if (this.imgPhoto != null)
                {
                    this.imgPhoto.texture = t;
                    this.imgPhoto.color = Color.white;
                    if (IsTextureRotY180)
                    {
                        this.imgPhoto.transform.localRotation = Quaternion.Euler(180, 0, 0);
                    }
                    this.loadingBg.SetActive(false);
                    
                    this.isLoaded = true;
                }
            });
        }

        public void SetCollectionInfo(string resourcePath,string collectionItemId)
        {
            collectionResourcePath = resourcePath;
            collectionId = collectionItemId;
            base.BaseMono.transform.localScale = Vector3.one;
            InternalAddressable.LoadAssetAsync<Sprite>(resourcePath).Completed += delegate (AsyncOperationHandle<Sprite> result)
            {
                if (this.imgPhoto != null)
                {
                    this.imgPhoto.texture = result.Result.texture;
                    this.imgPhoto.color = Color.white;
                }
                this.loadingBg.SetActive(false);

                this.isLoaded = true;
            };
        }

        public void SetNFTInfo(ulong itemId, string assetId, string pictrueUrl)
        {
            nftItemId = itemId;
            nftAssetId = assetId;
            nftPictureUrl = pictrueUrl;
            base.BaseMono.transform.localScale = Vector3.one;
            Baidu.VR.Singleton2<Baidu.Meta.MCK.MetaCore.LocalCacheTools>.Instance.LoadTexture2D(pictrueUrl, (code, tex) => {
                // A code of 0 puts the texture in place and any other code only logs the URL, but
                // in both cases the loading background is hidden and the spinner stops.
                if (code == 0)
                {
                    imgPhoto.texture = tex;
                    imgPhoto.color = UnityEngine.Color.white;
                }
                else
                {
                    Baidu.APPFramework.Utility.LoggerUtils.LogError("Load NFT picture error, url: " + pictrueUrl, "PhotoFrameItem");
                }

                this.loadingBg.SetActive(false);

                this.isLoaded = true;
            });
        }

        public void SetSelected(bool val)
        {
            this.isSelected = val;
            this.btnCancel.gameObject.SetActive(val);
            this.imgSelectedBorder.gameObject.SetActive(val);
        }
    }
}
