/*
 * A spell that destroys only the gem in the chosen cell. Its static charge count is shared by all
 * instances and shown through the instance stored in m_This. Cast checks the charge and the gem,
 * spends a charge, then destroys the gem and reports it to the DataHandler, as Bomb does for each
 * of its cells.
 */
using Assets.Script.Battle;
using Elemental_Warlords.Battle;
using UnityEngine;

namespace Assets.Script.Special
{
    class Hummer : Magick
    {
        /// <summary>
        /// Static, so it is shared and not reset by Start.
        /// </summary>
        public static int CastCount = 500;
        public TextMesh CastCountOutput;
        public static Hummer m_This;

        public override bool Cast(Elemental_Warlords.Battle.Battle _Field, Cell _Cell, DataHandler _Handler)
        {
            if (CastCount <= 0)
                return false;

            if (_Cell.CellGem.InLatency() || _Cell.CellGem.IsMove || !_Cell.CellGem.EnableToBlow)
                return false;
                        
            // The charge is spent before the gem is destroyed, unlike Bomb and Lightning, which
            // spend it at the end.
            CastCount--;
            UpdateText();
            m_This.ShowFX(_Cell.CellGem.transform.position);
            _Field.Destroy(_Cell.CellGem.i, _Cell.CellGem.j);
            _Handler.AddGems(_Cell.CellGem.GemName, 1);
            _Handler.CollectSpecial(_Cell.CellGem);
            _Field.PlayBreak();
            DestroyedGems stat = new DestroyedGems();
            stat.Add(_Cell.CellGem);
            // Counted in the level conditions for each cast; Used adds to the same counter without
            // spending a charge.
            _Handler.Dock.Conditions.HummerLost++;
            _Handler.FlowTextAt(stat, 1, _Cell.CellGem.GemColor);
            return true;
        }

        public static Hummer This
        {
            get
            {
                return m_This;
            }
        }

        public new void Start()
        {
            base.Start();
            m_This = this;
            UpdateText();
        }

        public override void Decrease()
        {
            CastCount--;
            UpdateText();
        }

        public static void UpdateText()
        {
            m_This.CastCountOutput.text = CastCount.ToString();
        }

        public override int GetCount()
        {
            return CastCount;
        }

        public override void Used(DataHandler _Handler)
        {
            _Handler.Dock.Conditions.HummerLost++;
        }
    }
}
