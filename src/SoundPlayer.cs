using UnityEngine;

namespace ShadowPlay
{
    public enum SFX
    {
        LightsourceDrag,
        BallBump,
        BallDead,
        StageIn,
        StageOut,
        GravityChange,
        Jumppad,
        StarGet,
        SwitchPass,
        ButtonClick,
    }

    // Title, then one per theme in stages.xml's order.
    public enum BGM
    {
        Title = 0,
        Halloween,
        Christmas,
        Undersea,
        Universe,
        Mountain,
    }

    // Plays the clips "Sounds/<name>" from one object kept across scenes.
    public static class SoundPlayer
    {
        private static GameObject player;
        private static AudioSource sfxSource;
        private static AudioSource bgmSource;
        private static AudioLowPassFilter muffle;
        private static BGM currentBGM;

        private static void Setup()
        {
            if (player != null)
                return;
            player = new GameObject("SoundPlayer");
            Object.DontDestroyOnLoad(player);
            sfxSource = player.AddComponent<AudioSource>();

            // The music has its own child, so its filter muffles the music only.
            var music = new GameObject("BGM");
            music.transform.SetParent(player.transform);
            bgmSource = music.AddComponent<AudioSource>();
            bgmSource.loop = true;
            muffle = music.AddComponent<AudioLowPassFilter>();
            muffle.enabled = false;
        }

        public static void PlaySFX(SFX sfx)
        {
            Setup();
            sfxSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + sfx));
        }

        public static void PlayBGM(BGM bgm)
        {
            Setup();
            // The same music keeps playing instead of starting over.
            if (currentBGM == bgm && bgmSource.isPlaying)
                return;
            currentBGM = bgm;
            bgmSource.clip = Resources.Load<AudioClip>("Sounds/" + bgm);
            bgmSource.Play();
        }

        // Muffles the music while physics is paused.
        public static void SetMuffle(bool on)
        {
            Setup();
            muffle.enabled = on;
        }
    }
}
