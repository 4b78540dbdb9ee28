/*
 * Play starts runs the way the program does and brings each one to a known point. Prefs gives a
 * fresh temporary prefs path, Menu runs the splash until the menu and can turn the tutorial off,
 * and Game presses Play and waits for scene 2. Capture redirects Simulation.Output into a list,
 * and each caller restores Console.WriteLine in a finally block. PoiTypes lists the POI types in
 * index order for comparison. SceneTests uses these helpers to check the splash, stored options,
 * seeded worlds, save and continue, pause, the menu's demo player, quitting and the end scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Runs the start as the program does: scenes from example/, input as commands.</summary>
public static class Play
{
    /// <summary>
    /// GetRandomFileName only makes up a name, so each call gives a path no run has used; tests
    /// share options only by passing the same path on.
    /// </summary>
    public static string Prefs() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    /// <summary>From the splash to the menu, with options set through the options panel.</summary>
    public static Runner Menu(int seed = 1, string prefs = null, bool tutorial = false)
    {
        var runner = new Runner(seed, prefs ?? Prefs());
        // RunUntil takes an absolute time, and by 9 s the splash has handed over to the menu, as
        // SplashFadesIntoTheMenu checks.
        runner.RunUntil(9);
        // With tutorial true the stored options are left as they are; otherwise the options panel
        // turns the tutorial off, and one second lets Back take effect.
        if (!tutorial)
        {
            runner.Command("click Options");
            runner.Command("toggle Tutorial off");
            runner.Command("click Back");
            runner.RunFor(1);
        }
        return runner;
    }

    /// <summary>A new game, run until its world stands.</summary>
    public static Runner Game(int seed = 1, string prefs = null, bool tutorial = false)
    {
        var runner = Menu(seed, prefs, tutorial);
        runner.Command("click Play");
        runner.RunFor(8);
        // Build index 2 is the game scene; if the 8 s are not enough, the test fails here rather
        // than later.
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        return runner;
    }

    public static List<string> Capture()
    {
        var lines = new List<string>();
        // Every later output line goes into the list until a caller resets Simulation.Output.
        Simulation.Output = lines.Add;
        return lines;
    }

    /// <summary>
    /// Ordering by index lets two snapshots be compared POI by POI.
    /// </summary>
    public static string[] PoiTypes() =>
        Controllers.terrainController.pois.GetComponentsInChildren<POI>().OrderBy(p => p.index).Select(p => p.type.ToString()).ToArray();
}

[Collection("engine")]
public class SceneTests
{
    [Fact]
    public void SplashFadesIntoTheMenu()
    {
        var runner = new Runner(1, Play.Prefs());
        // At 5 s the splash (index 0) must still be showing; by 9 s the menu (index 1) must be
        // showing.
        runner.RunUntil(5);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        runner.RunUntil(9);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Object.FindObjectOfType<MenuController>());
    }

    [Fact]
    public void OptionsAreStoredAndReadBackByTheNextMenu()
    {
        var prefs = Play.Prefs();
        var runner = Play.Menu(1, prefs, tutorial: true);
        runner.Command("click Options");
        runner.Command("slider WorldSize 42");
        runner.Command("slider Volume 0.2");
        runner.Command("toggle Fullscreen off");
        runner.Command("click Back");
        runner.RunFor(1);

        // The second menu gets the same prefs path and a different seed, so the values it shows
        // can only have come from what the first run stored.
        Play.Menu(2, prefs, tutorial: true);
        Assert.Equal(42, MenuControllers.settingsController.worldSize);
        Assert.Equal(0.2f, MenuControllers.settingsController.volume, 3);
        Assert.False(MenuControllers.settingsController.fullscreen);
        Assert.Equal(42, Object.FindObjectsOfType<Slider>().Single(s => s.name == "WorldSize").value);
    }

    [Fact]
    public void TheSameSeedMakesTheSameWorld()
    {
        Play.Game(7);
        var first = Play.PoiTypes();
        var terrain = Controllers.terrainController;
        // Worked example: 40 slices give xRight 40 × 10 / 2 = 200.
        Assert.Equal(terrain.slices * 10 / 2, terrain.xRight);
        Assert.Contains(terrain.stations, s => s.type == PoiType.Cave);
        Assert.Contains(terrain.stations, s => s.type == PoiType.Lair);
        Assert.Contains(terrain.stations, s => s.type == PoiType.Rest);
        Assert.Contains("Rock", first);
        Assert.Contains("Wood", first);
        Assert.Contains("Food", first);
        // Caves and rests stand in an isle of cleaned, empty neighbours
        foreach (var station in terrain.stations.Where(s => s.type != PoiType.Lair))
            foreach (var poi in new[] { terrain.PoiAtIndex(station.index - 1), terrain.PoiAtIndex(station.index + 1) }.Where(p => p != null))
                Assert.True(poi.clean && poi.type == PoiType.Empty, poi.name + " by " + station.type + " is " + poi.type);

        Play.Game(7);
        // A second run with seed 7 must rebuild the same types in the same order, and seed 8 must
        // give a different list.
        Assert.Equal(first, Play.PoiTypes());
        Play.Game(8);
        Assert.NotEqual(first, Play.PoiTypes());
    }

    [Fact]
    public async Task ResourcesDeployAroundACleanSpotAtTheWorldsEnd()
    {
        Play.Game(1);
        var terrain = Controllers.terrainController;
        var last = terrain.PoiAtIndex(terrain.poisCount - 1);
        // This cleans from two before the last POI with a count of 3, giving the deploy a cleaned
        // spot at the world's end.
        terrain.CleanFromIndex(last.index - 2, 3);
        var deploy = Task.Run(() => terrain.DeployResources(last));
        // Assert.Same passes only when the deploy finishes before the ten-second delay, so a
        // deploy that never ends fails the test instead of hanging it.
        Assert.Same(deploy, await Task.WhenAny(deploy, Task.Delay(10000)));
    }

    [Fact]
    public void TheParallaxTilesStandLevelWithTheirOriginal()
    {
        // The hills stand 2 units higher in the scene
        var runner = Play.Menu(1);
        // The builder is registered after Menu and before the click, so the game load that Play
        // starts uses it.
        SceneManager.Register(2, "Game", () => { Scenes.BuildGame(); Object.FindObjectsOfType<EndlessParallaxLayer>().Single(l => l.name == "Hills").transform.position += new Vector3(0, 2); });
        runner.Command("click Play");
        runner.RunFor(8);
        foreach (var layer in Object.FindObjectsOfType<EndlessParallaxLayer>())
        {
            var ys = Enumerable.Range(0, layer.transform.childCount).Select(i => layer.transform.GetChild(i).position.y).ToList();
            Assert.Equal(3, ys.Count);
            // Each layer must have exactly three tiles, all at the same height to three decimals.
            Assert.All(ys, y => Assert.Equal(ys[0], y, 3));
        }
    }

    [Fact]
    public void TheStarsShowAfterMidnight()
    {
        var runner = Play.Game(1);
        var time = Controllers.timeController;
        var stars = time.starsObject.GetComponent<SpriteRenderer>();
        // The day began as the game loaded, about 8 s ago; its midnight is half a loop in
        runner.RunFor(time.loopTime * 0.75f - 8);
        Assert.True(stars.color.a > 0.9f, "stars at alpha " + stars.color.a);
    }

    [Fact]
    public async Task AMenuWithNoHintsStillRuns()
    {
        var runner = new Runner(1, Play.Prefs());
        // The menu is rebuilt with an empty hint list, and the run goes on a task with a 30 s
        // limit, so the menu must come up rather than hang.
        SceneManager.Register(1, "Menu", () => { Scenes.BuildMenu(); Object.FindObjectOfType<MenuController>().uiHints.Clear(); });
        var run = Task.Run(() => runner.RunUntil(10));
        Assert.Same(run, await Task.WhenAny(run, Task.Delay(30000)));
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ANewGameDeploysTheTribeTheEnemiesAndTwoBosses()
    {
        Play.Game(3);
        var game = Controllers.gameController;
        Assert.True(game.cavemenContainer.transform.childCount > 0);
        Assert.True(game.enemiesContainer.transform.childCount > 0);
        Assert.Equal(2, game.bossesContainer.transform.childCount);
        Assert.NotNull(game.player.GetComponent<Player>());
    }

    [Fact]
    public void SaveAndQuitThenContinueRestoresTheWorld()
    {
        var runner = Play.Game(4);
        runner.RunFor(2);
        var pois = Play.PoiTypes();
        runner.Command("hold Cancel");
        // Holding Cancel for half a second and then releasing it opens the pause menu with the
        // time scale at 0.
        runner.RunFor(0.5f);
        runner.Command("release Cancel");
        Assert.Equal(0, Time.timeScale);
        runner.Command("click SaveQuit");
        runner.RunFor(3);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.True(MenuControllers.menuController.continueButton.activeSelf);
        // The save is read back from PlayerPrefs before Continue, so the checks below compare the
        // restored world against what was written.
        var saved = JsonUtility.FromJson<SaveGame>(PlayerPrefs.GetString("gameStatus"));

        runner.Command("click Continue");
        while (SceneManager.GetActiveScene().buildIndex != 2) runner.RunFor(0.1f);
        // Half a second after scene 2 loads lets the restored objects settle before the counts are
        // taken; the player's x is compared to one decimal.
        runner.RunFor(0.5f);
        var game = Controllers.gameController;
        Assert.Equal(pois, Play.PoiTypes());
        Assert.Equal(saved.rocks, Controllers.inventoryController.Rocks());
        Assert.Equal(saved.woods, Controllers.inventoryController.Woods());
        Assert.Equal(saved.cavemen.Count, game.cavemenContainer.transform.childCount);
        Assert.Equal(saved.enemies.Count, game.enemiesContainer.transform.childCount);
        Assert.Equal(2, game.bossesContainer.transform.childCount);
        Assert.Equal(saved.playerPositionX, game.player.transform.position.x, 1);
    }

    [Fact]
    public void ThePauseMenusContinueGivesThePlayerBackItsMoves()
    {
        var runner = Play.Game(4);
        runner.Command("hold Cancel");
        runner.RunFor(0.5f);
        runner.Command("release Cancel");
        runner.Command("click PauseContinue");
        // PauseContinue must restore the time scale at once, without a run step; two seconds of
        // walking left must then move the player more than 2 units.
        Assert.Equal(1, Time.timeScale);
        float x = Controllers.gameController.player.transform.position.x;
        runner.Command("axis Horizontal -1");
        runner.RunFor(2);
        Assert.True(Controllers.gameController.player.transform.position.x < x - 2);
    }

    [Fact]
    public void TheMenusDemoPlayerWalksPastPlantsAndTurnsBack()
    {
        // Seed 1 has a plant in its way at x 13.5; the demo player turns 200 units from its start
        var runner = Play.Menu(1, tutorial: true);
        var player = MenuControllers.menuController.player.transform;
        runner.RunFor(200);
        float far = player.position.x;
        runner.RunFor(10);
        // After 200 s the demo player must be past 190, and 10 s later more than 5 units back from
        // that point.
        Assert.True(far > 190);
        Assert.True(player.position.x < far - 5);
    }

    [Fact]
    public void QuittingFromTheMenuEndsTheRun()
    {
        var runner = new Runner(1, Play.Prefs());
        var lines = Play.Capture();
        // Run reads lines of time and command; Quit at 9 s must end the run, so unscaled time
        // stays below 9.1 and the dump at 30 s never prints.
        try { runner.Run(new StringReader("9 click Quit\n30 dump\n")); }
        finally { Simulation.Output = System.Console.WriteLine; }
        Assert.True(Time.unscaledTime < 9.1f);
        Assert.DoesNotContain(lines, l => l.Contains("dump"));
    }

    [Fact]
    public void TheEndShowsTheStoredStatisticsThenTheCredits()
    {
        var prefs = Play.Prefs();
        var runner = new Runner(1, prefs);
        // The stored stats give 600 s, which the end scene must show as 600 / 60 = 10 minutes,
        // together with 12 enemies killed.
        PlayerPrefs.SetString("stats", JsonUtility.ToJson(new SaveStats { time = 600, cavemenTotal = 3, enemiesKilled = 12 }));
        var lines = Play.Capture();
        try
        {
            // Loading index 3 directly skips the splash and the menu; 90 s is enough for the
            // statistics and then the credits.
            SceneManager.LoadScene(3);
            runner.RunFor(90);
        }
        finally { Simulation.Output = System.Console.WriteLine; }
        Assert.Contains(lines, l => l.Contains("<b>10</b> minutes"));
        Assert.Contains(lines, l => l.Contains("12"));
        Assert.True(Object.FindObjectOfType<Endgame>().credits.activeSelf);
    }
}
