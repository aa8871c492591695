/*
 * Lets one sound overlap itself by keeping clones of a sample AudioSource. Play starts the first
 * idle clone and makes another clone when all are playing. Every source is registered with
 * AudioControl, so the sound mute setting applies to each one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.Tools
{
    class AudioPool
    {
        private List<AudioSource> m_Samples = new List<AudioSource>();
        public AudioPool(AudioSource _Sample)
        {
            m_Samples.Add(_Sample);
            AudioControl.AddSound(_Sample);
        }
        public void Play()
        {
            AudioSource l_CleanSource = null;
            foreach (var item in m_Samples)
            {
                if (!item.isPlaying)
                {
                    l_CleanSource = item;
                    break;
                }
            }
            if (l_CleanSource == null)
            {
                // A new clone is parented and placed like the first sample; the pool grows and
                // never shrinks.
                l_CleanSource = UnityEngine.Object.Instantiate(m_Samples[0]) as AudioSource;
                AudioControl.AddSound(l_CleanSource);
                m_Samples.Add(l_CleanSource);
                l_CleanSource.transform.parent = m_Samples[0].transform.parent;
                l_CleanSource.transform.position = m_Samples[0].transform.position;
            }
            // Stopping before Play restarts the clip from its beginning.
            l_CleanSource.Stop();
            l_CleanSource.Play();
        }
    }
}
