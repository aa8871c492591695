/*
 * Checks the daily missions. Mission starts a game, chooses an event and a mission kind on the
 * DataHandler, and lets two frames pass so the board and the texts take them up. The tests then
 * check the gems that were placed, the condition texts, the countdown and what happens once a
 * mission is met. EventResult builds the day result and reads the event's line from it, so an
 * award or a fine can be checked as a plain number.
 */
using System.Linq;
using Assets.Script.Battle;
using Xunit;

// From day 4 a mission comes with the day's event; each kind is set up on the board or
// as a target, turns green with a popup when met, and settles the event's award or fine.
public class MissionTests
{
    /// <summary>
    /// Event 1 shows an award and event 3 a fine, as the headers that the tests check show.
    /// </summary>
    private static Host Mission(EventConditions _Kind, int _Event = 1)
    {
        Host host = Play.InGame();
        host.Scene.Handler.UpdateEvent(_Event);
        host.Scene.Handler.SetEventConditions(_Kind);
        host.Frames(2);
        return host;
    }

    private static int EventResult(Host _Host)
    {
        _Host.Scene.Handler.ShowResult();
        return int.Parse(_Host.Scene.Handler.Line3.text.Substring("Event:".Length).Replace(" ", "").TrimEnd('$'));
    }

    [Fact]
    public void MissionsComeFromDayFour()
    {
        Host host = Play.InGame();
        // Without a settle between them, the two skips bring the game to day 3, which still has no
        // mission.
        Play.Run(host, "click Menu", "settle", "click SkipDay", "click SkipDay");
        Assert.Equal("Сегодня без задания.", host.Scene.Handler.MissionHeader.Text);

        // The third skip reaches day 4, and with it the first mission.
        string screen = Play.Run(host, "click SkipDay", "settle");

        Assert.Contains("DayLable: Day:4", screen);
        Assert.Contains("EventLable: National holiday.", screen);
        Assert.Contains("MissionHeader: Mission:", screen);
        Assert.Contains("ConditionHeader: Award:", screen);
        Assert.NotEqual("", host.Scene.Handler.Condition.text);
    }

    [Theory]
    [InlineData(EventConditions.EC_BRAKE_BAD_GAMES, "Box", 5)]
    [InlineData(EventConditions.EC_DOWN_FOLLOW, "Condition", 5)]
    [InlineData(EventConditions.EC_SPECIAL_IN_A_ROW, "Condition2", 3)]
    // Before day 6 an ice mission moves on to the next kind.
    [InlineData(EventConditions.EC_BRAKE_ICE, "Box", 5)]
    public void BoardMissionsPlaceTheirGems(EventConditions _Kind, string _Gem, int _Count)
    {
        Host host = Mission(_Kind);
        Assert.Equal(_Count, host.BoardGems().Count(g => g.GemName == _Gem));
    }

    [Fact]
    public void BaseMissionLocksEveryBaseUntilItsGemBreaks()
    {
        Host host = Mission(EventConditions.EC_BRAKE_BASE);
        Assert.All(host.BoardGems(), g => Assert.True(g.Cell.CellBase.IsLocked()));
        Assert.Equal("Очистите все закрытые плитки.", host.Scene.Handler.Condition.text);
    }

    [Theory]
    [InlineData(EventConditions.EC_COLLECT_BOTTLES, "Соберите 800 бутылок.")]
    [InlineData(EventConditions.EC_SERV_GUESTS, "Обслужите 8 гостей.")]
    [InlineData(EventConditions.EC_COLLECT_ONECOLOR_SERIES, "Двигайте одну бутылку 5 раз подряд.")]
    [InlineData(EventConditions.EC_MONEY_PLAN, "Заработайте 400$.")]
    [InlineData(EventConditions.EC_COMBO, "Сделайте комбо из 10.")]
    public void TargetMissionsShowTheirCount(EventConditions _Kind, string _Text)
    {
        Host host = Mission(_Kind);
        Assert.Equal(_Text, host.Scene.Handler.Condition.text);
        Assert.Equal("Award:", host.Scene.Handler.ConditionHeader.text);
    }

    [Fact]
    public void CollectedBottlesCountDown()
    {
        Host host = Mission(EventConditions.EC_COLLECT_BOTTLES);
        // The three bottles match on the bottom row, so 800 becomes 797.
        Board.Paint(host, Board.Plain().With(8, 0, 'V').With(8, 1, 'V').With(8, 2, 'V'));
        host.Settle();
        Assert.Equal("Соберите 797 бутылок.", host.Scene.Handler.Condition.text);
    }

    [Fact]
    public void MetMissionTurnsGreenPopsUpAndKeepsTheAward()
    {
        Host host = Mission(EventConditions.EC_SPECIAL_IN_A_ROW);
        // The award is read before the mission is met, so it can be compared with the result line
        // later.
        int award = int.Parse(host.Scene.Handler.EventCost.text.Replace(" ", "").TrimEnd('$'));

        Board.Paint(host, Board.Plain().With(8, 0, 'C').With(8, 1, 'C').With(8, 2, 'C'));
        host.Frames(10);

        Assert.Equal(UnityEngine.Color.green, host.Scene.Handler.Condition.renderer.material.color);
        Assert.True(host.Scene.Handler.Popup.InProgress());
        // Each met mission also raises the dock's daily-conditions counter.
        Assert.Equal(1, host.Scene.Handler.Dock.Conditions.DaylyConditions);
        Assert.InRange(award, 800, 1200);
        Assert.Equal(award, EventResult(host));
    }

    [Fact]
    public void UnmetMissionDropsTheAwardAndKeepsTheFine()
    {
        // An unmet mission under event 1 earns nothing, while under event 3 its fine falls between
        // -2400 and -1600.
        Assert.Equal(0, EventResult(Mission(EventConditions.EC_MONEY_PLAN)));
        Assert.InRange(EventResult(Mission(EventConditions.EC_MONEY_PLAN, 3)), -2400, -1600);
    }

    [Fact]
    public void MetMissionKeepsOffTheFine()
    {
        Host host = Mission(EventConditions.EC_SPECIAL_IN_A_ROW, 3);
        Assert.Equal("Fine:", host.Scene.Handler.ConditionHeader.text);
        Board.Paint(host, Board.Plain().With(8, 0, 'C').With(8, 1, 'C').With(8, 2, 'C'));
        host.Frames(10);
        // Meeting the mission brings the fine down to 0.
        Assert.Equal(0, EventResult(host));
    }
}
