// Stand-in of the app's audio layer (Baidu.VR.Zion.Global audio manager and definitions); no sound is played.
using UnityEngine;

namespace Baidu.VR.Zion.Global
{
    public enum SoundType
    {
        BG, Effect, Voice,
    }

    public enum AudioOrigin
    {
        _2D, _3D,
    }

    /// <summary>Marks an audio source with its kind for the audio manager.</summary>
    public class AudioDefinition : MonoBehaviour
    {
        public GameObject originGo;
        public SoundType soundType;
        public AudioOrigin originType;
    }

    /// <summary>The app's volumes: values are kept, nothing is heard.</summary>
    public class AudioManager
    {
        public float DefaultVolumeBG { get; set; } = 1f;
        public float DefaultVolumeEffect { get; set; } = 1f;
        public float VolumeBG { get; private set; } = 1f;
        public float VolumeEffect { get; private set; } = 1f;
        public bool IgnoreLoadEnd { get; set; }

        public void UpdateVolumeBG(float volume) => VolumeBG = volume;
        public void UpdateVolumeEffect(float volume) => VolumeEffect = volume;

        public void SetVolumeBack()
        {
            VolumeBG = DefaultVolumeBG;
            VolumeEffect = DefaultVolumeEffect;
        }
    }
}
