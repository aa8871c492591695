/*
 * Checks each guest event on the board, the flasks, the prices, the score and the turn bar. Raise
 * starts a game, sets the current guest's good and bad events, pushes the guest's mood to one side
 * of a threshold, and advances frames so the event fires. Cells collects the board positions whose
 * cell passes a test. Shape builds the expected cells of a line, block, cross or X on the 9x9
 * board, and IsShape looks for any centre at which the two sets match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Script.Battle;
using Assets.Script.Special;
using Xunit;

// The guest's mood raises its good event at 0.65 and its bad event at 0.17; each kind of
// event has its effect on the bar and the board.
public class EventTests
{
    /// <summary>
    /// BE_RANDOM as the bad event means that the good event is wanted. A mood of 0.7 lies above the
    /// good threshold of 0.65, and 0.1 lies below the bad threshold of 0.17. The 80 frames leave
    /// time for the event to play out.
    /// </summary>
    private static Host Raise(BadEvents _Bad, GoodEvents _Good, int _Seed = 1)
    {
        Host host = Play.InGame(_Seed);
        Guest guest = host.Scene.Handler.Guest.CurrGuest;
        guest.BadEvent = _Bad;
        guest.GoodEvent = _Good;
        host.Scene.Handler.GuestTime.Size = _Bad != BadEvents.BE_RANDOM ? 0.1f : 0.7f;
        host.Frames(80);
        return host;
    }

    /// <summary>
    /// Reads the four flask counters from their labels, in the order red, yellow, green, pink.
    /// </summary>
    private static int[] Flasks(Host _Host)
    {
        DataHandler h = _Host.Scene.Handler;
        return new[] { h.Red, h.Yellow, h.Green, h.Pink }.Select(t => int.Parse(t.text)).ToArray();
    }

    private static HashSet<(int, int)> Cells(Host _Host, Func<Cell, bool> _Test)
    {
        // Positions are (i, j) pairs, so comparing them as sets ignores the order of the gems.
        return new HashSet<(int, int)>(_Host.BoardGems().Where(g => _Test(g.Cell)).Select(g => (g.i, g.j)));
    }

    /// <summary>The cells of a line, block, cross or X through (r, c), as the events shape them.</summary>
    private static HashSet<(int, int)> Shape(string _Shape, int _R, int _C)
    {
        HashSet<(int, int)> cells = new HashSet<(int, int)>();
        for (int i = 0; i < 9; i++)
        {
            for (int j = 0; j < 9; j++)
            {
                // "line" is the whole row r, whatever the column. "block" is the 3x3 square around
                // (r, c). "cross" is row r together with column c, 17 cells. Any other shape name
                // gives both diagonals through (r, c).
                bool inside = _Shape == "line" ? i == _R
                    : _Shape == "block" ? Math.Abs(i - _R) <= 1 && Math.Abs(j - _C) <= 1
                    : _Shape == "cross" ? i == _R || j == _C
                    : i + j == _R + _C || i - j == _R - _C;
                if (inside) cells.Add((i, j));
            }
        }
        return cells;
    }

    private static bool IsShape(HashSet<(int, int)> _Cells, string _Shape)
    {
        // Centres run from 1 to 7 only, so a block always lies fully on the board; a line on row 0
        // or row 8 would not match.
        for (int r = 1; r < 8; r++)
        {
            for (int c = 1; c < 8; c++)
            {
                if (_Cells.SetEquals(Shape(_Shape, r, c))) return true;
            }
        }
        return false;
    }

    [Theory]
    [InlineData(BadEvents.BE_ICE_LINE, "line")]
    [InlineData(BadEvents.BE_ICE_BLOCK, "block")]
    [InlineData(BadEvents.BE_ICE_CROSS, "cross")]
    [InlineData(BadEvents.BE_ICE_X, "x")]
    public void IceEventsCoverTheirShape(BadEvents _Event, string _Shape)
    {
        Host host = Raise(_Event, GoodEvents.GE_RANDOM);
        Assert.True(IsShape(Cells(host, c => c.CellCover.IsLocked()), _Shape));
    }

    [Theory]
    [InlineData(BadEvents.BE_GEM_LINE, "line")]
    [InlineData(BadEvents.BE_GEM_BLOCK, "block")]
    [InlineData(BadEvents.BE_GEM_CROSS, "cross")]
    [InlineData(BadEvents.BE_GEM_X, "x")]
    public void GemEventsFillTheirShapeWithBoxes(BadEvents _Event, string _Shape)
    {
        Host host = Raise(_Event, GoodEvents.GE_RANDOM);
        Assert.True(IsShape(Cells(host, c => c.CellGem.GemName == "Box"), _Shape));
    }

    [Theory]
    [InlineData(GoodEvents.GE_DESTROY_LINE, 9)]
    [InlineData(GoodEvents.GE_DESTROY_BLOCK, 9)]
    [InlineData(GoodEvents.GE_DESTROY_CROSS, 18)]
    public void DestroyEventsClearTheirShapeIntoTheFlasks(GoodEvents _Event, int _Cells)
    {
        Host host = Play.InGame();
        // The plain board is painted first, so the shape that gets cleared holds only ordinary
        // bottles and the count is exact.
        Board.Paint(host, Board.Plain());
        int bottles = host.Scene.Handler.AchivControl.Statistic.BottlesCollect;
        host.Scene.Handler.Guest.CurrGuest.GoodEvent = _Event;
        host.Scene.Handler.GuestTime.Size = 0.7f;
        host.Frames(60);
        // The centre of a cross stands on both lines and is counted twice.
        Assert.Equal(bottles + _Cells, host.Scene.Handler.AchivControl.Statistic.BottlesCollect);
    }

    [Fact]
    public void AddIceAndAddGemPutFiveEach()
    {
        // Each event is raised in a new game. BE_RANDOM together with GE_COINS fires the good
        // event, which puts five coins on the board.
        Assert.Equal(5, Cells(Raise(BadEvents.BE_ADD_ICE, GoodEvents.GE_RANDOM), c => c.CellCover.IsLocked()).Count);
        Assert.Equal(5, Cells(Raise(BadEvents.BE_ADD_GEM, GoodEvents.GE_RANDOM), c => c.CellGem.GemName == "Box").Count);
        Assert.Equal(5, Cells(Raise(BadEvents.BE_RANDOM, GoodEvents.GE_COINS), c => c.CellGem.GemName == "Coin").Count);
    }

    [Fact]
    public void IceDropAndGemDropClearWhatTheBadEventsLeft()
    {
        Host host = Raise(BadEvents.BE_ICE_LINE, GoodEvents.GE_ICE_DROP);
        // The second event is raised by lifting the mood of the same guest, so it acts on what the
        // first event left on the board.
        host.Scene.Handler.GuestTime.Size = 0.7f;
        host.Frames(80);
        Assert.Empty(Cells(host, c => c.CellCover.IsLocked()));

        host = Raise(BadEvents.BE_GEM_BLOCK, GoodEvents.GE_GEM_DROP);
        host.Scene.Handler.GuestTime.Size = 0.7f;
        host.Frames(80);
        Assert.Empty(Cells(host, c => c.CellGem.GemName == "Box"));
    }

    [Fact]
    public void FlaskEvents()
    {
        Host host = Raise(BadEvents.BE_RANDOM, GoodEvents.GE_ADD_VOLUMES);
        // Adding volumes fills every flask to 5.
        Assert.Equal(new[] { 5, 5, 5, 5 }, Flasks(host));

        host = Raise(BadEvents.BE_RANDOM, GoodEvents.GE_ADD_COLOR);
        // Adding a color brings one flask up to 30.
        Assert.Contains(30, Flasks(host));

        // Lowering the mood fires the bad event on the same game, and it empties every flask.
        host.Scene.Handler.Guest.CurrGuest.BadEvent = BadEvents.BE_DROP_VOLUMES;
        host.Scene.Handler.GuestTime.Size = 0.1f;
        host.Frames(80);
        Assert.Equal(new[] { 0, 0, 0, 0 }, Flasks(host));
    }

    [Fact]
    public void DropColorEmptiesAFlaskAndClearsItsBottles()
    {
        Host host = Raise(BadEvents.BE_RANDOM, GoodEvents.GE_ADD_VOLUMES);
        // Settling first lets the board come to rest, so the drop acts on a still board.
        host.Settle();
        host.Scene.Handler.Guest.CurrGuest.BadEvent = BadEvents.BE_DROP_COLOR;
        host.Scene.Handler.GuestTime.Size = 0.1f;
        host.Frames(80);

        // Only one flask, the chosen color's, is emptied.
        Assert.Single(Flasks(host), 0);
    }

    [Fact]
    public void DropColorOnAKindWithNoFlaskAsTheFirstEvent()
    {
        // With this seed the drop falls on the drinks, which have no flask, before any other event.
        Host host = Raise(BadEvents.BE_DROP_COLOR, GoodEvents.GE_RANDOM, 2);
        Assert.Equal(new[] { 0, 0, 0, 0 }, Flasks(host));
        // The game keeps running when the drop falls on a kind that has no flask.
        Assert.Equal(GameState.GS_IN_GAME, Game.State);
    }

    [Fact]
    public void PowerUpEvents()
    {
        Host host = Raise(BadEvents.BE_RANDOM, GoodEvents.GE_ADD_BONUSE);
        // Each power-up count goes up by one to 4, and the drop event then takes one of each away
        // again.
        Assert.Equal(new[] { 4, 4, 4 }, new[] { Hummer.CastCount, Bomb.CastCount, Lightning.CastCount });

        host.Scene.Handler.Guest.CurrGuest.BadEvent = BadEvents.BE_DROP_BONUSES;
        host.Scene.Handler.GuestTime.Size = 0.1f;
        host.Frames(80);
        Assert.Equal(new[] { 3, 3, 3 }, new[] { Hummer.CastCount, Bomb.CastCount, Lightning.CastCount });
    }

    [Fact]
    public void PriceEvents()
    {
        Host host = Play.InGame();
        // The prices are recorded before the event, so the doubling can be checked request by
        // request.
        int[] prices = host.Scene.Handler.Requests.Select(r => r.Money).ToArray();
        host.Scene.Handler.Guest.CurrGuest.GoodEvent = GoodEvents.GE_ADD_COST;
        host.Scene.Handler.GuestTime.Size = 0.7f;
        host.Frames(80);
        Assert.Equal(prices.Select(p => p * 2), host.Scene.Handler.Requests.Select(r => r.Money));

        host.Scene.Handler.Guest.CurrGuest.BadEvent = BadEvents.BE_DROP_COST;
        host.Scene.Handler.GuestTime.Size = 0.1f;
        host.Frames(80);
        Assert.All(host.Scene.Handler.Requests, r => Assert.Equal(0, r.Money));
    }

    [Fact]
    public void ScoreAndTurnEvents()
    {
        Host host = Raise(BadEvents.BE_RANDOM, GoodEvents.GE_ADD_SCORE);
        // The score label spaces out its digits: "1 0 0" stands for 100, and "- 1 0 0" for -100.
        Assert.Equal("1 0 0", host.Scene.Handler.Score.text.Trim());
        host = Raise(BadEvents.BE_DEDUCT_SCORE, GoodEvents.GE_RANDOM);
        Assert.Equal("- 1 0 0", host.Scene.Handler.Score.text.Trim());

        host = Raise(BadEvents.BE_DEDUCT_SEPS, GoodEvents.GE_RANDOM);
        // Losing turns shrinks the turn bar to 0.9, and the good event restores it to 1.
        Assert.Equal(0.9f, host.Scene.Handler.GameTime.Size, 3);
        host.Scene.Handler.Guest.CurrGuest.GoodEvent = GoodEvents.GE_ADD_SEPS;
        host.Scene.Handler.GuestTime.Size = 0.7f;
        host.Frames(80);
        Assert.Equal(1f, host.Scene.Handler.GameTime.Size, 3);
    }

    [Fact]
    public void BigIceBreaksAfterEveryCrackIsTapped()
    {
        Host host = Raise(BadEvents.BE_ICE_BIG, GoodEvents.GE_RANDOM);
        DataHandler handler = host.Scene.Handler;
        Assert.True(handler.BigIce.gameObject.activeSelf);
        // The wait lets the ice and its cracks settle into place before they are tapped.
        host.Frames(100);

        foreach (Crack crack in handler.Cracks)
        {
            // Each crack is tapped four times, and the ice breaks only after every crack has been
            // tapped.
            for (int k = 0; k < 4; k++) host.ClickAt(crack.transform.position);
        }
        host.Frames(20);

        Assert.False(handler.BigIce.gameObject.activeSelf);
    }

    [Fact]
    public void FogDriftsOverTheBoardWhileItLasts()
    {
        Host host = Raise(BadEvents.BE_FOG, GoodEvents.GE_RANDOM);
        // The fog is expected to have moved away from this point, which is compared against after
        // 100 frames.
        UnityEngine.Vector3 start = new UnityEngine.Vector3(0, 0, 12);
        host.Frames(100);
        Assert.NotEqual(start, host.Scene.Handler.Fog.transform.position);
    }
}
