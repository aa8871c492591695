/*
 * Checks tutorial popups on the first day of play. They queue and show one at a time, holding the
 * state at GS_TUTORIAL until OK, and the game's timers freeze meanwhile. NoShow turns them off,
 * and seen ones are stored with the save.
 */
using System.IO;
using Assets.Script.Battle;
using Xunit;

public class TutorialTests
{
    // On the first day the tutorials pop up one at a time and pause the game until OK.
    [Fact]
    public void TutorialsPopUpOneAtATimeAndPauseTheGame()
    {
        Host host = Play.InGame(_Tutorials: true);
        Assert.Equal(GameState.GS_TUTORIAL, Game.State);
        Assert.Contains("Tutorial11: Tutorial 11", host.Show());

        string screen = Play.Run(host, "click OkTutorial", "settle");
        Assert.Equal(GameState.GS_IN_GAME, Game.State);
        Assert.DoesNotContain("Tutorial11", screen);

        // Two are queued at once; only the first may show until OK is clicked.
        host.Scene.Handler.TutorialMenu.ShowTutorial("Tutorial4");
        host.Scene.Handler.TutorialMenu.ShowTutorial("Tutorial5");
        host.Frames(60);
        Assert.Equal(GameState.GS_TUTORIAL, Game.State);
        // GuestTime not changing over 60 frames shows time is held while a tutorial is up.
        float mood = host.Scene.Handler.GuestTime.Size;
        screen = Play.Run(host, "frames 60");
        Assert.Equal(mood, host.Scene.Handler.GuestTime.Size);
        Assert.Contains("Tutorial4: Tutorial 4", screen);
        Assert.DoesNotContain("Tutorial5", screen);

        // The 100 frames give the queued Tutorial5 time to appear after Tutorial4 is closed.
        screen = Play.Run(host, "click OkTutorial", "frames 100");
        Assert.Contains("Tutorial5: Tutorial 5", screen);
        Assert.Equal(GameState.GS_TUTORIAL, Game.State);
        Play.Run(host, "click OkTutorial", "settle");
        Assert.Equal(GameState.GS_IN_GAME, Game.State);
    }

    [Fact]
    public void NoShowSwitchesThemOff()
    {
        Host host = Play.InGame(_Tutorials: true);
        Play.Run(host, "click NoShow");
        // The visible tick mark is the sign that NoShow was set.
        Assert.True(host.Scene.Handler.TutorialMenu.m_Check.renderer.enabled);
        Play.Run(host, "click OkTutorial", "settle");

        // Three moves that would otherwise raise tutorials must leave the game in play.
        for (int k = 0; k < 3; k++) Play.Move(host);

        Assert.Equal(GameState.GS_IN_GAME, Game.State);
    }

    [Fact]
    public void SeenTutorialsAreRememberedWithTheSave()
    {
        string prefs = Play.NewPrefs();
        Host first = Play.InGame(_Prefs: prefs, _Tutorials: true);
        Play.Run(first, "click OkTutorial", "settle");

        Host later = Play.Start(_Prefs: prefs);
        // Resuming and pressing Play must land in play, since Tutorial11 was already seen in the
        // first run.
        Play.Run(later, "click PlayNowButton", "click ResumeMainMenu", "settle", "click Play", "settle");

        Assert.Equal(GameState.GS_IN_GAME, Game.State);
        File.Delete(prefs);
    }
}
