namespace Assets.Script.Battle {
    /// <summary>
    /// Penalty events; Count must stay last so it equals the number of events.
    /// </summary>
    public enum BadEvents
    {
        /// <summary>
        /// Zero is the random pick, not a concrete event.
        /// </summary>
        BE_RANDOM = 0,
        BE_DROP_VOLUMES,        // drop volumes
        BE_DROP_BONUSES,        // drop bonuses
        BE_DROP_COST,           // drop cost
        BE_DEDUCT_SCORE,        // deduct score
        BE_DROP_COLOR,          // drop color
        BE_DEDUCT_SEPS,         // deduct seps
        BE_ICE_LINE,            // create ice line
        BE_GEM_LINE,            // create gem line
        BE_ICE_BLOCK,           // create ice block
        BE_GEM_BLOCK,           // create gem block
        BE_ICE_X,               // create block ice X
        BE_GEM_X,               // create block gem X
        BE_ICE_CROSS,           // create ice cross
        BE_GEM_CROSS,           // create gem cross
        BE_ADD_ICE,             // add ice
        BE_ADD_GEM,             // add gem
        BE_FOG,                 // gimme some fog
        BE_ICE_BIG,             // big ice
        Count
    }
}
