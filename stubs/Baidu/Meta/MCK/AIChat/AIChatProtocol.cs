// Stand-in of the app's AI chat module (Baidu.Meta.MCK.AIChat.Protocol): TTS, ASR and smart-chat sessions over the game's connection.
using System;
using System.Collections.Generic;
using Baidu.APPFramework.Core;
using UnityEngine;

namespace Baidu.Meta.MCK.AIChat.Protocol
{
    public enum TtsFormat
    {
        TtsFormatMP3,
        TtsFormatPCM8K,
        TtsFormatPCM16K,
        MP3 = TtsFormatMP3,
        PCM8K = TtsFormatPCM8K,
        PCM16K = TtsFormatPCM16K,
    }

    public enum TtsPronouncer
    {
        BaiduTTSTakeHerZhongXiao25,
    }

    public class AIError
    {
        public string Code;
    }

    /// <summary>One reply of a session: Data, or Error when the server refused.</summary>
    public class AIResult<T>
    {
        public T Data;
        public AIError Error;
    }

    public class TtsResult
    {
        public int Index;
        public byte[] Data;
    }

    public class AsrResult
    {
        public bool EndOfAsr;
        public string Result;
    }

    public class SmartChatTextResult
    {
        public string Answer;
    }

    public class SmartChatImageResult
    {
        public string Url;
        public string TaskId;
    }

    public class SmartChatResult
    {
        public SmartChatTextResult TextResult;
        public SmartChatImageResult ImageResult;
    }

    public interface ITtsSession
    {
        event Action<AIResult<TtsResult>> OnResult;
        void Start();
        void Stop();
        void Tts(string text, TtsPronouncer pronouncer, int speed, int pitch, int volume, TtsFormat format, bool stream = false);
    }

    public interface IAsrRealtimeSession
    {
        event Action<AIResult<AsrResult>> OnResult;
        void Start();
        void Stop();
        void WriteAudioData(byte[] data, int length);
        void FinishAudio();
    }

    public interface IAsrStandardSession
    {
        event Action<AIResult<AsrResult>> OnResult;
        void Start();
        void Stop();
        void Asr(byte[] data, int length);
    }

    public interface ISmartChatSession
    {
        string SkillId { get; set; }
        event Action<AIResult<SmartChatResult>> OnResult;
        void Start();
        void Stop();
        void CancelChat();
        void TextChat(string text, string extra);
    }

    [ServiceReference("MCK.AIChat", "AIChatService")]
    public interface IAIChatService : Baidu.APPFramework.Protocol.IService
    {
        ITtsSession NewTtsSession();
        IAsrRealtimeSession NewAsrRealtimeSession();
        IAsrStandardSession NewAsrStandardSession();
        ISmartChatSession NewSmartChatSession();
    }

    /// <summary>
    /// A session over the game's connection: its requests are recorded in Calls; whoever plays the
    /// server delivers replies with Deliver, which raises OnResult.
    /// </summary>
    public class AISession<T>
    {
        public readonly List<string> Calls = new List<string>();
        public bool Started { get; private set; }
        public event Action<AIResult<T>> OnResult;
        public void Start() { Started = true; Calls.Add("Start"); }
        public void Stop() { Started = false; Calls.Add("Stop"); }
        public void Deliver(AIResult<T> result) => OnResult?.Invoke(result);
    }

    public class TtsSession : AISession<TtsResult>, ITtsSession
    {
        public void Tts(string text, TtsPronouncer pronouncer, int speed, int pitch, int volume, TtsFormat format, bool stream = false)
            => Calls.Add($"Tts {text} {(int)pronouncer} {speed} {pitch} {volume} {format} {stream}");
    }

    public class AsrRealtimeSession : AISession<AsrResult>, IAsrRealtimeSession
    {
        public readonly List<byte> Audio = new List<byte>();
        public void WriteAudioData(byte[] data, int length) { for (int i = 0; i < length; i++) Audio.Add(data[i]); }
        public void FinishAudio() => Calls.Add("FinishAudio");
    }

    public class AsrStandardSession : AISession<AsrResult>, IAsrStandardSession
    {
        public void Asr(byte[] data, int length) => Calls.Add($"Asr {length}");
    }

    public class SmartChatSession : AISession<SmartChatResult>, ISmartChatSession
    {
        public string SkillId { get; set; }
        public void CancelChat() => Calls.Add("CancelChat");
        public void TextChat(string text, string extra) => Calls.Add($"TextChat {text} {extra}");
    }

    /// <summary>The stand-in service: hands out sessions and keeps every one it made.</summary>
    public class AIChatService : IAIChatService
    {
        public readonly List<object> Sessions = new List<object>();
        private T Keep<T>(T session) { Sessions.Add(session); return session; }
        public ITtsSession NewTtsSession() => Keep(new TtsSession());
        public IAsrRealtimeSession NewAsrRealtimeSession() => Keep(new AsrRealtimeSession());
        public IAsrStandardSession NewAsrStandardSession() => Keep(new AsrStandardSession());
        public ISmartChatSession NewSmartChatSession() => Keep(new SmartChatSession());
    }

    [ServiceProvider("MCK.AIChat", "AIChatService")]
    public class AIChatServiceFetcher : CachedServiceFetcher<IAIChatService>
    {
        protected override IAIChatService CreateService() => new AIChatService();
    }

    /// <summary>Audio from a TTS stream: chunks are queued; a negative index marks the last one.</summary>
    public abstract class AudioData
    {
        public readonly List<byte[]> Chunks = new List<byte[]>();
        public AudioClip Clip { get; protected set; }
        public bool IsDataReady { get; protected set; }
        public int SampleCount { get; protected set; } = -1;

        public void Enqueue(byte[] data, int index)
        {
            if (data != null) Chunks.Add(data);
            if (index < 0)
            {
                IsDataReady = true;
                SampleCount = CountSamples();
            }
        }

        protected abstract int CountSamples();
    }

    public class PcmQueueAudioData : AudioData
    {
        public int Frequency { get; }
        public int Channels { get; }
        public PcmQueueAudioData(int frequency, int channels) { Frequency = frequency; Channels = channels; }
        protected override int CountSamples()
        {
            int bytes = 0;
            foreach (var c in Chunks) bytes += c.Length;
            return bytes / 2 / Math.Max(1, Channels);
        }
    }

    public class Mp3QueueAudioData : AudioData
    {
        protected override int CountSamples() => -1;
    }

    public enum RecordDataType
    {
        OriginData,
    }

    public enum RecordSourceType
    {
        NPCRecorder,
    }

    /// <summary>The microphone recorder: records who listens and which sources record; a test feeds audio with Deliver.</summary>
    public class AudioRecordManager
    {
        private readonly Dictionary<RecordDataType, Action<byte[]>> listeners = new Dictionary<RecordDataType, Action<byte[]>>();
        public readonly HashSet<RecordSourceType> Recording = new HashSet<RecordSourceType>();

        public void Subscribe(RecordDataType type, Action<byte[]> callback)
        {
            listeners.TryGetValue(type, out var old);
            listeners[type] = old + callback;
        }

        public void Unsubscribe(RecordDataType type, Action<byte[]> callback)
        {
            if (listeners.TryGetValue(type, out var old)) listeners[type] = old - callback;
        }

        public void StartRecord(RecordSourceType source) => Recording.Add(source);
        public void StopRecord(RecordSourceType source) => Recording.Remove(source);

        public void Deliver(RecordDataType type, byte[] data)
        {
            if (listeners.TryGetValue(type, out var l)) l?.Invoke(data);
        }
    }
}
