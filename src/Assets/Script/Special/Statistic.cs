namespace Assets.Script.Special
{
    /// <summary>
    /// Counters and flags behind the achievements, saved as XML by AboutAchievement.
    /// </summary>
    public class Statistic
    {
        public int BottlesCollect;
        public int CocktailsCollect;
        public int MoneySpend;
        public int IceCollected;
        public int GuestsServd;
        public int MoneyGet;
        public int UpgradesBought;

        public bool AllUpgrades;
        public bool SoSlow;
        public bool FirstFly;
        public bool FirstBuy;
        public bool EndGame;
        public bool AllGuests;
    }
}
