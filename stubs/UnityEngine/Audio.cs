// Stand-in for UnityEngine's AudioClip, AudioSource and AudioListener (silent, timed on simulated time).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip() { }

        /// <summary>
        /// Every clip lasts one second unless its length is set, while in Unity the length comes
        /// from the audio data.
        /// </summary>
        public float length { get; internal set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        float playEnd = float.NegativeInfinity;
        float oneShotEnd = float.NegativeInfinity;
        bool playingLoop;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                return playingLoop || Time.time < playEnd || Time.time < oneShotEnd;
            }
        }

        float Duration(AudioClip c)
        {
            float p = pitch == 0f ? 1f : System.Math.Abs(pitch);
            return c.length / p;
        }

        public void Play()
        {
            playingLoop = false;
            playEnd = float.NegativeInfinity;
            if (clip == null || !isActiveAndEnabled) return;
            if (loop) playingLoop = true;
            else playEnd = Time.time + Duration(clip);
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled) return;
            float end = Time.time + Duration(clip);
            if (end > oneShotEnd) oneShotEnd = end;
        }

        public void Stop()
        {
            playingLoop = false;
            playEnd = float.NegativeInfinity;
            oneShotEnd = float.NegativeInfinity;
        }
    }

    public class AudioListener : Behaviour { }
}
