/*
 * Keeps Base items under keys 0, 1, 2 and so on, in the order added, so GetRandom can pick one
 * uniformly by key; the Add calls return the store so they can be chained.
 */
using Assets.Script.Battle;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elemental_Warlords.Battle
{
    public class FabricBase
    {
        private Dictionary<int, Base> m_Map;

        public FabricBase()
        {
            m_Map = new Dictionary<int, Base>();
        }

        public FabricBase Add(Base _Item)
        {
            m_Map.Add(m_Map.Count, _Item);
            return this;
        }
        /// <summary>
        /// Skips null entries, while the single-item Add stores whatever it gets.
        /// </summary>
        public FabricBase Add(List<Base> _Items)
        {
            foreach(Base item in _Items)
            {
                if (item != null)
                {
                    m_Map.Add(m_Map.Count, item);
                }
            }
            return this;
        }
        /// <summary>
        /// Throws when the store is empty, since Range(0, 0) returns 0 and key 0 is missing.
        /// </summary>
        public Base GetRandom()
        {
            return m_Map[UnityEngine.Random.Range(0, m_Map.Count)];
        }

        public List<Base> GetObjectList()
        {
            return new List<Base>(m_Map.Values);
        }

    }
}
