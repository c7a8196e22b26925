/*
 * Runs configured command strings for an NPC when its var pool arrives or it is enabled, when the
 * local player's collider enters or leaves its trigger, and when it is clicked. Each command
 * string is split on '&' into commands and on ',' into arguments, and each command goes through
 * ParseArgs. ParseArgs first tries the built-in move, animation and interaction-request commands,
 * then dispatches by event type to overridable handlers. The enable handler can start video on the
 * NPC's MediaPlayerCtrlX, add an NPCLiveScreen or cross-fade an animation. The click handler opens
 * a web page or a video, and the isOnEnable flag keeps enable commands to one run per enabled
 * period.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR.Zion;
using UnityEngine;
using LoggerUtils = Baidu.APPFramework.Utility.LoggerUtils;


namespace Hotfix.Standard.NPC
{
    public class BaseNpc : NPCNetwork
    {
        /// <summary>
        /// Command strings in the form "cmd,arg,arg&amp;cmd,arg". A null or empty string means the
        /// event does nothing.
        /// </summary>
        public string EnterCFunction;
        public string ClickCFunction;
        /// <summary>
        /// ColliderEnter and ColliderExit run on trigger enter and exit, but only for colliders
        /// tagged "SelfPlayer".
        /// </summary>
        public string ColliderEnter;
        public string ColliderExit;

        /// <summary>
        /// Its click event is routed to onTriggerClick. TryPauseVideo disables it and
        /// TryResumeVideo enables it again.
        /// </summary>
        TeleportEventListener tlpEvent;
        /// <summary>
        /// Set once the enable commands have run and cleared in OnDisable, so they run again after
        /// the NPC is re-enabled.
        /// </summary>
        private bool isOnEnable = false;

        const string NPCLiveScreenScript = "Hotfix.Standard.NPC.NPCLiveScreen";

        public override void Awake()
        {
            base.Awake();
            // Reuses a listener already on the object instead of adding a second one.
            tlpEvent = gameObject.GetComponent<TeleportEventListener>();
            if (tlpEvent == null)
                tlpEvent = gameObject.AddComponent<TeleportEventListener>();
            tlpEvent.onTriggerClick += onTriggerClick;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (tlpEvent != null)
            {
                tlpEvent.onTriggerClick -= onTriggerClick;
            }

            // Stops and unloads any media player so playback and the first-frame subscription do
            // not outlive the NPC.
            TryStopMediaPlayerX();
        }

        /// <summary>
        /// Runs the enable commands on the first var-pool receipt since start or the last
        /// OnDisable. The enable handlers read their values with GetVarString.
        /// </summary>
        protected override void OnReceiveVarPool(VarPool data, ulong timeStamp)
        {
            base.OnReceiveVarPool(data, timeStamp);

            if (!isOnEnable)
            {
                Proc(NpcFuncType.Enable, EnterCFunction);
                isOnEnable = true;
            }
        }

        public override void OnEnable()
        {
            // When the var pool is not valid yet, the commands wait for OnReceiveVarPool instead.
            if (IsValideVarPool && !isOnEnable)
            {
                Proc(NpcFuncType.Enable, EnterCFunction);
                isOnEnable = true;
            }
        }

        public override void OnDisable()
        {
            isOnEnable = false;
        }

        public override void OnTriggerEnter(Collider other)
        {
            // Only the collider tagged "SelfPlayer" counts; any other collider leaves the commands
            // unrun.
            if (!other.CompareTag("SelfPlayer"))
            {
                return;
            }

            Proc(NpcFuncType.TriggerEnter, ColliderEnter);
        }

        public override void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("SelfPlayer"))
            {
                return;
            }

            Proc(NpcFuncType.TriggerExit, ColliderExit);
        }

        public void onTriggerClick(Teleport.GazeType gt)
        {
            Proc(NpcFuncType.Click, ClickCFunction);
        }

        /// <summary>
        /// For example, "trans_position,1,2,3&amp;play_animation,x,Wave" gives two commands:
        /// ["trans_position","1","2","3"] and ["play_animation","x","Wave"]. An exception in one
        /// command, such as an unparsable float, is swallowed, so only that command is skipped and
        /// the rest still run.
        /// </summary>
        void Proc(NpcFuncType funcType, string function)
        {
            if (string.IsNullOrEmpty(function))
                return;

            string[] functionList = function.Split('&');

            for (int i = 0; i < functionList.Length; i++)
            {
                string[] fp = functionList[i].Split(',');

                if (fp.Length > 0)
                {
                    try
                    {
                        Proc(funcType, fp);
                    }

                    catch (Exception)
                    {
                    }
                }
            }
        }

        void Proc(NpcFuncType funcType, string[] args)
        {
            ParseArgs(funcType, args);
        }

        /// <summary>
        /// Built-in commands take precedence for every event type. A command that CheckDefaultProc
        /// handles never reaches the per-event handlers.
        /// </summary>
        protected virtual void ParseArgs(NpcFuncType funcType, string[] args)
        {
            if (CheckDefaultProc(args))
                return;

            switch (funcType)
            {
                case NpcFuncType.Enable:
                    OnEnableHandler(args);
                    break;

                case NpcFuncType.Click:
                    OnClickHandler(args);
                    break;

                case NpcFuncType.TriggerEnter:
                    OnTriggerEnterHandler(args);
                    break;

                case NpcFuncType.TriggerExit:
                    OnTriggerExitHandler(args);
                    break;
            }
        }

        /// <summary>
        /// Recognises "usr.media.uri" (alone or with "video") to play a video, "usr.media.uri,live"
        /// to add a live screen, and "usr.animation.name[,clip]" for an animation. Anything else
        /// does nothing.
        /// </summary>
        protected virtual void OnEnableHandler(string[] args)
        {
            string cmd = args[0];

            if (IsAction_PlayVideo(args))
            {
                // The command name itself is the var key whose string value is the video URI.
                string uri = GetVarString(cmd);

                StartCoroutine(PlayVideoOnEnable(uri));
            }
            else if (IsAction_PlayLive(args))
            {
                PlayLiveOnEnable();
            }
            else if (IsAction_PlayAnim(args))
            {
                PlayAnimEffect(gameObject, args);
            }
        }

        /// <summary>
        /// Only the first argument matters here. "usr.url.2dwebpage" opens its var value as a URL,
        /// "usr.media.uri" opens its var value as a video, and any other command does nothing.
        /// </summary>
        protected virtual void OnClickHandler(string[] args)
        {
            string cmd = args[0];

            if (cmd == "usr.url.2dwebpage")
            {
                Utils.OpenUrl(GetVarString(cmd), false, false);
                return;
            }
            else if (cmd == "usr.media.uri")
            {
                MediaPlayerCtrlX mediaPlayerX = gameObject.GetComponent<MediaPlayerCtrlX>();

                // Hands over the NPC's own player (null when the component is absent) together
                // with TryPauseVideo and TryResumeVideo as the pause and resume callbacks.
                Utils.OpenVideo(GetVarString(cmd), mediaPlayerX, TryPauseVideo, TryResumeVideo);
                return;
            }

        }

        /// <summary>
        /// Empty hook for subclasses. In this class, only built-in commands have an effect on
        /// trigger enter or exit.
        /// </summary>
        protected virtual void OnTriggerEnterHandler(string[] args)
        {

        }

        protected virtual void OnTriggerExitHandler(string[] args)
        {

        }

        /// <summary>
        /// The argument count must match exactly, or the command falls through to the event
        /// handler. "trans_position,1.5,0,-2" moves the NPC to (1.5, 0, -2).
        /// "play_animation,a,Wave" plays "Wave" and ignores args[1]. "interaction_request,x" sends
        /// "x".
        /// </summary>
        bool CheckDefaultProc(string[] args)
        {
            string cmd = args[0];

            if (cmd == "trans_position" && args.Length == 4)
            {
                Utils.TransNPC(new Vector3(float.Parse(args[1]), float.Parse(args[2]), float.Parse(args[3])));
                return true;
            }
            else if (cmd == "play_animation" && args.Length == 3)
            {
                Utils.PlayNPCAnim(gameObject, args[2]);
                return true;
            }
            else if (cmd == "interaction_request" && args.Length == 2)
            {
                string intreq_param = args[1];

                SendInteractionRequest(intreq_param);
                return true;
            }

            return false;
        }

        /// <summary>
        /// "video" is compared after ToLower, so "usr.media.uri,VIDEO" also matches. Three or more
        /// arguments never match.
        /// </summary>
        bool IsAction_PlayVideo(string[] args)
        {
            if (args.Length == 1)
            {
                return args[0] == "usr.media.uri";
            }
            else if (args.Length == 2)
            {
                return args[0] == "usr.media.uri" && args[1].ToLower() == "video";
            }

            return false;
        }

        bool IsAction_PlayLive(string[] args)
        {
            if (args.Length == 2)
            {
                return args[0] == "usr.media.uri" && args[1].ToLower() == "live";
            }

            return false;
        }

        /// <summary>
        /// Matches on the first argument alone, whatever follows it.
        /// </summary>
        bool IsAction_PlayAnim(string[] args)
        {
            if (args.Length == 0)
            {
                return false;
            }

            return args[0] == "usr.animation.name";
        }

        /// <summary>
        /// Adds at most one NPCLiveScreen and does nothing further here.
        /// </summary>
        void PlayLiveOnEnable()
        {
            NPCLiveScreen liveScreen = gameObject.GetComponent<NPCLiveScreen>();

            if (liveScreen == null)
            {
                liveScreen = gameObject.AddComponent<NPCLiveScreen>();
            }
        }

        /// <summary>
        /// Hides the player's targets, waits 0.1 s, subscribes OnVideoReady, and then loads and
        /// plays the URL. A null or empty URL, or a missing MediaPlayerCtrlX, is logged and ends
        /// the coroutine.
        /// </summary>
        IEnumerator PlayVideoOnEnable(string videoUrl)
        {
            if (string.IsNullOrEmpty(videoUrl))
            {
                LoggerUtils.LogError("video url is illegal.");

                yield break;
            }

            MediaPlayerCtrlX mediaPlayerX = gameObject.GetComponent<MediaPlayerCtrlX>();

            if (mediaPlayerX == null)
            {
                LoggerUtils.LogError("Please add [MediaPlayerCtrlX] component to the gameObject.");

                yield break;
            }

            foreach (GameObject target in mediaPlayerX.targets)
            {
                target.SetActive(false);
            }

            yield return new WaitForSeconds(0.1f);

            // Removing the handler before adding it keeps a single subscription when the enable
            // commands run again.
            mediaPlayerX.OnVideoFirstFrameReady -= OnVideoReady;
            mediaPlayerX.OnVideoFirstFrameReady += OnVideoReady;

            mediaPlayerX.Load(videoUrl);

            mediaPlayerX.Play();
        }

        /// <summary>
        /// Shows again the targets that PlayVideoOnEnable hid, once the first frame is ready.
        /// </summary>
        void OnVideoReady()
        {
            MediaPlayerCtrlX mediaPlayerX = gameObject.GetComponent<MediaPlayerCtrlX>();

            if (mediaPlayerX != null)
            {
                foreach (GameObject target in mediaPlayerX.targets)
                {
                    target.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Re-enables the click listener together with playback. tlpEvent is set in Awake.
        /// </summary>
        void TryResumeVideo()
        {
            tlpEvent.enabled = true;

            MediaPlayerCtrlX mediaPlayer = gameObject.GetComponent<MediaPlayerCtrlX>();

            if (mediaPlayer != null)
            {
                mediaPlayer.Play();
            }
        }

        /// <summary>
        /// Disables the click listener while playback is paused.
        /// </summary>
        void TryPauseVideo()
        {
            tlpEvent.enabled = false;

            MediaPlayerCtrlX mediaPlayer = gameObject.GetComponent<MediaPlayerCtrlX>();

            if (mediaPlayer != null)
            {
                mediaPlayer.Pause();
            }
        }

        /// <summary>
        /// Clears the URL, unsubscribes, stops and unloads. A failure is logged rather than thrown,
        /// so OnDestroy still completes.
        /// </summary>
        void TryStopMediaPlayerX()
        {

            MediaPlayerCtrlX mediaPlayerX = gameObject.GetComponent<MediaPlayerCtrlX>();

            if (mediaPlayerX != null)
            {
                mediaPlayerX.url = "";

                try
                {
                    mediaPlayerX.OnVideoFirstFrameReady -= OnVideoReady;

                    mediaPlayerX.Stop();

                    mediaPlayerX.UnLoad();
                }

                catch (Exception ex)
                {
                    LoggerUtils.LogError(string.Format("ERROR: mediaPlayerX unload failed. {0}", ex));
                }
            }
        }

        /// <summary>
        /// The clip name comes from the "usr.animation.name" var unless a second argument overrides
        /// it. For example, "usr.animation.name,Wave" plays "Wave". "usr.animation.start_time"
        /// becomes the CrossFade transition duration and is 0 when it does not parse.
        /// </summary>
        protected virtual void PlayAnimEffect(GameObject rootAnim, string[] args)
        {
            float startTime = 0;

            float.TryParse(GetVarString("usr.animation.start_time"), out startTime);

            string animCrossName = GetVarString("usr.animation.name");

            if (args.Length > 1)
            {
                animCrossName = args[1];
            }

            // Uses the first Animator on rootAnim or its children. With no Animator or an empty
            // name, nothing plays.
            Animator ator = rootAnim.GetComponentInChildren<Animator>();

            if (ator != null && !string.IsNullOrEmpty(animCrossName))
            {
                ator.CrossFade(animCrossName, startTime);
            }
        }
    }
}
