using UnityEngine;

namespace torveNia
{
    /// <summary>
    /// Static facade over one scene instance. Every call made before Awake or after destruction
    /// does nothing, except that SoundsToggle still flips the static flag.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        static SoundManager instance;
        /// <summary>
        /// Static, so the mute choice survives destroying and recreating the manager and is applied
        /// again in Awake.
        /// </summary>
        static bool soundsOn = true;

        AudioSource background;
        AudioSource effects;

        void Awake()
        {
            // The most recent Awake wins if several managers exist.
            instance = this;
            background = gameObject.AddComponent<AudioSource>();
            background.loop = true;
            effects = gameObject.AddComponent<AudioSource>();
            background.mute = !soundsOn;
            effects.mute = !soundsOn;
        }

        void OnDestroy()
        {
            // Cleared only if this is still the current instance, so an older manager's
            // destruction does not unhook a newer one.
            if (instance == this)
            {
                instance = null;
            }
        }

        //音效 如"Sfx/UI/强化"
        public static void Play(string path)
        {
            if (instance == null)
            {
                return;
            }
            // One-shots overlap each other and never interrupt the looping background source.
            instance.effects.PlayOneShot(Resources.Load<AudioClip>(path));
        }

        public static void PlayCommonUI()
        {
            Play("Sfx/UI/按键音");
        }

        //循环播放 如"Music/主界面",替换正在播放的
        public static void PlayBackground(string path)
        {
            if (instance == null)
            {
                return;
            }
            // Always restarts from the beginning, even when the same path is already playing.
            instance.background.clip = Resources.Load<AudioClip>(path);
            instance.background.Play();
        }

        public static void StopBackground()
        {
            if (instance == null)
            {
                return;
            }
            instance.background.Stop();
        }

        public static void SoundsToggle()
        {
            soundsOn = !soundsOn;
            if (instance != null)
            {
                instance.background.mute = !soundsOn;
                instance.effects.mute = !soundsOn;
            }
        }

        public static bool GetSoundsStatus()
        {
            return soundsOn;
        }
    }
}
