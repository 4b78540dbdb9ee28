/*
 * Tests for stored settings, saved game status, stats and achievements, the mapping of input axes
 * to position numbers, and path joining. Each settings test builds a controller on a new game
 * object. A second controller then shows what the first one stored. Every class here is in the
 * "engine" collection, and the settings classes point PlayerPrefs at a new temporary file before
 * each test, so stored keys never leak between tests.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static, so tests that touch it run one at a time.
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

[Collection("engine")]
public class SettingsTests
{
    /// <summary>
    /// Does not call Init, so each test decides when stored values are read.
    /// </summary>
    static SettingsController Fresh()
    {
        Simulation.Clear();
        var go = new GameObject("Settings");
        return go.AddComponent<SettingsController>();
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test and leaves it with
    /// an empty store.
    /// </summary>
    public SettingsTests()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        PlayerPrefs.DeleteAll();
    }

    [Fact]
    public void TheBossMusicFadesInAtTheVolumeSetting()
    {
        var prefs = Play.Prefs();
        var runner = Play.Menu(3, prefs);
        runner.Command("click Options");
        runner.Command("slider Volume 0.2");
        runner.Command("click Back");
        runner.RunFor(1);
        runner.Command("click Play");
        runner.RunFor(8);
        var audio = Controllers.audioController;
        audio.FadePlay("Theme", "Danger");
        runner.RunFor(1.5f);
        var danger = audio.sounds.Single(s => s.name == "Danger");
        // The expected volume is the setting times the sound's own volume, compared to 3 decimal
        // places. A sound volume of 0.5 would give 0.1. The 1.5 seconds run after FadePlay means
        // the fade must have reached that level by then.
        Assert.Equal(0.2f * danger.volume, danger.source.volume, 3);
    }

    [Fact]
    public void SettingsComeBackOnTheNextInit()
    {
        var settings = Fresh();
        settings.Init();
        settings.Volume(0.25f);
        settings.WorldSize(42);
        settings.Tutorial(false);
        settings.Fullscreen(false);

        // Only Init on this second controller can bring the values back, because it shares nothing
        // with the first except PlayerPrefs.
        var next = Fresh();
        next.Init();
        Assert.Equal(0.25f, next.volume);
        Assert.Equal(42, next.worldSize);
        Assert.False(next.tutorial);
        Assert.False(next.fullscreen);
    }
}

[Collection("engine")]
public class SavedStateTests
{
    /// <summary>
    /// Unlike the settings tests, this calls Init at once, so keys written before it are already
    /// loaded.
    /// </summary>
    static SettingsController Fresh()
    {
        Simulation.Clear();
        var settings = new GameObject("Settings").AddComponent<SettingsController>();
        settings.Init();
        return settings;
    }

    public SavedStateTests()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        PlayerPrefs.DeleteAll();
    }

    [Fact]
    public void StoredStatusAndStatsComeBackUntilCleared()
    {
        var game = new SaveGame { slices = 44, seed = 12.5f, rocks = 3, pois = new System.Collections.Generic.List<SavePOI> { new SavePOI { index = 7, type = (int)PoiType.Rock } } };
        PlayerPrefs.SetString("gameStatus", JsonUtility.ToJson(game));
        PlayerPrefs.SetString("stats", JsonUtility.ToJson(new SaveStats { rocksCollected = 9, playerSurvived = true }));

        var settings = Fresh();
        Assert.True(settings.HasStatus());
        var loaded = settings.LoadStatus();
        Assert.Equal(44, loaded.slices);
        Assert.Equal(12.5f, loaded.seed);
        Assert.Equal(3, loaded.rocks);
        Assert.Equal(7, loaded.pois[0].index);
        Assert.Equal(9, settings.stats.rocksCollected);
        Assert.True(settings.stats.playerSurvived);

        // Clearing drops the stats as well as the status, as the next controller shows.
        settings.ClearStatus();
        Assert.Null(settings.LoadStatus());
        var next = Fresh();
        Assert.False(next.HasStatus());
        Assert.Equal(0, next.stats.rocksCollected);
    }

    [Fact]
    public void StatsWithoutAGameAreNotRestored()
    {
        // A "stats" key alone, with no "gameStatus", leaves the stats at their defaults.
        PlayerPrefs.SetString("stats", JsonUtility.ToJson(new SaveStats { rocksCollected = 9 }));
        Assert.Equal(0, Fresh().stats.rocksCollected);
    }

    [Fact]
    public void LocallyStoredAchievementsComeBack()
    {
        var settings = Fresh();
        settings.achievements.findPet = true;
        settings.achievements.destroy10trees = true;
        // Only one code is passed, but findPet also comes back, while maxPet, never set, stays
        // false.
        settings.StoreAchievements((int)SaveAchievements.AchievementCodes.destroy10trees);

        var next = Fresh();
        Assert.True(next.achievements.findPet);
        Assert.True(next.achievements.destroy10trees);
        Assert.False(next.achievements.maxPet);
    }
}

[Collection("engine")]
public class InputAndPathTests
{
    /// <summary>
    /// Center (0, 0) gives 0. The other eight cells are numbered 1 to 8, row by row from top left.
    /// For example, (1, -1) is bottom right and gives 8.
    /// </summary>
    [Theory]
    [InlineData(-1, 1, 1)] [InlineData(0, 1, 2)] [InlineData(1, 1, 3)]
    [InlineData(-1, 0, 4)] [InlineData(0, 0, 0)] [InlineData(1, 0, 5)]
    [InlineData(-1, -1, 6)] [InlineData(0, -1, 7)] [InlineData(1, -1, 8)]
    public void PositionNumbersFollowTheAxes(float x, float y, int expected)
    {
        UnityEngine.Input.SetAxis("Horizontal", x);
        UnityEngine.Input.SetAxis("Vertical", y);
        Assert.Equal(expected, new InputController().GetPosition());
    }

    [Fact]
    public void CombineFoldsThroughPathCombine()
    {
        Assert.Equal("", PathExtension.Combine());
        Assert.Equal(Path.Combine("a", "b", "c"), PathExtension.Combine("a", "b", "c"));
        // Path.Combine restarts at a rooted part, so "a" is dropped.
        Assert.Equal("/root/c", PathExtension.Combine("a", "/root", "c"));
    }
}
