/*
 * Collects gems in a public list, in the order they are added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.Battle
{
    public class DestroyedGems
    {
        public List<Gem> m_Gems = new List<Gem>();

        public void Add(Gem _Gem)
        {
            m_Gems.Add(_Gem);
        }
    }
}
