/*
 * Checks that progress written to a preferences file survives into a fresh run: one host skips
 * three days and buys a steps level, its lobby values are captured, and a second host started on
 * the same file resumes and must show the same values.
 */
using System.IO;
using Assets.Script.Battle;
using Assets.Script.Special;
using Xunit;

public class SaveTests
{
    // A game saved at Play comes back in a later run with its day, money, power-ups,
    // upgrades, event and mission.
    [Fact]
    public void SavedGameResumesInALaterRun()
    {
        string prefs = Play.NewPrefs();
        Host first = Play.InGame(_Prefs: prefs);
        Play.Run(first, "click Menu", "settle", "click SkipDay", "click SkipDay", "click SkipDay",
            "click INC_STEPSBack", "click INC_STEPSYes", "settle", "click Play", "settle");
        DataHandler was = first.Scene.Handler;
        string[] saved = { was.DayLable.text, was.TotalLable.text, was.EventLable.text, was.EventCost.text, was.Condition.text, was.StepsCount.ToString() };
        // Zeroing the count means the three bombs seen after resuming can only come from loading
        // the save.
        Bomb.CastCount = 0;

        Host later = Play.Start(_Prefs: prefs);
        Play.Run(later, "click PlayNowButton", "click ResumeMainMenu", "settle");

        DataHandler now = later.Scene.Handler;
        Assert.Equal(GameState.GS_IN_LOBBY, Game.State);
        Assert.Equal(saved, new[] { now.DayLable.text, now.TotalLable.text, now.EventLable.text, now.EventCost.text, now.Condition.text, now.StepsCount.ToString() });
        Assert.Equal(3, Bomb.CastCount);
        File.Delete(prefs);
    }
}
