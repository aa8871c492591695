/*
 * Every frame sets this object's shader to On or Off from AudioControl, following the music flag
 * when Music is set and the sounds flag otherwise, so the icon tracks the audio settings.
 */
using Assets.Script.Tools;
using UnityEngine;

namespace Assets.Script.Special
{
    public class OnOffAudio : MonoBehaviour
    {
        public Shader On;
        public Shader Off;
        public bool Music;

        public void Update()
        {
            {
                if (Music)
                {
                    renderer.material.shader = (!AudioControl.EnableMusic) ? Off : On;
                }
                else
                {
                    renderer.material.shader = (!AudioControl.EnableSounds) ? Off : On;
                }
            }
        }
    }
}
