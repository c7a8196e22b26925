// Stand-in of the movie texture player plug-ins (MediaPlayerCtrl, MediaPlayerCtrlX): settings stored, nothing is played.
using System;
using UnityEngine;
using UnityEngine.Events;

public enum MediaState
{
    NOT_READY,
    READY,
    END,
    PLAYING,
    PAUSED,
    STOPPED,
    ERROR
}

public class MediaPlayerCtrl : MonoBehaviour
{
    public string m_strFileName;
    public bool m_bLoop;
    public UnityEvent m_eventOnEnd = new UnityEvent();
    public Action OnVideoFirstFrameReady;
    internal float volume = 1f;

    public void Load(string fileName)
    {
        m_strFileName = fileName;
    }

    public void Play()
    {
    }

    public void Stop()
    {
    }

    public void UnLoad()
    {
    }

    public void SetVolume(float value)
    {
        volume = value;
    }
}

public class MediaPlayerCtrlX : MonoBehaviour
{
    public enum PlayerMode
    {
        URL,
        URLARR00
    }

    public string url;
    public bool autoPlay;
    public bool loop;
    public PlayerMode mode;
    public GameObject[] targets = new GameObject[0];
    public Action OnVideoFirstFrameReady;
    public Action OnEnd;
    public Action<int> OnVideoError;
    MediaState state;
    int position;

    public void Load(string videoUrl)
    {
        url = videoUrl;
        state = MediaState.NOT_READY;
        position = 0;
    }

    public void Play()
    {
    }

    public void Pause()
    {
    }

    public void Stop()
    {
        position = 0;
    }

    public void UnLoad()
    {
        state = MediaState.NOT_READY;
    }

    public void SeekTo(int positionMs)
    {
        position = positionMs;
    }

    public int GetCurrentPosition()
    {
        return position;
    }

    public int GetDuration()
    {
        return 0;
    }

    public MediaState GetCurrentState()
    {
        return state;
    }
}
