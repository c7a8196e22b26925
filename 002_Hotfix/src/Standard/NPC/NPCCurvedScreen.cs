/*
 * Shows networked media on a screen object. OnReceiveVarPool copies the usr.media.* variables into
 * fields and, when type, uri, start_time or start_pos arrives, queues UpdateMediaPlayer through
 * Loom.QueueOnMainThread. UpdateMediaPlayer calls Clean first, which stops the image download,
 * destroys the last texture and stops and unloads the player. It then downloads the URI as a
 * texture onto the image renderer, or loads and plays it in the MediaPlayerCtrl for the video and
 * live types. Awake must run first, because it fetches these objects and hooks the player events
 * that OnDestroy unhooks.
 */
using System.Collections;
using Baidu.Meta.MCK.MetaEntrance;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.APPFramework.Utility;
using Baidu.VR;
using UnityEngine;
using UnityEngine.Networking;

namespace Hotfix.Standard.NPC
{
    public class NPCCurvedScreen : NPCNetwork
    {
        private NetworkObject _obj;
        MediaPlayerCtrl mpc;
        GameObject videoImage;
        GameObject imageImage;


        /// <summary>
        /// Last values received from the network. Each is overwritten only when its variable
        /// arrives with a usable value, so a pool that omits a key keeps the earlier value.
        /// </summary>
        string curMediaType = "";
        string curMediaName = "";
        string curMediaUri = "";
        long curMediaStartTimeStamp = 0;
        long curMediaStartPos = 0;
        Texture2D curLoadedTexture = null;
        Coroutine curLoadImageCoroutine = null;
        bool enableAudio = false;
        public override void Awake()
        {
            base.Awake();
            // Awake throws if any of these slots is missing.
            mpc = BaseMono.ExtralDatas[1].parama.GetComponent<MediaPlayerCtrl>();
            videoImage = BaseMono.ExtralDatas[2].parama.gameObject;
            imageImage = BaseMono.ExtralDatas[3].parama.gameObject;

            mpc.OnVideoFirstFrameReady += OnVideoFirstFrameReady;
            mpc.m_eventOnEnd.AddListener(OnVideoEnd);
            
            // Start muted; ApplyAudioVolume runs again when each video's first frame is ready.
            enableAudio = false;
            ApplyAudioVolume();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unhooking mirrors Awake, so the player no longer calls back into a destroyed
            // component, and a pending image download is stopped before it can write to the
            // material.
            mpc.OnVideoFirstFrameReady -= OnVideoFirstFrameReady;
            mpc.m_eventOnEnd.RemoveListener(OnVideoEnd);
            if (curLoadImageCoroutine != null)
            {
                StopCoroutine(curLoadImageCoroutine);
                curLoadImageCoroutine = null;
            }
        }
        protected override void OnReceiveVarPool(VarPool varPool, ulong timeStamp)
        {
            var updateMedia = false;

            VarObj varObj = null;
            // A key that is present but holds null, an empty string or a non-string is ignored
            // here, so it neither changes the field nor triggers an update.
            if (varPool.AllVars.TryGetValue("usr.media.type", out varObj) && string.IsNullOrEmpty(varObj?.Var as string) == false)
            {
                updateMedia = true;
                curMediaType = varObj.Var as string;
            }
            // The name alone never sets updateMedia; it is used by the next update that another
            // key causes.
            if (varPool.AllVars.TryGetValue("usr.media.name", out varObj) && string.IsNullOrEmpty(varObj?.Var as string) == false)
            {
                curMediaName = varObj.Var as string;
            }
            if (varPool.AllVars.TryGetValue("usr.media.uri", out varObj) && string.IsNullOrEmpty(varObj?.Var as string) == false)
            {
                updateMedia = true;
                curMediaUri = varObj.Var as string;
            }
            // Only a boxed long is accepted; an int or string under this key is skipped.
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

            if (updateMedia)
            {
                // Unity objects such as the player and coroutines may only be touched on the main
                // thread, so the rebuild is queued rather than run inline.
                Loom.QueueOnMainThread(() =>
                {
                    UpdateMediaPlayer();
                });
            }
        }
        void UpdateMediaPlayer()
        {
            Clean();
            // A type other than image, video or live leaves the screen in the cleared state that
            // Clean produced.
            if (curMediaType == "image")
            {
                mpc.enabled = false;
                curLoadImageCoroutine = StartCoroutine(LoadImage(curMediaUri));
            }
            else if (curMediaType == "video")
            {
                mpc.enabled = true;
                mpc.Load(curMediaUri);
                mpc.Play();
            }
            else if (curMediaType == "live")
            {
                mpc.enabled = true;
                mpc.Load(curMediaUri);
                mpc.Play();

            }

        }

        void Clean()
        {
            if (curLoadImageCoroutine != null)
            {
                StopCoroutine(curLoadImageCoroutine);
                curLoadImageCoroutine = null;
            }
            if (curLoadedTexture != null)
            {
                Texture2D.Destroy(curLoadedTexture);
                curLoadedTexture = null;
            }
            mpc.m_strFileName = "";
            // Stop and UnLoad are wrapped, so a player failure is logged and does not propagate
            // out of UpdateMediaPlayer.
            try
            {
                mpc.Stop();
                mpc.UnLoad();
            }
            catch (System.Exception)
            {
                LoggerUtils.LogError("Unload Error");
            }
        }
        private IEnumerator LoadImage(string uri)
        {
            UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(uri);
            yield return uwr.SendWebRequest();
            if (uwr.isHttpError || uwr.isNetworkError)
            {
                LoggerUtils.LogError(uwr.error);
                yield break;
            }
            // The texture is stored in curLoadedTexture so the next Clean destroys it. On an HTTP
            // or network error the coroutine ends without setting one.
            curLoadedTexture = DownloadHandlerTexture.GetContent(uwr);
            imageImage.GetComponent<Renderer>().material.SetTexture("_MainTex", curLoadedTexture);
        }

        public void OnVideoFirstFrameReady()
        {
            ApplyAudioVolume();
        }
        public void ApplyAudioVolume()
        {
            // With enableAudio false, as Awake sets it, the volume is 0; true gives 0.2.
            if (enableAudio)
            {
                mpc.SetVolume(0.2f);
            }
            else
            {
                mpc.SetVolume(0);
            }
        }
        void OnVideoEnd()
        {
            // Replays at the end only when the player's loop flag is set, and the call is queued
            // like the other player updates.
            if (mpc.m_bLoop)
            {
                Loom.QueueOnMainThread(() =>
                {
                    mpc.Play();
                });
            }

        }
    }
}
