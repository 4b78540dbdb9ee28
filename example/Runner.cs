// The start: does the engine player's part. Registers the four scenes in build order, loads the
// splash, runs frames in simulated time and feeds input from a script. No game logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Runner
{
    /// <summary>
    /// Step is both the frame length passed to Simulation.Frame and the fixed delta time. RunUntil
    /// stops half a step early, so that float rounding of the clock near the target neither adds
    /// nor drops a frame.
    /// </summary>
    public const float Step = 0.02f;
    /// <summary>
    /// quit is set by a "quit" command or when Application.isQuitting is seen after a frame, and it
    /// stops every loop below.
    /// </summary>
    public bool quit;

    public Runner(int? seed = null, string prefs = null)
    {
        // The random generator is seeded only when a seed is given, so runs without --seed are not
        // repeatable.
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        if (prefs != null) PlayerPrefs.FilePath = prefs;
        // Layers of src/Layers.cs: built-in names at 0, 1, 2, 4, 5, the others from 8 on.
        var names = typeof(Layers).GetFields().Select(f => (string)f.GetValue(null)).ToList();
        // This relies on the first five fields of Layers being the built-in names, in declaration
        // order.
        LayerMask.Register(names.Take(5), names.Skip(5));
        // The layer collision matrix: inventory items meet only each other and the basket;
        // enemies pass through each other; the player, cavemen and the pet pass through campfires;
        // neutral things (out of the fight) rest on the ground and meet none of the living nor plants.
        int inventory = LayerMask.NameToLayer(Layers.Inventory), enemy = LayerMask.NameToLayer(Layers.Enemy);
        // The Inventory layer ignores all 32 layers except itself; the basket is also on
        // Inventory, so it still meets the items.
        for (int l = 0; l < 32; l++) Physics2D.IgnoreLayerCollision(inventory, l, l != inventory);
        Physics2D.IgnoreLayerCollision(enemy, enemy);
        foreach (var layer in new[] { Layers.Player, Layers.NPC, Layers.Pet })
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(Layers.Campfire), LayerMask.NameToLayer(layer));
        foreach (var layer in new[] { Layers.Player, Layers.NPC, Layers.Pet, Layers.Enemy, Layers.Neutral })
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(Layers.Neutral), LayerMask.NameToLayer(layer));
        // The clock, the quitting flag, the input state and the overlay callbacks are all reset
        // here, so a second Runner in the same process starts from the same state as the first.
        Time.time = Time.unscaledTime = 0; Time.frameCount = 0; Time.timeScale = 1;
        Time.fixedDeltaTime = Step;
        Application.isQuitting = false;
        UnityEngine.Input.Reset();
        Steamworks.Callback<Steamworks.GameOverlayActivated_t>.Clear();
        Scenes.Register();
        // Scene 0 is loaded only after Scenes.Register has run, because the scenes must be
        // registered before index 0 means anything.
        SceneManager.LoadScene(0);
    }

    public void Frame()
    {
        // Pending scene loads are applied before the frame is simulated, so a load requested
        // during one frame takes effect at the start of the next.
        SceneManager.LoadPending();
        Simulation.Frame(Step);
        quit |= Application.isQuitting;
    }

    /// <summary>Runs frames until the given simulated seconds since the start (unscaled).</summary>
    public void RunUntil(float seconds)
    {
        while (!quit && Time.unscaledTime + Step / 2 < seconds) Frame();
    }

    /// <summary>
    /// The target is counted from the current unscaled time, so RunFor(5) at 12.3 runs until 17.3.
    /// </summary>
    public void RunFor(float seconds) => RunUntil(Time.unscaledTime + seconds);

    /// <summary>One input line: "&lt;seconds&gt; &lt;command&gt; [args]".</summary>
    public void Run(TextReader input, float margin = 5f)
    {
        string line;
        // Lines are read and acted on one at a time, so the reader stops early if quit is set.
        while (!quit && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // Splitting into two parts keeps the whole command with its arguments; "3.5 axis
            // Horizontal -1" gives a time of 3.5 and the command "axis Horizontal -1".
            var parts = line.Split(' ', 2);
            // Times are absolute. A line whose time is already past runs no frames, and its
            // command applies at once.
            RunUntil(float.Parse(parts[0], CultureInfo.InvariantCulture));
            // A line that holds only a time just advances the clock to it.
            if (!quit && parts.Length > 1) Command(parts[1]);
        }
        // After the input ends, the run goes on for margin more seconds so that effects of the
        // last command can play out.
        if (!quit) RunFor(margin);
    }

    public void Command(string command)
    {
        // Empty entries are dropped, so extra spaces between arguments do no harm.
        var a = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Numbers are read with the invariant culture, so "0.5" parses the same on any machine.
        float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
        switch (a[0])
        {
            case "hold": UnityEngine.Input.SetButton(a[1], true); break;
            case "release": UnityEngine.Input.SetButton(a[1], false); break;
            case "axis": UnityEngine.Input.SetAxis(a[1], F(2)); break;
            case "mouse": UnityEngine.Input.mousePosition = new Vector3(F(1), F(2)); break;
            case "click": Find<Button>(a[1])?.Click(); break;
            case "slider": { var s = Find<Slider>(a[1]); if (s != null) s.value = F(2); break; }
            // Any value other than "on" switches the toggle off.
            case "toggle": { var t = Find<Toggle>(a[1]); if (t != null) t.isOn = a[2] == "on"; break; }
            case "plug": UnityEngine.Input.joysticks = new[] { "Gamepad" }; break;
            case "unplug": UnityEngine.Input.joysticks = new string[0]; break;
            case "overlay": Steamworks.Callback<Steamworks.GameOverlayActivated_t>.Deliver(new Steamworks.GameOverlayActivated_t { m_bActive = 1 }); break;
            // The dump is printed without changing any game state.
            case "dump": Simulation.Print(Dump()); break;
            case "quit": quit = true; break;
            default: Simulation.Print("unknown command: " + command); break;
        }
    }

    static T Find<T>(string name) where T : Component
    {
        // The first object whose name matches exactly is returned; when several share the name,
        // the first one found wins.
        var found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.name == name);
        if (found == null) Simulation.Print("no active " + typeof(T).Name + " named " + name);
        return found;
    }

    /// <summary>
    /// A missing container counts as 0 children rather than failing.
    /// </summary>
    static int Children(GameObject go) => go == null ? 0 : go.transform.childCount;

    // Where things stand on x, one decimal each, so that moving creatures show from dump to dump.
    static string Xs(params Component[] things) =>
        string.Join(" ", things.Where(t => t != null).Select(t => t.transform.position.x.ToString("F1", CultureInfo.InvariantCulture)));

    /// <summary>The state of the running scene, for a person or a test to read.</summary>
    public string Dump()
    {
        // Each part below is added only when its object exists, so the same dump works in any
        // scene.
        var sb = new StringBuilder("dump: scene " + SceneManager.GetActiveScene().buildIndex + ", time " + Time.time.ToString("F2", CultureInfo.InvariantCulture));
        var player = UnityEngine.Object.FindObjectOfType<Player>();
        if (player != null) sb.Append($"\n  player at {player.transform.position}, stamina {player.stamina:F1}");
        var inventory = Controllers.inventoryController;
        if (inventory) sb.Append($"\n  inventory: rocks {inventory.Rocks()}, woods {inventory.Woods()}, fruits {inventory.Fruits()}");
        var game = Controllers.gameController;
        if (game)
            sb.Append($"\n  cavemen {Children(game.cavemenContainer)}, enemies {Children(game.enemiesContainer)}, bosses {Children(game.bossesContainer)}, campfires {UnityEngine.Object.FindObjectsOfType<Campfire>().Length}, arnold {(game.arnold != null ? "yes" : "no")}, pet {(game.pet != null ? "yes" : "no")}");
        // A missing arnold, pet or rooster is passed as null, which Xs drops, so its entry is left
        // empty.
        if (game && game.cavemenContainer != null)
            sb.Append($"\n  at x: arnold {Xs(game.arnold ? game.arnold.transform : null)}; pet {Xs(game.pet ? game.pet.transform : null)}; " +
                $"cavemen {Xs(game.cavemenContainer.GetComponentsInChildren<Caveman>())}; enemies {Xs(game.enemiesContainer.GetComponentsInChildren<Dinosaur>())}; " +
                $"bosses {Xs(game.bossesContainer.GetComponentsInChildren<Dinosaur>())}; chickens {Xs(game.animalsContainer.GetComponentsInChildren<Pterochicken>())}; " +
                $"rooster {Xs(game.rooster ? game.rooster.transform : null)}");
        var terrain = Controllers.terrainController;
        if (terrain && terrain.pois != null)
        {
            // POIs are grouped by type and sorted by type, for example "0 12, 1 5"; the terrain
            // seed follows.
            var types = terrain.pois.GetComponentsInChildren<POI>().GroupBy(p => p.type).OrderBy(g => g.Key).Select(g => g.Key + " " + g.Count());
            sb.Append("\n  POIs: " + string.Join(", ", types) + "; seed " + terrain.seed.ToString(CultureInfo.InvariantCulture));
        }
        // The game scene's settings controller comes first, and the menu's is used when the game's
        // is absent.
        var settings = Controllers.settingsController ? Controllers.settingsController : MenuControllers.settingsController;
        if (settings)
        {
            // Only bool fields of SaveAchievements whose value is true are listed, by field name.
            var unlocked = typeof(SaveAchievements).GetFields().Where(f => f.FieldType == typeof(bool) && (bool)f.GetValue(settings.achievements)).Select(f => f.Name);
            sb.Append("\n  achievements: " + string.Join(" ", unlocked));
        }
        // Keys are sorted so that two dumps of the same state read the same.
        sb.Append("\n  prefs: " + string.Join(" ", PlayerPrefs.Keys.OrderBy(k => k)));
        return sb.ToString();
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        int? seed = null;
        string prefs = null;
        for (int i = 0; i < args.Length; i++)
        {
            // --seed and --prefs each take the next argument as their value; any other argument is
            // skipped.
            if (args[i] == "--seed") seed = int.Parse(args[++i]);
            else if (args[i] == "--prefs") prefs = args[++i];
        }
        var runner = new Runner(seed, prefs);
        // Commands come from standard input until it ends or a quit is seen.
        runner.Run(Console.In);
    }
}
