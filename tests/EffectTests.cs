/*
 * Checks the scene's small animation components one by one, mostly by advancing frames and
 * comparing transforms or colors before and after. Find looks a component up by its object name,
 * for effects that the DataHandler does not hold. The localisation tests read texts from the
 * localisation file, both through the screen and through Localisation.Local directly. The Bezier
 * test calls the static curve function with no scene at all.
 */
using Assets.Script.Tools;
using UnityEngine;
using Xunit;

public class EffectTests
{
    /// <summary>
    /// Scans every live component of type T and returns the first one with a matching name, or null
    /// when none matches. With duplicate names, the first one in FindObjectsOfType's order is
    /// returned.
    /// </summary>
    private static T Find<T>(string _Name) where T : Component
    {
        foreach (Object o in Object.FindObjectsOfType(typeof(T)))
        {
            if (((T)o).name == _Name) return (T)o;
        }
        return null;
    }

    // The scene's effects run where the scene uses them.
    [Fact]
    public void SceneEffectsPlay()
    {
        Host host = Play.Start();
        Transform ray = Find<LightRay>("LightRay1").transform;
        Quaternion sway = ray.localRotation;
        host.Frames(20);
        Assert.NotEqual(sway.z, ray.localRotation.z);
        // An euler z between 325 and 355 means the ray hangs tilted between 35 and 5 degrees the
        // other way.
        Assert.InRange(ray.localRotation.eulerAngles.z, 325f, 355f);

        // The title slides in along its curve at the start.
        Assert.Equal(4f, host.Scene.Handler.GameName.transform.position.y, 3);

        // The music button's look swaps with its state.
        Color on = host.Scene.Handler.MusicSettings.renderer.material.color;
        // The 30 frames let the toggles fan out, so the Music button can be clicked.
        Play.Run(host, "click Settings", "frames 30", "click Music");
        Assert.NotEqual(on, host.Scene.Handler.MusicSettings.renderer.material.color);

        // In the dock the propeller spins and the beacon blinks through the test run.
        Play.Run(host, "click PlayNowButton", "click NewGame", "click Skip", "settle", "click Dock");
        Transform propeller = Find<Rotation>("Propeller").transform;
        Quaternion spin = propeller.localRotation;
        // The beacon is held by the dock's UFO as its Light.
        Blink beacon = host.Scene.Handler.Dock.Light;
        host.Frames(10);
        Assert.True(beacon.enabled);
        Assert.NotEqual(spin.y, propeller.localRotation.y);
    }

    [Fact]
    public void ColorSwitchFadesAlongItsGradient()
    {
        Play.Start();
        ColorSwitch neon = Find<ColorSwitch>("Neon");
        neon.Swich(true, 2);
        // Right after Swich, the color starts at (0.2, 0, 0.2).
        Assert.Equal(new Color(0.2f, 0, 0.2f), neon.renderer.material.color);
        // Update is called directly instead of advancing frames. Thirteen calls put the color at
        // 0.52 along the gradient, while it is still busy.
        for (int k = 0; k < 13; k++) neon.Update();
        Assert.True(neon.Busy());
        Assert.Equal(neon.m_Gradient.Evaluate(0.52f), neon.renderer.material.color);
        // Twenty more calls take it past the gradient's end, where it stops on magenta and is no
        // longer busy.
        for (int k = 0; k < 20; k++) neon.Update();
        Assert.False(neon.Busy());
        Assert.Equal(Color.magenta, neon.renderer.material.color);
    }

    [Fact]
    public void AlphaSwitchFadesChildrenAndRises()
    {
        Host host = Play.Start();
        AlphaSwitch sign = host.Scene.Handler.NewMission;
        // Hiding the sign at once first gives the fade a known start and a rest height to measure
        // from.
        sign.InstantSwitch(false);
        float y = sign.transform.localPosition.y;

        sign.Swich(true, 2);
        host.Frames(60);

        Assert.Equal(1f, sign.Value());
        // When fully shown, the sign has also risen 0.1 above its rest height.
        Assert.Equal(y + 0.1f, sign.transform.localPosition.y, 3);
        Assert.False(sign.Busy());
    }

    [Fact]
    public void TremblingSwingsAndComesBackToRest()
    {
        Host host = Play.Start();
        Trembling bucket = host.Scene.Handler.CoctailIncPB;
        bucket.Angle = 0.1f;
        Quaternion rest = bucket.transform.rotation;

        bucket.Enable = true;
        host.Frames(15);
        Assert.NotEqual(rest, bucket.transform.rotation);

        // Turning it off restores the rest rotation at once, without waiting a frame.
        bucket.Enable = false;
        Assert.Equal(rest, bucket.transform.rotation);
    }

    [Fact]
    public void AutoLocalTranslatesOnce()
    {
        Play.Start();
        EasyFontTextMesh text = new GameObject("Label").AddComponent<EasyFontTextMesh>();
        text.Text = "Task0";
        AutoLocal local = text.gameObject.AddComponent<AutoLocal>();

        local.Localize();
        // The second call leaves the text at the first call's translation of the key Task0.
        local.Localize();

        Assert.Equal("Сегодня без задания.", text.Text);
    }

    [Fact]
    public void BezierMoveEndsAtItsTarget()
    {
        // A cubic Bezier at t = 0.5 weighs the points 1/8, 3/8, 3/8 and 1/8. That gives (0,0) +
        // (0,1.5) + (1.5,1.5) + (0.5,0) = (2,3).
        Vector3 mid = BezierMove.CalculateBezierPoint(0.5f, Vector3.zero, new Vector3(0, 4, 0), new Vector3(4, 4, 0), new Vector3(4, 0, 0));
        Assert.Equal(new Vector3(2, 3, 0), mid);
        // At t = 1 only the end point counts, whatever the control points are.
        Assert.Equal(new Vector3(4, 0, 0), BezierMove.CalculateBezierPoint(1, Vector3.zero, Vector3.one, Vector3.one, new Vector3(4, 0, 0)));
    }
}

/// <summary>
/// Checks lookups in the localisation file, both as they appear on screen and through
/// Localisation.Local called directly.
/// </summary>
public class LocalisationTests
{
    // Texts come from the localisation file with their numbers filled in.
    [Fact]
    public void TextsComeFromTheFileWithTheirNumbers()
    {
        Host host = Play.Start();
        string screen = Play.Run(host, "click PlayNowButton", "click NewGame", "click Skip", "settle", "click Dock", "settle");
        Assert.Contains("Condition1: Получите 5 молотков.", screen);
        // The lobby's mission header shows the translated text for a day without a mission.
        Assert.Contains("MissionHeader: Сегодня без задания.", Play.Run(host, "click BackToLobby", "settle"));
    }

    [Fact]
    public void KeyMissingFromTheFileIsItsOwnText()
    {
        Play.Start();
        // A key that is missing from the file comes back unchanged.
        Assert.Equal("COMBO", Localisation.Local("COMBO"));
        // Local fills in no numbers, so the '@' placeholder stays in the text.
        Assert.Equal("Соберите @ бутылок.", Localisation.Local("Task5"));
    }
}
