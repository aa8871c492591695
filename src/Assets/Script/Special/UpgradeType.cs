/*
 * Lists upgrade kinds grouped into numeric ranges: daily upgrades from 1, REP upgrades from 20,
 * purchases from 50, and stat increases or decreases from 101.
 */
namespace Assets.Script.Special {
    public enum UpgradeType {
    UT_NON = 0,
    UT_DAYLY_INC_HARVEST,
    UT_DAYLY_INC_STEPS,
    UT_DAYLY_INC_FUN,
    UT_DAYLY_AD,
    UT_DAYLY_MAFIA,
    
    UT_REP_STABILISATION = 20,
    UT_REP_GRAVI,
    UT_REP_ENERGYCONV,
    UT_REP_WARP,
    UT_REP_LAND,
    UT_REP_NAVIGATION,
    UT_REP_DEUTERIUM,
    UT_REP_TRITIUM,
    UT_REP_ENERGY_BLOCK,
    
    UT_BUY_HUMMER  = 50,
    UT_BUY_BOMB,
    UT_BUY_LIGHTNING,
    
    UT_INC_SECURITY = 101,
    UT_INC_RELATIONSHIPS,
    UT_INC_DRINC,
    UT_DEC_ICE,
    UT_INC_STEPS,
    UT_INC_VOLUME,
    UT_INC_CHARISMA,
    
    /// <summary>
    /// The explicit 108 and 109 match what implicit numbering after UT_INC_CHARISMA (107) would
    /// give, so no two names share a value.
    /// </summary>
    UT_INC_COCTAIL_COST = 108,
    UT_INC_COCTAIL_EFFECT = 109
    }
}
