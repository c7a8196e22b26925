// Stand-in of the engine's audio source and clip (no sound output; play position follows game time).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public class AudioClip : Object
    {
        /// <summary>A blank clip of no length (what an asset placeholder holds).</summary>
        internal AudioClip() : this(0, 1, 44100)
        {
        }

        /// <summary>For stand-ins that make clips (speech streams and the like).</summary>
        internal AudioClip(int samples, int channels, int frequency)
        {
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int samples { get; internal set; }
        public int channels { get; }
        public int frequency { get; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;
    }

    /// <summary>Play starts the position moving with <see cref="Time.time"/>; a clip that does not loop
    /// stops by itself once its length has passed. Pause keeps the position for UnPause.</summary>
    public class AudioSource : Behaviour
    {
        private bool running;
        private bool paused;
        private float offset;
        private float runStart;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        private float Elapsed => offset + (running ? Time.time - runStart : 0f);

        private bool HasSound => clip != null && clip.length > 0f && (loop || Elapsed < clip.length);

        public bool isPlaying => running && HasSound;

        public float time => (running || paused) && HasSound ? (loop ? Elapsed % clip.length : Elapsed) : 0f;

        public int timeSamples => clip == null ? 0 : Math.Min((int)(time * clip.frequency), Math.Max(clip.samples - 1, 0));

        public void Play()
        {
            offset = 0f;
            runStart = Time.time;
            running = true;
            paused = false;
        }

        public void Stop()
        {
            running = false;
            paused = false;
            offset = 0f;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                offset = Elapsed;
                running = false;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                runStart = Time.time;
                running = true;
                paused = false;
            }
        }
    }
}
