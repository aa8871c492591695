/*
 * Base class for spells such as Bomb, Hummer and Lightning. It holds the spell's texture, sound,
 * glow and particle prefab, toggles the glow on selection, and plays hit effects from a pool of
 * particle systems. Cast, Decrease, GetCount and Used are virtual and do nothing here; each spell
 * overrides the ones it needs.
 */
using System.Collections.Generic;
using Assets.Script.Battle;
using Assets.Script.Tools;
using Elemental_Warlords.Battle;
using UnityEngine;

namespace Assets.Script.Special
{
    public class Magick : MonoBehaviour
    {
        public Texture MagickTexture;
        public AudioSource FXSound;
        public AlphaSwitch Glow;
        public ParticleSystem FX;
        /// <summary>
        /// Pool of clones of FX, grown only when every existing clone is still alive.
        /// </summary>
        private List<ParticleSystem> m_FX = new List<ParticleSystem>();

        public virtual bool Cast(Elemental_Warlords.Battle.Battle _Field, Cell _Cell, DataHandler _Handler)
        {
            return false;
        }

        public void ShowFX(Vector3 _Pos)
        {
            ShowFX(_Pos.x, _Pos.y, _Pos.z);
        }

        public virtual void Start()
        {
            Glow.Swich(false, 2);
            AudioControl.AddSound(FXSound);
        }

        public virtual void Decrease()
        {
        }

        public void Select()
        {
            Glow.Swich(true, 2);
        }

        public void Deselect()
        {
            Glow.Swich(false, 2);
        }

        public void ShowFX(float x, float y, float z)
        {
            ParticleSystem NewFX = null;
            FXSound.Play();
            // Reuses the first clone that has finished playing, so repeated hits do not create a
            // new system each time.
            foreach(ParticleSystem fx in m_FX)
            {
                if (!fx.IsAlive())
                {
                    NewFX = fx;
                    break;
                }
            }
            if (NewFX == null)
            {
                NewFX = (ParticleSystem)Instantiate(FX);
                m_FX.Add(NewFX);
            }
            // Placed 12 units further in z than the given position. Simulate(0) rewinds a reused
            // system before Play restarts it together with its children.
            NewFX.transform.position = new Vector3(x, y, z + 12);
            NewFX.Simulate(0);
            NewFX.Play(true);             
        }

        public virtual int GetCount()
        {
            return 0;
        }

        public virtual void Used(DataHandler _Handler)
        {
        }
    }
}
