// Stand-in for Unity's engine API: AudioClip, AudioSource, AudioType, AudioDataLoadState.
// There is no sound: clips are blank (length 0, loaded) and sources keep their play state.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public enum AudioType
    {
        MPEG = 13,
        OGGVORBIS = 14,
    }

    public class AudioClip : Object
    {
        private AudioDataLoadState _loadState = AudioDataLoadState.Loaded;

        public AudioDataLoadState loadState { get { return _loadState; } }

        /// <summary>Seconds of sound: none in a blank clip.</summary>
        internal float _length;

        public bool UnloadAudioData()
        {
            _loadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private double _playStart;
        private int _playFrame;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume { get; set; } = 1f;

        /// <summary>A looping source plays until stopped; another plays its clip's length (at least the frame it started).</summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || clip == null) return false;
                if (loop || Time.frameCount == _playFrame) return true;
                return Time._time < _playStart + clip._length;
            }
        }

        public void Play()
        {
            _playing = true;
            _playStart = Time._time;
            _playFrame = Time.frameCount;
        }

        /// <summary>
        /// Nothing is heard or tracked here, whereas Unity plays the clip once, scaled by
        /// volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // a one-shot mixes in without changing the source's clip or state
        }

        public void Stop()
        {
            _playing = false;
        }
    }
}
