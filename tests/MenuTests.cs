/*
 * Checks the main menu's buttons, the settings toggles, quitting the game and the comic that opens
 * a new game. The tests read the screen text that Play.Run returns and check the game state and
 * the camera that Host reports. One test captures the host's output to see a click being refused,
 * and one writes a save to a separate prefs file that it deletes afterwards.
 */
using System.IO;
using Assets.Script.Battle;
using Xunit;

public class MenuTests
{
    // Play slides out New game, and Resume only with a save; Settings fans out the toggles.
    [Fact]
    public void PlaySlidesOutNewGameAndResumeOnlyWithASave()
    {
        // The host writes messages such as a refused click to this writer, where the test can read
        // them.
        StringWriter output = new StringWriter();
        Host host = Play.Start(_Out: output);

        string screen = Play.Run(host, "click PlayNowButton", "click ResumeMainMenu");

        // Without a save the Resume button is hidden, so clicking it is refused.
        Assert.Contains("no visible ResumeMainMenu", output.ToString());
        Assert.Contains("NewGame: NewGame", screen);
        Assert.DoesNotContain("PlayNowButton: PlayNowButton", screen);

        string prefs = Play.NewPrefs();
        // A game started with these prefs leaves a save behind, which the next host then finds.
        Play.InGame(_Prefs: prefs);
        host = Play.Start(_Prefs: prefs);
        Assert.Contains("ResumeMainMenu: ResumeMainMenu", Play.Run(host, "click PlayNowButton"));
        File.Delete(prefs);
    }

    [Fact]
    public void SettingsFanOutTogglesThatSwitchOnAndOff()
    {
        Host host = Play.Start();
        // The toggles stay hidden until Settings is clicked.
        Assert.DoesNotContain("Sound: Sound", host.Show());

        string screen = Play.Run(host, "click Settings", "frames 30");
        Assert.Contains("Sound: [On]", screen);
        Assert.Contains("Music: [On]", screen);
        Assert.Contains("Sound: [Off]", Play.Run(host, "click Sound"));
        // The Sound toggle mutes the menu click sound.
        Assert.True(host.Scene.Handler.MenuClick.mute);
        Assert.Contains("Sound: [On]", Play.Run(host, "click Sound"));

        // Clicking Settings a second time folds the toggles away again.
        Assert.DoesNotContain("Sound: Sound", Play.Run(host, "click Settings", "frames 60"));
    }

    [Fact]
    public void CloseAndEscapeEndTheRunInTheMainMenu()
    {
        Host host = Play.Start();
        host.Execute("click Close");
        Assert.True(host.Quit);

        host = Play.Start();
        // Escape quits from the main menu, but a game in progress does not quit on it.
        host.Execute("key escape");
        Assert.True(host.Quit);

        host = Play.InGame();
        host.Execute("key escape");
        Assert.False(host.Quit);
    }

    // The comic's slides fade in one after another; the last one, or Skip, leads to the
    // lobby.
    [Fact]
    public void ComicSlidesFollowEachOtherIntoTheLobby()
    {
        Host host = Play.Start();
        // The 100 frames give the first slide time to fade in.
        string screen = Play.Run(host, "click PlayNowButton", "click NewGame", "frames 100");
        Assert.Contains("Slide1: Comic 1", screen);

        screen = Play.Run(host, "click Next", "frames 60");
        Assert.Contains("Slide2: Comic 2", screen);
        Assert.DoesNotContain("Slide1", screen);

        // The fourth Next is on the last slide and leads to the lobby.
        Play.Run(host, "click Next", "frames 60", "click Next", "frames 60", "click Next", "settle");
        Assert.Equal(GameState.GS_IN_LOBBY, Game.State);
        Assert.Equal("LobbyCamera", host.CameraAt());
    }

    [Fact]
    public void SkipLeadsStraightToTheLobby()
    {
        Host host = Play.Start();
        Play.Run(host, "click PlayNowButton", "click NewGame", "frames 100", "click Skip", "settle");
        Assert.Equal(GameState.GS_IN_LOBBY, Game.State);
        // Skip hides the whole set of slides.
        Assert.False(host.Scene.Handler.Slides[0].transform.parent.gameObject.activeSelf);
    }
}
