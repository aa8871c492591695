/*
 * Fades the volume of the AudioSource on the same object between 0 and 1. Swich sets a direction
 * and a speed. Update then moves the volume by speed per second, clamps it, and stops at the
 * target end. Unlike ColorSwitch, the fade starts from the source's current volume. CheckSrc
 * fetches the source lazily, so these methods also work when called before Start.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    public class SoundFade : MonoBehaviour, IBusy
    {
            
        private int m_State;
        private float m_Speed;
        private float m_Volume;
            
        private AudioSource m_AudioSrc;
            
        // Use this for initialization
            
        public void Start()
        {
            CheckSrc();
        }
            
        public void InstantSwitch(bool _OnOff)
        {
            m_Volume = _OnOff ? 1 : 0;
            ApplyVolume();
        }
            
        public void Swich(bool _OnOff, float _Speed)
        {
            CheckSrc();
            m_State = _OnOff ? 1 : -1;
            m_Speed = _Speed;
            // Because the fade starts from the current volume, switching on from 0.4 at speed 2
            // reaches 1 after 0.3 seconds.
            m_Volume = m_AudioSrc.volume;
        }
            
        public void Update()
        {
            if (m_State == 0)
            {
                return;
            }
                    
            float delta = m_State * Time.deltaTime * m_Speed;
            
            if (m_Volume + delta > 1.0f)
            {
                delta = 1.0f - m_Volume;
            }
            else if (m_Volume + delta < 0.0f)
            {
                delta = -m_Volume;
            }
            
            m_Volume += delta;
            
            if (m_Volume >= 1.0f)
            {
                m_Volume = 1.0f;
                m_State = m_State > 0 ? 0 : m_State;
            }
            else if (m_Volume <= 0.0f)
            {
                m_Volume = 0.0f;
                m_State = m_State < 0 ? 0 : m_State;
            }
            
            ApplyVolume();
        }
            
        void ApplyVolume()
        {
            CheckSrc();
            m_AudioSrc.volume = m_Volume;
        }
            
        void CheckSrc()
        {
            if (m_AudioSrc == null)
            {
                m_AudioSrc = GetComponent<AudioSource>();
            }
        }
            
        public bool Busy() { return m_State != 0; }
        
        public void Play()
        {
            CheckSrc();
            // A source that is already playing is left alone, so calling Play repeatedly does not
            // restart the clip.
            if(!m_AudioSrc.isPlaying)
            {
                m_AudioSrc.Play();    
            }
        }
                
        public void Stop()
        {
            CheckSrc();
            m_AudioSrc.Stop();
        }

        /// <summary>
        /// Returns null until Start or another method has fetched the source.
        /// </summary>
        public AudioSource AudioSrc()
        {
        	return m_AudioSrc;
        }
    };
}
