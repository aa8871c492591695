using System.Collections.Generic;

namespace Assets.Script.Tools
{
    /// <summary>
    /// Hands out values in shuffled cycles: every current and retired value is returned once before
    /// any value repeats. Current values are kept in m_Items. IncGarbage moves the oldest one into
    /// m_Garbage, and retired values are drawn only after every current value has been used in the
    /// cycle. The two used lists hold list indices, not values. Add and IncGarbage reset the
    /// history and make the newest value the next pick.
    /// </summary>
    class SpecialRandom
    {
    /// <summary>
    /// Index into m_Items tried first on the next pick; it is redrawn at random after every pick.
    /// </summary>
    private int m_Preferred;
            
    private List<int> m_Items = new List<int>();
    private List<int> m_Used = new List<int>();
        private List<int> m_Garbage = new List<int>();
            
        private List<int> m_UsedGarbage = new List<int>();
            
    public void Add(int _Val)
    {
        m_Items.Add(_Val);
        m_Preferred = m_Items.Count - 1;
        m_Used.Clear();
    }
            
        public void IncGarbage()
        {
        	if(m_Items.Count == 0)
            {
              return; 
            }
       		// Removing index 0 shifts every remaining item down by one, so the stored indices no
       		// longer match and both histories are cleared.
       		m_Garbage.Add(m_Items[0]);
            m_Items.RemoveAt(0);
        		m_Used.Clear();
            m_UsedGarbage.Clear();
            m_Preferred = m_Items.Count - 1;
        }
            
        public void SetupRandom()
        {
        	m_Preferred = UnityEngine.Random.Range(0, m_Items.Count - 1);
        }
            
    public int GetRandom()
    {
        if (m_Items.Count == 0 && m_Garbage.Count == 0)
        {
            return 0;
        }
                
        int index = m_Preferred;
                int picked = 0;
                
        // Unity's integer Range excludes its upper bound, so the next starting index falls in
        // 0..Count-2.
        m_Preferred = UnityEngine.Random.Range(0, m_Items.Count - 1);
                
        if (m_Used.Count >= m_Items.Count && m_UsedGarbage.Count >= m_Garbage.Count)
        {
            // After a full cycle the last used index is kept, where there is another value to
            // pick, so the next pick does not repeat it right away.
            int last = m_Used.Count > 0 ? m_Used[m_Used.Count-1] : -1;
            m_Used.Clear();
                    m_UsedGarbage.Clear();
            if (last >= 0 && m_Items.Count + m_Garbage.Count > 1)
            {
                m_Used.Add(last);
            }
        }
        // Retired values are drawn only once every current value has been used; this also covers
        // an empty m_Items.
        if (m_Used.Count >= m_Items.Count)
        {
                		// get from garbage
                		index = UnityEngine.Random.Range(0, m_Garbage.Count - 1);
                		if(m_UsedGarbage.Count >= m_Garbage.Count)
                		{
                			m_UsedGarbage.Clear();
                		}
                		while (m_UsedGarbage.Contains(index))
                		{
                			index++;
                			if (index >= m_Garbage.Count)
                			{
                				index = 0;
                			}
                		}
                		if(!m_UsedGarbage.Contains(index))
                		{
                			m_UsedGarbage.Add(index);
                		}
                		picked = m_Garbage[index];
        }
        else
        {
                		// Example: with A, B, C used as indices 2, 0, 1, the cycle resets keeping
                		// 1, so a preferred index of 1 walks on to 2 and returns C rather than B
                		// again.
                		while (m_Used.Contains(index))
                        {
                            index++;
                            if (index >= m_Items.Count)
                            {
                                index = 0;
                            }
                        }
                		picked = m_Items[index];
                        if(!m_Used.Contains(index))
                        {
                        	m_Used.Add(index);
                        }
        }
        			return picked;
        }
                
        public void Clear()
        {
            m_Items.Clear();
                    m_Garbage.Clear();
            m_Used.Clear();
                    m_UsedGarbage.Clear();
        }
                
        public void ClearHistory()
        {
                m_Used.Clear();
                    m_UsedGarbage.Clear();
                    m_Preferred = m_Items.Count - 1;
        }
    }
}
