// Stand-in for Unity's audio: plain state, nothing is heard; each play is reported to the host.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play()
        {
            isPlaying = clip != null;
            if (isPlaying)
                Host.OnSoundPlayed(clip);
        }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => Host.OnSoundPlayed(clip);
    }

    public class AudioLowPassFilter : Behaviour
    {
    }
}
