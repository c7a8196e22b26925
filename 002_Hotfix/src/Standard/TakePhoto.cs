/*
 * Takes an in-app photo on VR, and Awake hides the whole root on other platforms. Clicking the
 * button plays a countdown animation. When the CountDownComplete UI event arrives, the current
 * frame of the source RawImage's render texture is copied into a new texture. That texture is
 * shown in a second RawImage, sent as a Base64 JPEG in an UploadPhoto message and saved to the
 * device gallery.
 */
using Teleport;
using UnityEngine;
using UnityEngine.UI;
using System;
using com.ootii.Messages;
using Baidu.VR;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard
{
    public class TakePhoto : XRBehaviour
    {
        private Transform _root;
        private Animation _takePhotoAni;
        private Button _takePhotoBtn;
        private RawImage _rawImageOrigin;
        private RawImage _storeImage;
        private AudioSource _audio;

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            // Returns false for the event it handles and true for all others.
            if(EventType == "CountDownComplete")
            {
                CountComplete();
                return false;
            }
            return true;
        }

        public override void Awake()
        {
            // Slots are read by index: 0 animation, 1 button, 2 source image, 3 preview image, 4
            // root, 5 shutter sound.
            _takePhotoBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            _takePhotoAni = BaseMono.ExtralDatas[0].parama.GetComponent<Animation>();
            _rawImageOrigin = BaseMono.ExtralDatas[2].parama.GetComponent<RawImage>();
            _storeImage = BaseMono.ExtralDatas[3].parama.GetComponent<RawImage>();
            _root = BaseMono.ExtralDatas[4].parama;
            _audio = BaseMono.ExtralDatas[5].parama.GetComponent<AudioSource>();
            _takePhotoBtn.onClick.AddListener(OnClick);

            if (DllMain.curPlatform != PlatformPath.VR)
            {
                _root.gameObject.SetActive(false);
            }
        }

        public void CountComplete()
        {
            // The source texture must be a RenderTexture, because the cast throws otherwise.
            RenderTexture renderTexture = (RenderTexture)_rawImageOrigin.texture;
            Texture2D newTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);
            newTexture.name = "CountComplete";

            // ReadPixels copies from the active render target, so the render texture is made
            // active first. Apply then uploads the pixels so the preview can draw them.
            RenderTexture.active = renderTexture;
            newTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            newTexture.Apply();

            _storeImage.texture = newTexture;
            _audio.Play();
            SendPicture(newTexture);

            Singleton2<Baidu.APPFramework.Native.DeviceInterface>.Instance.SaveImageToGallery(newTexture, Guid.NewGuid().ToString(), "xirang");
        }

        private void SendPicture(Texture2D newTexture)
        {
            string photoBase64 = Convert.ToBase64String(newTexture.EncodeToJPG());
            Baidu.Meta.MCK.MetaCore.Message.UploadPhoto uploadPhoto = new Baidu.Meta.MCK.MetaCore.Message.UploadPhoto();
            uploadPhoto.photo = photoBase64;
            MessageDispatcher.SendMessageData("UploadPhoto", uploadPhoto);
        }

        public static string GuidTo16String()
        {
            // Multiplies (byte + 1) over the 16 GUID bytes, and in the default unchecked context
            // the product wraps within 64 bits. The current tick count is then subtracted and the
            // result printed as hex, which shows all 16 digits when the value is negative.
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= (b + 1);
            return string.Format(@"{0:x}", i - DateTime.Now.Ticks);
        }

        private void OnClick()
        {
            _takePhotoAni.Play();
        }
    }
}
