// The example: it plays the engine's part. It builds the scene, runs the frames (Start once, then
// Update on every active, enabled behaviour), feeds the scripts the mouse and keys, and prints what
// is on the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Script.Battle;
using Elemental_Warlords.Battle;
using UnityEngine;

/// <summary>
/// Drives the scene by itself. Construction clears any earlier scene, resets the scripts' statics,
/// builds a Scene, starts every behaviour with Field and DataHandler last, then runs the opening
/// frames. After that, Execute turns one text command at a time into frames, mouse or key input, or
/// a text dump written to m_Out.
/// </summary>
public class Host
{
    /// <summary>
    /// The objects built for this run. The mouse helpers, Settle and Show all read its main camera,
    /// Field and Handler.
    /// </summary>
    public readonly Scene Scene;
    /// <summary>
    /// Set by the quit command or by Application.quitting. Frames, Settle and the read loop in Main
    /// all stop once it is true.
    /// </summary>
    public bool Quit;
    /// <summary>
    /// Behaviours whose Start has already been sent. Start adds to this set before sending, so no
    /// behaviour gets Start twice, even if it is switched off and on again.
    /// </summary>
    private readonly HashSet<MonoBehaviour> m_Started = new HashSet<MonoBehaviour>();
    private readonly TextWriter m_Out;

    public Host(int _Seed, string _Prefs, bool _Bot, TextWriter _Out)
    {
        m_Out = _Out;
        // Clears every GameObject, active or not, that an earlier Host in the same process left
        // behind. Without this, Behaviours, Find and BoardGems would also see the old scene's
        // objects.
        foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
        {
            UnityEngine.Object.Destroy(o);
        }
        // Runs before the Scene is built, so the scripts' statics are back at their first values
        // before the new objects and the Start calls fill them.
        ReloadStatics();
        // With the same --seed, the engine's random generator begins at the same point on every
        // run.
        UnityEngine.Random.seed = _Seed;
        // PlayerPrefs use the file passed with --prefs. The value is null when that flag is
        // absent.
        PlayerPrefs.FilePath = _Prefs;
        // Lets a script that quits the application end the command loop as well.
        Application.quitting += () => Quit = true;
        Scene = new Scene(_Bot);
        // The board must exist when the day starts: the other scripts start first, then Field,
        // then DataHandler.
        List<MonoBehaviour> all = Behaviours();
        // Behaviours returns objects in no set order. Removing Field and DataHandler and adding
        // them back puts them last, Field before DataHandler.
        all.Remove(Scene.Field);
        all.Remove(Scene.Handler);
        all.Add(Scene.Field);
        all.Add(Scene.Handler);
        foreach (MonoBehaviour b in all)
        {
            // Starts every behaviour found, including disabled or inactive ones. Frame, by
            // contrast, starts only those that are enabled and active.
            Start(b);
        }
        // The opening animations of the main menu play before the player acts.
        Frames(60);
    }

    /// <summary>
    /// The value of each writable static field in the scripts' assembly, recorded when the first
    /// Host was built. Every later Host restores the statics from it.
    /// </summary>
    private static Dictionary<FieldInfo, object> s_FreshStatics;

    /// <summary>
    /// Sets the scripts' static fields back to how a fresh run starts them, as the engine reloads
    /// its domain before each play: a second scene in the same process starts like the first.
    /// </summary>
    private static void ReloadStatics()
    {
        // Constants and readonly statics are skipped because they cannot change or cannot be set.
        // Open generic types are skipped because their static fields have no storage to read
        // without type arguments.
        IEnumerable<FieldInfo> fields = typeof(DataHandler).Assembly.GetTypes()
            .Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly);
        // On the first call the fields still hold their first values, so the method only records
        // them and restores nothing.
        if (s_FreshStatics == null)
        {
            s_FreshStatics = fields.ToDictionary(f => f, f => Fresh(f.GetValue(null)));
            return;
        }
        // On each later call, every recorded field gets its value back. Collections are passed
        // through Fresh again, so scripts never change the kept snapshot itself.
        foreach (KeyValuePair<FieldInfo, object> field in s_FreshStatics)
        {
            field.Key.SetValue(null, Fresh(field.Value));
        }
    }

    /// <summary>A collection is copied, so the kept fresh one stays as it was.</summary>
    private static object Fresh(object _Value)
    {
        // Only generic collections, such as List<T> or Dictionary<TKey,TValue>, are rebuilt,
        // through the constructor that takes the old collection. Other values, including arrays
        // and null, come back unchanged.
        return _Value is System.Collections.ICollection && _Value.GetType().IsGenericType ? Activator.CreateInstance(_Value.GetType(), _Value) : _Value;
    }

    public static void Main(string[] _Args)
    {
        // Defaults are seed 1, no prefs file and the bot off. A flag that takes a value reads the
        // next argument. Arguments that match no flag are ignored.
        int seed = 1;
        string prefs = null;
        bool bot = false;
        for (int k = 0; k < _Args.Length; k++)
        {
            if (_Args[k] == "--seed") seed = int.Parse(_Args[++k]);
            else if (_Args[k] == "--prefs") prefs = _Args[++k];
            else if (_Args[k] == "--bot") bot = true;
        }
        // Reads one command per line from standard input until input ends or Quit is set.
        Host host = new Host(seed, prefs, bot, Console.Out);
        string line;
        while (!host.Quit && (line = Console.ReadLine()) != null)
        {
            host.Execute(line);
        }
    }

    // ---- frames --------------------------------------------------------------------------

    private static List<MonoBehaviour> Behaviours()
    {
        // Builds a new list on every call. A behaviour created or destroyed during a frame is
        // therefore seen, or missed, only from the next call on.
        List<MonoBehaviour> list = new List<MonoBehaviour>();
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
        {
            list.Add((MonoBehaviour)o);
        }
        return list;
    }

    /// <summary>Calls the named message the way the engine does: the most derived one declared.</summary>
    private static void Send(MonoBehaviour _Behaviour, string _Message)
    {
        // Walks from the runtime type up to MonoBehaviour, excluding it, and looks for a
        // parameterless method with that name declared on each class. The first one found runs and
        // the search stops, so a derived class's Update replaces a base class's Update rather than
        // running as well. If no class declares it, nothing is called.
        for (Type t = _Behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(_Message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m != null)
            {
                try
                {
                    m.Invoke(_Behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the script's own exception, with its original stack trace, in place
                    // of the reflection wrapper.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }

    private void Start(MonoBehaviour _Behaviour)
    {
        // Add returns false when the behaviour is already in the set, which is what limits Start
        // to one call.
        if (m_Started.Add(_Behaviour))
        {
            Send(_Behaviour, "Start");
        }
    }

    public void Frame()
    {
        // Makes two passes over the same list. All pending Starts run before any Update, so a
        // behaviour enabled in the last frame gets Start before its first Update.
        List<MonoBehaviour> all = Behaviours();
        foreach (MonoBehaviour b in all)
        {
            if (b.enabled && b.gameObject.activeInHierarchy) Start(b);
        }
        foreach (MonoBehaviour b in all)
        {
            // The bare b test uses the engine's object truth check, which is false for destroyed
            // objects. A behaviour destroyed by an earlier Update in this frame is therefore
            // skipped.
            if (b && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
        }
        Time.NextFrame();
    }

    public void Frames(int _Count)
    {
        // Checks Quit before every frame, so a quit during a long run of frames ends the run
        // early.
        for (int k = 0; k < _Count && !Quit; k++) Frame();
    }

    /// <summary>Runs frames until no gem on the board has moved and the camera has stood for 100 frames (at most 1000).</summary>
    public void Settle()
    {
        // Counts frames in a row with nothing moving. It must reach 100 for Settle to return
        // before its 1000-frame limit.
        int still = 0;
        Vector3 cam = Scene.MainCamera.transform.position;
        for (int run = 0; still < 100 && run < 1000 && !Quit; run++)
        {
            Frame();
            List<Gem> gems = BoardGems();
            // The board counts as moving while any gem has IsMove set or the field's destroy list
            // still holds something. The list is reached through the first gem's Field, so an
            // empty board never counts as moving.
            bool moving = gems.Any(g => g.IsMove) || gems.Count > 0 && !gems[0].Field.DestroyListEmpty();
            bool camMoves = Scene.MainCamera.transform.position != cam;
            cam = Scene.MainCamera.transform.position;
            // Gem motion resets the count only in GS_IN_GAME, while camera motion resets it in any
            // state. For example, 99 still frames followed by one camera step set still back to 0,
            // so 100 more still frames are needed.
            still = moving && Game.State == GameState.GS_IN_GAME || camMoves ? 0 : still + 1;
        }
    }

    // ---- the mouse -----------------------------------------------------------------------

    private bool Visible(GameObject _Obj)
    {
        // Inactive objects, disabled renderers and materials with alpha below 0.01 all count as
        // hidden. Objects without a renderer pass this step.
        if (!_Obj.activeInHierarchy) return false;
        Renderer r = _Obj.GetComponent<Renderer>();
        if (r != null && (!r.enabled || r.sharedMaterial.color.a < 0.01f)) return false;
        Vector3 s = Scene.MainCamera.WorldToScreenPoint(_Obj.transform.position);
        // The object's position must also project inside the screen rectangle and in front of the
        // main camera, where z is above 0.
        return s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height && s.z > 0;
    }

    /// <summary>The visible object whose tag or name is that, one with an enabled collider first.</summary>
    public GameObject Find(string _Name)
    {
        GameObject found = null;
        // Checks each object whose tag or name matches and that is visible. The first one with an
        // enabled collider is returned at once. Otherwise the first match found is returned, or
        // null if nothing matches.
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
        {
            GameObject go = ((Transform)o).gameObject;
            if ((go.tag != _Name && go.name != _Name) || !Visible(go)) continue;
            Collider c = go.GetComponent<Collider>();
            if (c != null && c.enabled) return go;
            // Keeps only the first match without an enabled collider, as the fallback.
            found = found ?? go;
        }
        return found;
    }

    private void Point(Vector3 _World)
    {
        // Turns the world point into screen pixels through the main camera and drops the depth,
        // because mouse positions carry none.
        Vector3 s = Scene.MainCamera.WorldToScreenPoint(_World);
        Input.mousePosition = new Vector3(s.x, s.y, 0);
    }

    /// <summary>Presses and releases the left button over a world point, with frames between.</summary>
    public void ClickAt(Vector3 _World)
    {
        // Hover, press and release each fall in their own frame, so a script polling the button
        // sees both the down and the up change. The 20 frames afterwards let the effects of the
        // click play out.
        Point(_World);
        Frame();
        Input.SetMouseButton(0, true);
        Frame();
        Input.SetMouseButton(0, false);
        Frames(20);
    }

    public bool Click(string _Name)
    {
        GameObject go = Find(_Name);
        // When nothing matches, a message is written and false is returned without running any
        // frame.
        if (go == null)
        {
            m_Out.WriteLine("no visible " + _Name);
            return false;
        }
        ClickAt(go.transform.position);
        return true;
    }

    public void Drag(string _Name, float _Dy)
    {
        GameObject go = Find(_Name);
        if (go == null)
        {
            m_Out.WriteLine("no visible " + _Name);
            return;
        }
        Point(go.transform.position);
        // The pointer's starting point in screen pixels. Every step of the drag is measured from
        // here.
        Vector3 from = Input.mousePosition;
        Frame();
        Input.SetMouseButton(0, true);
        Frame();
        // Moves the pointer in ten equal steps along screen y, one frame per step. For example,
        // _Dy 50 moves it 5, 10 and so on up to 50 pixels above the start, while -50 moves it
        // downward.
        for (int k = 1; k <= 10; k++)
        {
            Input.mousePosition = from + new Vector3(0, _Dy * k / 10, 0);
            Frame();
        }
        Input.SetMouseButton(0, false);
        Frames(20);
    }

    // ---- the board -----------------------------------------------------------------------

    public List<Gem> BoardGems()
    {
        // Counts only gems whose cell points back at them. Templates and gems no longer held by a
        // cell, such as those being destroyed, are left out.
        List<Gem> gems = new List<Gem>();
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Gem)))
        {
            Gem g = (Gem)o;
            if (g.Cell != null && ReferenceEquals(g.Cell.CellGem, g)) gems.Add(g);
        }
        return gems;
    }

    public Gem GemAt(int _I, int _J)
    {
        // Here i is the row and j the column, as in Board. The result is null when no board gem is
        // at that place.
        return BoardGems().FirstOrDefault(g => g.i == _I && g.j == _J);
    }

    public string Board()
    {
        // The grid is sized from the Field's row and column counts. Cells with no board gem stay
        // null and print as ". ".
        string[,] cells = new string[Scene.Field.m_Rows, Scene.Field.m_Collums];
        foreach (Gem g in BoardGems())
        {
            string code;
            Scene.GemCodes.TryGetValue(g.GemName, out code);
            // Each cell shows two characters: the kind's code, or "?" for a name not in GemCodes,
            // then "*" if the cell or its base is locked and a space otherwise. A locked Vine, for
            // example, prints "V*".
            cells[g.i, g.j] = (code ?? "?") + (g.Cell.IsLocked() || g.Cell.CellBase.IsLocked() ? "*" : " ");
        }
        StringWriter w = new StringWriter();
        for (int i = 0; i < cells.GetLength(0); i++)
        {
            w.Write("  ");
            for (int j = 0; j < cells.GetLength(1); j++) w.Write(cells[i, j] ?? ". ");
            w.WriteLine();
        }
        return w.ToString();
    }

    // ---- the screen ----------------------------------------------------------------------

    public string CameraAt()
    {
        // The main camera travels between places, and each other camera marks one of them. The
        // method returns the name of the first camera at exactly the main camera's position, or
        // "moving" while the main camera is between places.
        foreach (Camera cam in Scene.Cameras)
        {
            if (cam != Scene.MainCamera && cam.transform.position == Scene.MainCamera.transform.position) return cam.name;
        }
        return "moving";
    }

    public string Show()
    {
        StringWriter w = new StringWriter();
        w.WriteLine("state: " + Game.State + "   camera: " + CameraAt());
        // Lists only the track, solo and menu sources that are playing, each with its volume to
        // two decimals and a note if muted. The invariant culture keeps the decimal point the same
        // on every machine.
        w.WriteLine("music: " + string.Join(", ", Scene.Handler.PipleMusic.Concat(Scene.Handler.PipleMusicSolo).Concat(new[] { Scene.Handler.MenuSound }).Where(s => s.isPlaying)
            .Select(s => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}{2}", s.name, s.volume, s.mute ? " muted" : ""))));
        List<KeyValuePair<Vector3, string>> texts = new List<KeyValuePair<Vector3, string>>();
        // Checks every component. Text comes from TextMesh or EasyFontTextMesh components. A look
        // comes from a renderer's shader or from the mesh of a tagged object.
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Component)))
        {
            string text = o is TextMesh ? ((TextMesh)o).text : o is EasyFontTextMesh ? ((EasyFontTextMesh)o).Text : null;
            GameObject go = ((Component)o).gameObject;
            // A look the scripts choose by shader (on or off, grey or colour) shows in brackets.
            // A tagged object with no text shows its mesh (and texture): a locked achievement, the
            // ice bucket's level.
            Renderer r = o as Renderer;
            // A renderer gives only the look. The same object's text component is a separate
            // component and adds its own line.
            string look = r != null && r.sharedMaterial.shader != null ? "[" + r.sharedMaterial.shader.name + "]" : null;
            MeshFilter mesh = o as MeshFilter;
            if (mesh != null && go.tag != "Untagged" && go.GetComponent<TextMesh>() == null && go.GetComponent<EasyFontTextMesh>() == null)
            {
                Texture tex = go.GetComponent<Renderer>().sharedMaterial.mainTexture;
                look = "[" + mesh.sharedMesh.name + (tex != null ? " " + tex.name : "") + "]";
            }
            // Skips components that have neither text nor a look, and objects that Visible
            // rejects.
            if (string.IsNullOrWhiteSpace(text) && look == null || !Visible(go)) continue;
            texts.Add(new KeyValuePair<Vector3, string>(Scene.MainCamera.WorldToScreenPoint(go.transform.position), go.name + ": " + (look ?? text.Trim())));
        }
        // Groups lines into rows by screen y divided by 20 and rounded, top row first, then orders
        // each row left to right. For example, y 101 and y 109 both round to 5 and share a row,
        // while y 111 rounds to 6 and prints above them.
        foreach (var t in texts.OrderByDescending(t => Math.Round(t.Key.y / 20)).ThenBy(t => t.Key.x))
        {
            w.WriteLine("  " + t.Value);
        }
        // The bars, board and legend print only while the main camera stands at the game screen.
        if (CameraAt() == "GameCamera")
        {
            // Turns left are the step bar's size times StepsCount, rounded. For example, a size of
            // 0.25 with StepsCount 100 prints "25 left".
            w.WriteLine(string.Format(CultureInfo.InvariantCulture, "bars: turns {0:0.00} ({1} left)   guest mood {2:0.00}",
                Scene.Handler.GameTime.Size, (int)Math.Round(Scene.Handler.GameTime.Size * Scene.Handler.StepsCount), Scene.Handler.GuestTime.Size));
            w.WriteLine("board:");
            w.Write(Board());
            Transform arrow = Scene.Field.Arrow;
            // The arrow counts as shown only while its x scale is above zero.
            if (arrow.localScale.x > 0)
            {
                // The hint arrow sits halfway between the two gems of a move.
                IEnumerable<Gem> near = BoardGems().Where(g => Mathf.Abs(g.transform.position.x - arrow.position.x) < 0.6f && Mathf.Abs(g.transform.position.y - arrow.position.y) < 0.6f);
                // Lists, as row and column, each board gem within 0.6 units of the arrow on both x
                // and y.
                w.WriteLine("  hint arrow between " + string.Join(" and ", near.Select(g => g.i + " " + g.j)));
            }
            w.WriteLine("  " + string.Join("  ", Scene.GemCodes.Select(p => p.Value + "=" + p.Key)) + "  *=locked");
        }
        return w.ToString();
    }

    // ---- commands ------------------------------------------------------------------------

    public void Execute(string _Line)
    {
        // Everything after '#' is a comment. A blank line, or one that holds only a comment, is
        // skipped without being echoed.
        int hash = _Line.IndexOf('#');
        string line = (hash >= 0 ? _Line.Substring(0, hash) : _Line).Trim();
        if (line.Length == 0) return;
        m_Out.WriteLine("> " + line);
        // The line is split on spaces. click takes the rest of the raw line instead, so names that
        // contain spaces still match.
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (a[0])
        {
            case "frames":
                Frames(int.Parse(a[1]));
                break;
            case "settle":
                Settle();
                break;
            case "click":
                Click(line.Substring(a[0].Length).Trim());
                break;
            case "gem":
                ClickGem(int.Parse(a[1]), int.Parse(a[2]));
                break;
            case "swap":
                // Sends two separate clicks, the first gem and then the second, each followed by
                // its own frames.
                ClickGem(int.Parse(a[1]), int.Parse(a[2]));
                ClickGem(int.Parse(a[3]), int.Parse(a[4]));
                break;
            case "drag":
                // Every word except the last forms the name, and the last word is the distance in
                // screen pixels. It is parsed with the invariant culture, so "-40.5" reads the
                // same everywhere.
                Drag(string.Join(" ", a, 1, a.Length - 2), float.Parse(a[a.Length - 1], CultureInfo.InvariantCulture));
                break;
            case "key":
                // Always presses Escape, whatever follows the word "key", and holds it for exactly
                // one frame.
                Input.SetKey(KeyCode.Escape, true);
                Frame();
                Input.SetKey(KeyCode.Escape, false);
                break;
            case "show":
                m_Out.Write(Show());
                break;
            case "quit":
                Quit = true;
                break;
            default:
                m_Out.WriteLine("unknown command");
                break;
        }
    }

    public void ClickGem(int _I, int _J)
    {
        Gem g = GemAt(_I, _J);
        // The gem must be on the board and visible. Otherwise a message is written and no frame
        // runs.
        if (g == null || !Visible(g.gameObject))
        {
            m_Out.WriteLine("no visible gem at " + _I + " " + _J);
            return;
        }
        ClickAt(g.transform.position);
    }
}
