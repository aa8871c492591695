/*
 * Plain save data: UpgradeSave copies one upgrade item's bought flag, level, cost, cost overhead
 * and lock state. GameData groups a list of these with counters for bombs, hummers, lightning,
 * money, day and event values.
 */
using System.Collections.Generic;

namespace Assets.Script.Battle
{
    public class UpgradeSave
    {
        public bool Bought;
        public int Lvl;
        public int Cost;
        public float CostOverhead;
        public bool Locked;

        /// <summary>
        /// Leaves every field at its default, for code that fills it in afterwards.
        /// </summary>
        public UpgradeSave()
        {
        }
        public UpgradeSave(Special.UpgradeItem _Item)
        {
            this.Bought = _Item.Bought();
            this.Lvl = _Item.CurrentLvl();
            this.Cost = _Item.Cost();
            this.CostOverhead = _Item.CostOverhead();
            this.Locked = _Item.IsLocked();
        }
    }
    public class GameData
    {
        public int BombsCount = 3;
        public int HummerCount = 3;
        public int LightningCount = 3;

        public int Money;
        public int Day;
        public int EventCost;
        public int Event;
        public int Condition;

        public List<UpgradeSave> Upgrades;
    }
}
