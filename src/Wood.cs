using UnityEngine;
using DG.Tweening;
using System.Collections;
using SA = SaveAchievements;

/// <summary>
/// Grows through the sprites in images, with value as its 1-based stage; at the last stage it bears
/// fruit, and when its stamina runs out it is harvested.
/// </summary>
public class Wood : MonoBehaviour
{
    // Properties
    public int value;
    public Sprite[] images;

    public GameObject dustCloud;
    public GameObject leavesCloud;

    public float timeHarvestStart = 1f;
    public float timeHarvestMultiplier = 1.5f;

    
    /// <summary>
    /// Raising fruitGeneration lengthens the time between fruits, since Grow adds at most 1 per
    /// call and Hit adds at most 0.25.
    /// </summary>
    [Range(0.1f, 10f)]
    public float fruitGeneration = 5f;
    public float woodGeneration = 1f;

    public int collectableMultiplier = 3;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceX = 75f;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceY = 250f;


    /// <summary>
    /// Stamina is (value - 1) * staminaMultiplier, so a stage 1 tree has zero stamina and falls on
    /// the first hit.
    /// </summary>
    [Range(0.1f, 10f)]
    public float staminaMultiplier = 1.5f;
    [Range(0.1f, 10f)]
    public float staminaDamageDecrease = 1f;
    public float staminaHit = 1f;

    // Fruit prefab
    public GameObject fruitPrefab;
    // Wood and fruit variables
    private float woodGenerated = 0f;
    /// <summary>
    /// Reaching full size seeds this with a random head start of up to fruitGeneration, so
    /// full-grown trees don't all fruit at the same time.
    /// </summary>
    private float fruitGenerated = 0f;
    // Holder for the fruit associated to this tree
    private GameObject fruits;
    // Stamina in hit points
    float stamina = 0;
    bool harvested;

    public GameObject collectablePrefab;

    // Special property for credits scene
    public bool credits;

    
    #region Init

    /// <summary>
    /// The holder must exist before Size, Grow or Hit run, because DeployFruit and Harvest parent
    /// and read fruits through it.
    /// </summary>
    void Awake()
    {
        // If it's not the credits object create the optional components
        if (!credits)
        {
            // Create the holder
            fruits = new GameObject("Fruits");
            // Parent it
            fruits.transform.parent = transform;
            // Make it a little taller
            transform.position = new Vector2(transform.position.x, transform.position.y + 0.15f);
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper one, so the credits tree starts below full
    /// size, e.g. stages 1 to 3 of 4.
    /// </summary>
    void Start()
    {
        // Only for credits scene
        if (credits)
        {
            // Start to random size
            Size(Random.Range(1, images.Length));
        }
    }

    #endregion


    #region Sizing 

    // Set or not the size
    public float Size(int newsize)
    {
        // If avaliable
        if (images.Length >= newsize)
        {
            // Remove the collider
            Destroy(GetComponent<BoxCollider2D>());
            // Get the renderer
            SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
            // Set the right image
            rend.sprite = images[newsize - 1];
            // Save the value
            value = newsize;
            // Check if max
            if (value == images.Length)
            {
                // Get a valie for fruit generation
                fruitGenerated = Random.Range(0, fruitGeneration);
            }
            // Set stamina
            stamina = (value - 1) * staminaMultiplier;
            // Add the collider
            AddCollider();
            // Return the new sprite size
            return rend.size.y;
        }
        // Don't set
        return 0;
    }

    // Return the maximum size
    public int MaxSize()
    {
        // The number of sprites is the number of growth stages, and the last stage is the only one
        // that bears fruit.
        return images.Length;
    }

    // Grow
    public int Grow()
    {
        // If not grown yet
        if (value < images.Length)
        {
            // Keep growing wood
            woodGenerated += Random.Range(0, 1f);
            // Check for woody generation
            if (woodGenerated > woodGeneration)
            {
                // Increase size
                Size(value + 1);
                // Restart counter
                woodGenerated = 0f;
            }
        }
        // When full size
        else
        {
            // Keep growing the fruits
            fruitGenerated += Random.Range(0, 1f);
            // Check for fruit generation
            if (fruitGenerated > fruitGeneration)
            {
                // Add the new fruit
                DeployFruit();
                // Restart counter
                fruitGenerated = 0f;
            }
        }
        // Return the size
        return value;
    }

    // When the tree is hit
    public float Hit()
    {
        // Shake the tree
        transform.DOShakePosition(0.1f, new Vector2(0.25f, 0.1f), 2, 75, false, true);
        // Spawn the dust cloud
        StartCoroutine(DustCloud());

        // Don't generate fruit when growing
        if (value == images.Length)
        {
            // Keep growing the fruits
            fruitGenerated += Random.Range(0, 0.25f);
            // Check for fruit generation
            if (fruitGenerated > fruitGeneration)
            {
                // Add the new fruit
                DeployFruit();
                // Restart counter
                fruitGenerated = 0f;
            }
        }

        // Decrease stamina
        stamina -= staminaHit;

        // Check for harvest
        if (stamina <= 0)
        {
            // Hit reports 0 once the tree falls, so callers can read 0 as harvested; only the hit
            // that felled it harvests.
            if (!harvested) Harvest();
            harvested = true;
            return 0;
        }
        else
        {
            // Return stamina progress, of the (value - 1) * staminaMultiplier that Size set
            return stamina / ((value - 1) * staminaMultiplier);
        }
    }

    // When the tree is ripped
    public void Harvest()
    {
        // If it's not a bush
        if (value > 1)
        {
            // Generate extra woods
            for (int i = 0; i < value * collectableMultiplier; i++)
            {
                // Get spawning position
                Vector2 spawnPosition = new Vector2(transform.position.x + Random.Range(-0.5f, 0.5f), transform.position.y + 1.5f);
                // value * collectableMultiplier pieces are spawned, e.g. 12 at stage 4 with the
                // multiplier at 3; a stage 1 bush drops none.
                GameObject wood = Instantiate(collectablePrefab, spawnPosition, Quaternion.identity);
                wood.name = "wood";
                // And apply random forces so it is thrown away
                wood.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), collectableSpawnForceY + Random.Range(-1f, 1f)));
            }
            
            // For all the fruits that this tree holds
            for (int i = fruits.transform.childCount-1; i >= 0; i--) {
                // Pop the fruit out
                fruits.transform.GetChild(i).GetComponent<Fruit>().Drop();
            }
        }
        

        // Spawn the auxiliar effects
        StartCoroutine(Harvested());
    }

    // Generate a new fruit in the tree
    public void DeployFruit()
    {
        // Add a new fruit in a random position and attach it to the fruits holder
        GameObject fruit = Instantiate(fruitPrefab, new Vector3(transform.position.x + Random.Range(-1f, 1f), transform.position.y + 4 + Random.Range(-0.5f, 0.5f), 0), Quaternion.identity);
        // Drop is called on every child of the holder, so each one needs a Fruit component.
        fruit.name = "fruit";
        fruit.transform.parent = fruits.transform;
    }

    #endregion


    #region Utils

    // Set the collider
    private void AddCollider()
    {
        // Get the collider
        BoxCollider2D collider = gameObject.AddComponent<BoxCollider2D>();
        // Set it's base size
        collider.size = new Vector2(1, collider.size.y);
        // Should not be able to push the tree
        collider.isTrigger = !credits;
    }

    // Add a temporal dust cloud object
    private IEnumerator DustCloud()
    {
        // Spawn both cloud
        GameObject dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);
        // The leaves are raised one unit per stage above the first, to sit at the crown of a
        // taller tree.
        GameObject leaves = Instantiate(leavesCloud, new Vector2(leavesCloud.transform.position.x, leavesCloud.transform.position.y + value - 1), leavesCloud.transform.rotation);

        // Destroy them after two seconds, even once the tree is gone
        Destroy(dust, 2);
        Destroy(leaves, 2);
        yield break;
    }

    // When the tree is harvested
    private IEnumerator Harvested()
    {
        // If the tree didn't grow yet
        if (value == 1)
        {
            // Play the chop sound
            Controllers.audioController.Play("Hit Plant");
        }
        else
        {
            // Play the destroyed sound
            Controllers.audioController.Play("WoodDestroyed");
            // Check for achievements
            Controllers.settingsController.stats.trees++;
            Controllers.uiController.Shake();
            // Each threshold is checked on its own, so a count that passes several at once unlocks
            // all of them, and the stored flag keeps each from firing twice.
            if (!Controllers.settingsController.achievements.destroy10trees && Controllers.settingsController.stats.trees >= 10)
            {
                Controllers.uiController.Achievement((int)SA.AchievementCodes.destroy10trees);
                Controllers.settingsController.achievements.destroy10trees = true;
                Controllers.settingsController.StoreAchievements((int)SA.AchievementCodes.destroy10trees);
            }
            if (!Controllers.settingsController.achievements.destroy30trees && Controllers.settingsController.stats.trees >= 30)
            {
                Controllers.uiController.Achievement((int)SA.AchievementCodes.destroy30trees);
                Controllers.settingsController.achievements.destroy30trees = true;
                Controllers.settingsController.StoreAchievements((int)SA.AchievementCodes.destroy30trees);
            }
            if (!Controllers.settingsController.achievements.destroy75trees && Controllers.settingsController.stats.trees >= 75)
            {
                Controllers.uiController.Achievement((int)SA.AchievementCodes.destroy75trees);
                Controllers.settingsController.achievements.destroy75trees = true;
                Controllers.settingsController.StoreAchievements((int)SA.AchievementCodes.destroy75trees);
            }
        }

        // Wait a little bit
        yield return new WaitForSeconds(0.25f);

        // Clear weeds near the tree
        Controllers.terrainController.ClearAtPOI(Controllers.terrainController.PoiCloseToX(transform.position.x, PoiType.Undefined));
    }

    #endregion
}
