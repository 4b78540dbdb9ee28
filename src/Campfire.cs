/*
 * Runs a placed campfire. On start it registers with the UI and inventory, plays its fire sound
 * with audible range set to twice the terrain's campfire safe side, bumps the build count and
 * grants build achievements, then burns wood on a timer. Boulder and enemy impacts drain stamina.
 * Running out of stamina or wood scatters collectables, removes its UI entry and clears its
 * terrain point of interest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Campfire : MonoBehaviour
{
    [Range(0, 10)]
    public int collectableMin = 2;
    [Range(0, 10)]
    public int collectableMax = 4;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceX = 50f;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceY = 200f;

    [Range(0.1f, 10)]
    public float staminaDamageMagnitude = 2.5f;
    [Range(0.1f, 100)]
    public float staminaDamageMultiplier = 20;
    [Range(0.1f, 100)]
    public float staminaDamageEnemy = 20;
    public float stamina = 100;

    public GameObject collectablePrefab;
    public GameObject fireObjectsContainer;

    private AudioSource audioSource;

    public POI poi;

    public float woodBurnRate = 60;

    TerrainController terrainController;
    InventoryController inventoryController;
    AudioController audioController;
    UIController uiController;

    void Start()
    {
        audioSource = this.GetComponent<AudioSource>();
        terrainController = Controllers.terrainController;
        inventoryController = Controllers.inventoryController;
        uiController = Controllers.uiController;
        audioController = Controllers.audioController;

        uiController.CampfireAdd();
        inventoryController.CampfireBuild(this.transform.position);
        audioSource.maxDistance = terrainController.campfireSafeSide * 2;
        audioController.PlayAtSource("Campfire", audioSource);

        StartCoroutine(Burn());

        Controllers.settingsController.stats.campfiresTotal++;

        // Each threshold is checked on its own, so one build can satisfy several at once. The
        // stored flags keep any award from firing twice.
        if (!Controllers.settingsController.achievements.build3campfires && Controllers.settingsController.stats.campfiresTotal >= 3)
        {
            Controllers.uiController.Achievement(27);
            Controllers.settingsController.achievements.build3campfires = true;
            Controllers.settingsController.StoreAchievements(27);
        }

        if (!Controllers.settingsController.achievements.build5campfires && Controllers.settingsController.stats.campfiresTotal >= 5)
        {
            Controllers.uiController.Achievement(28);
            Controllers.settingsController.achievements.build5campfires = true;
            Controllers.settingsController.StoreAchievements(28);
        }

        if (!Controllers.settingsController.achievements.build20campfires && Controllers.settingsController.stats.campfiresTotal >= 20)
        {
            Controllers.uiController.Achievement(29);
            Controllers.settingsController.achievements.build20campfires = true;
            Controllers.settingsController.StoreAchievements(29);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Vector2 collisionVelocity = collision.relativeVelocity + this.GetComponent<Rigidbody2D>().velocity;

        if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder"))
        {
            // Boulder damage scales with impact speed and has no threshold: a hit at 2 units/s
            // removes 40 of the default 100.
            stamina -= collisionVelocity.magnitude * staminaDamageMultiplier;
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            // Enemies deal a flat 20, so five hits leave exactly 0 and the sixth goes below zero.
            stamina -= staminaDamageEnemy;
        }

        if (stamina < 0)
        {
            Harvest();
        }
    }

    void Harvest()
    {
        // The +1 makes the integer maximum inclusive: 2 to 4 pieces with the defaults.
        int amountSpawned = Random.Range(collectableMin, collectableMax+1);
        for (int i = 0; i < amountSpawned; i++)
        {
            Vector2 spawnLocation = new Vector2(this.transform.position.x + Random.Range(-0.5f, 0.5f), this.transform.position.y + 1.5f);
            GameObject go = Instantiate(collectablePrefab, spawnLocation, Quaternion.identity);
            go.name = "rock";
            go.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), collectableSpawnForceY + Random.Range(-1f, 1f)));
        }

        // Besides spawning drops, harvesting removes the campfire's UI entry and clears the
        // terrain point of interest it occupied.
        uiController.CampfireDel();
        terrainController.ClearAtPOI(poi);
        Controllers.settingsController.stats.campfiresDestroyed++;
    }

    public IEnumerator Burn()
    {
        while (true)
        {
            // The wait comes before the first draw, so a new campfire burns free for its first
            // woodBurnRate seconds (60 by default).
            yield return new WaitForSeconds(woodBurnRate);

            // Rain pauses consumption but not the timer, so a tick that falls during rain takes no
            // wood.
            if (!Controllers.timeController.raining)
            {
                // The sibling index picks this campfire's UI icon, whose position is passed to the
                // inventory. A false result means no wood was taken, and the fire is harvested.
                if (!inventoryController.GetWood(uiController.CampfireIconPosition(transform.GetSiblingIndex())))
                {
                    Harvest();
                }
            }
        }
    }
}
