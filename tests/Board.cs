using System.Collections.Generic;
using System.Linq;
using Assets.Script.Battle;

/// <summary>Test helpers on the board: paint kinds by their screen codes, read them back.</summary>
public static class Board
{
    /// <summary>
    /// A board with no run: kind (i + 2j) mod 5, so neighbours in a row or column differ; one spare
    /// move at the right edge (5 7 to 5 8 makes a column of V) keeps it from being reshuffled.
    /// </summary>
    public static string[] Plain()
    {
        string codes = "VWALD";
        string[] rows = new string[9];
        for (int i = 0; i < 9; i++)
        {
            rows[i] = new string(Enumerable.Range(0, 9).Select(j => codes[(i + 2 * j) % 5]).ToArray());
        }
        return rows.With(3, 8, 'V').With(5, 7, 'V');
    }

    public static string[] With(this string[] _Rows, int _I, int _J, char _Code)
    {
        string[] rows = (string[])_Rows.Clone();
        char[] row = rows[_I].ToCharArray();
        row[_J] = _Code;
        rows[_I] = new string(row);
        return rows;
    }

    /// <summary>Turns each board gem into the kind of its code, through the game's Gem.Asset.</summary>
    public static void Paint(Host _Host, string[] _Rows)
    {
        Dictionary<char, Gem> kinds = Scene.GemCodes.ToDictionary(p => p.Value[0], p => _Host.Scene.Kinds[p.Key]);
        foreach (Gem g in _Host.BoardGems())
        {
            g.Asset(kinds[_Rows[g.i][g.j]]);
        }
    }

    public static string Read(Host _Host, int _I)
    {
        return new string(Enumerable.Range(0, 9).Select(j => Scene.GemCodes[_Host.GemAt(_I, j).GemName][0]).ToArray());
    }
}
