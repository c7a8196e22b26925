/*
 * Plays an NPC's speech and sound effects through one 3D AudioSource. A keyed request either opens
 * a text-to-speech session, whose chunks arrive in TtsSessionResult and are queued into a
 * streaming AudioData, or loads an Addressables clip. HandleTTSAudioData loops the stream's clip
 * and counts played samples until the known total is reached. ttsData marks the current stream so
 * stale coroutines quit. With callbacks requested, WaitForStopTTS reports TYPE_TTS_FINISHED to the
 * NPC once playback stops.
 */
using baidu.VR.SpeechAsistant;
using Baidu.Meta.MCK.AIChat.Protocol;
using Baidu.VR;
using Baidu.VR.Zion.Global;
using Baidu.VR.Zion.Internal.ILRuntimeAddition;
using Hotfix.Standard.NPC.Data;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Hotfix.Standard.NPC.Behavior
{
    public class AudioBehavior : BaseBehavior
    {
        AudioSource audioSource;
        int sample = 8000;

        /// <summary>
        /// Speed, pitch and volume are passed unchanged to every Tts request.
        /// </summary>
        int speed = 5;
        public int pitch = 5;
        public int volume = 5;
        /// <summary>
        /// Decides both which AudioData type PlayTTS creates and which queue receives chunks.
        /// </summary>
        public TtsFormat format = TtsFormat.TtsFormatMP3;

        /// <summary>
        /// The stream currently allowed to play; coroutines compare it with their own stream and
        /// exit on mismatch.
        /// </summary>
        AudioData ttsData;
        ITtsSession _ttsSession;

        AudioDefinition ad;

        IAIChatService AIChat => Baidu.APPFramework.ServiceManager.Get<IAIChatService>();

        /// <summary>
        /// Static, so session creation is serialized across all instances.
        /// </summary>
        private static readonly object obj = new object();
        /// <summary>
        /// Holders let each routine be stopped before a new one starts, keeping at most one of
        /// each.
        /// </summary>
        IEnumerator _ttsDataCoroutine = null;
        IEnumerator _ttsStopCoroutine = null;
        public override void Initialize(GameObject g)
        {
            npc = g.GetComponent<NPCObject>();
            audioSource = g.GetComponent<AudioSource>();
            if(audioSource == null)
            {
                audioSource = g.AddComponent<AudioSource>();
            }
            audioSource.volume = 1;
            // Fully 3D, audible up to the NPC's Distance along the source's custom rolloff curve.
            audioSource.spatialBlend = 1;
            audioSource.spread = 180;
            audioSource.maxDistance = npc.Distance;
            audioSource.rolloffMode = AudioRolloffMode.Custom;

            ad = g.AddComponent<AudioDefinition>();
            ad.originGo = g;
            ad.soundType = SoundType.BG;
            ad.originType = AudioOrigin._2D;
        }
     
        public void PlayAudio(string key, bool useTTS, string ttsTone)
        {
            // Ends any previous session first so its late chunks no longer arrive here.
            StopAudio();
            if (useTTS)
            {
                if (!int.TryParse(ttsTone, out int type))
                {
                    // A non-numeric tone becomes -1 before the cast to TtsPronouncer.
                    type = -1;
                } 
                lock (AudioBehavior.obj)
                {
                    _ttsSession = AIChat.NewTtsSession();
                    // Subscribing before Start ensures no result is missed.
                    _ttsSession.OnResult += TtsSessionResult;
                    _ttsSession.Start();
                    _ttsSession.Tts(key, (TtsPronouncer)type, speed, pitch, volume, format, true);
                }
            }
            else
            {
                //播放音效
                Addressables.LoadAssetAsync<AudioClip>(key).Completed += PlayAddressable;
            }
        }

        /// <summary>
        /// Clearing ttsData and stopping the stream routine hands the source over to this clip.
        /// </summary>
        public void PlayAudio(AudioClip ap,bool needCallback = false)
        {
            ttsData = null;
            if (_ttsDataCoroutine != null)
            {
                CoroutineZion.Instance.StopCoroutine(_ttsDataCoroutine);
                _ttsDataCoroutine = null;
            }
            if (audioSource.clip == null)
            {
                audioSource.clip = ap;
                audioSource.loop = false;
                audioSource.Play();
                CallBackCheck(needCallback);
            }
            else
            {
                // Stops unless a looping clip is playing with the same length as the new one.
                // Example: a looping 3 s clip keeps playing and a new 3 s clip is ignored, while a
                // new 2 s clip replaces it.
                if (!audioSource.loop || (audioSource.clip.length != ap.length && audioSource.isPlaying))
                    audioSource.Stop();
                if (!audioSource.isPlaying)
                {
                    audioSource.clip = ap;
                    audioSource.loop = false;
                    audioSource.Play();
                    CallBackCheck(needCallback);
                }
            }
        }

        public void PlayAudio(AudioData ap, bool needCallback = false)
        {
            if (audioSource.isPlaying) audioSource.Stop();
            // Set before the routine starts so the routine can recognize its own stream.
            ttsData = ap;
            if (_ttsDataCoroutine != null)
            {
                CoroutineZion.Instance.StopCoroutine(_ttsDataCoroutine);
                _ttsDataCoroutine = null;
            }
            _ttsDataCoroutine = HandleTTSAudioData(ap,needCallback);
            CoroutineZion.Instance.StartCoroutine(_ttsDataCoroutine);
        }

        /// <summary>
        /// Restarts the stop watcher, so only one finished report is pending at a time.
        /// </summary>
        private void CallBackCheck(bool needCallback)
        {
            if (!needCallback) return;
            if (_ttsStopCoroutine != null)
            {
                CoroutineZion.Instance.StopCoroutine(_ttsStopCoroutine);
                _ttsStopCoroutine = null;
            }
            _ttsStopCoroutine = WaitForStopTTS();
            CoroutineZion.Instance.StartCoroutine(_ttsStopCoroutine);
        }

        /// <summary>
        /// First waits, frame by frame, for the stream's clip, then plays it looped. A stream that
        /// finishes with no clip only arms the callback, which fires at once because nothing plays.
        /// The second loop counts samples actually played.
        /// </summary>
        IEnumerator HandleTTSAudioData(AudioData ap,bool needCallback = false)
        {
            int lastTimeSamples = 0;
            int playingPos = 0;
            while (!audioSource.isPlaying)
            {
                if (ttsData != ap) { yield break; }
                if (ap.Clip != null)
                {
                    audioSource.clip = ap.Clip;
                    audioSource.loop = true;
                    audioSource.Play();
                    CallBackCheck(needCallback);
                }
                else if (ap.IsDataReady)
                {
                    CallBackCheck(needCallback);
                    yield break;
                }
                yield return null;
            }
            while (audioSource.isPlaying && audioSource.loop)
            {
                if (ttsData != ap) { yield break; }
                if (audioSource.timeSamples < lastTimeSamples)
                {
                    // A smaller timeSamples means playback wrapped. Example: clip of 16000
                    // samples, last 15000, now 1000 adds 1000 + 16000 - 15000 = 2000.
                    playingPos += audioSource.timeSamples + ap.Clip.samples - lastTimeSamples;
                }
                else
                {
                    playingPos += audioSource.timeSamples - lastTimeSamples;
                }
                lastTimeSamples = audioSource.timeSamples;
                // A negative SampleCount keeps the loop going; stopping here lets WaitForStopTTS
                // report completion.
                if (ap.SampleCount >= 0 && playingPos >= ap.SampleCount)
                {
                    audioSource.Stop();
                    yield break;
                }
                yield return null;
            }
         
        }

        /// <summary>
        /// Any stop, including one made by StopAudio, produces the finished report because this
        /// routine is not stopped there.
        /// </summary>
        IEnumerator WaitForStopTTS()
        {
            yield return new WaitUntil(() => !audioSource.isPlaying);
            npc.SetBehaviorData("", "TYPE_TTS_FINISHED");
        }

        public void StopAudio()
        {
            // Cleared first so a running stream routine exits on its next check.
            ttsData = null;
            if (_ttsDataCoroutine != null)
            {
                CoroutineZion.Instance.StopCoroutine(_ttsDataCoroutine);
                _ttsDataCoroutine = null;
            }
            if (audioSource)
            {
                audioSource.Stop();
                audioSource.clip = null;
            }
            if (_ttsSession != null)
            {
                // Unsubscribing before Stop keeps late results from reaching this object.
                _ttsSession.OnResult -= TtsSessionResult;
                _ttsSession.Stop();
                _ttsSession = null;
            }
        }

     
        void TtsSessionResult(AIResult<TtsResult> result)
        {
           
            if (result.Error != null)
            {
                OnTTSError();
                return;
            }
            // Each chunk arrives with its index and raw bytes in the configured format.
            PlayTTS(result.Data.Index, result.Data.Data);
        }

        void PlayTTS(int index,byte[] data)
        {
            // An index of 1 or -1 creates a new stream object and starts playing it with a
            // callback. A format other than the three listed creates nothing.
            if (Math.Abs(index) == 1)
            {
                AudioData a = null;
                switch (format)
                {
                    case TtsFormat.TtsFormatPCM8K:
                        a = new PcmQueueAudioData(8000, 1);
                        break;
                    case TtsFormat.TtsFormatPCM16K:
                        a = new PcmQueueAudioData(16000, 1);
                        break;
                    case TtsFormat.TtsFormatMP3:
                        a = new Mp3QueueAudioData();
                        break;
                }
                if (a != null)
                {
                    PlayAudio(a, true);
                }
            }
          
            // Each chunk, including the first, goes into the current stream; if ttsData is null or
            // of another type, the chunk is dropped.
            switch (format)
            {
                case TtsFormat.TtsFormatMP3:
                    (ttsData as Mp3QueueAudioData)?.Enqueue(data, index);
                    break;
                case TtsFormat.TtsFormatPCM8K:
                case TtsFormat.TtsFormatPCM16K:
                    (ttsData as PcmQueueAudioData)?.Enqueue(data, index);
                    break;
            }
        }

        void OnTTSError()
        {
            npc.SetBehaviorData("", "TYPE_TTS_ERROR");
        }

        void PlayAddressable(AsyncOperationHandle<AudioClip> obj)
        {
            // Loaded clips play without a finished callback.
            if(obj.Result != null)
            {
                PlayAudio(obj.Result, false);
            }
        }
    }
}
