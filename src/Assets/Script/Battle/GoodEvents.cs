namespace Assets.Script.Battle {
    /// <summary>
    /// Reward events; Count must stay last as the number of events.
    /// </summary>
    public enum GoodEvents
    {
        /// <summary>
        /// Zero is the random pick, not a concrete event.
        /// </summary>
        GE_RANDOM = 0,
        GE_ADD_VOLUMES,     // add volumes
        GE_ADD_BONUSE,      // add random bonuse
        GE_ADD_COST,        // add cost to cost
        GE_ADD_SCORE,       // add score to score bar
        GE_ADD_COLOR,       // add random color
        GE_ADD_SEPS,        // add to special element playground
        GE_ICE_DROP,        // drop ice
        GE_GEM_DROP,        // drop gem
        GE_COINS,           // drop coins
        GE_DESTROY_LINE,    // destroy line
        GE_DESTROY_BLOCK,   // destroy block
        GE_DESTROY_X,       // destroy X
        GE_DESTROY_CROSS,   // destroy cross
        Count
    }
}
