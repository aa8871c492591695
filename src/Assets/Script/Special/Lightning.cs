/*
 * A spell that strikes up to 18 random gems anywhere on the field, using the chosen cell only as a
 * validity check. Cast picks random cells and skips gems that are settling, moving, unblowable or
 * already marked NeedToDestroy. For each accepted gem it plays the effect, destroys it and reports
 * it to the DataHandler, then spends one static charge.
 */
using System;
using Assets.Script.Battle;
using Elemental_Warlords.Battle;
using UnityEngine;

namespace Assets.Script.Special
{
    class Lightning : Magick
    {
        public static int CastCount = 5;
        public TextMesh CastCountOutput;
        public static Lightning m_This;

        public override bool Cast(Elemental_Warlords.Battle.Battle _Field, Cell _Cell, DataHandler _Handler)
        {
            if (CastCount <= 0)
                return false;

            // The clicked gem must be valid for the cast to go ahead, but it is not destroyed
            // unless a random pick lands on it.
            if (_Cell.CellGem.InLatency() || _Cell.CellGem.IsMove || !_Cell.CellGem.EnableToBlow)
                return false;

            // Retry budget shared by the whole cast. Each pick costs one, and a rejected pick
            // retries its slot only while the budget is above zero. The loop therefore makes at
            // most 18 + 999 = 1017 picks.
            int picksLeft = 1000;
            for (int i = 0; i < 18; i++)
            {
                picksLeft--;
                // Unity's integer Random.Range excludes its upper bound, so picks stay inside the
                // grid.
                int x = UnityEngine.Random.Range(0, _Field.Rows());
                int y = UnityEngine.Random.Range(0, _Field.Collums());
                Cell cell = _Field.GetCell(x, y);
                if (cell.CellGem.InLatency() || cell.CellGem.IsMove || !cell.CellGem.EnableToBlow || cell.CellGem.NeedToDestroy)
                {
                    if (picksLeft > 0)
                    {
                        i--;
                        continue;
                    }
                    else
                    {
                        // Once the budget is gone, a rejected pick uses up its slot, so fewer than
                        // 18 gems can be hit on a busy field.
                        continue;
                    }
                }
                m_This.ShowFX(cell.CellGem.transform.position);
                _Field.Destroy(cell.CellGem.i, cell.CellGem.j);
                DestroyedGems stat = new DestroyedGems();
                stat.Add(cell.CellGem);
                _Handler.FlowTextAt(stat, 1, cell.CellGem.GemColor);
                _Handler.AddGems(cell.CellGem.GemName, 1);
                _Handler.CollectSpecial(cell.CellGem);

            }
            // The charge is spent even if no random pick was accepted.
            _Handler.Dock.Conditions.LightningLost++;
            _Field.PlayBreak();
            CastCount--;
            UpdateText();
            return true;
        }

        public static Lightning This
        {
            get
            {
                return m_This;
            }
        }

        public override int GetCount()
        {
            return CastCount;
        }

        public override void Used(DataHandler _Handler)
        {
            _Handler.Dock.Conditions.LightningLost++;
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
    }
}
