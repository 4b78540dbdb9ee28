using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;

/// <summary>
/// Central game flow controller. It is set up by Init, started by Run, and afterwards driven by
/// task notifications, deaths and coroutines.
/// </summary>
public class GameController : Controller
{
    public GameObject player;
    public GameObject arnoldPrefab;
    public GameObject[] pets;
    public GameObject chickenPrefab;
    public GameObject rooster;
    public GameObject mysteryEgg;
    public GameObject mysteryNest;
    [Range(1, 100)]
    public int startCavemen;
    [Range(2, 100)]
    public int startEnemies;
    public float chickenSpawnMultiplier;
    public bool initRandomSide;
    public float initCavemanOffset;
    public float initEnemyOffset;
    public GameObject ovalPrefab;
    public Sprite campfireImage;
    public CinemachineVirtualCamera vCam;
    public CinemachineVirtualCamera vCamTmp;

    private TerrainController terrainController;
    private TimeController timeController;
    private InventoryController inventoryController;
    private UIController uiController;
    private AudioController audioController;
    private SettingsController settingsController;
    public GameObject cavemenContainer;
    public GameObject bossesContainer;
    public GameObject enemiesContainer;
    public GameObject animalsContainer;
    public GameObject arnold;
    public GameObject pet;
    public int enemyCounter;
    public int cavemanCounter;
    public bool friendlyBirds;
    private List<POI> caves;
    private List<POI> lairs;

    public bool tutorial;
    private bool alive = true;
    private bool bossArrived;
    private bool bossKilled;
    private bool bossLeft;
    public int petSize;
    public int bosses;
    private List<GameObject> initCavemen;
    private Cave arnoldCave;
    private Animator animator;
    private Coroutine flashRock;

    // —— Methods Implementations
    // ——————————————————————————
    // —— Initialization ——
    public override void Init()
    {
        // Set references to all the other controllers
        terrainController = Controllers.terrainController;
        timeController = Controllers.timeController;
        inventoryController = Controllers.inventoryController;
        uiController = Controllers.uiController;
        audioController = Controllers.audioController;
        settingsController = Controllers.settingsController;
        animator = GetComponent<Animator>();

        // Create containers for Cavemen, Enemies, Animals...
        cavemenContainer = new GameObject("Cavemen");
        bossesContainer = new GameObject("Bosses");
        enemiesContainer = new GameObject("Enemies");
        animalsContainer = new GameObject("Animals");

        // Create list with all the Caves and Lairs in the world
        caves = new List<POI>();
        lairs = new List<POI>();
        foreach(POI station in terrainController.stations)
        {
            if (station.type == PoiType.Cave)
            {
                caves.Add(station);
            }
            else if (station.type == PoiType.Lair)
            {
                lairs.Add(station);
            }
        }

        // Create list with all the Cavemen at the beginning of the world
        initCavemen = new List<GameObject>();
        // Check if the player should be introduced to the game with a tutorial
        tutorial = settingsController.tutorial;
        // Birds start out as unfriendly
        friendlyBirds = false;
        Cursor.visible = false;

        // DOTween.SetTweensCapacity(tweenersCapacity, sequenceCapacity) Set the maximum number of active Tweeners/Sequences.
        DOTween.SetTweensCapacity(2500, 200);
    }

    public void Run()
    {
        // Populate & distribute chickens as soon as the world gets created
        if (chickenPrefab != null)
        {
            // The chicken count scales with world width. For example, 40 slices with a multiplier
            // of 0.5 spawn 20 chickens, each on a random POI.
            for (int i = 0; i < (terrainController.slices * chickenSpawnMultiplier); i++)
            {
                int poiIndex = Random.Range(0, terrainController.poisCount);
                POI poi = terrainController.PoiAtIndex(poiIndex);
                // Chickens are lifted 0.5 units above the POI so they spawn on top of the terrain
                // rather than inside it.
                Vector2 position = new Vector2(poi.transform.position.x, poi.transform.position.y + 0.5f);
                Instantiate(chickenPrefab, position, Quaternion.identity, animalsContainer.transform);
            }
        }

        // Check if it's a brand new game or continuing an ongoing one (OldGame loads from settings save)
        if (settingsController.HasStatus())
        {
            OldGame();
        }
        else
        {
            NewGame();
        }

        // Make the main stuff happen
        uiController.FadePanel(true, 2f);
        StartCoroutine(ParallaxBackground());
        audioController.Play("Theme");
        timeController.StartCycle();
    }

    /// <summary>
    /// Passing true latches the flag, and nothing here resets it. Calling with no argument only
    /// reads the current value.
    /// </summary>
    public bool BossArrived(bool arrived = false)
    {
        if (arrived)
        {
            bossArrived = true;
        }
        return bossArrived;
    }

    public bool BossHasKilled(bool killed = false)
    {
        if (killed)
        {
            bossKilled = true;
        }
        return bossKilled;
    }

    /// <summary>
    /// Latching this flag also fires the StayAway task, which starts the tutorial's movement step
    /// when the tutorial is on.
    /// </summary>
    public bool BossLeft(bool left = false)
    {
        if (left)
        {
            bossLeft = true;
            TaskCompleted(Sturdy.Task.StayAway);
        }
        return bossLeft;
    }

    public bool PlayerAlive()
    {
        return alive;
    }

    /// <summary>
    /// -65536 is a sentinel that means "use the player's current x". Any real x equal to that value
    /// would be read the same way.
    /// </summary>
    public void ActivateWnS(float x = -65536f)
    {
        float targetX = x == -65536f ? player.transform.position.x : x;

        // If no cave is found, nothing is enabled and arnoldCave keeps its previous value.
        POI poi = terrainController.PoiUnsafeCloseToX(targetX, PoiType.Cave);
        if(poi != null)
        {
            arnoldCave = poi.element.GetComponent<Cave>();
            arnoldCave.EnableWnS();
            if (!tutorial)
            {
                uiController.Pointer(poi.element, player);
            }
        }
    }

    /// <summary>
    /// Each call grows the pet one stage, up to pets.Length stages. Earlier stages are destroyed
    /// and replaced, and once the last stage is reached the current pet is kept.
    /// </summary>
    public GameObject DeployPet(Vector2 position)
    {
        if(petSize < pets.Length)
        {
            if (petSize > 0 && pet != null)
            {
                Destroy(pet);
            }
            pet = Instantiate(pets[petSize], position, Quaternion.identity, animalsContainer.transform);
            petSize++;
        }

        // Stats and achievement checks run even when the pet is already at its largest stage, so
        // petsTotal counts calls rather than distinct pets.
        if (pet != null)
        {
            settingsController.stats.petsTotal++;
            if (!settingsController.achievements.findPet && Controllers.settingsController.stats.petsTotal >= 1)
            {
                uiController.Achievement(30);
                settingsController.achievements.findPet = true;
                settingsController.StoreAchievements(30);
            }
            // petSize has already been incremented here. For example, the second deploy gives
            // petSize 2 and unlocks the growPet achievement.
            if (!settingsController.achievements.growPet && petSize >= 2)
            {
                uiController.Achievement(31);
                settingsController.achievements.growPet = true;
                settingsController.StoreAchievements(31);
            }
            if (!settingsController.achievements.maxPet && petSize >= 4)
            {
                uiController.Achievement(32);
                settingsController.achievements.maxPet = true;
                settingsController.StoreAchievements(32);
            }
            uiController.Pet(pet);
        }

        return pet;
    }

    public void PlayerDeath()
    {
        alive = false;
        uiController.HideStaminaBar();
        audioController.Stop("Theme");
        audioController.Stop("Danger");
        audioController.Play("Death");
        
        // Zooms the camera in to an orthographic size of 2 over 2 seconds while the restart prompt
        // appears.
        DOTween.To(() => { return vCam.m_Lens.OrthographicSize; }, x => vCam.m_Lens.OrthographicSize = x, 2f, 2f);
        StartCoroutine(Restart());
    }

    public void BossDeath()
    {
        // The game ends once every boss counted in bosses has died.
        bosses--;
        if (bosses <= 0)
        {
            StartCoroutine(EndGame());
        }
    }

    public void FriendlyBirds(bool friend)
    {
        friendlyBirds = friend;
        rooster.GetComponent<Pterochicken>().friendship.SetActive(friend);
        audioController.Play("Chicken" + (friend ? (" Happy") : ""));
    }

    public void TaskCompleted(Sturdy.Task task, POI poi = null)
    {
        // Commands for the tutorial the player to build a camp (fire), survive the day, protect it at night, and destroy/disable a nest / swamp
        if (tutorial || task == Sturdy.Task.DisableLair)
        {
            switch (task)
            {
                case Sturdy.Task.StayAway:
                    // After the boss moves away, the player can move around
                    animator.SetBool("isTmp", false);
                    player.GetComponent<Player>().canMove = true;
                    uiController.ShowTextTopTime("Use LEFT or RIGHT to MOVE...", 2f);
                    flashRock = StartCoroutine(FlashRock());
                    break;
                case Sturdy.Task.DestroyRock:
                    // After the player destroys a rock, clear the hints and point at the cave
                    if (flashRock != null)
                    {
                        StopCoroutine(flashRock);
                    }
                    uiController.textTop.text = "";
                    uiController.textReminder.text = "";
                    // Relies on arnoldCave having been set by ActivateWnS earlier in the tutorial.
                    uiController.Pointer(arnoldCave.gameObject, player);
                    break;
                case Sturdy.Task.ReachWnS:
                    // After Arnold is placed on the cave, Arnold should move towards the player
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.MeetPlayer);
                    break;
                case Sturdy.Task.MeetPlayer:
                    // After Arnold is close to the player, Arnold should start following the player
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    uiController.ShowTextTopTime("ALPHA cavemen will HELP in the JOURNEY", 4f);
                    // Arnold should wander around and then move towards the Cave
                    if (tutorial)
                    {
                        StartCoroutine(ArnoldToCave());
                    }
                    break;
                case Sturdy.Task.ReachCave:
                    // After Arnold reaches the Cave, Arnold should start following the player. Player will build now!!
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    // Start timer to wait until player cleans the area to create a camp
                    StartCoroutine(WaitForCleaning(poi));
                    break;
                case Sturdy.Task.CleanCamp:
                    // Remind the player to gather materials if there aren't enough for a campfire
                    if (!inventoryController.CampfireCheck())
                    {
                        uiController.ShowTextTop("GATHER some more WOOD 'n STONES", "GATHER some more WOOD 'n STONES");
                    }
                    // Arnold remains friendly and calm with player
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    // Start timer to wait until player gathers enough wood to create the first campfire
                    StartCoroutine(WaitForResources(poi));
                    break;
                case Sturdy.Task.GatherResources:
                    // Enough resources are in the inventory
                    uiController.ShowTextTop("ASK FOR A CAMPFIRE IN THE\nCLEAN AREA (hold DOWN to mark)", "ASK FOR A CAMPFIRE IN THE CLEAN AREA");
                    // Arnold remains friendly and calm with player
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    // Start timer to wait until player builds a campfire
                    StartCoroutine(WaitForCampfire(poi));
                    break;
                case Sturdy.Task.BuildCampfire:
                    // Building object will be in place
                    uiController.ShowTextTop("WELL DONE", "");
                    uiController.Pointer();
                    // Arnold stands and follows the player, acknowledging work done
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    // Wait a moment before the next hint
                    StartCoroutine(WaitForPlayer());
                    break;
                case Sturdy.Task.WaitForPlayer:
                    // Arnold needs to know where a corrupted lair lies
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    StartCoroutine(ArnoldToLair());
                    break;
                case Sturdy.Task.ReachLair:
                    // After Arnold reaches a corrupted Lair, start timer to wait until player disable it by building a campfire close by
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    StartCoroutine(WaitForDisable(poi));
                    break;
                case Sturdy.Task.DisableLair:
                    // The lair is neutralized, wrap up the tutorial
                    arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.FollowPlayer);
                    uiController.Pointer();
                    StartCoroutine(TutorialOver(poi));
                    break;
            }
        }
    }

    /// <summary>
    /// Restores a saved game. The tutorial is always skipped, and every unit is redeployed from the
    /// nearest cave or lair and then moved to its saved position.
    /// </summary>
    public void OldGame()
    {
        tutorial = false;
        SaveGame status = settingsController.LoadStatus();

        // Player position and amount of stamina
        Player playerScript = player.GetComponent<Player>();
        playerScript.canMove = true;
        playerScript.stamina = status.playerStamina;
        player.transform.position = new Vector2(status.playerPositionX, status.playerPositionY);

        // Find the Cave station closer to the player and get the component to ser up everything
        Cave cave = terrainController.PoiCloseToX(status.playerPositionX, PoiType.Cave).element.GetComponent<Cave>();

        // Arnold is around, position and amount of stamina
        if (status.arnoldStamina > 0)
        {
            arnold = cave.DeployArnold();
            arnold.GetComponent<Sturdy>().stamina = status.arnoldStamina;
            arnold.transform.position = new Vector2(status.arnoldPositionX, status.arnoldPositionY);
        }
        else // Otherwise, activate Arnold from scratch
        {
            ActivateWnS();
        }

        // The dino-puppy is here, level, position, and amount of stamina
        if (status.petStamina > 0)
        {
            // DeployPet increments petSize, so the saved size is decremented first. A saved size
            // of 3 deploys pets[2] and leaves petSize at 3.
            petSize = status.petSize - 1;
            pet = DeployPet(new Vector2(status.petPositionX, status.petPositionY));
            pet.GetComponent<Pet>().stamina = status.petStamina;
        }

        // Cavemen, position, stamina and inventory items
        foreach (SaveCaveman caveman in status.cavemen)
        {
            Caveman cm = cave.DeployCaveman().GetComponent<Caveman>();
            cm.transform.position = new Vector2(caveman.positionX, caveman.positionY);
            cm.stamina = caveman.stamina;
            cm.friendship = caveman.friendship;
            cm.rocks = caveman.rocks;
            cm.woods = caveman.woods;
            cm.torches = caveman.torches;
        }

        // Find the closer Lair to the player and get the component to ser up everything
        Lair lair = terrainController.PoiCloseToX(status.playerPositionX, PoiType.Lair).element.GetComponent<Lair>();

        // Dinos, type, position and stamina
        foreach (SaveEnemy enemy in status.enemies)
        {
            Dinosaur dino = lair.DeployEnemy(-1f, enemy.type).GetComponent<Dinosaur>();
            dino.transform.position = new Vector2(enemy.positionX, enemy.positionY);
            dino.stamina = enemy.stamina;
        }

        // Bosses, position, stamina and target lair
        foreach (SaveBoss boss in status.bosses)
        {
            Dinosaur dino = lair.DeployBoss(boss.final).GetComponent<Dinosaur>();
            dino.transform.position = new Vector2(boss.positionX, boss.positionY);
            dino.stamina = boss.stamina;
            dino.targetStation = terrainController.PoiAtIndex(boss.lair);
            // The counter is rebuilt from the saved bosses, so BossDeath ends the game only after
            // these ones are killed.
            bosses++;
        }

        // Update time
        timeController.timeElapsed = settingsController.stats.time;
        timeController.StartWeather();
    }

    void NewGame()
    {
        // Find the last station that is far enough from the left edge of the world, the player is spawned there
        int index = 1;
        // Scans from the last station backwards until it finds one at least 25 units right of
        // xLeft. This assumes stations are ordered by x and that at least one lies that far right.
        POI station = terrainController.stations[terrainController.stations.Count - index];
        while (station.transform.position.x < terrainController.xLeft + 25f)
        {
            index++;
            station = terrainController.stations[terrainController.stations.Count - index];
        }
        player.transform.position = new Vector2(station.transform.position.x, station.transform.position.y + 0.6f);
        
        // Activate Arnold type of Caveman, with his coordinates close to the player
        ActivateWnS(station.transform.position.x + initCavemanOffset);

        // Create in Cave N Cavemen
        for (int i = 0; i < startCavemen; i++)
        {
            // Caves are picked at random with repeats allowed, so one cave may spawn several
            // cavemen.
            int caveIndex = Random.Range(0, caves.Count);
            initCavemen.Add(caves[caveIndex].element.GetComponent<Cave>().DeployCaveman());
        }

        // Create in Lair N Enemies
        for (int i = 0; i < startEnemies; i++)
        {
            int lairIndex = Random.Range(0, lairs.Count);
            POI poi = lairs[lairIndex];
            // Lairs are redrawn until one lies outside ±initEnemyOffset of the player. If every
            // lair lies inside that range, this loop never ends.
            while (poi.transform.position.x > player.transform.position.x - initEnemyOffset && poi.transform.position.x < player.transform.position.x + initEnemyOffset)
            {
                lairIndex = Random.Range(0, lairs.Count);
                poi = lairs[lairIndex];
            }
            poi.element.GetComponent<Lair>().DeployEnemy(Random.Range(0f, 0.33f), -1, false);
        }

        // Start world with TWO Bosses
        GameObject firstBoss = lairs[0].element.GetComponent<Lair>().DeployBoss(true);
        firstBoss.GetComponent<Dinosaur>().targetStation = lairs[0];
        bosses++;

        // One last BOSS hides in the Lair closest to x = 0
        POI finalLair = terrainController.PoiCloseToX(0, PoiType.Lair);
        Dinosaur finalDino = finalLair.element.GetComponent<Lair>().DeployBoss(false).GetComponent<Dinosaur>();
        finalDino.targetStation = finalLair;
        finalDino.musicTrigger.SetActive(true);
        bosses++;

        // Swap positions if optional tutorial is enabled
        if (tutorial)
        {
            // Set target position for the FIRST boss and station him there
            firstBoss.GetComponent<Dinosaur>().shouldArriveX = player.transform.position.x + 5f;
            
            // Find locations for Cavemen and start motionless
            POI left = terrainController.PoiAtIndex(station.index - 1);
            Caveman cm = initCavemen[0].GetComponent<Caveman>();
            initCavemen[0].transform.position = new Vector2(left.transform.position.x, left.transform.position.y + 0.5f);
            cm.StartWaiting();

            // Flip image
            initCavemen[0].GetComponent<SpriteRenderer>().flipX = true;
            // The temporary camera follows the first caveman for the tutorial intro, and animator
            // "isTmp" switches to it until StayAway clears it.
            vCamTmp.m_Follow = initCavemen[0].transform;
            cm.StartWaiting();
            animator.SetBool("isTmp", true);

            if (initCavemen.Count > 1)
            {
                POI right = terrainController.PoiAtIndex(station.index + 1);
                Caveman cm2 = initCavemen[1].GetComponent<Caveman>();
                initCavemen[1].transform.position = new Vector2(right.transform.position.x, right.transform.position.y + 0.5f);
                cm2.StartWaiting();
            }

            if (initCavemen.Count > 2)
            {
                POI right2 = terrainController.PoiAtIndex(station.index + 2);
                Caveman cm3 = initCavemen[2].GetComponent<Caveman>();
                initCavemen[2].transform.position = new Vector2(right2.transform.position.x, right2.transform.position.y + 0.5f);
                cm3.StartWaiting();
            }

            // Place the player at the leftmost spot from the world
            POI leftest = terrainController.PoiCloseToX(terrainController.xLeft + 10f, PoiType.Undefined);
            player.transform.position = new Vector2(leftest.transform.position.x, leftest.transform.position.y + 0.5f);

            // Deploy Rocks and Woods for Arnold and Cavemen to pick up
            terrainController.DeployResources(station, 5, true);
        }
        else
        {
            // Allow the player to move fredeom if there is no tutorial involved
            player.GetComponent<Player>().canMove = true;
            timeController.StartWeather();
        }

        // Deploy the Rooster on top of the map
        if (rooster != null)
        {
            rooster.transform.position = new Vector2(terrainController.topPoi.transform.position.x, terrainController.topPoi.transform.position.y + 0.5f);
        }

        // If there is a mystery egg on the map, clean field around, deploy nest and egg on neighbor poi stations
        if (mysteryEgg != null && mysteryNest != null)
        {
            // Deploy object on field next to mayor poi
            terrainController.CleanFromIndex(terrainController.topPoi.index);
            mysteryNest.transform.position = new Vector2(terrainController.topPoi.transform.position.x, terrainController.topPoi.transform.position.y + 0.2f);

            terrainController.CleanFromIndex(terrainController.btmPoi.index);
            mysteryEgg.transform.position = terrainController.btmPoi.transform.position;
        }
    }

    // —— Coroutines ——
    // ————————————————
    IEnumerator ParallaxBackground()
    {
        // Cool feature that makes the background move slower as the main camera moves to the side. Gives the impression of distance
        yield return new WaitForSeconds(0.1f);
        Camera.main.GetComponent<EndlessParallaxCamera>().Init();
    }

    IEnumerator Restart()
    {
        inventoryController.gameObject.SetActive(false);
        uiController.ShowTextTopTime("THE WORLD NEEDS ANOTHER LEADER", 28f);
        uiController.ShowTextBottomTime("press ESC to restart", 28f);
        // The save is cleared at once, so quitting after death cannot resume the lost run.
        settingsController.ClearStatus();
        // Wait and trap the player until he wants to restart
        yield return new WaitForSeconds(0.25f);
        while (!Input.GetButtonDown("Cancel"))
        {
            yield return null;
        }
        // Loads the previous scene in build order, which must exist.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex - 1);
    }

    IEnumerator FlashRock()
    {
        yield return new WaitForSeconds(5f);
        POI poi = terrainController.PoiCloseToX(player.transform.position.x, PoiType.Rock);
        poi.element.GetComponent<Rock>().Flash();
        uiController.ShowTextTopTime("DESTROY and COLLECT natural RESOURCES\n(press FIRE [CTRL or ALT] to smash)", 4f, "DESTROY AND COLLECT NATURAL RESOURCES");
        uiController.Pointer(poi.element, player);
    }

    IEnumerator ArnoldToCave()
    {
        yield return new WaitForSeconds(5f);
        arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.ReachCave);
    }

    /// <summary>
    /// The camp area is the three stations just right of the cave, at index +1 to +3, and the
    /// campfire goes on the middle one.
    /// </summary>
    IEnumerator WaitForCleaning(POI station)
    {
        POI lPoi = terrainController.PoiAtIndex(station.index + 1);
        POI cPoi = terrainController.PoiAtIndex(station.index + 2);
        POI rPoi = terrainController.PoiAtIndex(station.index + 3);

        if (lPoi.type != PoiType.Empty || cPoi.type != PoiType.Empty || rPoi.type != PoiType.Empty)
        {
            uiController.ShowTextTopTime("CLEAN THE HIGHLIGHTED AREA TO MAKE ROOM FOR A CAMPFIRE", 4f, "CLEAN THE HIGHLIGHTED AREA TO MAKE ROOM FOR A CAMPFIRE");
            GameObject oval = Instantiate(ovalPrefab, cPoi.transform.position, Quaternion.identity);
            // The wait also stops if the tutorial flag is cleared, so the step cannot stay stuck.
            while (tutorial && (lPoi.type != PoiType.Empty || cPoi.type != PoiType.Empty || rPoi.type != PoiType.Empty))
            {
                yield return null;
            }
            Destroy(oval);
        }
        TaskCompleted(Sturdy.Task.CleanCamp, station);
    }

    IEnumerator WaitForResources(POI station)
    {
        // Wait until the inventory holds the required materials for a campfire, then move to next part
        while (!inventoryController.CampfireCheck())
        {
            yield return null;
        }
        TaskCompleted(Sturdy.Task.GatherResources, station);
    }

    IEnumerator WaitForCampfire(POI station)
    {
        // Show a translucent campfire preview that shakes until a camp makes the spot safe & call TaskCompleted
        POI campfireLocation = terrainController.PoiAtIndex(station.index + 2);
        GameObject fakeCampfire = new GameObject("Campfire");
        SpriteRenderer fakeCampfireRenderer = fakeCampfire.AddComponent<SpriteRenderer>();
        fakeCampfire.transform.position = new Vector2(campfireLocation.transform.position.x, campfireLocation.transform.position.y + 0.5f);

        fakeCampfireRenderer.sprite = campfireImage;
        fakeCampfireRenderer.sortingLayerName = "Player";
        fakeCampfireRenderer.color = new Color(fakeCampfireRenderer.color.r, fakeCampfireRenderer.color.g, fakeCampfireRenderer.color.b, 0.33f);

        // A campfire sets the POI's safe reference. Until then the preview shakes once per second.
        while (campfireLocation.safe == null)
        {
            fakeCampfire.transform.DOShakeScale(0.25f, 1f, 10, 90, true);
            yield return new WaitForSeconds(1f);
        }
        Destroy(fakeCampfire);
        uiController.ShowTextTopTime("THE CAVE IS NOW SAFE", 5f);
        TaskCompleted(Sturdy.Task.BuildCampfire);
    }

    IEnumerator WaitForPlayer()
    {
        // Tell the player there is more to learn
        yield return new WaitForSeconds(5f);
        uiController.ShowTextBottomTime("TAKE YOUR TIME TO HELP THE TRIBE, BUT THERE IS MORE YOU NEED TO KNOW...", 5f);
        // Arnold should follow the player, ready to take command on a corrupted lair
        TaskCompleted(Sturdy.Task.WaitForPlayer);
    }

    IEnumerator ArnoldToLair()
    {
        if(arnold != null)
        {
            // Wait for player to prepare
            yield return new WaitForSeconds(20f);
            arnold.GetComponent<Sturdy>().SetTask(Sturdy.Task.ReachLair);
        }
    }

    IEnumerator WaitForDisable(POI station)
    {
        // Display text on the timeline to build a camp close to lair
        uiController.ShowTextBottomTime("BUILD A CAMPFIRE CLOSE TO THE LAIR TO NEUTRALIZE IT", 8f);
        // Clearing the flag here ends tutorial-only prompts; DisableLair is still let through by
        // TaskCompleted.
        tutorial = false;
        station.element.GetComponent<Lair>().Highlight();
        while (station.safe == null)
        {
            yield return null;
        }
        TaskCompleted(Sturdy.Task.DisableLair, station);
    }

    IEnumerator TutorialOver(POI station)
    {
        uiController.ShowTextTopTime("EXPLORE, GROW YOUR TRIBE,\nFACE THE ENEMIES", 10f);
        yield return new WaitForSeconds(4f);
        uiController.ShowTextBottomTime("your should take care of the dino-puppy, btw", 6f);
        yield return new WaitForSeconds(20f);
        timeController.StartWeather();
    }

    /// <summary>
    /// The martyr achievement is only granted when the last boss dies after the player has already
    /// died.
    /// </summary>
    IEnumerator EndGame()
    {
        if (!Controllers.settingsController.achievements.martyr && !alive)
        {
            Controllers.uiController.Achievement(35);
            Controllers.settingsController.achievements.martyr = true;
            Controllers.settingsController.StoreAchievements(35);
        }
        uiController.ShowTextTopTime("YOUR TRIBE IS SAFE", 8f);
        uiController.FadePanel(false, 10f);
        audioController.Fade("Theme", 10f);
        yield return new WaitForSeconds(10f);
        settingsController.stats.playerSurvived = player.GetComponent<Player>().stamina > 0;
        settingsController.stats.arnoldSurvived = arnold != null;
        settingsController.stats.petSurvived = pet != null;
        settingsController.StoreStats();
        // Moves to the next scene in build order, the victory scene.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
