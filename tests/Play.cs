using System.IO;
using Assets.Script.Battle;

/// <summary>Builds the example's scene for a test and plays commands on it as a player.</summary>
public static class Play
{
    public static Host Start(int _Seed = 1, string _Prefs = null, bool _Bot = false)
    {
        return new Host(_Seed, _Prefs, _Bot, new StringWriter());
    }

    /// <summary>
    /// From the main menu through a new game's comics and the lobby into the first day; unless
    /// asked for, the tutorial pop-ups are switched off at the first one.
    /// </summary>
    public static Host InGame(int _Seed = 1, string _Prefs = null, bool _Bot = false, bool _Tutorials = false)
    {
        Host host = Start(_Seed, _Prefs, _Bot);
        host.Click("PlayNowButton");
        host.Click("NewGame");
        host.Click("Skip");
        host.Settle();
        host.Click("Play");
        host.Settle();
        if (!_Tutorials)
        {
            host.Click("NoShow");
            host.Click("OkTutorial");
            host.Settle();
        }
        return host;
    }

    public static string Run(Host _Host, params string[] _Commands)
    {
        foreach (string command in _Commands)
        {
            _Host.Execute(command);
        }
        return _Host.Show();
    }
}
