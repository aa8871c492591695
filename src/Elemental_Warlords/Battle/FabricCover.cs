/*
 * Stores Cover items under sequential keys from 0 in the order added, so GetRandom picks one
 * uniformly; both Add overloads return the store for chaining.
 */
using Assets.Script.Battle;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elemental_Warlords.Battle
{
    public class FabricCover
    {
        private Dictionary<int, Cover> m_Map;

        public FabricCover()
        {
            m_Map = new Dictionary<int, Cover>();
        }

        public FabricCover Add(Cover _Item)
        {
            m_Map.Add(m_Map.Count, _Item);
            return this;
        }
        /// <summary>
        /// Null entries in the list are left out, keeping the keys without gaps.
        /// </summary>
        public FabricCover Add(List<Cover> _Items)
        {
            foreach (Cover item in _Items)
            {
                if (item != null)
                {
                    m_Map.Add(m_Map.Count, item);
                }
            }
            return this;
        }
        /// <summary>
        /// Range's upper bound is exclusive, so keys 0 to Count-1 are possible; an empty store
        /// throws.
        /// </summary>
        public Cover GetRandom()
        {
            return m_Map[UnityEngine.Random.Range(0, m_Map.Count)];
        }

        public List<Cover> GetObjectList()
        {
            return new List<Cover>(m_Map.Values);
        }

    }
}
