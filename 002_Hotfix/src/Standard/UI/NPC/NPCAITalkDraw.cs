/*
 * Shows an NPC's AI-drawn picture in a popup and lets the player download it, save it without
 * sending it, or store it in the bag. InitData must run after Awake: it parses an "address|taskId"
 * string and starts the GetImageUrl coroutine. That coroutine loads the texture, fits it into the
 * image area within a 16:9 limit, then captures the third-person camera view as the backdrop
 * through SetBlurBG. The download and gray-save buttons do nothing until the texture has arrived,
 * and the close button closes the window and then runs the callback handed to InitData.
 */
using System.IO;
using System.Collections;
using Baidu.Meta.MCK;
using Baidu.Meta.MCK.CameraShoot;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.Meta.MCK.UI;
using Hotfix.Standard.NPC;
using Baidu.Meta.MCK.UI.Protocol;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Baidu.APPFramework.Utility;
using System;

namespace Hotfix.Standard.UI.NPC
{
    class NPCAITalkDraw : XRBehaviour
    {
        RawImage showDrawImage;
        Button saveInBagBtn;
        Button saveInGrayBtn;
        Button downLoadBtn;
        Button closeBtnBtn;

        RawImage bgImage;

        /// <summary>
        /// Both values are replaced in GetImageUrl from the image's rect before either is read.
        /// </summary>
        float MaxHeight = 1024;//显示时宽高
        float MaxWidth = 1820;//显示时宽高

        /// <summary>
        /// 当前NPC
        /// </summary>
        NPCObject nowNPC;
        
        /// <summary>
        /// 当前任务id
        /// </summary>
        string taskId;

        /// <summary>
        /// Stored before the URL is checked, so closing still reports back even when InitData
        /// rejected its input.
        /// </summary>
        private Action callBack;
        
        private Texture2D drawTexture;
        /// <summary>
        /// Kept only so the previous captured backdrop can be destroyed when SetBlurBG makes a new
        /// one.
        /// </summary>
        private Texture2D blurTexture;

        #region 初始化相关
        public override void Awake()
        {
            base.Awake();
            showDrawImage = BaseMono.ExtralDatas[0].parama.GetComponent<RawImage>();
            saveInBagBtn = BaseMono.ExtralDatas[1].parama.GetComponent<Button>();
            saveInGrayBtn = BaseMono.ExtralDatas[2].parama.GetComponent<Button>();
            downLoadBtn = BaseMono.ExtralDatas[3].parama.GetComponent<Button>();
            closeBtnBtn = BaseMono.ExtralDatas[4].parama.GetComponent<Button>();
            bgImage = BaseMono.ExtralDatas[5].parama.GetComponent<RawImage>();
            //绑定监听器
            saveInBagBtn.onClick.AddListener(SaveInBag);
            saveInGrayBtn.onClick.AddListener(SaveInGray);
            downLoadBtn.onClick.AddListener(DownLoad);
            closeBtnBtn.onClick.AddListener(() => {
                Utils.Close(gameObject);
                callBack?.Invoke();
            });
        }
        #endregion
        //下载
        private void DownLoad()
        {
            if(drawTexture == null)
                return;
            DllMain.ReportNPC("8", DllMain.curSpaceId.ToString(), nowNPC.Id);
            // Writes taskId.png in the textures folder, the same path SaveInGray uses, then
            // registers the PNG bytes as a local photo file cache.
            var localPath = Path.Combine(PathUtils.TexturesFolderPath, taskId + ".png");
            Utils.SavePng(localPath, drawTexture);
            var fileCache = PhotoDefine.CreatePhotoFileCache(MaterialType.Image, drawTexture.EncodeToPNG(), localPath);
            fileCache.LocalFileMapping(true);
        }

        //存身上但不发出去
        private void SaveInGray()
        {
            if (drawTexture == null)
                return;
            DllMain.ReportNPC("7", DllMain.curSpaceId.ToString(), nowNPC.Id);
            var localPath = Path.Combine(PathUtils.TexturesFolderPath, taskId + ".png");
            Utils.SavePng(localPath, drawTexture);
            // Unlike DownLoad, the encoded PNG goes to the upload call instead of only being
            // mapped locally.
            PhotoDefine.UploadFile(MaterialType.Image, drawTexture.EncodeToPNG(), localPath);
            Baidu.Meta.MCK.UI.Utils.ShowTips("MSG_DRAW_SAVEINGRAY");
        }
        //保存到背包里面
        private void SaveInBag()
        {
           
            LoggerUtils.Log($"NPCAI SaveInBag taskId={taskId}");
            // An empty reply from the NPC shows the standard saved tip; any other string is shown
            // as the tip itself.
            nowNPC.SaveImageProp((str) => 
            {
                if (string.IsNullOrEmpty(str))
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips("MSG_DRAW_SAVEINBAG");
                }
                else
                {
                    Baidu.Meta.MCK.UI.Utils.ShowTips(str);
                }

            }, taskId);
        }
        public void InitData(NPCObject npc, string url, Action callback)
        {
            LoggerUtils.Log($"NPCAI GetDrwaurl={url}");
            callBack = callback;
            nowNPC = npc;
            // Splitting "a|b|c" keeps only the first two parts. With no '|' the address stays
            // null, the error is logged, and taskId keeps its earlier value.
            var item = url.Split('|');
            string realurl = null;
            if (item.Length >= 2)
            {
                realurl = item[0];
                taskId = item[1];
            }
            if (string.IsNullOrEmpty(realurl))
            {
                LoggerUtils.LogError($" url error  url={url}");
                return;
            }
            // Stays hidden until GetImageUrl assigns the loaded texture and enables the image
            // again.
            showDrawImage.enabled = false;
            StartCoroutine(GetImageUrl(realurl));
        }
        IEnumerator GetImageUrl(string url)
        {
           if (!url.StartsWith("http") && !url.StartsWith("file"))
           {
                url = "file://" + url;
            }
           Texture2D texture;
           using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
           {
             www.downloadHandler = new DownloadHandlerTexture();

             yield return www.SendWebRequest();

             texture = DownloadHandlerTexture.GetContent(www);

           }
            drawTexture = texture;
            float iHeight = texture.height;
            float iwidth = texture.width;
            showDrawImage.enabled = true;
            MaxHeight = showDrawImage.rectTransform.rect.height;
            // The fit box takes its height from the image's rect and a width of 16/9 of that
            // height, so a rect 900 high gives a box 1600 wide.
            MaxWidth = MaxHeight * 16.0f / 9.0f;
            float iWi;
            float iHi;
            // Small images are scaled up by the smaller ratio. For example, 512x512 in a 1600x900
            // box gets min(900/512, 1600/512) = 1.76 and becomes 900x900, and the two checks below
            // then leave it alone.
            if (iHeight < MaxHeight && iwidth < MaxWidth)
            {
                float irate = Mathf.Min(MaxHeight / iHeight, MaxWidth / iwidth);
                iHi = iHeight * irate;
                iWi = iwidth * irate;
            }
            else
            {
                iHi = iHeight;
                iWi = iwidth;
            }
            // Large images are shrunk by height first, then by width: 2048x1024 becomes 1800x900
            // here and 1600x800 after the width check.
            if (iHeight > MaxHeight)
            {
                var offest = MaxHeight / iHeight;
                iHi = MaxHeight;
                iWi = iwidth * offest;
            }
            if (iWi > MaxWidth)
            {
                var offest = MaxWidth / iWi;
                iWi = MaxWidth;
                iHi = iHi * offest;
            }
            LoggerUtils.Log($"iHeight={iHeight},iwidth={iwidth},iWi={iWi},iHi={iHi} MaxWidth={MaxWidth},MaxHeight={MaxHeight}");

            var min = showDrawImage.rectTransform.offsetMin;
            var max = showDrawImage.rectTransform.offsetMax;
            LoggerUtils.Log($"min={min},max={max}");
            showDrawImage.texture = texture;
            showDrawImage.rectTransform.sizeDelta = new Vector2(iWi, iHi);
            // Sets the horizontal extents to plus and minus half the width around the anchors,
            // keeping the vertical offsets read above.
            showDrawImage.rectTransform.offsetMin = new Vector2(-iWi / 2, min.y);
            showDrawImage.rectTransform.offsetMax = new Vector2(iWi / 2, max.y);
            SetBlurBG();
        }

        private void SetBlurBG()
        {
            // Creates a new texture and render texture on every call; the render texture is
            // destroyed once read, and the texture replaces and destroys the last background made.
            var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            var renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            tex.name = "SetBlurBG";
            renderTexture.name = "SetBlurBG";
            var camera = Baidu.VR.Singleton2<Baidu.VR.Player>.Instance.GetComponent<PlayerThirdCamera>().GetThirdCamera();
            // The camera renders into the render texture, which must be the active one for
            // ReadPixels to copy from it. Both the active target and the camera target are cleared
            // afterwards so normal rendering resumes.
            camera.targetTexture = renderTexture;
            camera.Render();
            RenderTexture.active = renderTexture;
            tex.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            tex.Apply();
            UnityEngine.Object.Destroy(blurTexture);
            blurTexture = tex;
            bgImage.texture = tex;
            RenderTexture.active = null;
            camera.targetTexture = null;
            UnityEngine.Object.Destroy(renderTexture);
        }

    }
}
