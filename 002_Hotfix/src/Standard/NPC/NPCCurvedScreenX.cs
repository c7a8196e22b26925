/*
 * Drives a networked screen that shows an image, a video or a live stream from the usr.media.*
 * variables of each received pool. OnReceiveVarPool logs every variable and updates the fields. It
 * then queues UpdateMediaPlayer, or Clean when no media key was present. UpdateMediaPlayer starts
 * from a Clean and runs one of two coroutines. LoadImage gets a texture through WebTextureCache or
 * builds it from a compressed payload whose dimensions and byte count nPot reads from the URL.
 * PlayMediaCoroutine loads the URI into the MediaPlayerCtrlX and retries while the player stays in
 * its default state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.VR;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.APPFramework.Utility;
using Baidu.VR.Zion;
using UnityEngine;
using UnityEngine.Networking;

namespace Hotfix.Standard.NPC
{
    public class NPCCurvedScreenX : NPCNetwork
    {
        MediaPlayerCtrlX mpc;
        GameObject videoImage;
        GameObject imageImage;

        /// <summary>
        /// URL of the last texture set on the material; Clean passes it to
        /// WebTextureCache.Instance.Release when the texture is not owned.
        /// </summary>
        string imageUrl;
        string curMediaType = "";
        string curMediaName = "";
        string curMediaUri = "";
        long curMediaStartTimeStamp = 0;
        long curMediaStartPos = 0;
        Texture2D curLoadedTexture = null;
        /// <summary>
        /// True only when LoadImage built the texture itself on the Windows compressed path. Clean
        /// uses it to choose between destroying the texture and releasing it.
        /// </summary>
        bool curTextureOwned = false;
        Coroutine curLoadImageCoroutine = null;
        Coroutine curPlayMediaCoroutine = null;
        WaitForSeconds waitTime = new WaitForSeconds(5f);
        public override void Awake()
        {
            base.Awake();
            mpc = BaseMono.ExtralDatas[1].parama.GetComponent<MediaPlayerCtrlX>();
            mpc.OnVideoFirstFrameReady += OnVideoFirstFrameReady;
            videoImage = BaseMono.ExtralDatas[2].parama.gameObject;
            imageImage = BaseMono.ExtralDatas[3].parama.gameObject;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            mpc.OnVideoFirstFrameReady -= OnVideoFirstFrameReady;
            if (curLoadImageCoroutine != null)
            {
                StopCoroutine(curLoadImageCoroutine);
                curLoadImageCoroutine = null;
            }

            if (curPlayMediaCoroutine != null)
            {
                StopCoroutine(curPlayMediaCoroutine);
                curPlayMediaCoroutine = null;
            }

        }
        public override void OnEnable()
        {
        }

        /// <summary>
        /// Clearing type, name and uri and then calling Clean leaves nothing loaded. OnEnable does
        /// not restore playback, so the screen stays blank until another pool arrives.
        /// </summary>
        public override void OnDisable()
        {
            curMediaType = "";
            curMediaName = "";
            curMediaUri = "";
            Clean();
        }
        protected override void OnReceiveVarPool(VarPool varPool, ulong timeStamp)
        {
            foreach (KeyValuePair<string, VarObj> allVar in varPool.AllVars)
            {
                // Null values are logged as empty.
                LoggerUtils.Log($"{gameObject.name} id:{GetComponent<NetworkObject>()?.StaticId} syncData: {allVar.Key}, value:{allVar.Value?.Var?.ToString()}", "NPCCurvedScreenX");
            }
            var updateMedia = false;

            VarObj varObj = null;
            // Unlike a missing key, a key that is present with null, empty or non-string content
            // still sets updateMedia and stores "", so the sender can clear the screen by sending
            // an empty type or uri.
            if (varPool.AllVars.TryGetValue("usr.media.type", out varObj))
            {
                updateMedia = true;
                curMediaType = string.IsNullOrEmpty(varObj?.Var as string) ? "" : varObj.Var as string;
            }
            if (varPool.AllVars.TryGetValue("usr.media.name", out varObj))
            {
                curMediaName = string.IsNullOrEmpty(varObj?.Var as string) ? "" : varObj.Var as string;
            }
            if (varPool.AllVars.TryGetValue("usr.media.uri", out varObj))
            {
                updateMedia = true;
                curMediaUri = string.IsNullOrEmpty(varObj?.Var as string) ? "" : varObj.Var as string;
            }
            if (varPool.AllVars.TryGetValue("usr.media.start_time", out varObj) && varObj?.Var is long)
            {
                updateMedia = true;
                curMediaStartTimeStamp = (long)varObj.Var;
            }
            if (varPool.AllVars.TryGetValue("usr.media.start_pos", out varObj) && varObj?.Var is long)
            {
                updateMedia = true;
                curMediaStartPos = (long)varObj.Var;
            }

            // Example: a pool holding only usr.media.name sets no flag and queues Clean, so the
            // current media is torn down even though only the name changed.
            if (updateMedia)
            {
                Loom.QueueOnMainThread(() =>
                {
                    UpdateMediaPlayer();
                });
            }
            else
            {
                Loom.QueueOnMainThread(() =>
                {
                    Clean();
                });
            }
        }
        private void UpdateMediaPlayer()
        {
            Clean();
            // An empty or unknown type does nothing after Clean, which is how an empty
            // usr.media.type blanks the screen.
            if (curMediaType == "image")
            {
                mpc.enabled = false;
                curLoadImageCoroutine = StartCoroutine(LoadImage(curMediaUri));
            }
            else if (curMediaType == "video")
            {
                curPlayMediaCoroutine = StartCoroutine(PlayMediaCoroutine());
            }
            else if (curMediaType == "live")
            {
                curPlayMediaCoroutine = StartCoroutine(PlayMediaCoroutine());
            }
        }

        private void Clean()
        {
            if (curPlayMediaCoroutine != null)
            {
                StopCoroutine(curPlayMediaCoroutine);
                curPlayMediaCoroutine = null;
            }
            if (curLoadImageCoroutine != null)
            {
                StopCoroutine(curLoadImageCoroutine);
                curLoadImageCoroutine = null;
            }
            if (curLoadedTexture != null)
            {
                // A cached texture is released under the last successful URL. It is not destroyed,
                // because the cache may share it. A texture created here is destroyed.
                if (curTextureOwned)
                {
                    UnityEngine.Object.Destroy(curLoadedTexture);
                    curTextureOwned = false;
                }
                else
                {
                    WebTextureCache.Instance.Release(imageUrl);
                }
                curLoadedTexture = null;
            }
            mpc.url = "";
            // The player is emptied and stopped inside a try, so a failure is logged and the
            // material reset below still runs.
            try
            {
                mpc.Stop();
                mpc.UnLoad();
            }
            catch (Exception)
            {
                LoggerUtils.LogError("Unload Error");
            }
            // Resets the material's texture, scale and offset so the next image starts from the
            // default mapping.
            imageImage.GetComponent<Renderer>().material.SetTexture("_MainTex", null);
            imageImage.GetComponent<Renderer>().material.mainTextureScale = Vector2.one;
            imageImage.GetComponent<Renderer>().material.mainTextureOffset = Vector2.zero;
        }

        IEnumerator PlayMediaCoroutine()
        {
            // Loading begins only after the current frame ends, that is, after the Stop and UnLoad
            // that Clean ran in the same frame.
            yield return new WaitForEndOfFrame();
            // Up to 3 retries follow the first attempt, so at most 4 loads are tried, each given
            // 15 seconds.
            int retryCnt = 3;
            bool retry = true;
            while (retry)
            {
                retry = false;
                if (mpc != null && !string.IsNullOrEmpty(curMediaUri))
                {
                    mpc.enabled = true;
                    mpc.Load(curMediaUri);
                    mpc.Play();
                }

                float waitPlayTimer = 15f;
                // Polls once per frame while the player reports the default MediaState; any other
                // state ends this loop and, with retry false, the coroutine. Example: a stream
                // still in the default state after 15 seconds of Time.deltaTime is stopped,
                // unloaded and reloaded while retryCnt counts down 3, 2, 1 to 0. A timeout at 0
                // ends the coroutine.
                while (mpc.GetCurrentState() == default(MediaState))
                {
                    waitPlayTimer -= Time.deltaTime;
                    if (waitPlayTimer <= 0)
                    {
                        LoggerUtils.LogError($"PlayMediaCoroutine Failed {mpc.GetCurrentState()}");
                        mpc.Stop();
                        mpc.UnLoad();
                        if (retryCnt > 0)
                        {
                            retryCnt--;
                            retry = true;
                        }
                        break;
                    }

                    yield return null;
                }
            }
        }
        private IEnumerator LoadImage(string uri)
        {
            UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(uri);
            yield return uwr.SendWebRequest();
            if (uwr.isHttpError || uwr.isNetworkError)
            {
                LoggerUtils.LogError("[Texture load error]:" + uwr.error);
                yield break;
            }
            var bytes = uwr.downloadHandler.data;
            int size;
            var potSize = nPot(uri, out size);
            try
            {
                // URIs without "compressed" are decoded by WebTextureCache from the request
                // itself, so the texture is not owned and Clean later releases it by URL.
                if (!uri.Contains("compressed"))
                {
                    curLoadedTexture = WebTextureCache.Instance.GetTexture2D(uri, uwr);
                }
                else
                {
                    byte[] textureBytes;
                    // size may be 0, its value when the URL lacks the parts, but may not exceed
                    // the payload; otherwise the catch below logs the throw and no texture is set.
                    if (bytes == null || size < 0 || size > bytes.Length)
                    {
                        throw new ArgumentOutOfRangeException(nameof(size), size, "Texture size does not fit the downloaded data");
                    }
                    if (DllMain.curPlatform == PlatformPath.WINDOWS)
                    {
                        var formate = TextureFormat.ARGB32;
                        // On Windows the first size bytes are skipped and the rest is decoded with
                        // LoadImage. Example: a 5000-byte download with size 4096 copies the last
                        // 904 bytes into textureBytes.
                        int start = size;
                        size = bytes.Length - size;
                        textureBytes = new byte[size];
                        System.Array.Copy(bytes, start, textureBytes, 0, size);
                        LoggerUtils.LogError("[Texture loader]:" + potSize);
                        var texture = new Texture2D(potSize.x, potSize.y, formate, false);
                        texture.name = "WebTexture";
                        texture.LoadImage(textureBytes);
                        texture.Apply();
                        curLoadedTexture = texture;
                        curTextureOwned = true;
                    }
                    else
                    {
                        // Other platforms hand the first size bytes to the cache as ASTC_5x5 data
                        // of the potSize dimensions; the cache holds the result, so
                        // curTextureOwned stays false.
                        var formate = TextureFormat.ASTC_5x5;
                        textureBytes = new byte[size];
                        System.Array.Copy(bytes, textureBytes, size);
                        curLoadedTexture = WebTextureCache.Instance.GetTexture2D(uri, textureBytes, potSize, formate);
                    }
                    textureBytes = null;
                    bytes = null;
                }

                LoggerUtils.LogError("[Texture loader]:" + uri);
                imageUrl = uri;
                var mat = imageImage.GetComponent<Renderer>().material;
                mat.SetTexture("_MainTex", curLoadedTexture);
            }
            catch (Exception e)
            {
                LoggerUtils.LogError("[Texture error]:" + e.ToString());
            }
        }

        /// <summary>
        /// Reads the second and third underscore-separated parts of the URL as WxH and a byte
        /// count. Example: "img_512x256_4096" gives (512, 256) and size 4096. Fewer than three
        /// parts or unparsable parts leave zeros, and a second part with no 'x' throws inside the
        /// try and is logged.
        /// </summary>
        private Vector2Int nPot(string url, out int size)
        {
            var ss = url.Split('_');
            Vector2Int zoom = Vector2Int.zero;
            size = 0;
            if (ss.Length >= 3)
            {
                try
                {
                    int.TryParse(ss[1].Split('x')[0], out int sizeX);
                    int.TryParse(ss[1].Split('x')[1], out int sizeY);
                    int.TryParse(ss[2], out size);
                    zoom.x = sizeX;
                    zoom.y = sizeY;
                }
                catch (Exception e)
                {
                    LoggerUtils.LogError("nPot:" + e.ToString());
                }
            }

            return zoom;
        }
        public void OnVideoFirstFrameReady()
        {
        }
    }
}
