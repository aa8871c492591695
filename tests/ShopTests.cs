/*
 * Drives the lobby shop through scripted clicks and frames and checks its rules. Each test starts
 * from a new game past the intro. Clicking an item opens a Yes/No cover, and Yes pays for one
 * level. Items the balance cannot cover, or that are at their top level, turn grey. One-shot items
 * lock until the next day. Each purchase raises the price, and the list scrolls by dragging.
 */
using System.Linq;
using Assets.Script.Battle;
using Assets.Script.Special;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// A fresh host with a new game, intro skipped and frames settled, so every test starts at the
    /// lobby with the same balance.
    /// </summary>
    private static Host Lobby()
    {
        Host host = Play.Start();
        Play.Run(host, "click PlayNowButton", "click NewGame", "click Skip", "settle");
        return host;
    }

    /// <summary>
    /// Looks an item up by its type rather than its list position; First throws if no item of that
    /// type is listed.
    /// </summary>
    private static UpgradeItem Item(Host _Host, UpgradeType _Type)
    {
        return _Host.Scene.Handler.UpgradeStartPoint.Items.Cast<UpgradeItem>().First(u => u.Type == _Type);
    }

    // An item opens Yes/No; Yes buys it: money taken, level marker lit, price raised,
    // effect applied.
    [Fact]
    public void YesBuysALevel()
    {
        Host host = Lobby();
        UpgradeItem steps = Item(host, UpgradeType.UT_INC_STEPS);
        Assert.Contains("INC_STEPSYes: Yes", Play.Run(host, "click INC_STEPSBack"));

        string screen = Play.Run(host, "click INC_STEPSYes", "settle");

        // The lobby opens at 400$ (see NoClosesTheCover), so 100$ left means the first steps level
        // cost 300$.
        Assert.Equal("Balance:+ 100$", host.Scene.Handler.TotalLable.text);
        Assert.Contains("INC_STEPSPrice: 400$", screen);
        Assert.DoesNotContain("INC_STEPSYes", screen);
        Assert.Equal(105, host.Scene.Handler.StepsCount);
        // One level bought lights only the first marker; the second keeps the unlit texture.
        Assert.Same(steps.Lvl_Enable, steps.Lvls[0].renderer.material.mainTexture);
        Assert.Same(steps.Lvl_Un_Enable, steps.Lvls[1].renderer.material.mainTexture);
    }

    [Fact]
    public void NoClosesTheCover()
    {
        Host host = Lobby();
        Play.Run(host, "click DAYLY_ADBack");
        string screen = Play.Run(host, "click DAYLY_ADNo", "frames 20");
        Assert.DoesNotContain("DAYLY_ADYes", screen);
        Assert.Equal("Balance:+ 400$", host.Scene.Handler.TotalLable.text);
    }

    [Fact]
    public void ItemsTooDearOrAtTheTopAreGrey()
    {
        Host host = Lobby();
        // After this purchase, harvest must still be affordable (coloured); once harvest is bought
        // too, the balance can no longer cover fun.
        Play.Run(host, "click DAYLY_INC_STEPSBack", "click DAYLY_INC_STEPSYes", "settle");
        Assert.Contains("DAYLY_INC_HARVESTBack: [Color]", host.Show());
        Play.Run(host, "click DAYLY_INC_HARVESTBack", "click DAYLY_INC_HARVESTYes", "settle");

        string screen = host.Show();
        Assert.Contains("DAYLY_INC_FUNBack: [Gray]", screen);

        UpgradeItem volume = Item(host, UpgradeType.UT_INC_VOLUME);
        // Forcing level 10 with 10000 of money shows grey and MAX come from the level cap, not
        // from a short balance.
        volume.Load(new UpgradeSave { Lvl = 10, Cost = 0, CostOverhead = 0 });
        volume.EnableToBy(10000);
        Assert.Same(volume.GrayShader, volume.BackGround.renderer.material.shader);
        Assert.Equal("MAX", volume.PriceLable.Text);
    }

    [Fact]
    public void OneShotItemsWaitForTheNextDay()
    {
        Host host = Lobby();
        UpgradeItem item = Item(host, UpgradeType.UT_DAYLY_AD);
        Play.Run(host, "click DAYLY_ADBack", "click DAYLY_ADYes", "settle");
        Assert.True(item.IsLocked());
        Assert.Contains("DAYLY_ADBack: [Gray]", host.Show());

        // Skipping a day clears the lock and returns the background tint to white.
        Play.Run(host, "click SkipDay", "settle");
        Assert.False(item.IsLocked());
        Assert.Equal(UnityEngine.Color.white, item.BackGround.renderer.material.color);
    }

    [Fact]
    public void PriceRisesByTheOverheadWhichGrowsByHalf()
    {
        Host host = Lobby();
        UpgradeItem item = Item(host, UpgradeType.UT_DAYLY_INC_HARVEST);
        // Price is forced to 100 so the numbers are known: one purchase gives a cost of 200 and an
        // overhead of 150.
        item.Price = 100;
        Play.Run(host, "click DAYLY_INC_HARVESTBack", "click DAYLY_INC_HARVESTYes", "settle");
        Assert.Equal(200, item.Cost());
        Assert.Equal(150f, item.CostOverhead());
    }

    [Theory]
    [InlineData(UpgradeType.UT_BUY_HUMMER)]
    [InlineData(UpgradeType.UT_INC_VOLUME)]
    [InlineData(UpgradeType.UT_DAYLY_MAFIA)]
    [InlineData(UpgradeType.UT_DEC_ICE)]
    public void EachEffectChangesItsPart(UpgradeType _Type)
    {
        Host host = Lobby();
        DataHandler handler = host.Scene.Handler;
        for (int k = 0; k < 3; k++) Play.Run(host, "click SkipDay");
        UpgradeItem item = Item(host, _Type);
        // Snapshots taken before buying; ice is read from the gem at row 0, column 0.
        int hammers = Hummer.CastCount, volume = handler.MaxCount, ice = host.GemAt(0, 0).Field.BlockCount;

        // Clicks go straight to the item, without frames in between, so each effect is read at
        // once after Yes.
        item.Click(item.transform.FindChild("Coolider"));
        item.Click(item.YesBtn);

        switch (_Type)
        {
            case UpgradeType.UT_BUY_HUMMER: Assert.Equal(hammers + 1, Hummer.CastCount); break;
            case UpgradeType.UT_INC_VOLUME: Assert.Equal(volume + 5, handler.MaxCount); break;
            case UpgradeType.UT_DAYLY_MAFIA: Assert.Equal("No events today.", handler.EventLable.text); break;
            case UpgradeType.UT_DEC_ICE: Assert.Equal(ice - 1, host.GemAt(0, 0).Field.BlockCount); break;
        }
    }

    [Fact]
    public void ListScrollsByDragAndSpringsBackAtItsEnds()
    {
        Host host = Lobby();
        ListItem first = host.Scene.Handler.UpgradeStartPoint.Items[0];

        // Dragging by -270 pulls the first item below 0; after 200 frames it is back at 0 to one
        // decimal place.
        host.Execute("drag DAYLY_INC_FUNBack -270");
        Assert.True(first.transform.localPosition.y < 0);
        host.Frames(200);
        Assert.Equal(0f, first.transform.localPosition.y, 1);

        Play.Run(host, "drag DAYLY_INC_FUNBack 270", "frames 100");
        Assert.True(first.transform.localPosition.y > 2);
    }
}
