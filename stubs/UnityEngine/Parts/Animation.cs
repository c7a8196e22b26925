// Stand-in of the engine's animation components: states and parameters are stored, no pose is computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;

        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name) => !string.IsNullOrEmpty(name) && name == stateName;
    }

    /// <summary>Holds the current state of each layer and the parameters. No clips are loaded, so each
    /// state lasts one second (what the engine gives a state without motion): its normalized time grows
    /// by <see cref="speed"/> per second of game time and by <see cref="Update"/>.</summary>
    public class Animator : Behaviour
    {
        private const float StateLength = 1f;

        private sealed class Layer
        {
            public string state;
            public float normalizedStart;
            public float startTime;
        }

        private Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
        private Dictionary<string, object> parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;

        internal override void Cloned(Component original, Func<object, object> copy)
        {
            var own = new Dictionary<int, Layer>();
            foreach (var pair in layers)
            {
                own[pair.Key] = new Layer { state = pair.Value.state, normalizedStart = pair.Value.normalizedStart, startTime = pair.Value.startTime };
            }
            layers = own;
            parameters = new Dictionary<string, object>(parameters);
        }

        private Layer GetLayer(int layer)
        {
            layer = Math.Max(layer, 0);
            if (!layers.TryGetValue(layer, out Layer l))
            {
                layers[layer] = l = new Layer { state = "" };
            }
            return l;
        }

        private float NormalizedTime(Layer l) => l.normalizedStart + (Time.time - l.startTime) * speed / StateLength;

        /// <summary>Enters the state; without a time given, a state already playing goes on.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Layer l = GetLayer(layer);
            if (float.IsNegativeInfinity(normalizedTime) && l.state == stateName)
            {
                return;
            }
            l.state = stateName;
            l.normalizedStart = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            l.startTime = Time.time;
        }

        /// <summary>Enters the state at once: there is no pose to blend.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateName, layer, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = GetLayer(layerIndex);
            return new AnimatorStateInfo { stateName = l.state, normalizedTime = NormalizedTime(l), length = StateLength };
        }

        /// <summary>Moves every layer's state on by deltaTime seconds.</summary>
        public void Update(float deltaTime)
        {
            foreach (Layer l in layers.Values)
            {
                l.normalizedStart += deltaTime * speed / StateLength;
            }
        }

        public void StopPlayback()
        {
        }

        public void SetFloat(string name, float value) => parameters[name] = value;
    }

    /// <summary>The legacy animation component. It holds no clips, so Play finds nothing and returns false; the clips asked for are recorded ("" for the default clip).</summary>
    public class Animation : Behaviour
    {
        public List<string> Played { get; } = new List<string>();

        public bool Play()
        {
            Played.Add("");
            return false;
        }

        public bool Play(string animation)
        {
            Played.Add(animation);
            return false;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get => system.duration;
                set => system.duration = value;
            }
        }

        private float duration = 5f;

        public MainModule main => new MainModule(this);
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }

    /// <summary>Holds no timeline: while playing, its time runs on with game time from initialTime.</summary>
    public class PlayableDirector : Behaviour
    {
        private bool playing;
        private double startTime;
        private double baseTime;

        public double initialTime { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; }

        public double time
        {
            get => playing ? baseTime + (Time.time - startTime) : baseTime;
            set
            {
                baseTime = value;
                startTime = Time.time;
            }
        }

        public void Play()
        {
            baseTime = initialTime;
            startTime = Time.time;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            baseTime = initialTime;
        }
    }
}
