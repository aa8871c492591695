/*
 * Holds a set of public counters and flags with starting values and no logic, so any code holding
 * an instance reads and updates the fields directly. Per-colour fields come in groups of four:
 * red, green, pink and yellow.
 */
namespace Assets.Script.Special
{
public class UFOConditions
{
	/// <summary>
	/// Only float field; every other counter starts at zero.
	/// </summary>
	public float 	TimePass		= 2000;
	public int 		HummerCount		= 0;
	public int 		BombCount		= 0;
	public int 		LightningCount	= 0;

	public int		HummerLost		= 0;
	public int 		BombLost		= 0;
	public int		LightningLost	= 0;

	public int		BonusGet		= 0;
	public int		BonusUsed		= 0;
	public int		UpgradesBought	= 0;
	public int		StepsCount		= 0;

	public int		CocktailsP0		= 0;
	public int		CocktailsP1		= 0;
	public int		CocktailsP2		= 0;
	public int		CocktailsP3		= 0;

	public int		RedBottlesBroke		= 0;
	public int		GreenBottlesBroke	= 0;
	public int		PinkBottlesBroke	= 0;
	public int		YellowBottlesBroke	= 0;

	public int		Score 			= 0;
	public int		SpendMoney 		= 0;
	public int		GuestsYelow 	= 0;
	public int		GuestsGreen		= 0;
	public int		GuestsRed		= 0;
	public int		GuestsPink		= 0;
	public int		BucketUsed		= 0;
	public int		DaylyConditions = 0;
	public int		YellowLeft		= 0;
	public int		GreenLeft		= 0;
	public int		PinkLeft		= 0;
	public int		RedLeft			= 0;
	/// <summary>
	/// Flags start false and are plain fields, so nothing here sets them.
	/// </summary>
	public bool		TimePassed		= false;
	public bool		StepPassed		= false;
	public bool		GemsLeftPass	= false;
	public int		CurrentRepair	= 0;

	public int		State			= 0;

}
}
