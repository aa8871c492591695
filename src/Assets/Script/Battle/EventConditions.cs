namespace Assets.Script.Battle {
    /// <summary>
    /// Conditions that trigger events; Count must stay last as the number of entries.
    /// </summary>
    public enum EventConditions
    {
        /// <summary>
        /// Zero means no condition.
        /// </summary>
        EC_NONE = 0,
        EC_RANDOM,              // random
        EC_BRAKE_ICE,           // broke ice
        EC_BRAKE_BAD_GAMES,     // broke bad objects
        EC_BRAKE_BASE,
        EC_DOWN_FOLLOW,         // down guests
        EC_COLLECT_BOTTLES,
        EC_SERV_GUESTS,         // serve guests
        EC_COLLECT_ONECOLOR_SERIES,     // collect horizontal series
        EC_MONEY_PLAN,     // plan money
        EC_COMBO,     // don't support it for a long time
        EC_SPECIAL_IN_A_ROW,     // crate serises turning one by one
        Count
    }
}
