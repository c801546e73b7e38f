// The framework's sound: one source for the background music, one for the effects, and the sound on/off switch.
using UnityEngine;

namespace torveNia
{
    public class SoundManager : MonoBehaviour
    {
        static SoundManager instance;
        static bool soundsOn = true;

        AudioSource background;
        AudioSource effects;

        void Awake()
        {
            instance = this;
            background = gameObject.AddComponent<AudioSource>();
            background.loop = true;
            effects = gameObject.AddComponent<AudioSource>();
            background.mute = !soundsOn;
            effects.mute = !soundsOn;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>Plays a sound effect, e.g. "Sfx/UI/强化".</summary>
        public static void Play(string path)
        {
            if (instance == null)
            {
                return;
            }
            instance.effects.PlayOneShot(Resources.Load<AudioClip>(path));
        }

        /// <summary>The click of an ordinary button.</summary>
        public static void PlayCommonUI()
        {
            Play("Sfx/UI/按键音");
        }

        /// <summary>Loops a piece of music, e.g. "Music/主界面", in place of the one playing.</summary>
        public static void PlayBackground(string path)
        {
            if (instance == null)
            {
                return;
            }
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

        /// <summary>Turns all sound off, or on again.</summary>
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
