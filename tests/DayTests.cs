/*
 * Checks the end of a game day: the turn warning, the day result and what Continue or Skip Day
 * carry into the next day, and the game over that a negative balance brings. Each test starts a
 * game through the Play helpers, drives it with clicks and frames, and then reads the scene's
 * labels and state through the DataHandler. The game-over test saves to a separate prefs file and
 * deletes that file at the end. Amount turns a result line's text back into its number, so the
 * lines can be summed against the total.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Script.Battle;
using UnityEngine;
using Xunit;

public class DayTests
{
    // The last turns warn, the day result sums the day, and Continue adds it, starts the
    // next day and saves.
    [Fact]
    public void DayEndsWithItsResultAndContinueStartsTheNext()
    {
        Host host = Play.InGame();
        DataHandler handler = host.Scene.Handler;
        // The assertion at the end of the first test expects the request price coefficient to be
        // 1.5 on the next day, and this increment of 0.5 is what it carries over.
        handler.IncCoctailCost(0.5f);
        // Shrinks the turn bar so that a single move brings the count into the warning range that
        // the next assertion reads.
        handler.GameTime.Size = 0.06f;
        Play.Move(host);
        Assert.Equal("5 TURNS LEFT", handler.TurnsLeftText.GetComponent<EasyFontTextMesh>().Text);

        Play.EndDay(host);

        Assert.Equal(GameState.GS_SHOW_RESULT, Game.State);
        Assert.Equal(0f, handler.DayResult.position.y);
        Assert.StartsWith("Earning:", handler.Line1.text);
        Assert.Equal("Pay rent:- 100$", handler.Line4.text);
        // The total has to equal the sum of the five lines; lines that show no amount count as 0
        // through Amount.
        int total = Amount(handler.Total.text);
        Assert.Equal(total, new[] { handler.Line1, handler.Line2, handler.Line3, handler.Line4, handler.Line5 }.Sum(l => Amount(l.text)));

        Play.Run(host, "click Continue", "settle");

        Assert.Equal(GameState.GS_IN_LOBBY, Game.State);
        Assert.Equal("Day:2", handler.DayLable.text);
        // The format "+ #;- #;0;" writes a positive balance as "+ N" and a negative one as "- N".
        // For example, a total of -100 gives 400 - 100 = 300, so the label reads "Balance:+ 300$".
        Assert.Equal(("Balance:" + (400 + total).ToString("+ #;- #;0;") + "$"), handler.TotalLable.text);
        Assert.Equal(110, handler.StepsCount);
        // Continue writes the save under the "GameData" key, and the game-over test expects that
        // key to be gone.
        Assert.True(PlayerPrefs.HasKey("GameData"));
        // The bought cocktail cost lasts into the next day.
        FieldInfo coeff = typeof(Assets.Script.Special.Request).GetField("m_PriceCoeff", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.All(handler.Requests, r => Assert.Equal(1.5f, coeff.GetValue(r)));
    }

    [Fact]
    public void SkipDayStartsTheNextDayWithNothingAdded()
    {
        Host host = Play.InGame();

        // Skip Day is reached through the in-game menu, so the day ends without any result being
        // added.
        Play.Run(host, "click Menu", "settle", "click SkipDay", "settle");

        Assert.Equal("Day:2", host.Scene.Handler.DayLable.text);
        Assert.Equal("Balance:+ 400$", host.Scene.Handler.TotalLable.text);
    }

    [Fact]
    public void NegativeBalanceEndsTheGame()
    {
        // A separate prefs file keeps this game's save away from the other tests, and it is
        // deleted at the end.
        string prefs = Play.NewPrefs();
        Host host = Play.Start(_Prefs: prefs);
        Play.Run(host, "click PlayNowButton", "click NewGame", "click Skip", "settle");
        // Two purchases spend the 400$ the game starts with.
        Play.Run(host, "click DAYLY_INC_HARVESTBack", "click DAYLY_INC_HARVESTYes", "settle", "click DAYLY_INC_STEPSBack", "click DAYLY_INC_STEPSYes", "settle");
        Assert.Equal("Balance:0$", host.Scene.Handler.TotalLable.text);
        Play.Run(host, "click Play", "settle", "click NoShow", "click OkTutorial", "settle");
        Play.EndDay(host);

        // The balance is 0 before the day, so the rent on the result pushes it below zero when
        // Continue adds it.
        Play.Run(host, "click Continue", "settle");

        Assert.True(host.Scene.Handler.GameOverScreen.gameObject.activeSelf);
        // Game over removes the save, so no Resume is offered afterwards.
        Assert.False(PlayerPrefs.HasKey("GameData"));
        Play.Run(host, "click GameOver", "settle");
        Assert.Equal(GameState.GS_IN_MAIN_MENU, Game.State);
        Assert.Equal("MainMenuCamera", host.CameraAt());
        File.Delete(prefs);
    }

    /// <summary>The amount a result line shows after its label; an empty line shows none.</summary>
    private static int Amount(string _Line)
    {
        // The text after the last ':' is taken, then its spaces and the trailing '$' are removed.
        // For example, "Pay rent:- 100$" becomes "- 100$", then "-100$", then "-100", which parses
        // to -100.
        string amount = _Line.Substring(_Line.LastIndexOf(':') + 1).Replace(" ", "").TrimEnd('$');
        // An empty line, or one whose colon is followed by nothing, counts as 0 instead of failing
        // in int.Parse.
        return amount.Length == 0 ? 0 : int.Parse(amount);
    }
}
