// The example's scene: it plays the engine's scene file. Every object a script's public field
// points at is built here in code, art as blank placeholders, wired as the scripts expect.
using System.Collections.Generic;
using System.IO;
using Assets.Script.Battle;
using Assets.Script.Special;
using Assets.Script.Tools;
using Elemental_Warlords.Battle;
using UnityEngine;

/// <summary>
/// Builds, in code, every object that DataHandler, Field and the other scripts reach through public
/// fields. Cameras come first and are assigned before anything that points at them. Templates go
/// under an inactive Prefabs object, and each screen's objects sit at that screen's x. Gem codes
/// are recorded for the text board.
/// </summary>
public class Scene
{
    /// <summary>Short codes of the gem kinds, for the board on the screen.</summary>
    public static readonly Dictionary<string, string> GemCodes = new Dictionary<string, string>();

    /// <summary>The gem kinds (the templates the board copies) by name.</summary>
    public readonly Dictionary<string, Gem> Kinds = new Dictionary<string, Gem>();

    /// <summary>
    /// The board script. Host reads its rows, columns and hint arrow.
    /// </summary>
    public Field Field;
    /// <summary>
    /// The DataHandler that nearly every Build step assigns fields on, which is why it is created
    /// before them.
    /// </summary>
    public DataHandler Handler;
    /// <summary>
    /// The only camera enabled. Host projects through it for clicks, visibility and screen order.
    /// </summary>
    public Camera MainCamera;
    /// <summary>
    /// Every camera MakeCamera built, the main camera included. CameraAt compares positions against
    /// this list.
    /// </summary>
    public List<Camera> Cameras = new List<Camera>();

    /// <summary>
    /// An inactive parent for templates. Host's Frame skips inactive objects, and Visible rejects
    /// them, so templates never get Start or Update and never show or take clicks.
    /// </summary>
    private Transform m_Prefabs;
    /// <summary>
    /// Created in BuildLobby and finished in BuildDock, so BuildLobby must run first.
    /// </summary>
    private OnOffAudio m_DockButton;
    /// <summary>
    /// Cameras stand at z 40. This half turn about y makes them look along negative z, toward
    /// objects at smaller z, and it mirrors x, so a smaller x appears further right on screen.
    /// </summary>
    private readonly Quaternion m_Facing = Quaternion.Euler(0, 180, 0);

    // Screens: the main camera moves between these places; each screen's objects stand in front.
    private static readonly Vector3 s_Menu = new Vector3(-37, 0, 0);
    /// <summary>
    /// All screens share y 0 and differ only in x.
    /// </summary>
    private static readonly Vector3 s_Game = new Vector3(0, 0, 0);
    private static readonly Vector3 s_Lobby = new Vector3(40, 0, 0);
    private static readonly Vector3 s_Dock = new Vector3(80, 0, 0);
    private static readonly Vector3 s_Achievements = new Vector3(120, 0, 0);

    public Scene(bool _Bot)
    {
        // GemCodes is static and shared by every Scene. Clearing it leaves only the codes that
        // this scene's MakeGem calls register.
        GemCodes.Clear();
        m_Prefabs = new GameObject("Prefabs").transform;
        // Deactivated before any template is placed under it.
        m_Prefabs.gameObject.SetActive(false);

        Localisation local = Add<Localisation>(Obj("Localisation", null, Vector3.zero));
        local.LocalisationFile = new TextAsset();
        // Reads Assets/Localisation.xml from the program's directory. The constructor throws if
        // the file is missing.
        local.LocalisationFile.text = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Assets", "Localisation.xml"));

        Handler = Add<DataHandler>(Obj("DataHandler", null, s_Game));
        // Cameras come before the other Build steps, because Popup, MainFade, WinImage and the
        // tutorial read MainCamera or GameCamera.
        BuildCameras();
        BuildBoard(_Bot);
        BuildMenu();
        BuildGame();
        BuildLobby();
        BuildDock();
        // Runs after BuildDock because it sets Handler.Dock.AchivControl.
        BuildAchievements();
        BuildTutorial();
        BuildSounds();
    }

    // ---- helpers -------------------------------------------------------------------------

    private static T Add<T>(GameObject _Obj) where T : Component
    {
        return _Obj.AddComponent<T>();
    }

    /// <summary>An object with a blank mesh and a renderer, placed in world space.</summary>
    private GameObject Obj(string _Name, Transform _Parent, Vector3 _Pos)
    {
        // Each object gets its own empty mesh named after it, and Show prints that name for tagged
        // objects. The parent is set before the position, so _Pos is a world position.
        GameObject go = new GameObject(_Name);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = _Name };
        go.AddComponent<MeshRenderer>();
        go.transform.parent = _Parent;
        go.transform.position = _Pos;
        return go;
    }

    private GameObject Obj(string _Name, Transform _Parent, float _X, float _Y, float _Z)
    {
        return Obj(_Name, _Parent, new Vector3(_X, _Y, _Z));
    }

    private static BoxCollider Box(GameObject _Obj, float _W, float _H)
    {
        BoxCollider box = _Obj.AddComponent<BoxCollider>();
        // The collider's width and height are given in local units, with a fixed depth of 0.5.
        box.size = new Vector3(_W, _H, 0.5f);
        return box;
    }

    /// <summary>A clickable object with the tag the scripts compare.</summary>
    private GameObject Button(string _Tag, Transform _Parent, float _X, float _Y, float _Z)
    {
        // Name and tag are the same, so Host.Find matches it either way. It has a 3 by 1.2
        // collider and shows its tag as text.
        GameObject go = Obj(_Tag, _Parent, _X, _Y, _Z);
        go.tag = _Tag;
        Box(go, 3, 1.2f);
        Add<EasyFontTextMesh>(go).Text = _Tag;
        return go;
    }

    private TextMesh Text(string _Name, Transform _Parent, float _X, float _Y, float _Z)
    {
        return Add<TextMesh>(Obj(_Name, _Parent, _X, _Y, _Z));
    }

    private EasyFontTextMesh EText(string _Name, Transform _Parent, float _X, float _Y, float _Z, string _Text = "")
    {
        EasyFontTextMesh text = Add<EasyFontTextMesh>(Obj(_Name, _Parent, _X, _Y, _Z));
        text.Text = _Text;
        return text;
    }

    private AudioSource Sound(string _Name, Transform _Parent, float _Length = 1)
    {
        // An audio source with no mesh or renderer, so Show never lists it. Its blank clip has the
        // given length, one second by default.
        AudioSource source = Add<AudioSource>(new GameObject(_Name));
        source.transform.parent = _Parent;
        source.clip = new AudioClip { name = _Name, length = _Length };
        return source;
    }

    /// <summary>A particle effect with child effects, each with its own renderer.</summary>
    private ParticleSystem Fx(string _Name, Transform _Parent, Vector3 _Pos, int _Children)
    {
        // The effect and all its children stand at _Pos. Each child is named with the effect's
        // name plus its index.
        GameObject go = Obj(_Name, _Parent, _Pos);
        ParticleSystem fx = Add<ParticleSystem>(go);
        for (int k = 0; k < _Children; k++)
        {
            Add<ParticleSystem>(Obj(_Name + k, go.transform, _Pos));
        }
        return fx;
    }

    private AlphaSwitch Fade(string _Name, Transform _Parent, float _X, float _Y, float _Z)
    {
        return Fade(_Name, _Parent, new Vector3(_X, _Y, _Z));
    }

    private AlphaSwitch Fade(string _Name, Transform _Parent, Vector3 _Pos)
    {
        return Add<AlphaSwitch>(Obj(_Name, _Parent, _Pos));
    }

    private static Texture2D Tex(string _Name)
    {
        return new Texture2D { name = _Name };
    }

    private AchivmentPopup Popup(string _Name)
    {
        // Parented to the main camera and set 7 up and 5 forward locally, so the popup travels
        // with the camera between screens.
        GameObject go = Obj(_Name, MainCamera.transform, Vector3.zero);
        go.transform.localPosition = new Vector3(0, 7, 5);
        go.transform.localRotation = Quaternion.identity;
        Add<BezierMoveLocal>(go);
        AchivmentPopup popup = Add<AchivmentPopup>(go);
        // The icon and name text are made after the move, at the popup's new world position. The
        // name sits one unit below it.
        popup.Icon = Obj(_Name + "Icon", go.transform, go.transform.position).transform;
        popup.AchivementName = EText(_Name + "Name", go.transform, go.transform.position.x, go.transform.position.y - 1, go.transform.position.z);
        popup.Camera = MainCamera.transform;
        return popup;
    }

    // ---- cameras -------------------------------------------------------------------------

    private Camera MakeCamera(string _Name, Vector3 _At)
    {
        GameObject go = new GameObject(_Name);
        // Each camera stands at z 40 and takes only x and y from its screen's place.
        go.transform.position = new Vector3(_At.x, _At.y, 40);
        go.transform.rotation = m_Facing;
        Camera cam = Add<Camera>(go);
        // Shows 8 world units above and below the centre.
        cam.orthographicSize = 8;
        Cameras.Add(cam);
        return cam;
    }

    private void BuildCameras()
    {
        MainCamera = MakeCamera("MainCamera", s_Menu);
        MainCamera.tag = "MainCamera";
        Handler.MainCamera = MainCamera;
        Handler.MainMenuCamera = MakeCamera("MainMenuCamera", s_Menu);
        Handler.GameCamera = MakeCamera("GameCamera", s_Game);
        Handler.LobbyCamera = MakeCamera("LobbyCamera", s_Lobby);
        Handler.DockCamera = MakeCamera("DockCamera", s_Dock);
        Handler.AchivementCamera = MakeCamera("AchivementCamera", s_Achievements);
        foreach (Camera cam in Cameras)
        {
            // Only the main camera draws. The others mark places that the main camera can be sent
            // to and that CameraAt compares against.
            cam.enabled = cam == MainCamera;
        }
    }

    // ---- the board -----------------------------------------------------------------------

    private Gem MakeGem(string _Name, string _Code, Color _Color)
    {
        // Gem templates lie under Prefabs, turned 90 degrees about x, with a 9.5-unit cube
        // collider.
        GameObject go = Obj(_Name, m_Prefabs, Vector3.zero);
        go.transform.rotation = Quaternion.Euler(90, 0, 0);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(9.5f, 9.5f, 9.5f);
        Gem gem = Add<Gem>(go);
        gem.GemName = _Name;
        gem.GemColor = _Color;
        gem.DestroyFX = Fx(_Name + "FX", m_Prefabs, Vector3.zero, 2);
        // Keyed by gem name. Registering the same name again replaces its code and template.
        GemCodes[_Name] = _Code;
        Kinds[_Name] = gem;
        return gem;
    }

    private Cover MakeCover(string _Type, int _Lock, bool _Transparent, Cover _Next)
    {
        GameObject go = Obj("Cover" + _Type, m_Prefabs, Vector3.zero);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(9.5f, 9.5f, 9.5f);
        Cover cover = Add<Cover>(go);
        cover.Type = _Type;
        cover.LockLvl = _Lock;
        cover.Transparent = _Transparent;
        cover.NextLvl = _Next;
        // Only covers that lock have a destroy effect. The "None" cover gets null.
        cover.Destroy_FX = _Lock > 0 ? Fx("IceFX", m_Prefabs, Vector3.zero, 2) : null;
        return cover;
    }

    private Base MakeBase(string _Type, int _Lock, Base _Next)
    {
        Base b = Add<Base>(Obj("Base" + _Type, m_Prefabs, Vector3.zero));
        b.Type = _Type;
        b.LockLvl = _Lock;
        b.NextLvl = _Next;
        return b;
    }

    private void BuildBoard(bool _Bot)
    {
        GameObject go = new GameObject("Field");
        Field = Add<Field>(go);
        Field.m_AI_Enable = _Bot;
        Field.Handler = Handler;

        Gem vine = MakeGem("Vine", "V", Color.red);
        Gem wiscy = MakeGem("Wiscy", "W", Color.yellow);
        Gem abcent = MakeGem("Abcent", "A", Color.green);
        Gem licu = MakeGem("Licu", "L", Color.magenta);
        Gem drinc = MakeGem("Drinc", "D", Color.blue);
        Field.m_Gems = new List<Gem> { vine, wiscy, abcent, licu, drinc };

        // Ice2 has Ice as its next level, and Ice has no next level. Only the "None" cover is
        // unlocked and transparent.
        Cover ice = MakeCover("Ice", 1, false, null);
        Field.m_Covers = new List<Cover> { MakeCover("None", 0, true, null), ice, MakeCover("Ice2", 1, false, ice) };
        Field.m_Bases = new List<Base> { MakeBase("Light", 0, null), MakeBase("Dark", 0, null) };
        Handler.Ice = ice;
        Handler.LockedBase = MakeBase("Locked", 1, null);
        // DoubleBase, at lock level 2, has LockedBase, at lock level 1, as its next level.
        Handler.DoubleBase = MakeBase("Double", 2, Handler.LockedBase);

        // The special gems made below also enter GemCodes and Kinds, so the board can print them,
        // but they are not in Field.m_Gems.
        Handler.Box = MakeGem("Box", "B", Color.black);
        Handler.Box.IsBad = true;
        Handler.Box.IsActive = false;
        Handler.Box.IsMooveable = false;
        Handler.Box.IsRangeDestroy = true;
        Handler.Coin = MakeGem("Coin", "$", Color.yellow);
        Handler.ConditionGem = MakeGem("Condition", "c", Color.white);
        Handler.ConditionGem.IsSpecial = true;
        Handler.ConditionGem.IsActive = false;
        Handler.ConditionGem.IsDownActiv = true;
        Handler.ConditionGem2 = MakeGem("Condition2", "C", Color.white);
        Handler.ConditionGem2.IsSpecial = true;
        Handler.Jocker = MakeGem("Joker", "J", Color.white);
        // The joker reacts with the five kinds in m_Gems and with the coin.
        Handler.Jocker.ReactWith = new List<Gem> { vine, wiscy, abcent, licu, drinc, Handler.Coin };
        Handler.EmptyGem = MakeGem("Empty", "_", Color.black);
        Handler.EmptyGem.IsEmpty = true;
        Handler.EmptyGem.IsStatic = true;
        Handler.EmptyGem.IsTransparent = true;
        Handler.EmptyGem.IsActive = false;
        Handler.EmptyGem.IsMooveable = false;

        Field.m_Select = Fx("Select", go.transform, Vector3.zero, 0).transform;
        // The hint arrow is placed at z 9. Show reads its scale and position.
        Field.Arrow = Obj("Arrow", go.transform, 0, 0, 9).transform;
        Field.StaticBanch = new GameObject("StaticBatch").transform;
        Field.StaticBanch.parent = go.transform;
        Field.ChangeSound = Sound("ChangeSound", go.transform);
        Field.StackSound = Sound("StackSound", go.transform);
        Field.WrongSound = Sound("WrongSound", go.transform);
        Field.GemFall = Sound("GemFall", go.transform, 0.2f);
        Field.BreakeSounds = new List<AudioSource> { Sound("Break1", go.transform), Sound("Break2", go.transform) };
    }

    // ---- main menu and comics ------------------------------------------------------------

    private BezierMove MenuButton(string _Tag, float _X, float _Y, float _Z, bool _Fades, bool _Clickable)
    {
        // Unclickable buttons have their collider disabled. Host.Find then prefers a clickable
        // object with the same tag, or takes the first match if none is clickable.
        GameObject go = Button(_Tag, null, _X, _Y, _Z);
        go.GetComponent<BoxCollider>().enabled = _Clickable;
        if (_Fades)
        {
            Add<AlphaSwitch>(go).RiseEffect = false;
        }
        return Add<BezierMove>(go);
    }

    private void BuildMenu()
    {
        // The main menu's objects stand at the menu camera's x.
        float x = s_Menu.x;
        GameObject title = Obj("GameName", null, x, 4, 7);
        Add<EasyFontTextMesh>(title).Text = "Bar";
        Handler.GameName = Add<BezierMove>(title);
        // Play, Resume and New Game share one spot, and only Play starts out clickable.
        Handler.PlayButton = MenuButton("PlayNowButton", x, -3, 7, true, true);
        Handler.ResumeButton = MenuButton("ResumeMainMenu", x, -3, 7, true, false);
        Handler.NewGameButton = MenuButton("NewGame", x, -3, 7, true, false);
        Handler.SettingsButton = MenuButton("Settings", x - 6, -6, 7, false, true);
        Handler.MusicSettings = MenuButton("Music", x - 6, -6, 5, true, true);
        Handler.SoundSettings = MenuButton("Sound", x - 6, -6, 5, true, true);
        Handler.Achievements = MenuButton("Achievements", x + 6, -6, 7, false, true);
        Button("Close", null, x - 6, 6.5f, 7);

        AudioControl audio = Add<AudioControl>(new GameObject("AudioControl"));
        // Each audio toggle gets an OnOffAudio, with its Music flag telling the two apart, and a
        // ButtonSwitcher that goes into AudioControl's matching list.
        foreach (BezierMove toggle in new[] { Handler.MusicSettings, Handler.SoundSettings })
        {
            OnOffAudio onOff = Add<OnOffAudio>(toggle.gameObject);
            onOff.Music = toggle == Handler.MusicSettings;
            onOff.On = new Shader { name = "On" };
            onOff.Off = new Shader { name = "Off" };
            ButtonSwitcher switcher = Add<ButtonSwitcher>(toggle.gameObject);
            switcher.ColorSwitch = new Color(0.5f, 0.5f, 0.5f, 1);
            (onOff.Music ? audio.MusicButtons : audio.SoundButtons).Add(switcher);
        }

        Transform comics = new GameObject("Comics").transform;
        comics.position = new Vector3(x, 0, 20);
        Handler.Slides = new List<AlphaSwitch>();
        // The four slides are stacked at z 20.1 to 20.4. Slide 3, for example, is at z 20.3.
        for (int k = 1; k <= 4; k++)
        {
            AlphaSwitch slide = Fade("Slide" + k, comics, x, 0, 20 + k * 0.1f);
            Add<EasyFontTextMesh>(slide.gameObject).Text = "Comic " + k;
            Handler.Slides.Add(slide);
        }
        Handler.SlideTex = Fade("SlideText", comics, x, -5, 21);
        Button("Next", comics, x - 6, -7, 21);
        Button("Skip", comics, x + 6, -7, 21);
        // Parented to the main camera but placed by world position, 10 units in front of it at its
        // starting place, so it moves with the camera.
        Handler.MainFade = Fade("MainFade", MainCamera.transform, x, 0, 30);

        // Light rays over the title sway on their own.
        Add<LightRay>(Obj("LightRay1", null, x - 3, 6, 6)).StartFrom = -10;
        Add<LightRay>(Obj("LightRay2", null, x + 3, 6, 6)).StartFrom = 10;
    }

    // ---- the game screen -----------------------------------------------------------------

    private Magick PowerUp<T>(string _Name, float _X) where T : Magick
    {
        // The three power-ups sit in a row at y -5.5, each with a 2 by 2 collider and a count text
        // 1.5 units below.
        GameObject go = Obj(_Name, null, _X, -5.5f, 1);
        Box(go, 2, 2);
        Magick magick = Add<T>(go);
        magick.MagickTexture = Tex(_Name);
        magick.FXSound = Sound(_Name + "Sound", go.transform);
        magick.Glow = Fade(_Name + "Glow", go.transform, _X, -5.5f, 0.5f);
        magick.FX = Fx(_Name + "FX", m_Prefabs, Vector3.zero, 1);
        TextMesh count = Text(_Name + "Count", go.transform, _X, -7, 1);
        // CastCountOutput is looked up by name on T at run time. GetField finds only public
        // fields.
        typeof(T).GetField("CastCountOutput").SetValue(magick, count);
        return magick;
    }

    private Request MakeRequest(int _Index, float _Y, List<Transform> _Coctails, List<Transform> _Special, List<Gem> _SpecialGems)
    {
        // All requests share x 9 and differ only in y. The three built below sit at y 5, 1 and -3.
        float x = 9;
        GameObject go = Obj("Request" + _Index, null, x, _Y, 1);
        Box(go, 3.5f, 3.5f);
        Request r = Add<Request>(go);
        // The card holds the cocktail image, the special image and the texts, all slightly nearer
        // the camera than the request.
        Transform card = new GameObject("Card" + _Index).transform;
        card.parent = go.transform;
        card.position = new Vector3(x, _Y, 1.2f);
        r.RequestImage = Obj("Cocktail" + _Index, card, x, _Y, 1.3f).transform;
        r.SpecialImage = Obj("SpecialImage" + _Index, card, x - 1, _Y + 1, 1.3f).transform;
        r.Halo = Obj("Halo" + _Index, go.transform, x, _Y, 0.8f).transform;
        r.SpecialGlow = Fade("SpecialGlow" + _Index, go.transform, x - 1, _Y + 1, 1.25f);
        r.GreenText = Text("Green" + _Index, card, x + 1.2f, _Y - 1, 1.4f);
        r.YellowText = Text("Yellow" + _Index, card, x + 0.4f, _Y - 1, 1.4f);
        r.PinkText = Text("Pink" + _Index, card, x - 0.4f, _Y - 1, 1.4f);
        r.RedText = Text("Red" + _Index, card, x - 1.2f, _Y - 1, 1.4f);
        r.MoneyText = Text("Price" + _Index, card, x, _Y + 1.4f, 1.4f);
        r.QualityText = Text("Rating" + _Index, card, x + 1.2f, _Y + 1.4f, 1.4f);
        r.CoctailRedy = Sound("CocktailReady" + _Index, go.transform);
        r.CreateCoctail = Sound("CreateCocktail" + _Index, go.transform);
        // All three requests receive the same three lists, not copies.
        r.Coctails = _Coctails;
        r.Special = _Special;
        r.SpecialGems = _SpecialGems;
        return r;
    }

    private void BuildGame()
    {
        // StepsCount is also what Show multiplies the step bar by to print turns left.
        Handler.StepsCount = 100;
        Handler.MaxCount = 30;

        List<Transform> coctails = new List<Transform>();
        // Fifteen cocktail templates under Prefabs.
        for (int k = 1; k <= 15; k++)
        {
            coctails.Add(Obj("CocktailKind" + k, m_Prefabs, Vector3.zero).transform);
        }
        List<Transform> special = new List<Transform>();
        List<Gem> specialGems = new List<Gem>();
        string[] specials = { "Cherry", "Lemon", "Olive" };
        for (int k = 0; k < specials.Length; k++)
        {
            special.Add(Obj(specials[k] + "Image", m_Prefabs, Vector3.zero).transform);
            // The specials get the codes "1", "2" and "3" in list order, so Lemon prints as "2".
            Gem gem = MakeGem(specials[k], (k + 1).ToString(), Color.white);
            gem.IsSpecial = true;
            gem.IsActive = false;
            gem.IsDownActiv = true;
            specialGems.Add(gem);
        }
        Handler.Requests = new List<Request>
        {
            MakeRequest(1, 5, coctails, special, specialGems),
            MakeRequest(2, 1, coctails, special, specialGems),
            MakeRequest(3, -3, coctails, special, specialGems)
        };

        // Flasks, right of the board on the screen (the cameras look back along z).
        string[] flasks = { "Red", "Yellow", "Green", "Pink" };
        Transform[] fills = new Transform[flasks.Length];
        TextMesh[] counts = new TextMesh[flasks.Length];
        for (int k = 0; k < flasks.Length; k++)
        {
            // The flasks step 1.6 units down x from -7, to -8.6, -10.2 and -11.8, with each count
            // 1.5 units below its flask.
            fills[k] = Obj(flasks[k] + "flask", null, -7 - k * 1.6f, -1, 1).transform;
            counts[k] = Text(flasks[k], null, -7 - k * 1.6f, -2.5f, 1);
        }
        Handler.Redflask = fills[0];
        Handler.Yellowflask = fills[1];
        Handler.Greenflask = fills[2];
        Handler.Pinkflask = fills[3];
        Handler.Red = counts[0];
        Handler.Yellow = counts[1];
        Handler.Green = counts[2];
        Handler.Pink = counts[3];
        Handler.Score = Text("Score", null, -9, 7.2f, 1);

        // The guest, its mood bar and the glasses it waits for.
        Transform guestPlace = new GameObject("GuestPlace").transform;
        guestPlace.position = new Vector3(-9, 5, 0.5f);
        GameObject current = Obj("Guest", guestPlace, guestPlace.position);
        Handler.Guest = Add<CurrentGuest>(current);
        Handler.Guest.Guests = new List<Guest>();
        for (int k = 0; k < 25; k++)
        {
            Guest guest = Add<Guest>(Obj("Guest" + (k + 1), m_Prefabs, Vector3.zero));
            // Events cycle through the values 1 to Count - 1, never 0. Guest k gets k % (Count -
            // 1) + 1.
            guest.BadEvent = (BadEvents)(k % ((int)BadEvents.Count - 1) + 1);
            guest.GoodEvent = (GoodEvents)(k % ((int)GoodEvents.Count - 1) + 1);
            guest.BadGem = Handler.Box;
            guest.GoodGem = Handler.Coin;
            // Guests need 1 to 3 cocktails and tip 50 to 100 in steps of 10. Each attitude is -1,
            // 0 or 1. For example, guest k = 4 needs 2 cocktails, tips up to 90 and has green 0,
            // yellow 1, pink -1 and red 0.
            guest.NeedCoctails = k % 3 + 1;
            guest.MaxTip = 50 + 10 * (k % 6);
            guest.AttitudeGreen = k % 3 - 1;
            guest.AttitudeYelow = (k + 1) % 3 - 1;
            guest.AttitudePink = (k + 2) % 3 - 1;
            // Red attitude changes only every third guest, while the other three change with every
            // guest.
            guest.AttitudeRed = (k / 3) % 3 - 1;
            Handler.Guest.Guests.Add(guest);
        }
        GameObject mood = Obj("MoodBar", null, -9, 2.6f, 1);
        Handler.GuestTime = Add<GuestTimeBar>(mood);
        Handler.GuestTime.Scale = mood.transform;
        // The mood bar moves at 0.004. Show prints its size as the guest mood.
        Handler.GuestTime.Speed = 0.004f;
        GameObject turns = Obj("TurnsBar", null, -13, 1, 1);
        Handler.GameTime = Add<StepBar>(turns);
        Handler.GameTime.Scale = turns.transform;
        Handler.Likes = new List<ParticleSystem>();
        for (int k = 0; k < 4; k++)
        {
            // Four like effects, all at the guest's place.
            Handler.Likes.Add(Fx("Like" + k, guestPlace, guestPlace.position, 0));
        }
        Handler.Like = Tex("Like");
        Handler.Dislike = Tex("Dislike");
        Transform glasses = new GameObject("Glasses").transform;
        glasses.position = new Vector3(-10, 3.6f, 1);
        Handler.GlassHolder = Fade("GlassHolder", glasses, -10, 3.6f, 1);
        GameObject glass = Obj("Glass", glasses, -10, 3.6f, 2);
        Add<AlphaSwitch>(glass).RiseEffect = false;
        Handler.GlassCoctail = Add<BezierMove>(glass);
        // The renderer is disabled, so Visible rejects this object and Show never lists it.
        Obj("Special", glass.transform, -10, 3.6f, 2.1f).GetComponent<Renderer>().enabled = false;
        Handler.SpecialBezie = Add<BezierMove>(Obj("SpecialFlight", null, 0, 0, 3));
        Handler.Tip = Text("Tip", null, -9, 6.2f, 1.5f);
        // Tip and TipOnDeck share x and y. Tip is half a unit nearer the camera.
        Handler.TipOnDeck = Text("TipOnDeck", null, -9, 6.2f, 1);

        PowerUp<Hummer>("Hummer", -7);
        PowerUp<Bomb>("Bomb", -9.5f);
        PowerUp<Lightning>("Lightning", -12);

        GameObject bucket = Obj("CoctailInc", null, 9, -6.5f, 1);
        // Tagged, so Show lists its mesh and texture, and "click CoctailInc" finds it.
        bucket.tag = "CoctailInc";
        Box(bucket, 2, 2);
        Handler.CoctailIncPB = Add<Trembling>(bucket);
        Handler.CoctailIncSelect = Fade("CoctailIncSelect", bucket.transform, 9, -6.5f, 0.5f);
        Handler.IceBucketStates = new List<Texture2D>();
        // Six texture states, Bucket0 to Bucket5.
        for (int k = 0; k < 6; k++)
        {
            Handler.IceBucketStates.Add(Tex("Bucket" + k));
        }
        Button("Menu", null, 12.5f, 7, 1);

        // Floating texts and effects.
        GameObject flow = Obj("FlowText", null, 0, 0, 10);
        Add<TextMesh>(flow);
        Handler.FlowText = Add<FlowObject>(flow);
        GameObject combo = Obj("ComboText", null, 0, 2, 10);
        Add<EasyFontTextMesh>(combo);
        Handler.FlowComboText = Add<FlowObject>(combo);
        Handler.ComboColor = Color.yellow;
        GameObject turnsLeft = Obj("TurnsLeftText", null, 0, 0, 10);
        Add<EasyFontTextMesh>(turnsLeft);
        Handler.TurnsLeftText = Add<FlowObject>(turnsLeft);
        Handler.TurnsColor = Color.red;
        Handler.FlowObj = Add<BezierMove>(Obj("FlowObject", null, 0, 0, 5));
        GameObject goodBad = Obj("GoodBadFX", null, 0, 0, 11);
        Add<ParticleSystem>(goodBad);
        Handler.GoodBadFX = Add<BezierMove>(goodBad);
        Handler.Fog = Add<BezierMove>(Obj("Fog", null, 0, 0, 12));

        // Big ice over the board, with cracks to tap.
        // The cracks are laid on a ring in the ice's x-z plane, which faces the camera.
        Handler.BigIce = Fade("BigIce", null, 0, 0, 15);
        // Turned 90 degrees about x, as the gem templates are.
        Handler.BigIce.transform.rotation = Quaternion.Euler(90, 0, 0);
        Handler.Cracks = new List<Crack>();
        for (int k = 0; k < 4; k++)
        {
            GameObject go = Obj("Crack" + k, Handler.BigIce.transform, 0, 0, 16);
            Box(go, 2, 2);
            Crack crack = Add<Crack>(go);
            crack.CrackSprite = Obj("CrackSprite" + k, go.transform, 0, 0, 16.1f).transform;
            crack.Target = Obj("CrackTarget" + k, go.transform, 0, 0, 16.2f).transform;
            crack.Stage1 = Tex("Crack1");
            crack.Stage2 = Tex("Crack2");
            crack.CrackSound = Sound("CrackSound" + k, go.transform);
            crack.FX = Fx("CrackFX" + k, go.transform, go.transform.position, 1);
            Handler.Cracks.Add(crack);
        }
        Handler.BigIceShowFX = Fx("BigIceShowFX", null, new Vector3(0, 0, 15), 0);
        Handler.BigIceBreakFX = Fx("BigIceBreakFX", null, new Vector3(0, 0, 15), 2);

        // The day result panel waits above the screen and slides down.
        Transform result = new GameObject("DayResult").transform;
        // The lines run from y 21 down to y 16, one unit apart, with Continue at y 14.
        result.position = new Vector3(0, 18, 20);
        Handler.DayResult = result;
        Handler.Line1 = Text("Line1", result, 0, 21, 20);
        Handler.Line2 = Text("Line2", result, 0, 20, 20);
        Handler.Line3 = Text("Line3", result, 0, 19, 20);
        Handler.Line4 = Text("Line4", result, 0, 18, 20);
        Handler.Line5 = Text("Line5", result, 0, 17, 20);
        Handler.Total = Text("Total", result, 0, 16, 20);
        Button("Continue", result, 0, 14, 20.5f);
        Handler.GameMenu = new GameObject("GameMenu").transform;
        // GameMenu shares DayResult's spot but has no children.
        Handler.GameMenu.position = new Vector3(0, 18, 20);
    }

    // ---- the lobby and its upgrade shop --------------------------------------------------

    private static readonly UpgradeType[] s_Upgrades =
    {
        UpgradeType.UT_INC_STEPS, UpgradeType.UT_DAYLY_INC_HARVEST, UpgradeType.UT_DAYLY_INC_STEPS, UpgradeType.UT_DAYLY_INC_FUN,
        UpgradeType.UT_DAYLY_AD, UpgradeType.UT_DAYLY_MAFIA, UpgradeType.UT_BUY_HUMMER, UpgradeType.UT_BUY_BOMB,
        UpgradeType.UT_BUY_LIGHTNING, UpgradeType.UT_INC_SECURITY, UpgradeType.UT_INC_RELATIONSHIPS,
        UpgradeType.UT_INC_DRINC, UpgradeType.UT_DEC_ICE, UpgradeType.UT_INC_VOLUME,
        UpgradeType.UT_INC_CHARISMA, UpgradeType.UT_INC_COCTAIL_COST, UpgradeType.UT_INC_COCTAIL_EFFECT
    };

    private UpgradeItem MakeUpgrade(UpgradeType _Type, Transform _List)
    {
        // Drops the first three characters, so UT_INC_STEPS becomes the name INC_STEPS.
        string name = _Type.ToString().Substring(3);
        Vector3 at = _List.position;
        GameObject go = new GameObject(name);
        go.transform.position = at;
        UpgradeItem item = Add<UpgradeItem>(go);
        item.Type = _Type;
        // An item is levelled when its enum value is above 100. It is whole for the four named
        // types and for values 50 to 99, and every other item shows in percent.
        bool levelled = (int)_Type > 100;
        bool whole = _Type == UpgradeType.UT_DAYLY_INC_STEPS || _Type == UpgradeType.UT_DEC_ICE || _Type == UpgradeType.UT_INC_STEPS
            || _Type == UpgradeType.UT_INC_VOLUME || (int)_Type >= 50 && (int)_Type < 100;
        item.InPurcent = !whole;
        // Values are 1.5 for daily harvest, 10 for daily steps, 5 for INC_STEPS and INC_VOLUME, 1
        // for any other whole item, and 0.1 otherwise. UT_DEC_ICE, for example, is whole but not
        // one of the three, so it gets 1.
        item.Value = _Type == UpgradeType.UT_DAYLY_INC_HARVEST ? 1.5f : whole ? (_Type == UpgradeType.UT_DAYLY_INC_STEPS ? 10 : _Type == UpgradeType.UT_INC_STEPS ? 5 : _Type == UpgradeType.UT_INC_VOLUME ? 5 : 1) : 0.1f;
        // Levelled items cost 300 and the rest 200, each with an overhead of 100.
        item.Price = levelled ? 300 : 200;
        item.PriceOverhead = 100;
        item.BackGround = Obj(name + "Back", go.transform, at).transform;
        item.Icon = Obj(name + "Icon", go.transform, at.x - 2.5f, at.y, at.z + 0.1f).transform;
        item.LvlVal = EText(name + "Level", go.transform, at.x, at.y + 0.5f, at.z + 0.1f, name + ": @");
        Add<AutoLocal>(item.LvlVal.gameObject);
        item.NextLvlVal = EText(name + "Next", go.transform, at.x, at.y, at.z + 0.1f, "next: @");
        Add<AutoLocal>(item.NextLvlVal.gameObject);
        item.PriceLable = EText(name + "Price", go.transform, at.x + 2.5f, at.y, at.z + 0.1f);
        item.Lvls = new List<Transform>();
        // Only levelled items get their ten level marks, spaced 0.3 apart along x.
        for (int k = 0; levelled && k < 10; k++)
        {
            item.Lvls.Add(Obj(name + "Lvl" + k, go.transform, at.x + 1.5f - k * 0.3f, at.y - 0.7f, at.z + 0.1f).transform);
        }
        item.Lvl_Enable = Tex("LvlOn");
        item.Lvl_Un_Enable = Tex("LvlOff");
        item.GrayShader = new Shader { name = "Gray" };
        item.ColorShader = new Shader { name = "Color" };
        item.BuyBG = Obj(name + "BuyBG", go.transform, at.x, at.y, at.z + 0.5f).transform;
        item.YesBtn = Button("Yes", go.transform, at.x + 1.5f, at.y, at.z + 0.6f).transform;
        item.NoBtn = Button("No", go.transform, at.x - 1.5f, at.y, at.z + 0.6f).transform;
        // Tags stay "Yes" and "No", but the names gain the item's prefix. "click INC_STEPSYes"
        // reaches one item, while "click Yes" takes the first visible one.
        item.YesBtn.name = name + "Yes";
        item.NoBtn.name = name + "No";
        // The buy cover is closed until the item is selected.
        item.BuyBG.renderer.sharedMaterial.color = new Color(1, 1, 1, 0);
        // BuyBG's material starts at alpha 0, so Visible treats it as hidden even while it is
        // active.
        item.BuyBG.gameObject.SetActive(false);
        item.YesBtn.gameObject.SetActive(false);
        item.NoBtn.gameObject.SetActive(false);
        // A 7 by 2.2 collider behind the item, built inactive.
        GameObject coolider = new GameObject("Coolider");
        coolider.transform.parent = go.transform;
        coolider.transform.position = new Vector3(at.x, at.y, at.z + 0.2f);
        Box(coolider, 7, 2.2f);
        coolider.SetActive(false);
        return item;
    }

    private void BuildLobby()
    {
        float x = s_Lobby.x;
        Button("Play", null, x, -6, 5);
        // Kept so an OnOffAudio can be added to it below.
        GameObject dock = Button("Dock", null, x - 6, -5, 5);
        Button("SkipDay", null, x - 3, -7, 5);
        Button("BackToMainMenu", null, x - 7, 7, 5);
        Handler.NewMission = Fade("NewMission", null, x - 6, -3.5f, 5);
        // The neon sign gets a two-key gradient from a dark purple to magenta.
        ColorSwitch neon = Add<ColorSwitch>(Obj("Neon", null, x, 7, 5));
        neon.m_Gradient = new Gradient();
        neon.m_Gradient.colorKeys = new[] { new GradientColorKey(new Color(0.2f, 0, 0.2f), 0), new GradientColorKey(Color.magenta, 1) };

        Handler.DayLable = Text("DayLable", null, x - 4, 6, 5);
        Handler.TotalLable = Text("TotalLable", null, x - 4, 5, 5);
        Handler.EventLable = Text("EventLable", null, x - 4, 4, 5);
        Handler.EventCost = Text("EventCost", null, x - 4, 3.2f, 5);
        Handler.MissionHeader = EText("MissionHeader", null, x - 4, 2.4f, 5);
        Handler.ConditionHeader = Text("ConditionHeader", null, x - 4, 1.6f, 5);
        Handler.Condition = Text("Condition", null, x - 4, 0.8f, 5);

        GameObject list = new GameObject("Upgrades");
        list.transform.position = new Vector3(x + 5, 6, 5);
        // Every upgrade item is created at the list's own position.
        Handler.UpgradeStartPoint = Add<ListBox>(list);
        Handler.UpgradeStartPoint.MenuClick = Sound("ListClick", list.transform);
        Handler.UpgradeStartPoint.Items = new List<ListItem>();
        foreach (UpgradeType type in s_Upgrades)
        {
            Handler.UpgradeStartPoint.Items.Add(MakeUpgrade(type, list.transform));
        }

        Handler.GameOverScreen = Fade("GameOverScreen", null, x, 0, 30);
        // The button is a child of the game-over screen.
        Button("GameOver", Handler.GameOverScreen.transform, x, 0, 30.5f);

        Handler.Popup = Popup("MissionPopup");
        // The dock button takes its on and off look from the ship alone, not from the sound setting.
        m_DockButton = dock.AddComponent<OnOffAudio>();
        // Disabled, so Host's Frame never starts or updates it. BuildDock gives it its shaders and
        // hands it to the UFO.
        m_DockButton.enabled = false;
    }

    // ---- the dock: the ship and its parts ------------------------------------------------

    private void BuildDock()
    {
        float x = s_Dock.x;
        GameObject ship = Obj("UFO", null, x, 0, 5);
        Add<BezierMove>(ship);
        // The ship has both movement and a small tremble.
        Add<Trembling>(ship).Angle = 0.05f;
        UFO ufo = Add<UFO>(ship);
        Handler.Dock = ufo;
        ufo.MainCamera = MainCamera;
        ufo.UfoStart = Add<SoundFade>(Sound("UfoStart", ship.transform).gameObject);
        ufo.UfoFly = Add<SoundFade>(Sound("UfoFly", ship.transform).gameObject);
        ufo.UfoProblem = Add<SoundFade>(Sound("UfoProblem", ship.transform).gameObject);
        // The win image covers the screen wherever the last flight leaves the camera.
        ufo.WinImage = Fade("WinImage", MainCamera.transform, MainCamera.transform.position + new Vector3(0, 0, -10));
        ufo.WinImage.tag = "GameOver";
        // The win image's 16 by 12 collider is disabled, and it carries the GameOver tag.
        Box(ufo.WinImage.gameObject, 16, 12).enabled = false;
        OnOffAudio dockButton = m_DockButton;
        dockButton.On = new Shader { name = "On" };
        dockButton.Off = new Shader { name = "Off" };
        ufo.DockButton = dockButton;
        Add<Rotation>(Obj("Propeller", ship.transform, x, 1, 5.3f)).Speed = 6;
        GameObject beacon = Obj("Beacon", ship.transform, x, 1.5f, 5.5f);
        Add<AlphaSwitch>(beacon).RiseEffect = false;
        ufo.Light = Add<Blink>(beacon);
        ufo.ItemPopup = Popup("PartPopup");
        ufo.Condition = Fade("Conditions", null, x - 7, 3, 6);
        Transform panel = ufo.Condition.transform;
        // Starts with the text "[1/12]", matching the twelve parts built below.
        ufo.Numbers = EText("PartNumber", panel, x - 7, 6, 6, "[1/12]");
        ufo.ConditionHeader = EText("PartName", panel, x - 7, 5, 6);
        ufo.Icon = Obj("PartIcon", panel, x - 10, 5, 6).transform;
        ufo.Condition1 = EText("Condition1", panel, x - 7, 4, 6);
        ufo.Condition2 = EText("Condition2", panel, x - 7, 3, 6);
        ufo.Condition3 = EText("Condition3", panel, x - 7, 2, 6);
        ufo.Cross1 = Obj("Cross1", panel, x - 10, 4, 6.1f).transform;
        ufo.Cross2 = Obj("Cross2", panel, x - 10, 3, 6.1f).transform;
        ufo.Cross3 = Obj("Cross3", panel, x - 10, 2, 6.1f).transform;
        ufo.Components = new List<UFOItem>();
        string[] parts = { "Stabiliser", "Gravity pad", "Energy converter", "Warp coil", "Landing gear", "Navigation",
            "Deuterium tank", "Tritium tank", "Energy block", "Hull plate", "Antenna", "Cockpit" };
        for (int k = 0; k < parts.Length; k++)
        {
            // Parts are laid out four to a row, with column k % 4 and row k / 4. Navigation, at k
            // = 5, sits one unit left of the ship's x at y 0.
            GameObject part = Obj(parts[k], ship.transform, x - 2 + (k % 4), -1 + k / 4, 5.2f);
            UFOItem item = Add<UFOItem>(part);
            item.Name = parts[k];
            item.VisualPart = Add<AlphaSwitch>(part);
            item.VisualPart.RiseEffect = false;
            ufo.Components.Add(item);
        }
        Button("BackToLobby", null, x + 7, -7, 6);
    }

    // ---- achievements --------------------------------------------------------------------

    private void BuildAchievements()
    {
        float x = s_Achievements.x;
        AboutAchievement about = Add<AboutAchievement>(new GameObject("AboutAchievement"));
        Handler.AchivControl = about;
        // The handler and the UFO share one AboutAchievement, so BuildDock must already have set
        // Handler.Dock.
        Handler.Dock.AchivControl = about;
        about.Icon = Obj("AchievementIcon", null, x, 6, 5).transform;
        about.AchievementName = EText("AchievementName", null, x, 5, 5);
        about.AchievementDescription = EText("AchievementDescription", null, x, 4.3f, 5);
        about.Popup = Popup("AchievementPopup");
        // All achievements share one lock-icon template, kept under Prefabs.
        Transform locked = Obj("LockIcon", m_Prefabs, Vector3.zero).transform;
        string[,] items =
        {
            { "Berserk", "Collect a million bottles." }, { "Master Of Upgrades", "Buy every upgrade to the top." },
            { "Barman Of The Month", "Serve 9000 cocktails." }, { "So Slow", "Let a guest's mood run out." },
            { "First Fly", "Fly the ship for the first time." }, { "First Buy", "Buy your first upgrade." },
            { "Shopaholic", "Spend 20000$." }, { "Ice Breaker", "Break 1000 ice." },
            { "Slogger", "Serve 500 guests." }, { "Rich Man", "Earn 20000$." },
            { "Bye Bye", "Repair the ship and fly away." }, { "Barker", "Meet every guest." }
        };
        about.Items = new List<Achievement>();
        for (int k = 0; k < items.GetLength(0); k++)
        {
            // Four to a row, with x falling 3 per column and y falling 2.5 per row. Achievement k
            // = 5 sits at x + 1.5 and y -0.5.
            GameObject go = Obj(items[k, 0], null, x + 4.5f - (k % 4) * 3, 2 - (k / 4) * 2.5f, 5);
            // Tagged, so Show lists each achievement's mesh and texture.
            go.tag = "Acivement";
            Box(go, 2, 2);
            Achievement achievement = Add<Achievement>(go);
            achievement.AchivName = items[k, 0];
            achievement.Description = items[k, 1];
            achievement.IconLock = locked;
            about.Items.Add(achievement);
        }
        // Renamed but still tagged BackToMainMenu. "click BackToMainMenu" finds whichever back
        // button is visible, while "click AchievementsBack" reaches only this one.
        Button("BackToMainMenu", null, x - 7, -7, 5).name = "AchievementsBack";
    }

    // ---- tutorials -----------------------------------------------------------------------

    private void BuildTutorial()
    {
        // A child of the game camera, placed at that camera's position with no turn of its own.
        GameObject go = Obj("Tutorial", Handler.GameCamera.transform, Handler.GameCamera.transform.position);
        go.transform.localRotation = Quaternion.identity;
        Add<AlphaSwitch>(go).RiseEffect = false;
        Tutorial tutorial = Add<Tutorial>(go);
        Handler.TutorialMenu = tutorial;
        tutorial.Tutorials = new List<Transform>();
        // Seventeen pages, all at the tutorial's position.
        for (int k = 1; k <= 17; k++)
        {
            GameObject page = Obj("Tutorial" + k, go.transform, go.transform.position);
            Add<EasyFontTextMesh>(page).Text = "Tutorial " + k;
            tutorial.Tutorials.Add(page.transform);
        }
        Transform buttons = new GameObject("TutorialButtons").transform;
        buttons.parent = go.transform;
        buttons.localPosition = new Vector3(0, 0, -1);
        buttons.localRotation = Quaternion.identity;
        tutorial.m_Colider = buttons;
        Vector3 at = Handler.GameCamera.transform.position;
        // The buttons are placed by world position at z 36, four units in front of the game camera
        // at y -5.
        Button("OkTutorial", buttons, at.x - 3, -5, 36);
        GameObject noShow = Button("NoShow", buttons, at.x + 3, -5, 36);
        // The check mark sits 0.1 nearer the camera than its button.
        tutorial.m_Check = Obj("NoShowCheck", noShow.transform, at.x + 3, -5, 36.1f).transform;
    }

    // ---- music and sounds ----------------------------------------------------------------

    private void BuildSounds()
    {
        Transform music = new GameObject("Music").transform;
        Handler.PipleMusic = new List<AudioSource>();
        Handler.PipleMusicSolo = new List<AudioSource>();
        // Three track and solo pairs with 20-second clips. Only the solos get a SoundFade.
        for (int k = 1; k <= 3; k++)
        {
            Handler.PipleMusic.Add(Sound("Track" + k, music, 20));
            AudioSource solo = Sound("Solo" + k, music, 20);
            Add<SoundFade>(solo.gameObject);
            Handler.PipleMusicSolo.Add(solo);
        }
        Handler.MenuSound = Sound("MenuMusic", music, 20);
        // The effect sounds are children of the DataHandler object.
        Transform sounds = Handler.transform;
        Handler.ResultSound = Sound("ResultSound", sounds);
        Handler.ComboSound = Sound("ComboSound", sounds);
        Handler.MenuClick = Sound("MenuClick", sounds);
        Handler.GuestChange = Sound("GuestChange", sounds);
        Handler.GuestChangePositiv = Sound("GuestChangePositiv", sounds);
        Handler.GuestChangeNeg = Sound("GuestChangeNeg", sounds);
        Handler.GetHummer = Sound("GetHummer", sounds);
        Handler.GetBomb = Sound("GetBomb", sounds);
        Handler.GetLightning = Sound("GetLightning", sounds);
        Handler.TurnsLeftSound = Sound("TurnsLeftSound", sounds);
    }
}
