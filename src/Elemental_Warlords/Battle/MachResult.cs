/*
 * Holds the match lengths in a column and in a row, and keeps the largest value ever assigned,
 * starting from zero. The comparison operators and Equals look only at that maximum. E.g. new
 * MachResult(3, 2) gives Max 3, and setting InColumn to 1 afterwards still leaves Max 3.
 */
using Assets.Script.Battle;
using UnityEngine;

namespace Elemental_Warlords.Battle
{
    public class MachResult
    {
        private int m_InColumn;
        private int m_InRow;

        private int m_Max;

        public MachResult(int _InColumn, int _InRow)
        {
            InColumn = _InColumn;
            InRow = _InRow;
        }

        public int InColumn
        {
            get { return m_InColumn; }
            set
            { 
                m_InColumn = value;
                // Max never decreases, and negative values leave it at 0 at the lowest.
                m_Max = m_InColumn <= m_Max ? m_Max : m_InColumn; 
            }
        }

        public int InRow
        {
            get { return m_InRow; }
            set
            {
                m_InRow = value;
                m_Max = m_InRow <= m_Max ? m_Max : m_InRow;
            }
        }

        public int Max()
        {
            return m_Max;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            // Goes through the overloaded ==, so results with the same maximum are equal even if
            // their column and row differ.
            return this == (MachResult)obj;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Both operands must be non-null, as with every operator here, because each reads m_Max
        /// directly.
        /// </summary>
        public static bool operator >(MachResult _Lv, MachResult _Rv)
        {
            return _Lv.m_Max > _Rv.m_Max;
        }

        public static bool operator <(MachResult _Lv, MachResult _Rv)
        {
            return _Lv.m_Max < _Rv.m_Max;
        }

        /// <summary>
        /// Unlike Equals, this does no null check, so a null operand throws.
        /// </summary>
        public static bool operator ==(MachResult _Lv, MachResult _Rv)
        {
            return _Lv.m_Max == _Rv.m_Max;
        }

        public static bool operator !=(MachResult _Lv, MachResult _Rv)
        {
            return _Lv.m_Max != _Rv.m_Max;
        }

    }
}
