// Stand-in of the Unity engine: AudioSource and AudioClip. They hold their values; no sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>The clip's length in seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>Makes a blank (silent) clip of the given length in samples.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name ?? string.Empty,
                samples = System.Math.Max(0, lengthSamples),
                channels = channels,
                frequency = frequency,
            };
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }

        /// <summary>True from Play() until Stop() (or Pause()), while the object is active and the source enabled.</summary>
        public bool isPlaying => playing && !paused && isActiveAndEnabled;

        public void Play()
        {
            playing = clip != null;
            paused = false;
            time = 0f;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        public void Pause() => paused = true;

        /// <summary>Plays a clip over whatever plays now; isPlaying does not change.</summary>
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
