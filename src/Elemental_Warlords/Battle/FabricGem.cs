/*
 * Stores Gem prototypes under sequential keys from 0 in the order added and hands them out at
 * random. GetRandom remembers the name of its previous pick so two calls in a row never return the
 * same GemName; the Add calls return the store for chaining.
 */
using Assets.Script.Battle;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elemental_Warlords.Battle
{
    public class FabricGem
    {
        private Dictionary<int, Gem> m_Map;
        private string m_PrevName = string.Empty;

        public FabricGem()
        {
            m_Map = new Dictionary<int, Gem>();
        }

        public FabricGem Add(Gem _Item)
        {
            m_Map.Add(m_Map.Count, _Item);
            return this;
        }
        public FabricGem Add(List<Gem> _Items)
        {
            foreach (Gem item in _Items)
            {
                if (item != null)
                {
                    m_Map.Add(m_Map.Count, item);
                }
            }
            return this;
        }
        /// <summary>
        /// Draws again until the name differs from the previous pick. If every stored gem has that
        /// name, as with a single gem, the loop does not end.
        /// </summary>
        public Gem GetRandom()
        {

            Gem pick = m_Map[UnityEngine.Random.Range(0, m_Map.Count)];
            while (pick.GemName == m_PrevName)
                pick = m_Map[UnityEngine.Random.Range(0, m_Map.Count)];
            m_PrevName = pick.GemName;
            return pick;
        }

        public List<Gem> GetObjectList()
        {
            return new List<Gem>(m_Map.Values);
        }

    }
}
