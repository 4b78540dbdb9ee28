/*
 * Keeps player settings and save data in PlayerPrefs. Init reads volume, world size, tutorial and
 * fullscreen, falling back to the Inspector defaults. It then decides from the command line
 * whether Steam is used, loads achievements from Steam or from stored JSON, and loads any saved
 * game. SaveStatus captures a game in progress into the in-memory gameStatus, and only StoreStatus
 * turns that into JSON under the gameStatus key, together with stats; ClearStatus wipes both.
 * Achievements are always written as local JSON and, in Steam mode, are also sent to Steam by
 * index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class SettingsController : Controller
{
    /// <summary>
    /// When Steam mode is on, this image is shown and then faded to fully transparent over 2.5
    /// seconds; it is left untouched otherwise or when unassigned.
    /// </summary>
    public RawImage steamDebugImage;
    public bool defaultLoadGame;

    /// <summary>
    /// The Range attributes limit only these Inspector defaults; the setters further down store
    /// whatever value they are given.
    /// </summary>
    [Range(0f, 1f)]
    public float defaultVolume = 0.5f;

    [Range(40, 60)]
    public int defaultWorldSize = 50;

    public bool defaultTutorial = true;
    public bool defaultFullscreen = true;
    public float volume;
    public int worldSize;
    public bool tutorial;
    public bool fullscreen;

    /// <summary>
    /// Last JSON text read from or written to the gameStatus key; it is empty when no saved game
    /// exists or after ClearStatus.
    /// </summary>
    private string jsonStatus = "";
    /// <summary>
    /// In-memory snapshot of a game; null means no save is loaded or captured, and HasStatus and
    /// LoadStatus both rely on that.
    /// </summary>
    public SaveGame gameStatus;

    public SaveStats stats;

    public SaveAchievements achievements;

    /// <summary>
    /// When set, Init deletes the stored achievements key before reading it, so in local mode the
    /// game starts with a fresh SaveAchievements.
    /// </summary>
    public bool resetAchievements;

    /// <summary>
    /// Set only in Init, from the command line, and checked again by StoreAchievements to decide
    /// whether to contact Steam.
    /// </summary>
    private bool steamEnabled = false;

    public override void Init()
    {
        // Each setting is read with its default, so a first run with no stored keys gets the
        // Inspector values.
        volume = PlayerPrefs.GetFloat("volume", defaultVolume);
        worldSize = PlayerPrefs.GetInt("worldSize", defaultWorldSize);
        // Booleans are stored as ints: defaultTutorial true gives a fallback of 1, and 1 == 1
        // yields true; any stored value other than 1 reads as false.
        tutorial = PlayerPrefs.GetInt("tutorial", defaultTutorial == true ? 1 : 0) == 1;
        fullscreen = PlayerPrefs.GetInt("fullscreen", defaultFullscreen == true ? 1 : 0) == 1;
        Screen.fullScreen = fullscreen;
        // Clearing gameStatus first matters because LoadStatus returns a cached snapshot whenever
        // one exists, and reading from disk needs it to be null.
        gameStatus = null;
        stats = new SaveStats();
        if (resetAchievements)
        {
            PlayerPrefs.DeleteKey("achievements");
        }
        // The first argument that is exactly "--steam" switches on Steam mode; the scan stops
        // there.
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--steam")
            {
                steamEnabled = true;
                break;
            }
        }
        if (steamEnabled)
        {
            if (steamDebugImage != null)
            {
                steamDebugImage.gameObject.SetActive(true);
                steamDebugImage.DOColor(new Color(1, 1, 1, 0), 2.5f);
            }
            // In Steam mode the local achievements JSON is not read; a blank set is filled only
            // from what Steam reports as achieved.
            achievements = new SaveAchievements();
            LoadSteamAchievements();
        }
        else
        {
            var jsonAchievements = PlayerPrefs.GetString("achievements", "");
            // An empty or missing key gives a blank SaveAchievements instead of parsing an empty
            // string.
            if (jsonAchievements.Length > 0)
            {
                achievements = JsonUtility.FromJson<SaveAchievements>(jsonAchievements);
            }
            else
            {
                achievements = new SaveAchievements();
            }
        }
        LoadStatus();
    }

    /// <summary>
    /// Saves the volume at once and returns it, so a caller can assign the result directly.
    /// </summary>
    public float Volume(float newVolume)
    {
        volume = newVolume;
        PlayerPrefs.SetFloat("volume", volume);
        return volume;
    }

    public int WorldSize(int newWorldSize)
    {
        worldSize = newWorldSize;
        PlayerPrefs.SetInt("worldSize", worldSize);
        return worldSize;
    }

    public bool Tutorial(bool newTutorial)
    {
        tutorial = newTutorial;
        PlayerPrefs.SetInt("tutorial", tutorial == true ? 1 : 0);
        return tutorial;
    }

    /// <summary>
    /// Unlike the other setters, this one also applies the change to the screen right away.
    /// </summary>
    public void Fullscreen(bool newFullscreen)
    {

        fullscreen = newFullscreen;
        PlayerPrefs.SetInt("fullscreen", fullscreen == true ? 1 : 0);
        Screen.fullScreen = fullscreen;
    }

    public bool HasStatus()
    {
        return gameStatus != null;
    }

    public string TextStatus()
    {
        return jsonStatus;
    }

    /// <summary>
    /// Writes an empty string rather than deleting the gameStatus key, which LoadStatus then treats
    /// as no save; the stats key is removed so old stats are not loaded with a later save.
    /// </summary>
    public void ClearStatus()
    {
        jsonStatus = "";
        gameStatus = null;
        PlayerPrefs.SetString("gameStatus", jsonStatus);
        PlayerPrefs.DeleteKey("stats");
    }
    /// <summary>
    /// Returns the cached snapshot if there is one; otherwise it parses the stored JSON. Stats are
    /// loaded only when a game save exists, so without one the stats object created in Init is
    /// kept. Returns null when nothing is stored.
    /// </summary>
    public SaveGame LoadStatus()
    {
        if (HasStatus())
        {
            return gameStatus;
        }
        jsonStatus = PlayerPrefs.GetString("gameStatus", "");
        if (jsonStatus.Length > 0)
        {
            var jsonStats = PlayerPrefs.GetString("stats", "");
            if (jsonStats.Length > 0)
            {
                stats = JsonUtility.FromJson<SaveStats>(jsonStats);
            }
            gameStatus = JsonUtility.FromJson<SaveGame>(jsonStatus);
            return gameStatus;
        }
        return null;
    }

    /// <summary>
    /// Captures the live game into gameStatus in memory only; nothing reaches PlayerPrefs until
    /// StoreStatus runs. During the tutorial it returns without changing anything.
    /// </summary>
    public void SaveStatus(bool night = false, float rain = 0.0f)
    {
        GameController gameController = Controllers.gameController;
        if (gameController.tutorial)
        {
            return;
        }
        InventoryController inventoryController = Controllers.inventoryController;
        TerrainController terrainController = Controllers.terrainController;
        GameObject player = gameController.player;
        GameObject arnold = gameController.arnold;
        GameObject pet = gameController.pet;

        SaveGame currentStatus = new SaveGame();
        currentStatus.pois = new List<SavePOI>();
        currentStatus.cavemen = new List<SaveCaveman>();
        currentStatus.enemies = new List<SaveEnemy>();
        currentStatus.bosses = new List<SaveBoss>();
        // Terrain slices and seed are saved so the world can be rebuilt, and the inventory totals
        // come from the inventory controller.
        currentStatus.slices = terrainController.slices;
        currentStatus.seed = terrainController.seed;
        currentStatus.night = night;
        currentStatus.rain = rain;
        currentStatus.rocks = inventoryController.Rocks();
        currentStatus.woods = inventoryController.Woods();
        currentStatus.fruits = inventoryController.Fruits();
        currentStatus.playerStamina = player.GetComponent<Player>().stamina;
        currentStatus.playerPositionX = player.transform.position.x;
        currentStatus.playerPositionY = player.transform.position.y;
        // When arnold is absent, its fields keep the defaults of a new SaveGame; the pet block
        // below works the same way.
        if (arnold != null)
        {
            currentStatus.arnoldStamina = arnold.GetComponent<Sturdy>().stamina;
            currentStatus.arnoldPositionX = arnold.transform.position.x;
            currentStatus.arnoldPositionY = arnold.transform.position.y;
        }
        if (pet != null)
        {
            currentStatus.petSize = gameController.petSize;
            currentStatus.petStamina = pet.GetComponent<Pet>().stamina;
            currentStatus.petPositionX = pet.transform.position.x;
            currentStatus.petPositionY = pet.transform.position.y;
        }
        // Each child of the POI container is expected to carry a POI component; its type enum is
        // saved as an int.
        foreach (Transform child in terrainController.pois.transform)
        {
            var poi = child.gameObject.GetComponent<POI>();
            var savePoi = new SavePOI
            {
                index = poi.index,
                clean = poi.clean,
                type = (int)poi.type
            };
            currentStatus.pois.Add(savePoi);
        }
        // Every caveman, enemy and boss is found by walking the children of its container, so only
        // objects parented there are saved.
        foreach (Transform child in gameController.cavemenContainer.transform)
        {
            var caveman = child.gameObject.GetComponent<Caveman>();
            var saveCaveman = new SaveCaveman
            {
                stamina = caveman.stamina,
                friendship = caveman.friendship,
                rocks = caveman.rocks,
                woods = caveman.woods,
                torches = caveman.torches,
                positionX = child.position.x,
                positionY = child.position.y
            };
            currentStatus.cavemen.Add(saveCaveman);
        }
        foreach (Transform child in gameController.enemiesContainer.transform)
        {
            var enemy = child.gameObject.GetComponent<Dinosaur>();
            var saveEnemy = new SaveEnemy
            {
                type = enemy.type,
                stamina = enemy.stamina,
                positionX = child.position.x,
                positionY = child.position.y
            };
            currentStatus.enemies.Add(saveEnemy);
        }
        foreach (Transform child in gameController.bossesContainer.transform)
        {
            var boss = child.gameObject.GetComponent<Dinosaur>();
            var saveBoss = new SaveBoss
            {
                final = boss.type == (int)Dinosaur.DinoType.BossEnd,
                lair = boss.targetStation.GetComponent<POI>().index,
                stamina = boss.stamina,
                positionX = child.position.x,
                positionY = child.position.y
            };
            currentStatus.bosses.Add(saveBoss);
        }
        gameStatus = currentStatus;
    }

    /// <summary>
    /// Writes the save and stats, restores normal time in case the game was paused with timeScale,
    /// then loads the scene one build index before the current one.
    /// </summary>
    public void SaveQuit()
    {
        StoreStatus();
        Time.timeScale = 1.0f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex - 1);
    }

    /// <summary>
    /// Copies the elapsed time from the time controller into stats before serialising, so the
    /// stored stats reflect the current run time.
    /// </summary>
    public void StoreStats()
    {
        stats.time = Controllers.timeController.timeElapsed;
        PlayerPrefs.SetString("stats", JsonUtility.ToJson(stats));
    }
    /// <summary>
    /// Does nothing during the tutorial. If no snapshot was captured yet, it takes one now with the
    /// defaults night false and rain 0, then writes the game JSON and the stats.
    /// </summary>
    public void StoreStatus()
    {
        if (!Controllers.gameController.tutorial)
        {
            if (gameStatus == null)
            {
                SaveStatus();
            }
            jsonStatus = JsonUtility.ToJson(gameStatus);
            PlayerPrefs.SetString("gameStatus", jsonStatus);
            StoreStats();
        }
    }

    /// <summary>
    /// Always saves achievements locally; the default of -1 means no Steam update, and a
    /// non-negative index is sent to Steam only in Steam mode.
    /// </summary>
    public void StoreAchievements(int i = -1)
    {
        PlayerPrefs.SetString("achievements", JsonUtility.ToJson(achievements));
        if (steamEnabled && i > -1)
        {
            SteamAchievement(i);
        }
    }

    /// <summary>
    /// Maps indexes 0 to 35 to Steam achievement API names, then sets the achievement and calls
    /// StoreStats so Steam records it. Nothing happens unless SteamManager reports it is
    /// initialized.
    /// </summary>
    private void SteamAchievement(int i)
    {
        if (SteamManager.Initialized)
        {
            var name = "";
            switch(i)
            {
                case  0: name = "collect20wood"; break;
                case  1: name = "collect50wood"; break;
                case  2: name = "collect150wood"; break;
                case  3: name = "collect20stones"; break;
                case  4: name = "collect50stones"; break;
                case  5: name = "collect150stones"; break;
                case  6: name = "destroy10trees"; break;
                case  7: name = "destroy30trees"; break;
                case  8: name = "destroy75trees"; break;
                case  9: name = "destroy10rocks"; break;
                case 10: name = "destroy30rocks"; break;
                case 11: name = "destroy75rocks"; break;
                case 12: name = "collect5fruits"; break;
                case 13: name = "collect15fruits"; break;
                case 14: name = "collect40fruits"; break;
                case 15: name = "use5fruits"; break;
                case 16: name = "use10fruits"; break;
                case 17: name = "use25fruits"; break;
                case 18: name = "kill10plants"; break;
                case 19: name = "kill20plants"; break;
                case 20: name = "kill50plants"; break;
                case 21: name = "kill10enemies"; break;
                case 22: name = "kill20enemies"; break;
                case 23: name = "kill50enemies"; break;
                case 24: name = "eat10food"; break;
                case 25: name = "eat20food"; break;
                case 26: name = "eat50food"; break;
                case 27: name = "build3campfires"; break;
                case 28: name = "build5campfires"; break;
                case 29: name = "build20campfires"; break;
                case 30: name = "findPet"; break;
                case 31: name = "growPet"; break;
                case 32: name = "maxPet"; break;
                case 33: name = "findAlpha"; break;
                case 34: name = "step25poo"; break;
                case 35: name = "martyr"; break;
            }
            Steamworks.SteamUserStats.SetAchievement(name);
            Steamworks.SteamUserStats.StoreStats();  
        }
    }

    /// <summary>
    /// Asks Steam about each achievement by API name and sets the matching flag only when it is
    /// reported as achieved; flags are never cleared here, so the blank set from Init keeps false
    /// for the rest.
    /// </summary>
    private void LoadSteamAchievements()
    {
        var achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect20wood", out achieved);
        if (achieved) { achievements.collect20wood = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect50wood", out achieved);
        if (achieved) { achievements.collect50wood = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect150wood", out achieved);
        if (achieved) { achievements.collect150wood = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect20stones", out achieved);
        if (achieved) { achievements.collect20stones = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect50stones", out achieved);
        if (achieved) { achievements.collect50stones = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect150stones", out achieved);
        if (achieved) { achievements.collect150stones = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("destroy10trees", out achieved);
        if (achieved) { achievements.destroy10trees = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("destroy30trees", out achieved);
        if (achieved) { achievements.destroy30trees = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("destroy75trees", out achieved);
        if (achieved) { achievements.destroy75trees = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("destroy10rocks", out achieved);
        if (achieved) { achievements.destroy10rocks = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("destroy30rocks", out achieved);
        if (achieved) { achievements.destroy30rocks = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("destroy75rocks", out achieved);
        if (achieved) { achievements.destroy75rocks = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect5fruits", out achieved);
        if (achieved) { achievements.collect5fruits = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect15fruits", out achieved);
        if (achieved) { achievements.collect15fruits = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("collect40fruits", out achieved);
        if (achieved) { achievements.collect40fruits = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("use5fruits", out achieved);
        if (achieved) { achievements.use5fruits = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("use10fruits", out achieved);
        if (achieved) { achievements.use10fruits = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("use25fruits", out achieved);
        if (achieved) { achievements.use25fruits = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("kill10plants", out achieved);
        if (achieved) { achievements.kill10plants = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("kill20plants", out achieved);
        if (achieved) { achievements.kill20plants = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("kill50plants", out achieved);
        if (achieved) { achievements.kill50plants = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("kill10enemies", out achieved);
        if (achieved) { achievements.kill10enemies = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("kill20enemies", out achieved);
        if (achieved) { achievements.kill20enemies = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("kill50enemies", out achieved);
        if (achieved) { achievements.kill50enemies = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("eat10food", out achieved);
        if (achieved) { achievements.eat10food = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("eat20food", out achieved);
        if (achieved) { achievements.eat20food = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("eat50food", out achieved);
        if (achieved) { achievements.eat50food = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("build3campfires", out achieved);
        if (achieved) { achievements.build3campfires = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("build5campfires", out achieved);
        if (achieved) { achievements.build5campfires = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("build20campfires", out achieved);
        if (achieved) { achievements.build20campfires = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("findPet", out achieved);
        if (achieved) { achievements.findPet = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("growPet", out achieved);
        if (achieved) { achievements.growPet = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("maxPet", out achieved);
        if (achieved) { achievements.maxPet = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("findAlpha", out achieved);
        if (achieved) { achievements.findAlpha = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("step25poo", out achieved);
        if (achieved) { achievements.step25poo = true; }
        achieved = false;
        Steamworks.SteamUserStats.GetAchievement("martyr", out achieved);
        if (achieved) { achievements.martyr = true; }
    }
}
