using System.IO;
using Assets.Script.Battle;

/// <summary>Builds the example's scene for a test and plays commands on it as a player.</summary>
public static class Play
{
    /// <summary>A prefs file name that no run has written yet.</summary>
    public static string NewPrefs()
    {
        string prefs = Path.GetTempFileName();
        File.Delete(prefs);
        return prefs;
    }

    public static Host Start(int _Seed = 1, string _Prefs = null, bool _Bot = false, TextWriter _Out = null)
    {
        return new Host(_Seed, _Prefs, _Bot, _Out ?? new StringWriter());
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

    /// <summary>Plays one of the moves the board offers, as a player who sees it.</summary>
    public static void Move(Host _Host)
    {
        Elemental_Warlords.Battle.Battle.PossibleMove m = _Host.GemAt(0, 0).Field.m_PossibleMoves[0];
        _Host.ClickGem(m.m_Gem.i, m.m_Gem.j);
        _Host.ClickGem(m.m_ToI, m.m_ToJ);
        _Host.Settle();
    }

    /// <summary>Plays the day's last turns, then the cocktails the flasks still hold, up to the result.</summary>
    public static void EndDay(Host _Host)
    {
        _Host.Scene.Handler.GameTime.Size = 0.02f;
        for (int k = 0; k < 50 && Game.State == GameState.GS_IN_GAME; k++)
        {
            if (_Host.Scene.Handler.GameTime.Size > 0)
            {
                Move(_Host);
                continue;
            }
            foreach (Assets.Script.Special.Request r in _Host.Scene.Handler.Requests)
            {
                _Host.ClickAt(r.transform.position);
            }
            _Host.Settle();
        }
        _Host.Frames(100);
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
