/*
 * Models a lockable cover layer whose state is copied from template covers. Asset copies a
 * template's lock level, type, material and next level, and caches its destroy effect's materials.
 * Unlock either swaps in the next-level template or lowers the lock level by one. PlayFX applies
 * the cached materials to a single effect instance and replays it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Script.Battle
{
    public class Cover : MonoBehaviour
    {
        public int LockLvl;
        public string Type;
        public bool Transparent;
        public Cover NextLvl;
        public ParticleSystem Destroy_FX;
        private ParticleSystem m_DestroyFX;
        private Cell m_Cell;
        private System.Collections.Generic.List<UnityEngine.Material> m_FXMaterials = new List<Material>();
        public Cover(Cell _Cell)
        {
            m_Cell = _Cell;
        }
        public Cell Cell
        {
            set { m_Cell = value; }
            get { return m_Cell; }
        }
        public void Asset(Cover _RV)
        {
            // The effect is instantiated only on the first Asset call that has an effect, and
            // later template swaps reuse that instance.
            if (m_DestroyFX == null && _RV.Destroy_FX != null)
            {
                m_DestroyFX = UnityEngine.Object.Instantiate(_RV.Destroy_FX) as ParticleSystem;
            }
            LockLvl = _RV.LockLvl;
            Type = _RV.Type;
            NextLvl = _RV.NextLvl;
            Transparent = _RV.Transparent;
            renderer.material = _RV.renderer.material;
            if (_RV.Destroy_FX != null)
            {
                AssetFXMaterials(_RV.Destroy_FX);
            }
            // A transparent cover hides its object, but its lock level still counts in IsLocked.
            gameObject.SetActive(!Transparent);
        }
        public bool IsLocked()
        {
            return LockLvl > 0;
        }
        public bool Unlock()
        {
            if (LockLvl > 0)
            {
                // With a next level, all fields come from that template instead of decrementing,
                // so the lock level is whatever the template holds. The method returns true only
                // when the level ends at 0.
                if (NextLvl != null)
                {
                    Asset(NextLvl);
                }
                else
                {
                    LockLvl--;
                }
            }
            return LockLvl == 0;
        }
        public void AssetFXMaterials(ParticleSystem _Root)
        {
            if (m_FXMaterials == null)
            {
                m_FXMaterials = new List<Material>();
            }

            // The list keeps the root material at index 0 and child i's material at i + 1. With an
            // empty list and 2 children, it appends 3 entries; a longer list is overwritten in
            // place.
            if (m_FXMaterials.Count <= _Root.transform.childCount)
            {
                m_FXMaterials.Add(_Root.renderer.material);
                for (int i = 0; i < _Root.transform.childCount; ++i )
                {
                    m_FXMaterials.Add(_Root.transform.GetChild(i).renderer.material);
                }
            }
            else
            {
                m_FXMaterials[0] = _Root.renderer.material;
                for (int i = 0; i < _Root.transform.childCount; ++i)
                {
                    m_FXMaterials[i + 1] = _Root.transform.GetChild(i).renderer.material;
                }
            }
        }
        public void AssetMaterialToFX()
        {
            // This relies on the same index layout as AssetFXMaterials, with one list entry per
            // child after the root.
            m_DestroyFX.renderer.material = m_FXMaterials[0];
            for (int i = 0; i < m_DestroyFX.transform.childCount; ++i)
            {
                m_DestroyFX.transform.GetChild(i).renderer.material = m_FXMaterials[i + 1];
            }
        }

        public void PlayFX()
        {
            if (m_DestroyFX != null)
            {
                AssetMaterialToFX();
                m_DestroyFX.transform.position = transform.position + new Vector3(0, 0, 10);
                // Simulating to time zero with restart resets the system and its children before
                // Play.
                m_DestroyFX.Simulate(0, true, true);
                m_DestroyFX.Play();
            }
        }
        public void DestroyFX()
        {
            if (NextLvl != null)
            {
                // The next level's material is shown at once, before the effect plays.
                renderer.material = NextLvl.renderer.material;
            }
            PlayFX();
        }

    }
}
