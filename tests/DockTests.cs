/*
 * Checks how the dock repairs the ship part by part. The dock screen shows the conditions of the
 * current part. The tests raise the counters on the UFO's Conditions directly, advance frames, and
 * watch CurrentRepair move on, the crosses and popup appear, and the test flight and win image
 * play. Set writes the counters by field name through reflection, so a theory row can list any
 * part's three conditions as plain text.
 */
using System.Reflection;
using Assets.Script.Battle;
using Assets.Script.Special;
using Xunit;

public class DockTests
{
    /// <summary>
    /// Reaches the dock the way a player does: main menu, a new game, skipping the comic, and then
    /// the Dock button from the lobby.
    /// </summary>
    private static Host Dock()
    {
        Host host = Play.Start();
        Play.Run(host, "click PlayNowButton", "click NewGame", "click Skip", "settle", "click Dock", "settle");
        return host;
    }

    /// <summary>Sets the counters of the ship's conditions, "Name=value" each.</summary>
    private static void Set(UFOConditions _Conditions, params string[] _Values)
    {
        foreach (string v in _Values)
        {
            // Each entry has the form "Name=value", for example "Score=5000"; the text before '='
            // is the field name.
            string[] pair = v.Split('=');
            // Only public instance fields are found. A name that does not match leaves f null, and
            // the next line then throws.
            FieldInfo f = typeof(UFOConditions).GetField(pair[0]);
            // The value is parsed by the field's type: "GemsLeftPass=true" becomes a bool, a float
            // field takes a float, and every other field is parsed as an int.
            f.SetValue(_Conditions, f.FieldType == typeof(bool) ? (object)bool.Parse(pair[1]) : f.FieldType == typeof(float) ? (object)float.Parse(pair[1]) : int.Parse(pair[1]));
        }
    }

    // The dock shows the current part's three conditions with what is left, crosses
    // the met ones, installs the part when all are met and runs the test flight.
    [Fact]
    public void MeetingAPartsConditionsInstallsItAndRunsTheFlight()
    {
        Host host = Dock();
        UFO ufo = host.Scene.Handler.Dock;
        string screen = host.Show();
        Assert.Contains("state: GS_IN_DOCK   camera: DockCamera", screen);
        Assert.Contains("Condition1: Получите 5 молотков.", screen);
        Assert.Contains("Condition3: Подайте 20 коктейлей на +3.", screen);

        // 2 hammers out of 5 leave "3" in the first condition. The pink guests alone are met, so
        // only the second cross shows.
        ufo.Conditions.HummerCount = 2;
        ufo.Conditions.GuestsPink = 5;
        screen = Play.Run(host, "frames 2");
        Assert.Contains("Condition1: Получите 3 молотков.", screen);
        Assert.False(ufo.Cross1.renderer.enabled);
        Assert.True(ufo.Cross2.renderer.enabled);

        // Once all three conditions are met, the part is installed: CurrentRepair goes from 0 to 1
        // and the popup names the part.
        ufo.Conditions.HummerCount = 5;
        ufo.Conditions.CocktailsP3 = 20;
        host.Frames(2);
        Assert.Equal(1, ufo.CurrentRepair);
        Assert.True(ufo.ItemPopup.InProgress());
        Assert.Equal("Stabiliser", ufo.ItemPopup.AchivementName.Text);

        // The new part fades in, then the ship drills for its test run.
        host.Frames(70);
        Assert.True(ufo.GetComponent<Assets.Script.Tools.Trembling>().Enable);
        // After the flight the dock counts the second of 12 parts and shows its first condition.
        screen = Play.Run(host, "frames 300");
        Assert.Contains("PartNumber: [2/12]", screen);
        Assert.Contains("Condition1: Разбейте 300 красных бутылок.", screen);
    }

    [Theory]
    [InlineData(0, "HummerCount=5", "GuestsPink=5", "CocktailsP3=20")]
    [InlineData(1, "RedBottlesBroke=300", "HummerLost=5", "YellowBottlesBroke=250")]
    [InlineData(2, "BombCount=5", "UpgradesBought=5", "StepsCount=100")]
    [InlineData(3, "CocktailsP2=20", "DaylyConditions=3", "GuestsRed=5")]
    [InlineData(4, "GemsLeftPass=true", "BombLost=5", "Score=5000")]
    [InlineData(5, "LightningCount=3", "SpendMoney=3000", "StepsCount=121")]
    [InlineData(6, "LightningLost=5", "BonusGet=10", "GemsLeftPass=true")]
    [InlineData(7, "GuestsGreen=5", "CocktailsP1=20", "GreenBottlesBroke=350")]
    [InlineData(8, "BonusUsed=10", "StepsCount=141", "Score=7000")]
    [InlineData(9, "SpendMoney=5000", "GemsLeftPass=true", "PinkBottlesBroke=400")]
    [InlineData(10, "Score=9000", "CocktailsP0=20", "BucketUsed=5")]
    [InlineData(11, "SpendMoney=7000", "GuestsYelow=5", "GemsLeftPass=true")]
    public void EachPartNeedsAllThreeOfItsConditions(int _Part, string _First, string _Second, string _Third)
    {
        Host host = Play.Start();
        UFO ufo = host.Scene.Handler.Dock;
        // The part index is set directly, without a new game, so each row tests one part on its
        // own.
        ufo.CurrentRepair = _Part;

        // Two of the three conditions must not be enough; the part index stays the same.
        Set(ufo.Conditions, _First, _Second);
        host.Frames(1);
        Assert.Equal(_Part, ufo.CurrentRepair);

        // The third condition completes the set, and the index moves on by one.
        Set(ufo.Conditions, _Third);
        host.Frames(1);
        Assert.Equal(_Part + 1, ufo.CurrentRepair);
    }

    [Fact]
    public void LastFlightEndsTheGameWithTheWinImage()
    {
        Host host = Play.Start();
        UFO ufo = host.Scene.Handler.Dock;
        // The ship's position is taken before any flight, so the last assertion can check that a
        // new game brings it back down.
        UnityEngine.Vector3 ground = ufo.transform.position;
        Play.Run(host, "click PlayNowButton", "click NewGame", "click Skip", "settle");
        ufo.CurrentRepair = 10;
        // These are the same three conditions that the theory row for part 10 uses.
        Set(ufo.Conditions, "Score=9000", "CocktailsP0=20", "BucketUsed=5");
        Play.Run(host, "click Dock");

        // Leaves enough frames for the install, the flight and the fade-in of the win image.
        host.Frames(400);

        Assert.Equal(1f, ufo.WinImage.Value());
        Assert.False(ufo.ShowRepair);
        Assert.False(ufo.DockButton.GetComponent<UnityEngine.Collider>().enabled);
        // The win also unlocks the "Bye Bye" achievement.
        Assert.False(host.Scene.Handler.AchivControl.Items.Find(a => a.AchivName == "Bye Bye").IsLock);
        Play.Run(host, "click GameOver", "settle");
        Assert.Equal(GameState.GS_IN_MAIN_MENU, Game.State);

        // The win image stays over the menu, so the new game is started as its button does.
        host.Scene.Handler.NewGame();
        Assert.Equal(ground, ufo.transform.position);
    }
}
