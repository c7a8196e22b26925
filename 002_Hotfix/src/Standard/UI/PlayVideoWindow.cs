/*
 * Drives a video popup that either plays a URL on its own player or temporarily borrows another
 * object's player and sends that player's output to this window's video image. Awake binds the own
 * player's first-frame and end events. SetOwnerMediaPlayer moves those bindings to a borrowed
 * player, and BackToOwnerMediaPlayer moves them back when the window closes. OnVideoReady and
 * OnVideoEnd flip the shared isVideoPlaying flag, which gates the per-frame progress refresh in
 * Update. Any UI event shows the progress bar again, and it fades out after ten seconds of
 * playback without one.
 */
using System;
using Baidu.VR.Zion;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Standard.UI
{
    /// <summary>
    /// 播放视频弹窗
    /// </summary>
    public class PlayVideoWindow : XRBehaviour
    {
        /// <summary>
        /// Seconds since the last time-text refresh; Update resets it to 0 once it reaches 1
        /// second.
        /// </summary>
        float updateProgressTextTime = 0.0f;
        /// <summary>
        /// Seconds since the last slider refresh; it resets after 0.1 s, so at 60 fps (about 0.0167
        /// s per frame) the slider moves roughly every 6 frames.
        /// </summary>
        float updateProgressBarTime = 0.0f;
        /// <summary>
        /// Set by OnVideoReady and the play button, and cleared by pause, end and InitUI; the
        /// progress refresh and auto-hide in Update only run while it is true.
        /// </summary>
        bool isVideoPlaying = false;
        const float PROGRESS_BAR_HIDE_TIME = 10f; // 进度条默认显示时间（秒）
        float progressBarHideTime = 0.0f;
        bool isProgressBarHidden = false;

        GameObject imgLoading;
        /// <summary>
        /// Non-null exactly while a player is borrowed; InitUI checks it so that it does not stop
        /// or unload a borrowed player.
        /// </summary>
        MediaPlayerCtrlX mediaPlayerXOwner; //播放器所属类，空则使用自身播放，非空则使用此对象播放
        /// <summary>
        /// The borrowed player's original targets, saved so BackToOwnerMediaPlayer can put them
        /// back.
        /// </summary>
        GameObject[] mediaPlayerXOwnerTargets; //播放器所属类的RenderTarget
        /// <summary>
        /// The player currently being controlled: the own player from reference 1, or the borrowed
        /// one while mediaPlayerXOwner is set.
        /// </summary>
        MediaPlayerCtrlX mediaPlayerX;
        GameObject videoRawImage;
        GameObject btnPlayBig;
        GameObject btnPlay;
        GameObject btnPause;
        Slider playSlider;
        Text playCurTime;
        Text playTotalTime;
        /// <summary>
        /// Only its alpha is toggled to show or hide the controls, so hidden controls still receive
        /// clicks, and any click shows them again through OnUIEventListener.
        /// </summary>
        CanvasGroup uiCanvasGroup;

        Action OnVideOpen = null;//视频播放前
        Action OnVideoClose = null;//视频关闭后

        /// <summary>
        /// References are fetched by their index through Utils.Get, and index 1 is the window's own
        /// player, which BackToOwnerMediaPlayer fetches again by the same index. Binding its events
        /// here makes listening to its own player the default state.
        /// </summary>
        public override void Awake()
        {
            imgLoading = Utils.Get(0, this);
            mediaPlayerX = Utils.Get(1, this).GetComponent<MediaPlayerCtrlX>();
            mediaPlayerX.autoPlay = true;
            mediaPlayerX.loop = false;
            mediaPlayerX.OnVideoFirstFrameReady += OnVideoReady;
            mediaPlayerX.OnEnd += OnVideoEnd;
            mediaPlayerX.mode = MediaPlayerCtrlX.PlayerMode.URLARR00;
            videoRawImage = Utils.Get(2, this);
            btnPlayBig = Utils.Get(3, this);
            btnPlay = Utils.Get(4, this);
            btnPause = Utils.Get(5, this);
            playSlider = Utils.Get(6, this).GetComponent<Slider>();
            playCurTime = Utils.Get(7, this).GetComponent<Text>();
            playTotalTime = Utils.Get(8, this).GetComponent<Text>();
            uiCanvasGroup = Utils.Get(9, this).GetComponent<CanvasGroup>();
        }

        //销毁统一在这里做，各种情况可以统一处理
        public override void OnDestroy()
        {
            // If the window is destroyed while a player is still borrowed, mediaPlayerX is the
            // borrowed one, so that player is the one unbound, stopped and unloaded here.
            if (mediaPlayerX != null)
            {
                mediaPlayerX.OnEnd -= OnVideoEnd;
                mediaPlayerX.OnVideoFirstFrameReady -= OnVideoReady;
                mediaPlayerX.Stop();
                mediaPlayerX.UnLoad();
            }
            mediaPlayerXOwner = null;
            mediaPlayerXOwnerTargets = null;
        }
        //打开等需要初始化的统一在这里做
        public override void OnEnable() { InitUI(); }

        public override void OnDisable()
        {
            // The callbacks last only until the next disable, so SetVideoCallBack has to be called
            // again for each opening.
            OnVideOpen = null;
            OnVideoClose = null;
        }

        public override void Update()
        {
            // Spins the loading image at 80 degrees per second around the negative Z axis on every
            // frame, whether or not it is visible.
            imgLoading.transform.Rotate(-Vector3.forward * Time.deltaTime * 80.0f);

            //更新视频进度
            if ((isVideoPlaying == true) && (mediaPlayerX != null))
            {
                updateProgressBarTime += Time.deltaTime;
                // The accumulator is reset to 0 rather than reduced by 0.1, so any overshoot in
                // the last frame is dropped.
                if (updateProgressBarTime >= 0.1f)
                {
                    updateProgressBarTime = 0;
                    UpdateTimeBar();
                }
                updateProgressTextTime += Time.deltaTime;
                if (updateProgressTextTime >= 1.0f)
                {
                    updateProgressTextTime = 0;
                    UpdateTimeText();
                }

                //进度条停止操作后 预定时间后隐藏
                if (!isProgressBarHidden)
                {
                    // Any UI event resets this timer through SetProgressBarShow, so the bar fades
                    // only after 10 seconds of playback without input.
                    progressBarHideTime += Time.deltaTime;
                    if (progressBarHideTime >= PROGRESS_BAR_HIDE_TIME)
                    {
                        SetProgressBarHidden();
                    }
                }
            }
        }

        //非工厂创建，播放其他地方的player，采用传播放器功能，根据传入的类进行控制
        public void SetOwnerMediaPlayer(MediaPlayerCtrlX meidaPlayerOwner)
        {
            // A null owner leaves the current binding untouched.
            if (meidaPlayerOwner != null)
            {
                // Unbinds from the current player first so that its events no longer drive this
                // window; that player is not stopped here.
                if (mediaPlayerX != null)
                {
                    mediaPlayerX.OnEnd -= OnVideoEnd;
                    mediaPlayerX.OnVideoFirstFrameReady -= OnVideoReady;
                }
                mediaPlayerXOwner = meidaPlayerOwner;
                mediaPlayerXOwnerTargets = meidaPlayerOwner.targets;
                mediaPlayerX = meidaPlayerOwner;

                mediaPlayerX.loop = false; //重置循环播放选项
                mediaPlayerX.OnVideoFirstFrameReady += OnVideoReady;
                mediaPlayerX.OnEnd += OnVideoEnd;

                // Replaces the owner's targets with just this window's video image, so the
                // borrowed player renders into the popup; the old array was saved above so it can
                // be restored.
                meidaPlayerOwner.targets = new GameObject[] { videoRawImage };
                foreach (var surface in meidaPlayerOwner.targets)
                {
                    surface.SetActive(true);
                }
            }
        }

        //归还播放组件
        void BackToOwnerMediaPlayer()
        {
            // Does nothing unless a player is borrowed.
            if (mediaPlayerXOwner != null)
            {
                mediaPlayerXOwner.OnEnd -= OnVideoEnd;
                mediaPlayerXOwner.OnVideoFirstFrameReady -= OnVideoReady;
                mediaPlayerXOwner.targets = mediaPlayerXOwnerTargets;
                // The borrowed player is handed back with looping turned on and playback resumed.
                mediaPlayerXOwner.loop = true;
                mediaPlayerXOwner.Play();
                // Rebinds to the own player, fetched again by index 1 just as in Awake.
                mediaPlayerX = Utils.Get(1, this).GetComponent<MediaPlayerCtrlX>();
                mediaPlayerX.OnVideoFirstFrameReady += OnVideoReady;
                mediaPlayerX.OnEnd += OnVideoEnd;
                mediaPlayerXOwner = null;
                mediaPlayerXOwnerTargets = null;
            }
        }

        public void SetVideoCallBack(Action onVideoOpen, Action onVideoClose)
        {
            OnVideOpen = onVideoOpen;
            OnVideoClose = onVideoClose;
        }
        public void Play(string url)
        {
            // The open callback fires before loading, even when the URL turns out to be empty and
            // nothing plays.
            OnVideOpen?.Invoke();
            StartCoroutine(PlayCoroutine(url));
        }
        public void Play(string url, MediaPlayerCtrlX meidaPlayerOwner)
        {
            if (meidaPlayerOwner == null)
            {
                //如果没有所属则走这里
                Play(url);
            }
            else
            {
                //如果有所属则走传入的player类
                OnVideOpen?.Invoke();
                // After borrowing, OnVideoReady is called directly to switch the UI to the playing
                // state instead of waiting for the first-frame event, and the bar and texts are
                // filled from the current position before Play.
                SetOwnerMediaPlayer(meidaPlayerOwner);
                OnVideoReady();
                UpdateTimeBar();
                UpdateTimeText();
                meidaPlayerOwner.Play();
            }
        }

        System.Collections.IEnumerator PlayCoroutine(string url)
        {
            // Loading starts 0.1 s after Play is called; a null player or an empty URL skips
            // loading and playing entirely.
            yield return new WaitForSeconds(0.1f);
            if ((mediaPlayerX != null) && (!string.IsNullOrEmpty(url)))
            {
                mediaPlayerX.Load(url);
                mediaPlayerX.Play();
            }
        }

        public override bool OnUIEventListener(string EventType, GameObject go)
        {
            // Every event, including those passed to the base class, shows the controls and
            // restarts the hide timer.
            SetProgressBarShow();
            if (EventType == "close")
            {
                // InitUI runs while the player is still borrowed, so it skips stopping and
                // unloading it; BackToOwnerMediaPlayer then returns the player to its owner after
                // the window is closed.
                InitUI();
                OnVideoClose?.Invoke();
                Utils.Close(BaseMono.gameObject);
                BackToOwnerMediaPlayer();
                return false;
            }
            else if (EventType == "btnPlay")
            {
                btnPlayBig.SetActive(false);
                btnPlay.SetActive(false);
                btnPause.SetActive(true);
                mediaPlayerX.Play();
                isVideoPlaying = true;
                return false;
            }
            else if (EventType == "btnPause")
            {
                btnPlayBig.SetActive(true);
                btnPlay.SetActive(true);
                btnPause.SetActive(false);
                mediaPlayerX.Pause();
                isVideoPlaying = false;
                return false;
            }

            // Any event other than close, play and pause goes to the base handler.
            return base.OnUIEventListener(EventType, go);
        }

        void InitUI()
        {
            isVideoPlaying = false;
            imgLoading.SetActive(true);
            imgLoading.transform.parent.gameObject.SetActive(true);
            // Only the own player is stopped and unloaded here; a borrowed player keeps its state.
            if (mediaPlayerX != null && mediaPlayerXOwner == null)
            {
                mediaPlayerX.Stop();
                mediaPlayerX.UnLoad();
            }

            videoRawImage.SetActive(false);
            btnPlayBig.SetActive(false);
            btnPlay.SetActive(true);
            btnPause.SetActive(false);
            SetProgressBarShow();
            ResetSlider();

            updateProgressBarTime = 0.0f;
            updateProgressTextTime = 0.0f;
        }
        void OnVideoReady()
        {
            // Runs on the first-frame event, or directly from the owner form of Play. The
            // total-time text is set here once for each video.
            isVideoPlaying = true;
            videoRawImage.SetActive(true);
            imgLoading.SetActive(false);
            imgLoading.transform.parent.gameObject.SetActive(false);
            btnPlayBig.SetActive(false);
            btnPlay.SetActive(false);
            btnPause.SetActive(true);
            SetTotalTimeText();
        }
        void OnVideoEnd()
        {
            isVideoPlaying = false;
            mediaPlayerX.Stop(); // 关键！释放资源
            btnPlayBig.SetActive(true);
            btnPlay.SetActive(true);
            btnPause.SetActive(false);
            SetProgressBarShow();
            ResetSlider();
        }

        void UpdateTimeBar()
        {
            if (mediaPlayerX == null) return;
            int curPositionMill = mediaPlayerX.GetCurrentPosition();
            int durationMill = mediaPlayerX.GetDuration();
            // Position and duration come from the player and are divided as floats: for example,
            // 30000 of 120000 gives 0.25. Clamp01 keeps the slider between 0 and 1 if the position
            // passes the duration.
            float progress = (float)curPositionMill / (float)durationMill;
            playSlider.value = Mathf.Clamp01(progress);
        }
        void UpdateTimeText()
        {
            if (mediaPlayerX == null) return;
            int curPositionMill = mediaPlayerX.GetCurrentPosition();
            playCurTime.text = Utils.FormatTimeTrim(curPositionMill);
        }
        void SetTotalTimeText()
        {
            if (mediaPlayerX == null) return;

            int durationMill = mediaPlayerX.GetDuration();
            playTotalTime.text = Utils.FormatTimeTrim(durationMill);
        }
        void ResetSlider()
        {
            playSlider.value = 0.0f;
            playCurTime.text = Utils.FormatTimeTrim(0);
        }
        void SetProgressBarShow()
        {
            uiCanvasGroup.alpha = 1;
            isProgressBarHidden = false;
            progressBarHideTime = 0.0f;
        }
        void SetProgressBarHidden()
        {
            uiCanvasGroup.alpha = 0;
            isProgressBarHidden = true;
            progressBarHideTime = 0.0f;
        }
    }
}
