/*
 * Tests the achievement list and the saved counters through a Host started by Play. A fresh prefs
 * file is shared between a first run and a later one, so whatever the first run saves must be read
 * back when the next one starts. Each test deletes its file at the end.
 */
using System.IO;
using Assets.Script.Special;
using Xunit;

public class AchievementTests
{
    private static Achievement Find(Host _Host, string _Name)
    {
        // Finds an achievement in the handler's list by its shown name. List.Find gives null when
        // nothing matches, so a misspelled name fails at the IsLock read.
        return _Host.Scene.Handler.AchivControl.Items.Find(a => a.AchivName == _Name);
    }

    // The list shows the achievements, locked ones as locked; an unlock pops up, the
    // next waits for it, and both are remembered in a later run.
    [Fact]
    public void UnlocksPopUpOneAtATimeAndAreRemembered()
    {
        string prefs = Play.NewPrefs();
        Host host = Play.Start(_Prefs: prefs);
        string screen = Play.Run(host, "click Achievements", "settle", "click First Buy");
        Assert.Contains("First Buy: [LockIcon]", screen);
        Assert.Contains("AchievementName: Lock", screen);
        Assert.Contains("AchievementDescription: Buy your first upgrade.", screen);

        Play.Run(host, "click AchievementsBack", "settle", "click PlayNowButton", "click NewGame", "click Skip", "settle",
            "click DAYLY_ADBack", "click DAYLY_ADYes");
        AboutAchievement about = host.Scene.Handler.AchivControl;
        about.UnlockAchivement("Barker");
        host.Frames(2);
        Assert.Equal("First Buy", about.Popup.AchivementName.Text);
        Assert.True(Find(host, "Barker").IsLock);
        // At the stub's fixed 0.02-second step, 300 frames are six seconds, letting the First Buy
        // popup finish so the queued Barker popup takes its place; until then Barker still reads
        // as locked.
        host.Frames(300);
        Assert.Equal("Barker", about.Popup.AchivementName.Text);

        about.Statistic.AllGuests = true;
        about.SaveStatistic();
        Host later = Play.Start(_Prefs: prefs);
        screen = Play.Run(later, "click Achievements", "settle", "click First Buy");
        Assert.Contains("First Buy: [First Buy]", screen);
        Assert.Contains("Barker: [Barker]", screen);
        Assert.Contains("AchievementName: First Buy", screen);
        File.Delete(prefs);
    }

    [Fact]
    public void SavedCountersUnlockAtTheirThresholds()
    {
        string prefs = Play.NewPrefs();
        Host host = Play.Start(_Prefs: prefs);
        Statistic s = host.Scene.Handler.AchivControl.Statistic;
        // The test expects these values to unlock Barman Of The Month, Ice Breaker and Rich Man
        // after a restart, and to leave the other three locked.
        s.BottlesCollect = 999999;
        s.CocktailsCollect = 9000;
        s.MoneySpend = 20000;
        s.IceCollected = 1000;
        s.GuestsServd = 499;
        s.MoneyGet = 20000;
        host.Scene.Handler.AchivControl.SaveStatistic();

        Host later = Play.Start(_Prefs: prefs);

        Assert.True(Find(later, "Berserk").IsLock);
        Assert.False(Find(later, "Barman Of The Month").IsLock);
        Assert.True(Find(later, "Shopaholic").IsLock);
        Assert.False(Find(later, "Ice Breaker").IsLock);
        Assert.True(Find(later, "Slogger").IsLock);
        Assert.False(Find(later, "Rich Man").IsLock);
        File.Delete(prefs);
    }
}
