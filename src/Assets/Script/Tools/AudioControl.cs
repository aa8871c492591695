/*
 * Keeps static lists of sound and music AudioSources and mutes or unmutes each group when its flag
 * is set. Each flag is saved to PlayerPrefs under "SoundEnable" or "MusicEnable". The setters also
 * flip the ButtonSwitcher icons held by the last started instance, so an AudioControl must have
 * run Start before either flag is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.Tools
{
    public class AudioControl : MonoBehaviour
    {
        static AudioControl m_This = null;
        /// <summary>
        /// Static, so registered sources are shared by every AudioControl instance.
        /// </summary>
        private static List<AudioSource> m_Sounds         = new List<AudioSource>();
        private static List<AudioSource> m_Music          = new List<AudioSource>();
        public List<ButtonSwitcher>      SoundButtons     = new List<ButtonSwitcher>();
        public List<ButtonSwitcher>      MusicButtons     = new List<ButtonSwitcher>();
        private static bool              m_EnableSounds     = true;
        private static bool              m_EnableMusic      = true;
        public void                     Start()
        {
            m_This = this;
            // Only a saved value that differs goes through the setter, which re-saves the preference
            // and toggles every registered button.
            if (PlayerPrefs.HasKey("SoundEnable") && (PlayerPrefs.GetInt("SoundEnable") > 0) != m_EnableSounds)
            {
                EnableSounds = PlayerPrefs.GetInt("SoundEnable") > 0;
            }
            if (PlayerPrefs.HasKey("MusicEnable") && (PlayerPrefs.GetInt("MusicEnable") > 0) != m_EnableMusic)
            {
                EnableMusic = PlayerPrefs.GetInt("MusicEnable") > 0;
            }
        }

        public static bool EnableMusic
        {
            get { return m_EnableMusic; }
            set 
            { 
                m_EnableMusic = value;
                PlayerPrefs.SetInt("MusicEnable", m_EnableMusic ? 1 : 0);
                foreach (AudioSource item in m_Music)
	            {
		            item.mute = !m_EnableMusic;
	            }
                // Buttons are toggled rather than set, so they match the flag only if each
                // assignment actually changes its value.
                foreach (ButtonSwitcher item in m_This.MusicButtons)
                {
                    if (item != null)
                        item.Switch();
                }
            }
        }

        public static bool EnableSounds
        {
            get { return m_EnableSounds; }
            set 
            { 
                m_EnableSounds = value;
                PlayerPrefs.SetInt("SoundEnable", m_EnableSounds ? 1 : 0);
                foreach (AudioSource item in m_Sounds)
                {
                    item.mute = !m_EnableSounds;
                }
                foreach (ButtonSwitcher item in m_This.SoundButtons)
                {
                    if(item != null)
                        item.Switch();
                }
            }
        }



        public static void AddSound(AudioSource _Sound)
        {
            if (_Sound == null)
                return;
            // A newly registered source starts muted when sounds are off.
            _Sound.mute = !m_EnableSounds;
            m_Sounds.Add(_Sound);
        }
        public static void AddMusic(AudioSource _Music)
        {
            // Music sources take the current music flag as they are registered.
            _Music.mute = !m_EnableMusic;
            m_Music.Add(_Music);
        }
    }
}
