/*
 * Drives the match-three board through helpers that paint a 9-by-9 grid from letters, send swaps
 * and clicks, and step frames. The tests then check the counters, timer bars, score, sounds, hint
 * arrow and gem layout that the handler and field show.
 */
using System.Linq;
using Assets.Script.Battle;
using Xunit;

public class BoardTests
{
    // A swap that makes a run of three clears it, the column falls, the bottles reach
    // their flask and a turn is used.
    [Fact]
    public void SwapIntoRunOfThreeClearsItAndUsesATurn()
    {
        Host host = Play.InGame();
        // Row 8 holds V at columns 0 and 1, and row 7 holds V at column 2, so swapping (7,2) with
        // (8,2) completes a run of three in row 8.
        Board.Paint(host, Board.Plain().With(8, 0, 'V').With(8, 1, 'V').With(7, 2, 'V'));

        Play.Run(host, "swap 7 2 8 2", "settle");

        Assert.Equal(GameState.GS_IN_GAME, Game.State);
        Assert.Equal("1", host.Scene.Handler.Red.text);
        // The game-time bar drops from 1 to 0.99 for the one turn used, compared to three
        // decimals.
        Assert.Equal(0.99f, host.Scene.Handler.GameTime.Size, 3);
        Assert.Equal("ADA", Board.Read(host, 8).Substring(0, 3));
        // After the refill, all 81 cells of the 9-by-9 board hold a gem again.
        Assert.Equal(81, host.BoardGems().Count);
    }

    [Fact]
    public void RunOfFourGivesTheTurnBackAndLeavesAJoker()
    {
        Host host = Play.InGame();
        // With V at columns 0, 1 and 3 of row 8, moving the V from (7,2) into column 2 makes a run
        // of four.
        Board.Paint(host, Board.Plain().With(8, 0, 'V').With(8, 1, 'V').With(8, 3, 'V').With(7, 2, 'V'));

        Play.Run(host, "swap 7 2 8 2");

        Assert.Equal("2", host.Scene.Handler.Red.text);
        // The bar stays at 1 because the run of four gives the turn back.
        Assert.Equal(1f, host.Scene.Handler.GameTime.Size, 3);
        Assert.Single(host.BoardGems(), g => g.GemName == "Joker");
    }

    [Fact]
    public void SwapWithoutRunBouncesBackWithTheWrongSound()
    {
        Host host = Play.InGame();
        string[] rows = Board.Plain();
        Board.Paint(host, rows);

        Play.Run(host, "swap 8 0 8 1");

        // The wrong sound is checked before Settle, while the gems are still bouncing back. After
        // Settle, the rows must equal the painted ones and no turn may be used.
        Assert.True(host.Scene.Field.WrongSound.isPlaying);
        host.Settle();
        Assert.Equal(rows, Enumerable.Range(0, 9).Select(i => Board.Read(host, i)).ToArray());
        Assert.Equal(1f, host.Scene.Handler.GameTime.Size, 3);
    }

    [Fact]
    public void GemTwoCellsAwayOnlyMovesTheSelection()
    {
        Host host = Play.InGame();
        string[] rows = Board.Plain();
        Board.Paint(host, rows);

        Play.Run(host, "gem 8 0", "gem 8 2");

        // Cells (8,0) and (8,2) are not neighbours, so the second click only moves the selection
        // marker under the gem at (8,2).
        Assert.Same(host.GemAt(8, 2).transform, host.Scene.Field.m_Select.parent);
        Assert.Equal(rows, Enumerable.Range(0, 9).Select(i => Board.Read(host, i)).ToArray());
        Assert.Equal(1f, host.Scene.Handler.GameTime.Size, 3);
    }

    [Fact]
    public void DrinksCheerTheGuestAndCoinsPay()
    {
        Host host = Play.InGame();
        float mood = host.Scene.Handler.GuestTime.Size;

        Board.Paint(host, Board.Plain().With(6, 0, 'D').With(6, 1, 'D').With(6, 2, 'D').With(0, 0, '$').With(0, 1, '$').With(0, 2, '$'));
        host.Frames(20);

        // Over the 20 frames after painting, the guest bar must rise by at most 1/75 and by no
        // less than 0.002 below that.
        Assert.InRange(host.Scene.Handler.GuestTime.Size - mood, 1 / 75f - 0.002f, 1 / 75f);
        Assert.Equal("1 5 0", host.Scene.Handler.Score.text.Trim());
    }

    [Fact]
    public void RunInAColumnClearsToo()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain().With(6, 4, 'A').With(7, 4, 'A').With(8, 3, 'A'));

        Play.Run(host, "swap 8 3 8 4", "settle");

        Assert.Equal("1", host.Scene.Handler.Green.text);
        Assert.Equal(0.99f, host.Scene.Handler.GameTime.Size, 3);
    }

    [Fact]
    public void JokerTakesTheKindOfTheGemNextToIt()
    {
        Host host = Play.InGame();
        // Row 0: joker, vine, vine is a run; row 8: joker, abcent, vine is not.
        Board.Paint(host, Board.Plain().With(0, 0, 'J').With(0, 1, 'V').With(0, 2, 'V').With(8, 0, 'J').With(8, 1, 'A').With(8, 2, 'V'));
        host.GemAt(0, 1).Cell.CellCover.Asset(host.Scene.Handler.Ice);
        host.GemAt(0, 2).Cell.CellCover.Asset(host.Scene.Handler.Ice);

        host.Settle();

        // Red reads 3 after the row 0 run of a joker and two vines clears.
        Assert.Equal("3", host.Scene.Handler.Red.text);
        Assert.Equal("JAV", Board.Read(host, 8).Substring(0, 3));
        // The ice of the gems after the joker fills the bucket too.
        Assert.Same(host.Scene.Handler.IceBucketStates[2], host.Scene.Handler.CoctailIncPB.renderer.material.mainTexture);
    }

    // Gems equal by kind and runs by their length, as their == operators have it.
    [Fact]
    public void EqualsComparesGemsByKindAndRunsByLength()
    {
        Host host = Play.Start();
        Board.Paint(host, Board.Plain());

        // In the plain board, (0,0) and (1,2) must hold the same kind and (0,1) a different one,
        // which is what Equals has to tell apart.
        Assert.True(host.GemAt(0, 0).Equals(host.GemAt(1, 2)));
        Assert.False(host.GemAt(0, 0).Equals(host.GemAt(0, 1)));
        Assert.True(new Elemental_Warlords.Battle.MachResult(3, 1).Equals(new Elemental_Warlords.Battle.MachResult(1, 3)));
        Assert.False(new Elemental_Warlords.Battle.MachResult(3, 0).Equals(new Elemental_Warlords.Battle.MachResult(4, 0)));
    }

    [Fact]
    public void GemsFallPastLockedCoversAndEmptyCells()
    {
        Host host = Play.InGame();
        // Column 0 of row 7 is iced and column 1 is empty ('_'). When the row 8 run clears, the
        // gems landing in row 8 must come from row 6, falling past both.
        string[] rows = Board.Plain().With(8, 0, 'V').With(8, 1, 'V').With(7, 2, 'V').With(7, 1, '_');
        Board.Paint(host, rows);
        host.GemAt(7, 0).Cell.CellCover.Asset(host.Scene.Handler.Ice);

        Play.Run(host, "swap 7 2 8 2", "settle");

        Assert.Equal("A_", Board.Read(host, 7).Substring(0, 2));
        Assert.True(host.GemAt(7, 0).Cell.CellCover.IsLocked());
        Assert.Equal(rows[6].Substring(0, 2), Board.Read(host, 8).Substring(0, 2));
    }

    [Fact]
    public void MatchUnlocksIcedCellsAndLockedBasesAndFillsTheBucket()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain().With(8, 0, 'V').With(8, 1, 'V').With(7, 2, 'V'));
        host.GemAt(8, 0).Cell.CellCover.Asset(host.Scene.Handler.Ice);
        // One cell is iced and another sits on a double base. The match must free the ice, turn
        // the double base into a Locked base and raise the bucket to its second state.
        host.GemAt(8, 1).Cell.CellBase.Asset(host.Scene.Handler.DoubleBase);

        Play.Run(host, "swap 7 2 8 2", "settle");

        Assert.Equal("V", Board.Read(host, 8).Substring(0, 1));
        Assert.False(host.GemAt(8, 0).Cell.IsLocked());
        // A new Cell built from just this gem and base must also read as unlocked.
        Assert.False(new Cell { CellGem = host.GemAt(8, 0), CellBase = host.GemAt(8, 0).Cell.CellBase }.IsLocked());
        Assert.Equal("Locked", host.GemAt(8, 1).Cell.CellBase.Type);
        Assert.Same(host.Scene.Handler.IceBucketStates[1], host.Scene.Handler.CoctailIncPB.renderer.material.mainTexture);
    }

    // After the arrow time-out an arrow points at the possible move.
    [Fact]
    public void IdleBoardShowsTheHintArrowAtTheMove()
    {
        Host host = Play.InGame();
        Board.Paint(host, Board.Plain());

        // At the stub's fixed 0.02-second step, 600 frames are 12 seconds, which must be longer
        // than the arrow time-out.
        host.Frames(600);

        UnityEngine.Transform arrow = host.Scene.Field.Arrow;
        Assert.True(arrow.localScale.x > 0.4f);
        // The arrow must sit at the midpoint of some possible move's two gems, offset by 9 units
        // along z, to within 0.01.
        Assert.Contains(host.GemAt(0, 0).Field.m_PossibleMoves, m =>
            ((m.m_Gem.transform.position + host.GemAt(m.m_ToI, m.m_ToJ).transform.position) / 2 - arrow.position + new UnityEngine.Vector3(0, 0, 9)).magnitude < 0.01f);
    }

    [Fact]
    public void BoardWithNoMoveIsReshuffled()
    {
        Host host = Play.InGame();
        // A single D at (5,7) in the plain board is expected to leave no move. After Settle, the
        // rows must differ from the painted ones and at least one possible move must exist.
        string[] rows = Board.Plain().With(5, 7, 'D');
        Board.Paint(host, rows);

        host.Settle();

        Assert.NotEqual(rows, Enumerable.Range(0, 9).Select(i => Board.Read(host, i)).ToArray());
        Assert.NotEmpty(host.GemAt(0, 0).Field.m_PossibleMoves);
    }
}
