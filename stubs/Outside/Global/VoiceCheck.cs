// Stand-in of the app's voice assistant (Xiaodu) component: its listening state and check window are held; no microphone.
using UnityEngine;

public class VoiceCheck : MonoBehaviour
{
    public bool Listening { get; private set; }
    public bool WindowOpened { get; private set; }

    public bool IsListening() => Listening;
    public void StartXiaodu() => Listening = true;
    public void CloseXiaoDu() => Listening = false;
    public void CloseXiaoDuAI() => Listening = false;
    public void OpenWindow() => WindowOpened = true;
}
