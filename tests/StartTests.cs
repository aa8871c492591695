/*
 * Starts the game and checks the main menu screen and its 9x9 board. No three gems of one kind may
 * already line up in a row or a column.
 */
using Assets.Script.Battle;
using Xunit;

public class StartTests
{
    // The game starts to the main menu over a 9x9 board with no ready-made run of three.
    [Fact]
    public void StartsToTheMainMenuWithAStableBoard()
    {
        Host host = Play.Start();

        string screen = host.Show();
        Assert.Contains("state: GS_IN_MAIN_MENU   camera: MainMenuCamera", screen);
        Assert.Contains("GameName: Bar", screen);
        Assert.Contains("PlayNowButton", screen);
        Assert.Contains("Settings", screen);
        Assert.Contains("Achievements", screen);
        Assert.Equal(81, host.BoardGems().Count);
        for (int i = 0; i < 9; i++)
        {
            for (int j = 0; j < 9; j++)
            {
                string kind = host.GemAt(i, j).GemName;
                // Each cell checks the two cells to its right and the two below it. The j < 7 and
                // i < 7 guards keep j + 2 and i + 2 within 0..8, and the && stops out-of-range
                // cells from being read.
                Assert.False(j < 7 && host.GemAt(i, j + 1).GemName == kind && host.GemAt(i, j + 2).GemName == kind, "run in row " + i);
                Assert.False(i < 7 && host.GemAt(i + 1, j).GemName == kind && host.GemAt(i + 2, j).GemName == kind, "run in column " + j);
            }
        }
    }
}
