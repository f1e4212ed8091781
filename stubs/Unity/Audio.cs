// Stand-in for Unity's AudioSource and AudioClip: the source holds its settings and counts as playing for the
// clip's length (or until stopped); nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float playEnd;
        float oneShotEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime < playEnd) || Time.unscaledTime < oneShotEnd;

        float Duration(AudioClip c) => c.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);

        public void Play()
        {
            playing = true;
            if (clip != null) playEnd = Time.unscaledTime + Duration(clip);
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + Duration(clip));
        }
    }
}
