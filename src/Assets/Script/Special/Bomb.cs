/*
 * A spell that destroys the gem in the chosen cell and its up to eight neighbours, with a shared
 * static charge count shown in a TextMesh. Cast checks the charge and the target gem and clips a
 * 3x3 box to the field. For each cell in the box whose gem is not settling, moving or unblowable,
 * it plays the effect, destroys the gem and reports it to the DataHandler. The static m_This, set
 * in Start, is the instance whose effect and text are used.
 */
using UnityEngine;
using System;
using Elemental_Warlords;
using Elemental_Warlords.Battle;
using Assets.Script.Battle;
using Assets.Script.Tools;

namespace Assets.Script.Special
{
    class Bomb : Magick
    {
        /// <summary>
        /// Static, so the count is shared by every Bomb and is not reset by Start.
        /// </summary>
        public static int CastCount = 5;
        public TextMesh CastCountOutput;
        public static Bomb m_This;

        public override bool Cast(Elemental_Warlords.Battle.Battle _Field, Cell _Cell, DataHandler _Handler)
        {
            if (CastCount <= 0)
                return false;

            // The centre gem must pass the same checks as the neighbours, so a successful cast
            // always destroys at least that gem.
            if (_Cell.CellGem.InLatency() || _Cell.CellGem.IsMove || !_Cell.CellGem.EnableToBlow)
                return false;

            int x1, x2, y1, y2;
            x1 = _Cell.CellGem.i - 1;
            x2 = _Cell.CellGem.i + 1;
            y1 = _Cell.CellGem.j - 1;
            y2 = _Cell.CellGem.j + 1;
            // Clipping keeps the box inside the grid: i is bounded by Rows and j by Collums. For a
            // gem at i 0, j 4 on an 8 by 8 field, the box is rows 0 to 1 and columns 3 to 5, six
            // cells.
            x1 = Math.Max(0, x1);
            y1 = Math.Max(0, y1);
            x2 = Math.Min(_Field.Rows() - 1, x2);
            y2 = Math.Min(_Field.Collums() - 1, y2);
            for (int i = x1; i <= x2; i++)
            {
                for (int j = y1; j <= y2; j++)
                {
                    Cell cell = _Field.GetCell(i, j);
                    if (cell.CellGem.InLatency() || cell.CellGem.IsMove || !cell.CellGem.EnableToBlow)
                        continue;

                    m_This.ShowFX(cell.CellGem.transform.position);
                    _Field.Destroy(cell.CellGem.i, cell.CellGem.j);
                    _Handler.AddGems(cell.CellGem.GemName, 1);
                    _Handler.CollectSpecial(cell.CellGem);
                    DestroyedGems stat = new DestroyedGems();
                    stat.Add(cell.CellGem);
                    _Handler.FlowTextAt(stat, 1, cell.CellGem.GemColor);
                }
            }
            // One charge is spent per cast however many gems were destroyed.
            _Handler.Dock.Conditions.BombLost++;
            _Field.PlayBreak();
            CastCount--;
            UpdateText();
            return true;
        }

        public static Bomb This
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

        /// <summary>
        /// Spends a charge without casting.
        /// </summary>
        public override void Decrease()
        {
            CastCount--;
            UpdateText();
        }

        public override int GetCount()
        {
            return CastCount;
        }

        /// <summary>
        /// Counts a use in the level conditions without changing CastCount.
        /// </summary>
        public override void Used (DataHandler _Handler)
        {
 	        _Handler.Dock.Conditions.BombLost++;
        }

        /// <summary>
        /// Needs Start to have run, since it writes through m_This.
        /// </summary>
        public static void UpdateText()
        {
            m_This.CastCountOutput.text = CastCount.ToString();
        }
    }
}
