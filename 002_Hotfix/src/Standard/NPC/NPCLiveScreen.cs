/*
 * Plays a time-windowed video on a networked screen. Synced variables supply a JSON set of stream
 * URLs, a media type ("live" or "vod") and a list of allowed time windows, and every update stops
 * playback and may restart the start sequence. StartSteps waits each frame until the server clock,
 * in seconds, lies strictly inside a window, stores that window in CurStartTime/CurStopTime, then
 * LoadVideo hands the 2160*2160 URL to the player. On the first frame, on-demand video is seeked
 * to match the time elapsed in the window, and CheckStopTime runs each second to tear down and
 * wait again once the window closes. Errors and video end hide the targets and retry after five
 * seconds, while Clean is the shared teardown that every restart path runs before starting a new
 * StartSteps.
 */
using Baidu.Meta.MCK.MetaCore;
using Baidu.Meta.MCK.MetaCore.Message;
using Baidu.VR.LitJson;
using Baidu.VR.Zion;
using System.Collections;
using Baidu.APPFramework.Utility;
using Baidu.Meta.MCK.World.Protocol.Defines;
using Baidu.VR;
using UnityEngine;
using System.Collections.Generic;
using MCKBase.Compatibility;
using Object = UnityEngine.Object;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;

namespace Hotfix.Standard.NPC
{
    public class NPCLiveScreen : NPCNetwork
    {
        public enum AudioType
        {
            Headset,
            Amplifier
        }

        public enum VideoType
        {
            VideoOnDemand,
            LiveStream
        }

        public enum VideoQuality
        {
            Low,
            Middle,
        }

        public enum CurrentStatu
        {
            EnterBegin,
        }

        /// <summary>
        /// Set from "usr.media.type"; only VideoOnDemand triggers the seek to elapsed time in
        /// OnVideoReady.
        /// </summary>
        private VideoType MediaType = VideoType.VideoOnDemand;
        /// <summary>
        /// Parallel lists in seconds, filled pairwise from "usr.url.allowTime"; index i of both
        /// lists forms one window, so they are always cleared and appended together.
        /// </summary>
        private List<uint> StartTimeUints = new List<uint>();
        private List<uint> StopTimeUints = new List<uint>();
        private ulong netID = 0;

        NetworkObject netObj;
        MediaPlayerCtrlX mpc;
        /// <summary>
        /// Parsed from "usr.media.uri"; kept across updates so a pool without that key reuses
        /// earlier URLs, and set to null when the key is deleted.
        /// </summary>
        private JsonData StreamingUrls;
        private ulong svrTime;
        /// <summary>
        /// The window picked by the last successful CheckTimeIsReady; OnVideoReady reads the start
        /// for its seek offset and CheckStopTime reads the stop.
        /// </summary>
        private uint CurStartTime;
        private uint CurStopTime;

        /// <summary>
        /// Coroutine handles are kept so Clean and OnDestroy can stop them; CurDelayLoad is stopped
        /// only in OnDestroy, not in Clean.
        /// </summary>
        private IEnumerator CurDelayLoad;
        private IEnumerator CurStartStep;
        private IEnumerator loadVideoIosCor;
        /// <summary>
        /// One five-second yield object reused on every pass of LoadVideoIos.
        /// </summary>
        private WaitForSeconds waitTime = new WaitForSeconds(5);

        public override void Awake()
        {
            // The static id is read before base.Awake and is used here only in log output.
            netID = GetComponent<NetworkObject>().StaticId;
            base.Awake();
            
            mpc = this.gameObject.GetComponent<MediaPlayerCtrlX>();
            // These handlers are removed with matching -= lines in OnDestroy.
            mpc.OnVideoError += OnVideoError;
            mpc.OnEnd += OnVideoEnd;
            mpc.OnVideoFirstFrameReady+=OnVideoReady;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            mpc.OnVideoError -= OnVideoError;
            mpc.OnEnd -= OnVideoEnd;
            mpc.OnVideoFirstFrameReady-=OnVideoReady;
            if (CurDelayLoad != null)
            {
                StopCoroutine(CurDelayLoad);
                CurDelayLoad = null;
            }

            if (CurStartStep != null)
            {
                StopCoroutine(CurStartStep);
                CurStartStep = null;
            }

            if (loadVideoIosCor != null)
            {
                StopCoroutine(loadVideoIosCor);
                loadVideoIosCor = null;
            }
            // Stops the once-per-second stop-time poll started by OnVideoReady.
            CancelInvoke("CheckStopTime");
        }

        /// <summary>
        /// Runs when the first frame is ready: reveals the render targets, lines on-demand playback
        /// up with shared time, then starts the per-second window-end check.
        /// </summary>
        void OnVideoReady()
        {
            foreach (var item in mpc.targets)
            {
                if (item == null)
                {
                    continue;
                }

                item.SetActive(true);
            }

            Debug.Log("dbg: NPCLiveScreen, OnVideoReady MediaTyp: " + MediaType.ToString());
            if(MediaType == VideoType.VideoOnDemand)
            {
                
                svrTime = WorldSDK.Instance.GetSvrTimestamp();
                // The server timestamp is in milliseconds; dividing by 1000 makes it comparable
                // with the window bounds.
                uint startTimeUint = (uint)(svrTime / 1000);
                
                if (startTimeUint > CurStartTime)
                {
                    // Elapsed seconds wrap by the clip length. Example: the window opened 250 s
                    // ago and the clip lasts 100 s, so 250 % 100 = 50 and the player seeks to
                    // 50000 ms.
                    int beginTime = (int)(startTimeUint - CurStartTime);
                    int durTimeSec = mpc.GetDuration() / 1000;
                    // A clip shorter than one second gives 0 here; the guard avoids a modulo by
                    // zero and leaves playback at the start.
                    if(durTimeSec > 0)
                    {
                        beginTime = beginTime %  durTimeSec;
                        mpc.SeekTo(beginTime * 1000);
                    }
                }
            }
            Debug.Log("dbg: InvokeRepeating CheckStopTime");
            InvokeRepeating("CheckStopTime", 0, 1f);
        }
        
        /// <summary>
        /// On a playback error the targets are hidden and a reload is retried through
        /// DelayLoadVideo after five seconds.
        /// </summary>
        void OnVideoError(int errcoCode)
        {
            Debug.Log($"dbg: NPCLiveScreen OnVideoError, errcoCode: {errcoCode}");
            LoggerUtils.LogError("OnVideoError................");
            foreach (var item in mpc.targets)
            {
                if (item == null)
                {
                    continue;
                }

                item.SetActive(false);
            }

            CurDelayLoad = DelayLoadVideo();
            StartCoroutine(CurDelayLoad);
        }

        /// <summary>
        /// The end of the video is handled like an error, so on-demand content plays again while
        /// the window is still open.
        /// </summary>
        void OnVideoEnd()
        {
            foreach (var item in mpc.targets)
            {
                if (item == null)
                {
                    continue;
                }

                item.SetActive(false);
            }

            CurDelayLoad = DelayLoadVideo();
            StartCoroutine(CurDelayLoad);
        }

        /// <summary>
        /// Lets other code push a variable pool through the same path as a network update.
        /// </summary>
        public void SetReceiveData(VarPool varPool, ulong timeStamp)
        {
            OnReceiveVarPool(varPool, timeStamp);
        }
        
        /// <summary>
        /// Parses URLs, media type and time windows into fields, always calls Clean, then restarts
        /// StartSteps only if no step marked the update invalid.
        /// </summary>
        protected override void OnReceiveVarPool(VarPool varPool, ulong timeStamp)
        {
            Debug.Log(string.Format("dbg: NPCLiveScreen OnReceiveData netID :{0},timeStamp :{1}", netID, timeStamp));
            bool valid = true;
            
            #region //Net work 

            VarObj value;
            
            foreach (var item in varPool.AllVars)
            {
                LoggerUtils.Log("dbg: " + gameObject.name + " id:" + GetComponent<NetworkObject>()?.StaticId + " syncData: " + item.Key + ", value:" + item.Value?.Var?.ToString());
            }
            
            // A deleted "usr.media.uri" key overrides the rest of the pool: the URLs are dropped
            // and playback does not restart.
            bool bDelete = false;
            foreach (var item in varPool.DelVars)
            {
                if (item.Equals("usr.media.uri", System.StringComparison.OrdinalIgnoreCase))
                {
                    bDelete = true;
                    break;
                }
            }
            Debug.Log(string.Format("dbg: NPCLiveScreen OnReceiveData bDelete :{0}", bDelete));
            if (!bDelete)
            {
                // A present but empty URL string invalidates the update; a missing key is accepted
                // only when earlier URLs are stored.
                if (varPool.AllVars.TryGetValue("usr.media.uri", out value) && value != null && value.Var is string streamingUrls)
                {
                    if (!string.IsNullOrEmpty(streamingUrls))
                    {
                        StreamingUrls = JsonMapper.ToObject(streamingUrls);
                        if(StreamingUrls == null)
                        {
                            LoggerUtils.LogError("Wrong StreamingUrls");
                            valid = false;
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    if(StreamingUrls == null)
                    {
                        LoggerUtils.LogError("NPC Get Wrong MediaUri");
                        valid = false;
                    }
                }

                // An empty or missing type keeps the previous MediaType; a value other than "live"
                // or "vod" invalidates the update.
                if (varPool.AllVars.TryGetValue("usr.media.type", out value))
                {
                    if (value != null && value.Var is string mediaType)
                    {
                        Debug.Log("dbg: NPCLiveScreen ,mediaType: " + mediaType);
                        if (!string.IsNullOrEmpty(mediaType))
                        {
                            if (mediaType == "live")
                            {
                                MediaType = VideoType.LiveStream;
                            }
                            else if (mediaType == "vod")
                            {
                                MediaType = VideoType.VideoOnDemand;
                            }
                            else
                            {
                                valid = false;
                            }
                        }
                    }
                }
                
                if (varPool.AllVars.TryGetValue("usr.url.allowTime", out value))
                {
                    if (value != null && value.Var is string startEndTimeStr)
                    {
                        Debug.Log("dbg: NPCLiveScreen OnReceiveData startEndTimeStr:" + startEndTimeStr);
                        if (!string.IsNullOrEmpty(startEndTimeStr))
                        {
                            StartTimeUints.Clear();
                            StopTimeUints.Clear();
                            // Pairs are separated by '|' and each is "start,stop" in seconds, so
                            // "100,200|300,400" yields windows 100–200 and 300–400; a pair without
                            // a comma or with non-numeric text throws from the index or
                            // uint.Parse.
                            string[] strArr = startEndTimeStr.Split('|');
                            foreach(string timePairStr in strArr)
                            {
                                string[] timePair = timePairStr.Split(',');
                                uint startTimeUint = uint.Parse(timePair[0]);
                                uint endTimeUint = uint.Parse(timePair[1]);
                                StartTimeUints.Add(startTimeUint);
                                StopTimeUints.Add(endTimeUint);
                            }
                        }
                        else
                        {
                            // An empty string keeps the windows already stored; the update is
                            // invalid only when none are stored.
                            if(StartTimeUints.Count == 0)
                            {
                                LoggerUtils.LogError("AllowTime NULL OR EMPTY");
                                valid = false;
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log("dbg: NPCLiveScreen OnReceiveData bDelete=true :StreamingUrls = null");
                valid = false;
                StreamingUrls = null;
            }
            
            //Stop Strean
            Clean();
            #endregion
            
            Debug.Log(string.Format("dbg: NPCLiveScreen OnReceiveData valid: {0}", valid));
            if (valid)
            {
                Debug.Log("dbg: NPCLiveScreen OnReceiveData StartCoroutine StartSteps");
                CurStartStep = StartSteps();
                StartCoroutine(CurStartStep);
            }
        }

        /// <summary>
        /// Checks once per frame until the server time lies inside a window, then loads a single
        /// time; Clean stops it through CurStartStep.
        /// </summary>
        IEnumerator StartSteps()
        {
            Debug.Log("dbg:StartSteps:  CheckTimeIsReady(): " + CheckTimeIsReady());
            while (!CheckTimeIsReady())
            {
                yield return null;
            }
            Debug.Log("dbg:StartSteps:  startCall LoadVideo():");
            LoadVideo();
        }

        private void LoadVideo()
        {
            Debug.Log("dbg:NPCLliveScreen: LoadVideo");
            if (StreamingUrls != null)
            {
                // Only the "original" entry at key "2160*2160" is used; when that key is missing
                // the URL falls back to an empty string and the player is unloaded.
                JsonData originalResolutions = StreamingUrls.GetValue("original");
                //Control Video Quality
                string streamUrl = originalResolutions.GetValue("2160*2160", string.Empty);

                
                
                Debug.Log("dbg:LoadVideo :  " + streamUrl);
                if (string.IsNullOrEmpty(streamUrl))
                {
                    LoggerUtils.LogError("No Available Stream Urls");
                    mpc.UnLoad();
                }
                else
                {
                    Debug.Log("dbg: mpc.Load " + streamUrl);
                    mpc.Load(streamUrl);
                    // On iOS, a coroutine nudges the player until it reports READY; any earlier
                    // one is stopped first so only one runs.
                    if(DllMain.curPlatform == PlatformPath.IOS)
                    {
                        if (loadVideoIosCor != null)
                        {
                            StopCoroutine(loadVideoIosCor);
                            loadVideoIosCor = null;
                        }

                        loadVideoIosCor = LoadVideoIos();
                        StartCoroutine(loadVideoIosCor);
                    }
                }
            }
            else
            {
                LoggerUtils.LogError("No Available Stream Urls");
                mpc.UnLoad();
            }
        }

        IEnumerator LoadVideoIos()
        {
            if (DllMain.curPlatform == PlatformPath.IOS)
            {
                // Each pass waits 5 s, pauses and plays, then waits 5 s more, so the state is
                // checked every ten seconds.
                while (mpc.GetCurrentState() != MediaState.READY)
                {
                    yield return waitTime;
                    mpc?.Pause();
                    mpc?.Play();
                    yield return waitTime;
                }
            }
        }
        
        
        /// <summary>
        /// Retry path after an error or the video end: wait five seconds, then reload if still
        /// inside a window, otherwise tear down and wait for the next one.
        /// </summary>
        IEnumerator DelayLoadVideo()
        {
            yield return new WaitForSeconds(5); 
            Debug.Log("dbg: DelayLoadVideo CheckTimeIsReady(): " + CheckTimeIsReady());
            if (CheckTimeIsReady())
            {
                LoadVideo();
            }
            else
            {
                Clean();
                CurStartStep = StartSteps();
                StartCoroutine(CurStartStep);
            }
        }

        
        /// <summary>
        /// Polled each second after the first frame; once the current second passes CurStopTime it
        /// tears down and waits for another window.
        /// </summary>
        void CheckStopTime()
        {
            svrTime = WorldSDK.Instance.GetSvrTimestamp();
            uint curTimeUint = (uint)(svrTime / 1000);
            bool isAfter = curTimeUint > CurStopTime;
            if (isAfter)
            {
                Debug.Log("dbg: CheckStopTime call Clean()");
                Clean();
                
                Debug.Log("dbg: CheckStopTime StartCoroutine StartSteps ");
                CurStartStep = StartSteps();
                StartCoroutine(CurStartStep);
            }
        }
        
        /// <summary>
        /// Scans the windows in list order and takes the first that strictly contains the current
        /// second, so both ends are exclusive: window 100–200 matches at 150 but not at 100 or 200.
        /// With no windows stored it returns false and StartSteps keeps waiting.
        /// </summary>
        bool CheckTimeIsReady()
        {
            svrTime = WorldSDK.Instance.GetSvrTimestamp();
            uint curTimeUint = (uint)(svrTime / 1000);
            for (int i = 0; i < StartTimeUints.Count; i++)
            {
                if(StartTimeUints[i] < curTimeUint && StopTimeUints[i] > curTimeUint)
                {
                    CurStartTime = StartTimeUints[i];
                    CurStopTime = StopTimeUints[i];
                    Debug.Log("dbg: CheckTimeIsReady: return true");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the targets, stops and unloads the player, stops StartSteps and the iOS coroutine,
        /// and cancels CheckStopTime. Callers run it before assigning a new CurStartStep, because
        /// it would otherwise stop the new coroutine.
        /// </summary>
        void Clean()
        {
            foreach (var item in mpc.targets)
            {
                if (item == null)
                {
                    continue;
                }

                item.SetActive(false);
            }
            
            // Errors from stop or unload are logged and swallowed so the coroutine and invoke
            // cleanup below still runs.
            try
            {
                mpc.Stop();
                mpc.UnLoad();
            }
            catch (System.Exception e)
            {
                LoggerUtils.LogError("Unload Error");
            }
            
            if (CurStartStep != null)
            {
                StopCoroutine(CurStartStep);
                CurStartStep = null;
            }

            if (loadVideoIosCor != null)
            {
                StopCoroutine(loadVideoIosCor);
                loadVideoIosCor = null;
            }
            Debug.Log("dbg: CancelInvoke CheckStopTime");
            CancelInvoke("CheckStopTime");
        }
    }
}
