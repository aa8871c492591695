using System.IO;
using System.Linq;
using Assets.Script.Tools;
using UnityEngine;
using Xunit;

// The music crossfades near a track's end, a happy guest brings in the solo track, and
// the music toggle mutes it all, remembered in a later run.
public class MusicTests
{
    [Fact]
    public void TrackCrossfadesIntoAnotherNearItsEnd()
    {
        Host host = Play.Start();
        AudioSource first = host.Scene.Handler.PipleMusic[0];
        Assert.True(first.isPlaying);

        host.Frames(950);

        Assert.False(first.isPlaying);
        Assert.Single(host.Scene.Handler.PipleMusic, m => m.isPlaying);
    }

    [Fact]
    public void HappyGuestBringsInTheSolo()
    {
        Host host = Play.InGame();
        AudioSource solo = host.Scene.Handler.PipleMusicSolo[0];
        Assert.Equal(0f, solo.volume);

        host.Scene.Handler.GuestTime.Size = 0.9f;
        host.Frames(80);

        Assert.True(solo.isPlaying);
        Assert.True(solo.volume >= 0.6f);
    }

    [Fact]
    public void MusicToggleMutesAndIsRemembered()
    {
        string prefs = Play.NewPrefs();
        Host host = Play.Start(_Prefs: prefs);
        string screen = Play.Run(host, "click Settings", "frames 30", "click Music");
        Assert.Contains("Music: [Off]", screen);
        Assert.All(host.Scene.Handler.PipleMusic, m => Assert.True(m.mute));
        Assert.False(host.Scene.Handler.GuestChange.mute);

        Host later = Play.Start(_Prefs: prefs);
        Assert.All(later.Scene.Handler.PipleMusic, m => Assert.True(m.mute));
        Play.Run(later, "click Settings", "frames 30", "click Music");
        Assert.All(later.Scene.Handler.PipleMusic, m => Assert.False(m.mute));

        // Music saved on, as it starts: the button keeps its look.
        ButtonSwitcher button = Play.Start(_Prefs: prefs).Scene.Handler.MusicSettings.GetComponent<ButtonSwitcher>();
        Assert.NotEqual(button.ColorSwitch.r, button.renderer.material.color.r);
        File.Delete(prefs);
    }
}
