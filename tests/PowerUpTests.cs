using System.Collections.Generic;
using System.Linq;
using Assets.Script.Battle;
using Xunit;

public class PowerUpTests
{
    // With the bot on, it answers the player's move with the best one on the board.
    [Fact]
    public void BotPlaysTheBestMove()
    {
        Host host = Play.InGame(_Bot: true);
        // Besides the player's run of three, row 2 holds a run of four for 1 6 to 2 6.
        Board.Paint(host, Board.Plain().With(8, 0, 'V').With(8, 1, 'V').With(7, 2, 'V')
            .With(2, 5, 'V').With(2, 7, 'V').With(1, 6, 'V'));

        host.Execute("swap 7 2 8 2");
        // The bot swaps only on a still board: no two gems trade places while the board moves.
        for (int f = 0; f < 300; f++)
        {
            bool moving = host.BoardGems().Any(g => g.IsMove);
            Dictionary<Gem, int> cells = host.BoardGems().ToDictionary(g => g, g => g.i * 9 + g.j);
            host.Frame();
            Assert.False(moving && host.BoardGems().Any(g => cells[g] != g.i * 9 + g.j && cells.Any(c => c.Value == g.i * 9 + g.j && c.Key.i * 9 + c.Key.j == cells[g])));
        }
        host.Settle();

        // The turn the player spent comes back only through a run of four.
        Assert.Equal(1f, host.Scene.Handler.GameTime.Size, 3);
    }

    // The hammer clears the gem it is cast on and its count drops.
    [Fact]
    public void HammerClearsOneGem()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain());

        Play.Run(host, "click Hummer", "gem 8 1", "settle");

        Assert.Equal("2", Assets.Script.Special.Hummer.This.CastCountOutput.text);
        Assert.Equal("1", host.Scene.Handler.Red.text);
        Assert.Equal(1f, host.Scene.Handler.GameTime.Size, 3);
    }

    [Fact]
    public void BombAtTheCornerClearsTheCellsInside()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain());

        Play.Run(host, "click Bomb", "gem 0 0", "settle");

        // The corner's 2x2 holds V, A, W, L: one bottle for each flask.
        Assert.Equal(new[] { "1", "1", "1", "1" }, new[] { host.Scene.Handler.Red.text, host.Scene.Handler.Green.text, host.Scene.Handler.Yellow.text, host.Scene.Handler.Pink.text });
        Assert.Equal("2", Assets.Script.Special.Bomb.This.CastCountOutput.text);
    }

    [Fact]
    public void LightningClearsEighteenGems()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain());
        int bottles = host.Scene.Handler.AchivControl.Statistic.BottlesCollect;

        Play.Run(host, "click Lightning", "gem 4 4");

        Assert.Equal(bottles + 18, host.Scene.Handler.AchivControl.Statistic.BottlesCollect);
        Assert.Equal("2", Assets.Script.Special.Lightning.This.CastCountOutput.text);
    }

    [Fact]
    public void NoChargesLeftCastsNothing()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain());
        Play.Run(host, "click Hummer", "gem 8 1", "settle", "click Hummer", "gem 8 1", "settle", "click Hummer", "gem 8 1", "settle");
        string[] rows = Enumerable.Range(0, 9).Select(i => Board.Read(host, i)).ToArray();

        Play.Run(host, "click Hummer", "gem 8 4", "settle");

        Assert.Equal("0", Assets.Script.Special.Hummer.This.CastCountOutput.text);
        Assert.Equal(rows, Enumerable.Range(0, 9).Select(i => Board.Read(host, i)).ToArray());
    }

    [Fact]
    public void ClickingTheSelectedPowerUpAgainDeselectsIt()
    {
        Host host = Play.InGame();
        string[] rows = Board.Plain();
        Board.Paint(host, rows);

        Play.Run(host, "click Bomb", "click Bomb", "gem 4 4", "settle");

        Assert.Equal("3", Assets.Script.Special.Bomb.This.CastCountOutput.text);
        Assert.Equal(rows, Enumerable.Range(0, 9).Select(i => Board.Read(host, i)).ToArray());
    }
}
