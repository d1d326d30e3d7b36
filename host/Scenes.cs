/*
 * Builds each of the three registered scenes in code, creating its objects and setting serialized
 * fields through reflection the way a scene file would, and sets a Show callback that prints the
 * scene's visible state as text. Register maps build indexes and names to builder methods, which
 * the engine runs on load before awaking the new objects. Each builder replaces both Music and
 * Show, so both describe the scene built last. Prefab helpers take template hierarchies out of the
 * live scene so that only their clones run. The Game view reads both boards from GridSystemManager
 * and places each unit by rounding its offset from cell [0,0].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the objects of each scene, as Unity would load them from the scene files, and prints
/// what a player would see of them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The SoundManager's AudioSource in MainMenu and Game, and null in HelloWorld; the host reads
    /// it to report which clip is playing.
    /// </summary>
    public static AudioSource Music;
    /// <summary>
    /// Each builder sets this to a closure over that scene's own objects, so it is replaced on
    /// every load.
    /// </summary>
    public static Action Show;

    /// <summary>
    /// Sounds whose SoundData gets loop = true in AddSoundManager; every other SoundName is built
    /// as a one-shot clip.
    /// </summary>
    static readonly SoundManager.SoundName[] s_looping =
    {
        SoundManager.SoundName.MainMenu, SoundManager.SoundName.Credits, SoundManager.SoundName.Game,
        SoundManager.SoundName.RoundEnd, SoundManager.SoundName.GameEnd,
    };

    /// <summary>
    /// These indexes are what SceneManager.LoadScene(int) selects, and LoadScene(string) resolves
    /// its name against these same names.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, "MainMenu", MainMenu);
        Engine.RegisterScene(1, "Game", Game);
        Engine.RegisterScene(2, "HelloWorld", HelloWorld);
    }

    /// <summary>
    /// A null parent leaves the object at the root, which matters because a scene load destroys
    /// root objects and, through them, their children.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// Sets a serialized field, private ones too, as the scene file would.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        // The field must be public or declared on the runtime type itself, since GetField without
        // FlattenHierarchy does not see a base class's private fields; an unknown name gives null
        // and SetValue then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static Sprite Blank()
    {
        // Each call makes a separate sprite over its own 1x1 texture, pivoted at its centre.
        return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }

    static Sprite[] Blanks(int count)
    {
        // Blank runs once per index, so Blanks(240) gives 240 distinct sprites, not one shared
        // instance.
        return Enumerable.Range(0, count).Select(i => Blank()).ToArray();
    }

    static string Fraction(float value)
    {
        // Two decimals in the invariant culture, so 0.5 prints as 0.50 whatever the machine's
        // locale.
        return value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    static void AddSoundManager()
    {
        // A root object, so the next scene load destroys it; its AudioSource becomes Music.
        GameObject go = Make("SoundManager", null, typeof(AudioSource), typeof(SoundManager));
        SoundManager.SoundDataBase database = new SoundManager.SoundDataBase();
        // Every SoundName gets an entry, so a lookup of any sound finds a clip named after its
        // enum value, and that name is what gets printed when it plays.
        foreach (SoundManager.SoundName sound in Enum.GetValues(typeof(SoundManager.SoundName)))
        {
            database[sound] = new SoundManager.SoundData { audioClip = new AudioClip { name = sound.ToString() }, loop = s_looping.Contains(sound) };
        }
        // This runs inside the scene builder, before ApplyPendingLoad awakes the objects, so the
        // database is in place when SoundManager's Awake runs.
        Set(go.GetComponent<SoundManager>(), "m_soundDatabase", database);
        Music = go.GetComponent<AudioSource>();
    }

    static void MainMenu()
    {
        AddSoundManager();
        MenuManager menu = Make("MenuManager", null, typeof(MenuManager)).GetComponent<MenuManager>();
        GameObject credits = Make("Credits", null);
        // Indexed by the option's integer value, so this order must follow MainMenuOption's
        // declared order, and any option valued 3 or more would throw IndexOutOfRangeException.
        UnityAction[] actions = { menu.Play, menu.OpenCredits, menu.Quit };
        MenuManager.MainMenuDictionary window = new MenuManager.MainMenuDictionary();
        // One button object per option, each with a UnityEvent whose only listener is the matching
        // MenuManager action.
        foreach (MenuManager.MainMenuOption option in Enum.GetValues(typeof(MenuManager.MainMenuOption)))
        {
            UnityEvent selected = new UnityEvent();
            selected.AddListener(actions[(int)option]);
            AnimateButton button = Make(option.ToString(), null, typeof(RectTransform), typeof(AnimateButton)).GetComponent<AnimateButton>();
            window[option] = new MenuManager.MenuOptionData { animateButton = button, asocciatedEvent = selected };
        }
        // This must be a name given to RegisterScene in Register, since LoadScene(string) looks it
        // up there.
        Set(menu, "gameScene", "Game");
        Set(menu, "creditsPage", credits);
        Set(menu, "m_mainMenuWindow", window);

        // Options print in dictionary order and the one whose AnimateButton.Animate is true is
        // wrapped in brackets, for example `menu: [X] Y Z` with the first highlighted.
        Show = () =>
        {
            Console.WriteLine("menu: " + string.Join(" ", window.Select(w => w.Value.animateButton.Animate ? $"[{w.Key}]" : w.Key.ToString())));
            Console.WriteLine("credits: " + (credits.activeSelf ? "shown" : "hidden"));
        };
    }

    static void HelloWorld()
    {
        // HelloWorld has no SoundManager, so Music is cleared; otherwise the host would read the
        // previous scene's AudioSource, which the load has destroyed.
        Music = null;
        Text text = Make("Text", null, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        text.text = "Hello World";
        // Starts white, which Show prints as 1.00 1.00 1.00.
        text.color = new Color(1, 1, 1);
        Make("HelloWorldManager", null, typeof(HelloWorldManager)).GetComponent<HelloWorldManager>().helloWorldHolder = text;

        Show = () => Console.WriteLine($"text: {text.text} color: {Fraction(text.color.r)} {Fraction(text.color.g)} {Fraction(text.color.b)}");
    }

    static void Game()
    {
        AddSoundManager();
        Camera camera = Make("Camera", null, typeof(Camera)).GetComponent<Camera>();
        // The camera sits 10 units above the origin; the grid manager receives it below as
        // m_camera.
        camera.transform.position = new Vector3(0, 10, 0);

        // One root object carries all three components, so navMeshBuilder points at the builder on
        // this same object.
        GameObject general = Make("GeneralManager", null, typeof(GeneralManager), typeof(UnitSpawnManager), typeof(NavMeshRuntimeBuilder));
        general.GetComponent<GeneralManager>().navMeshBuilder = general.GetComponent<NavMeshRuntimeBuilder>();
        // The unit prefab is out of the scene, so only what UnitSpawnManager instantiates from it
        // is awoken and updated.
        Set(general.GetComponent<UnitSpawnManager>(), "m_unitPrefab", UnitPrefab());

        GridSystemManager grid = Make("GridSystemManager", null, typeof(GridSystemManager)).GetComponent<GridSystemManager>();
        Set(grid, "m_camera", camera);
        Set(grid, "m_cellPrefab", CellPrefab());
        Set(grid, "m_safeZone", SafeZonePrefab());
        // Each player's board is 12 rows by 10 columns, 120 cells.
        Set(grid, "m_rows", 12);
        Set(grid, "m_columns", 10);
        Set(grid, "m_spawnDelayPerCell", 0.005f);
        grid.numberOfUnplayableColumn = 2;
        grid.gridAtlas = Blanks(240);
        grid.holeSpriteAtlas = Blanks(1);
        grid.ObstacleSpriteAtlas = Blanks(1);
        grid.transparentMaterial = new Material();
        grid.opaqueMaterial = new Material();
        // Prefab removes the patch object from the live scene, so it only serves as a template.
        grid.PatchEffectGameObject = Engine.Prefab(Make("Patch", null, typeof(MeshRenderer), typeof(PatchAnimations)));

        // The UI objects are built now, while the returned printer runs only when Show is called.
        Action showUI = AddUI();
        Make("InputGlobalManager", null, typeof(InputGlobalManager));

        // Game's Show prints the UI lines first, then the two boards.
        Show = () =>
        {
            showUI();
            ShowBoards();
        };
    }

    static GameObject UnitPrefab()
    {
        // Tagged Unit, with a half-unit BoxCollider and a Rigidbody, so the engine's trigger pass
        // can pair a clone with any trigger collider it overlaps.
        GameObject unit = Make("Unit", null, typeof(UnitMovement), typeof(NavMeshAgent), typeof(UnitData), typeof(BoxCollider), typeof(Rigidbody));
        unit.tag = "Unit";
        unit.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        UnitMovement movement = unit.GetComponent<UnitMovement>();
        movement.agentReference = unit.GetComponent<NavMeshAgent>();
        // The Sprite child is cloned with the unit, and Instantiate re-points this field at the
        // clone's own child.
        movement.sprite = Make("Sprite", unit.transform);
        return Engine.Prefab(unit);
    }

    static GameObject CellPrefab()
    {
        // The trigger collider is on the Cube child while the Rigidbody is on the Cell root, so a
        // trigger message reaches the Cube's scripts and then the Cell's.
        GameObject cell = Make("Cell", null, typeof(GridSystemCell), typeof(NavMeshObstacle), typeof(Rigidbody));
        GameObject cube = Make("Cube", cell.transform, typeof(MeshRenderer), typeof(MeshFilter), typeof(BoxCollider));
        cube.GetComponent<MeshRenderer>().material = new Material();
        cube.GetComponent<MeshFilter>().mesh = new Mesh();
        cube.GetComponent<BoxCollider>().isTrigger = true;
        GridSystemCell script = cell.GetComponent<GridSystemCell>();
        script.m_cell = cube;
        script.m_cubeMeshRenderer = cube.GetComponent<MeshRenderer>();
        Set(script, "m_icon", Make("Icon", cell.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        // One TouchIcon per TouchDisplay.Touch value, each with its own blank sprite.
        Set(script, "m_touchIcons", Enum.GetValues(typeof(TouchDisplay.Touch)).Cast<TouchDisplay.Touch>()
            .Select(touch => new GridSystemCell.TouchIcon { touch = touch, sprite = Blank() }).ToList());
        return Engine.Prefab(cell);
    }

    static GameObject SafeZonePrefab()
    {
        // A trigger with no Rigidbody of its own: it only fires when it overlaps a collider that
        // has a body, such as a unit's.
        GameObject zone = Make("SafeZone", null, typeof(SafePlace), typeof(BoxCollider), typeof(MeshRenderer), typeof(MeshFilter));
        zone.GetComponent<BoxCollider>().isTrigger = true;
        zone.GetComponent<MeshFilter>().mesh = new Mesh();
        zone.GetComponent<SafePlace>().m_walkableMeshFilter = zone.GetComponent<MeshFilter>();
        return Engine.Prefab(zone);
    }

    /// <summary>
    /// The players' buttons and bars and the two score screens; returns what prints them.
    /// </summary>
    static Action AddUI()
    {
        UIManager ui = Make("UIManager", null, typeof(UIManager)).GetComponent<UIManager>();
        List<UIManager.PlayerUI> players = new List<UIManager.PlayerUI>();
        Action show = null;
        // One PlayerUI per PlayerNumber value; the label is P1 for Player1 and P2 for every other
        // value.
        foreach (GeneralManager.PlayerNumber player in Enum.GetValues(typeof(GeneralManager.PlayerNumber)))
        {
            string label = player == GeneralManager.PlayerNumber.Player1 ? "P1" : "P2";
            TouchDisplay display = Make(label + " buttons", null, typeof(TouchDisplay)).GetComponent<TouchDisplay>();
            // One Image block per Touch, each a child of the display object named after the player
            // label and the touch.
            Set(display, "TouchBlocks", Enum.GetValues(typeof(TouchDisplay.Touch)).Cast<TouchDisplay.Touch>()
                .Select(touch => new TouchDisplay.TouchBlock { touch = touch, block = Make($"{label} {touch}", display.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>() }).ToList());
            // Only the stamina bar's limit marker is printed; the points bar's marker is
            // discarded.
            ValueBar stamina = Bar(label + " stamina", out Image staminaFill, out RectTransform limit);
            ValueBar points = Bar(label + " points", out Image pointsFill, out _);
            players.Add(new UIManager.PlayerUI { touchDisplay = display, stamina = stamina, points = points, playerNumber = player });
            // Delegates combine with +=, so the resulting Action prints the players' lines in
            // PlayerNumber order, each only while both of that player's bars are active.
            show += () =>
            {
                // The limit reads the anchor x that ValueBar.DefineLimit sets; for example, a fill
                // of 0.5 with the marker at 0.25 prints `P1 stamina 0.50 limit 0.25 points ...`.
                if (stamina.gameObject.activeSelf && points.gameObject.activeSelf) Console.WriteLine($"{label} stamina {Fraction(staminaFill.fillAmount)} limit {Fraction(limit.anchorMin.x)} points {Fraction(pointsFill.fillAmount)}");
            };
        }
        Set(ui, "playerUIs", players);

        GameObject scoreScreen = Make("ScoreScreen", null);
        TextMeshProUGUI round = Make("Round", scoreScreen.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI score = Make("Score", scoreScreen.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Set(ui, "scoreScreen", new UIManager.ScoreScreenPage { screen = scoreScreen, roundArea = round, scoreArea = score });
        GameObject finalScreen = Make("FinalScoreScreen", null);
        TextMeshProUGUI winner = Make("PlayerName", finalScreen.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Set(ui, "finalScoreScreen", new UIManager.FinalScoreScreenPage { screen = finalScreen, PlayerName = winner });

        // The score screens' printer is appended after the players' lines, so an active score or
        // final screen prints last.
        return show + (() =>
        {
            if (scoreScreen.activeSelf) Console.WriteLine($"score screen: {round.text} | {score.text}");
            if (finalScreen.activeSelf) Console.WriteLine($"final screen: {winner.text}");
        });
    }

    static ValueBar Bar(string name, out Image fill, out RectTransform limit)
    {
        // Each bar is a root object with Fill and Limit children, the two fields that ValueBar's
        // DefineValue and DefineLimit write.
        GameObject bar = Make(name, null, typeof(RectTransform), typeof(ValueBar));
        fill = Make("Fill", bar.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        limit = Make("Limit", bar.transform, typeof(RectTransform)).GetComponent<RectTransform>();
        Set(bar.GetComponent<ValueBar>(), "m_fill", fill);
        Set(bar.GetComponent<ValueBar>(), "m_limitMarker", limit);
        return bar.GetComponent<ValueBar>();
    }

    /// <summary>
    /// Both boards side by side, far row on top, then where each player's units are.
    /// </summary>
    static void ShowBoards()
    {
        // GetBoard fills each Board through ref; if Player1's board has no cells yet, nothing is
        // printed.
        GridSystemManager.Board[] boards = new GridSystemManager.Board[2];
        GridSystemManager.Instance.GetBoard(GeneralManager.PlayerNumber.Player1, ref boards[0]);
        GridSystemManager.Instance.GetBoard(GeneralManager.PlayerNumber.Player2, ref boards[1]);
        if (boards[0].Cells == null)
        {
            return;
        }

        // Both boards are read with Player1's row and column counts.
        int rows = boards[0].Cells.GetLength(0);
        int columns = boards[0].Cells.GetLength(1);
        char[][,] views = boards.Select(board => View(board, rows, columns)).ToArray();
        List<string>[] units = { new List<string>(), new List<string>() };
        // Engine.Objects is a snapshot of live objects, so prefab templates are never counted as
        // units.
        foreach (GameObject go in Engine.Objects)
        {
            UnitMovement unit = go.GetComponent<UnitMovement>();
            if (unit == null)
            {
                continue;
            }
            // The PlayerNumber value indexes boards, views and units, so Player1 and Player2 must
            // be 0 and 1.
            int owner = (int)unit.unitOwner;
            // Cells are taken as one world unit apart, with rows along z and columns along x from
            // cell [0,0]; for example, an offset of (3.4, 0, 6.6) is listed as 7,3.
            Vector3 offset = unit.transform.position - boards[owner].Cells[0, 0].transform.position;
            // Math.Round rounds halves to even, so an offset of 2.5 gives 2 and 3.5 gives 4.
            int row = (int)Math.Round(offset.z);
            int column = (int)Math.Round(offset.x);
            units[owner].Add($"{row},{column}");
            // A unit outside the board is still listed but not drawn.
            if (row >= 0 && row < rows && column >= 0 && column < columns)
            {
                // A unit's mark replaces its cell's symbol, so the cell's state is hidden while
                // any unit stands on it.
                views[owner][row, column] = 'u';
            }
        }

        // Highest row first, so row 0 is the bottom line; the two boards share each line,
        // separated by three spaces.
        for (int row = rows - 1; row >= 0; row--)
        {
            Console.WriteLine(string.Join("   ", views.Select(view => new string(Enumerable.Range(0, columns).Select(column => view[row, column]).ToArray()))));
        }
        Console.WriteLine("P1 units: " + string.Join(" ", units[0]));
        Console.WriteLine("P2 units: " + string.Join(" ", units[1]));
    }

    static char[,] View(GridSystemManager.Board board, int rows, int columns)
    {
        char[,] view = new char[rows, columns];
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                view[row, column] = Symbol(board, board.Cells[row, column]);
            }
        }
        return view;
    }

    static char Symbol(GridSystemManager.Board board, GridSystemCell cell)
    {
        switch (cell.GetState())
        {
            case GridSystemCell.CellState.Healthy: return '.';
            case GridSystemCell.CellState.Unplayable: return '#';
            case GridSystemCell.CellState.Obstacle: return 'O';
            case GridSystemCell.CellState.Dismantling: return 'd';
            case GridSystemCell.CellState.Repairing: return 'r';
            case GridSystemCell.CellState.Dismantled:
                // A dismantled cell bound to a touch prints the first letter of that Touch's name,
                // so touches with the same first letter print alike; an unbound dismantled cell
                // prints 'o'.
                foreach (KeyValuePair<TouchDisplay.Touch, GridSystemManager.GridInfo> bound in board.BoundCell)
                {
                    if (bound.Value.cell == cell) return bound.Key.ToString()[0];
                }
                return 'o';
            default: return '-';
        }
    }
}
