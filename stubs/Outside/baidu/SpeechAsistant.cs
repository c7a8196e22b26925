// Stand-in of the speech assistant plug-in's speech player component (no audio output).
using System;
using UnityEngine;

namespace baidu.VR.SpeechAsistant
{
    // The speech player of a window; a test raises AudioStop by invoking the field.
    public class AudioPlay : MonoBehaviour
    {
        public Action AudioStop;
    }
}
