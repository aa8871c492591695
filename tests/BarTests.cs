using System.Linq;
using Assets.Script.Battle;
using Assets.Script.Special;
using Xunit;

public class BarTests
{
    /// <summary>Paints a run of five of one kind in the bottom row: four bottles for its flask.</summary>
    private static void Harvest(Host _Host, char _Code)
    {
        Board.Paint(_Host, Board.Plain().With(8, 0, _Code).With(8, 1, _Code).With(8, 2, _Code).With(8, 3, _Code).With(8, 4, _Code));
        _Host.Settle();
    }

    /// <summary>Gives a card an order of that many bottles of one flask (0 green, 1 yellow, 2 pink, 3 red).</summary>
    private static Request Order(Host _Host, int _Card, int _Flask, int _Count, int _Price)
    {
        Request r = _Host.Scene.Handler.Requests[_Card];
        int[] parts = new int[4];
        parts[_Flask] = _Count;
        r.Green = parts[0];
        r.Yellow = parts[1];
        r.Pink = parts[2];
        r.Red = parts[3];
        r.Components = parts;
        r.CalculateQuality();
        r.SetPrice(_Price);
        _Host.Frames(60);
        return r;
    }

    private static int DayScore(Host _Host)
    {
        return int.Parse(_Host.Scene.Handler.Score.text.Replace(" ", ""));
    }

    // A card lights up when the flasks hold its order; a click takes the bottles, pays,
    // cheers the guest by its rating, sends a glass and turns the card to a new order.
    [Fact]
    public void CardMakesTheCocktailItsFlasksHold()
    {
        Host host = Play.InGame();
        Harvest(host, 'V');
        int red = int.Parse(host.Scene.Handler.Red.text);
        Request r = Order(host, 0, 3, 2, 10);
        Assert.Equal(1f, r.Halo.localScale.x);
        float mood = host.Scene.Handler.GuestTime.Size;
        float cheer = r.Plus / (host.Scene.Handler.Guest.CurrGuest.NeedCoctails * 3f - 1f) * 0.75f;

        Play.Run(host, "click Request1");

        Assert.Equal((red - 2).ToString(), host.Scene.Handler.Red.text);
        Assert.Equal(10, DayScore(host));
        Assert.InRange(host.Scene.Handler.GuestTime.Size, mood + cheer - 0.005f, mood + cheer);
        Assert.True(host.Scene.Handler.GlassCoctail.Busy());
        Assert.NotEqual(10, r.Money);
    }

    [Fact]
    public void CardTheFlasksCannotPayDoesNothing()
    {
        Host host = Play.InGame();
        Harvest(host, 'V');
        string red = host.Scene.Handler.Red.text;
        Request r = Order(host, 0, 3, 20, 10);

        Play.Run(host, "click Request1");

        Assert.Equal(red, host.Scene.Handler.Red.text);
        Assert.Equal(0, DayScore(host));
        Assert.Equal(10, r.Money);
        Assert.True(r.Halo.localScale.x < 1);

        // An order of a colour the guest dislikes keeps its low quality when its price changes.
        Request disliked = Order(host, 1, System.Array.FindIndex(host.Scene.Handler.Guest.CurrGuest.Attitude, a => a < 0), 2, 10);
        int quality = disliked.Quality;
        disliked.SetPrice(20);
        Assert.Equal(quality, disliked.Quality);
    }

    [Fact]
    public void OrderForASpecialGemWaitsUntilTheGemIsBroken()
    {
        Host host = Play.InGame();
        Harvest(host, 'V');
        Request r = host.Scene.Handler.Requests[0];
        r.m_EnableSpecial = true;
        while (r.SpecialID < 0) r.NeedChange();
        host.Frames(60);
        Order(host, 0, 3, 1, 10);

        Play.Run(host, "click Request1");
        Assert.Equal(0, DayScore(host));

        Board.Paint(host, Board.Plain().With(8, 0, Scene.GemCodes[r.NeedSpecial.GemName][0]));
        host.Settle();
        Play.Run(host, "click Request1");
        Assert.Equal(10, DayScore(host));
    }

    // Broken ice fills the bucket; from three it raises an order's price by half and its
    // rating by one.
    [Fact]
    public void IceBucketRaisesAnOrder()
    {
        Host host = Play.InGame();
        Harvest(host, 'V');
        for (int j = 0; j < 5; j++) host.GemAt(6, j).Cell.CellCover.Asset(host.Scene.Handler.Ice);
        Board.Paint(host, Board.Plain().With(6, 0, 'V').With(6, 1, 'V').With(6, 2, 'V').With(6, 3, 'V').With(6, 4, 'V'));
        host.Settle();
        DataHandler handler = host.Scene.Handler;
        Assert.Same(handler.IceBucketStates[5], handler.CoctailIncPB.renderer.material.mainTexture);
        Request r = Order(host, 0, 3, 1, 10);
        int plus = r.Plus, quality = r.Quality;

        Play.Run(host, "click CoctailInc", "click Request1");

        Assert.Equal(15, r.Money);
        Assert.Equal(plus + 1, r.Plus);
        Assert.Equal((int)(quality * 1.5f) + 5, r.Quality);
        Assert.Same(handler.IceBucketStates[2], handler.CoctailIncPB.renderer.material.mainTexture);
    }

    [Fact]
    public void BucketBelowThreeRaisesNothing()
    {
        Host host = Play.InGame();
        Harvest(host, 'V');
        Request r = Order(host, 0, 3, 1, 10);

        Play.Run(host, "click CoctailInc", "click Request1");

        Assert.Equal(10, DayScore(host));
    }

    // The mood bar drops over time; a served guest leaves with a tip by mood and the
    // next guest comes.
    [Fact]
    public void ServedGuestPaysATipByMoodAndTheNextComes()
    {
        Host host = Play.InGame();
        DataHandler handler = host.Scene.Handler;
        Guest guest = handler.Guest.CurrGuest;
        int flask = Enumerable.Range(0, 3).First(k => guest.Attitude[k] == 0);
        Harvest(host, "AWL"[flask]);
        float before = handler.GuestTime.Size;
        host.Frames(50);
        Assert.Equal(before - 50 * 0.02f * handler.GuestTime.Speed, handler.GuestTime.Size, 4);

        handler.GuestTime.Size = 0.6f;
        for (int k = 0; k < guest.NeedCoctails; k++)
        {
            Order(host, 0, flask, 1, 0);
            Play.Run(host, "click Request1");
        }
        float mood = handler.GuestTime.Size;
        host.Frames(60);

        int tip = (int)(guest.MaxTip * (mood - 0.25f) * 1.4f);
        Assert.InRange(DayScore(host), tip - 2, tip);
        Assert.Equal(DayScore(host) + "$", handler.Tip.text.Replace("+ ", "").Replace("+", ""));
        Assert.Equal(0.25f, handler.GuestTime.Size, 2);
    }

    [Fact]
    public void GuestLeavesWhenTheMoodRunsOut()
    {
        Host host = Play.InGame();
        DataHandler handler = host.Scene.Handler;
        handler.Guest.CurrGuest.BadEvent = BadEvents.BE_DEDUCT_SEPS;
        handler.GuestTime.Size = 0.001f;

        host.Frames(20);

        Assert.Equal(0, DayScore(host));
        Assert.Equal(0.25f, handler.GuestTime.Size, 2);
        Assert.True(handler.AchivControl.Statistic.SoSlow);
    }
}
