/*
 * A clickable object that breaks after four hits. Reset arms it, and each click on its own
 * collider calls Hit, which grows the sprite, swaps the texture and plays sound and particles.
 * IsReady reports when it is broken.
 */
using UnityEngine;
using Assets.Script.Battle;

namespace Assets.Script.Special
{
    public class Crack : MonoBehaviour
    {

        public Transform CrackSprite;
        public Transform Target;
        public Texture Stage1;
        public Texture Stage2;
        public AudioSource CrackSound;
        public ParticleSystem FX;
        /// <summary>
        /// Starts at 0, so until Reset is called Hit does nothing and IsReady is true.
        /// </summary>
        private int m_Counter = 0;

        public void Reset()
        {
            m_Counter = 4;
            CrackSprite.renderer.material.mainTexture = Stage1;
            // 0.6 is the scale Hit's formula gives for a count of 4.
            transform.localScale = Vector3.one * 0.6f;
            Target.renderer.enabled = true;
        }

        public void Hit()
        {
            if (m_Counter == 0)
                return;

            m_Counter--;
            if (m_Counter == 1)
            {
                CrackSprite.renderer.material.mainTexture = Stage2;
            }
            if (m_Counter == 0)
            {
                Target.renderer.enabled = false;
            }
            // Scale grows by 0.1 per hit: 3 hits left gives 0.7, 2 gives 0.8, 1 gives 0.9 and the
            // final hit gives 1.0.
            transform.localScale = Vector3.one * ((10 - m_Counter) / 10.0f);
            PlayFX();
        }

        private void PlayFX()
        {
            CrackSound.Play();
            FX.Emit(10);
            // Also emits on the first child's particle system, so FX needs at least one child with
            // a ParticleSystem.
            FX.transform.GetChild(0).GetComponent<ParticleSystem>().Emit(4);
        }

        public bool IsReady
        {
            get
            {
                return m_Counter == 0;
            }
        }


        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit = new RaycastHit();
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit))
                {
                    if (hit.transform == transform)
                    {
                        Hit();
                    }
                }
            }
        }
    }
}
