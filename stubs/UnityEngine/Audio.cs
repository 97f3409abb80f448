// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener), headless: nothing is heard, only the timing is kept.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Seconds; a placeholder clip lasts 1 s unless its maker says otherwise.
        public float length { get; set; } = 1f;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // Playing lasts the clip's length (scaled by pitch) in scaled time, or until Stop when looping.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool mute, loop, ignoreListenerVolume, playOnAwake = true;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float startTime;

        float Seconds(AudioClip c) => pitch == 0f ? float.PositiveInfinity : c.length / Mathf.Abs(pitch);
        bool Live => enabled && gameObject.activeInHierarchy;

        public bool isPlaying
        {
            get
            {
                if (playing && (clip == null || !loop && Time.time - startTime >= Seconds(clip))) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            playing = clip != null && Live;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }
    }
}
