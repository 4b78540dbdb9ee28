using System.Collections;
using System.Diagnostics.CodeAnalysis;
using DG.Tweening;
using UnityEngine;

public class Rock : MonoBehaviour
{
    public Sprite[] images;
    public GameObject dustCloud;
    
    public GameObject collectablePrefab;
    public GameObject boulderPrefab;
    
    public int collectableMultiplier = 4;
    [Range(0.1f, 1000), SuppressMessage("ReSharper", "StringLiteralTypo")] public float collectableSpawnForceX = 75;
    [Range(0.1f, 1000)] public float collectableSpawnForceY = 250;
    
    public int value;
    public int boulderFromValue = 2;
    [Range(0.1f, 1f)] public float boulderChance = 0.2f;
    [Range(0.1f, 1000)] public float boulderSpawnForceX = 150;
    
    [Range(0.1f,10)] public float staminaMultiplier = 2;
    [Range(0.1f,10)] public float staminaDamageDecrease = 0.8f;
    public float staminaHit = 1;

    private SpriteRenderer spriteRenderer;
    private Color originalColor = Color.white;
    private float stamina;
    private bool isFlashing;
    private bool harvested;

    public bool credits;

    #region SETUP
    // Start is called before the first frame update
    void Start()
    {
        // Pick a random graphic and define the value
        int r = Random.Range(0, images.Length);
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalColor = spriteRenderer.color;
        spriteRenderer.sprite = images[r];
        // Value follows the sprite index: images[0] is worth 1, and with four sprites the largest
        // is worth 4. Stamina is value times staminaMultiplier, so value 3 with multiplier 2 takes
        // six hits of 1.
        value = r + 1;
        stamina = value * staminaMultiplier;
        
        transform.position = new Vector2(transform.position.x, transform.position.y + 0.1f);

        // Net lift is 0.1 for credits rocks and 0.05 otherwise.
        if (!credits)
            transform.position = new Vector2(transform.position.x, transform.position.y - 0.05f);
    }
    #endregion

    #region FEEDBACK

    public void Flash()
    {
        // isFlashing is never cleared, and the colour loop runs until the object is gone; it marks
        // that this rock counts toward the DestroyRock task.
        isFlashing = true;
        StartCoroutine(FlashColor(Color.red));
    }

    #endregion
    
    #region CALLBACKS
    /// <summary>
    /// Callback when the rock is hit. Returns a percentage of leftover stamina.
    /// </summary>
    /// <returns>Percentage of remaining stamina</returns>
    public float Hit()
    {
        // Shake the rock
        transform.DOShakePosition(0.1f, new Vector2(0.25f, 0.1f), 2, 75f);
        
        // Show dust cloud
        StartCoroutine(DustCloud());
        
        // Deduct stamina and sees if it's harvested
        stamina -= staminaHit;
        // Only the first hit that takes stamina to zero harvests; hits in the moment before the
        // rock is cleared find it spent and give nothing more.
        if (stamina <= 0)
        {
            if (!harvested) Harvest();
            harvested = true;
            return 0;
        }

        // Fraction of starting stamina left, 0 to 1. For example, 4 left of 6 returns about 0.67.
        return stamina / (value * staminaMultiplier);
    }

    /// <summary>
    /// Harvest the stone
    /// </summary>
    private void Harvest()
    {
        var boulder = false;
        if (value >= boulderFromValue && Random.value < boulderChance)
        {
            boulder = true;
            // Integer halving when a boulder drops: value 3 becomes 1, so that rock gives 4 rocks
            // instead of 12 with the default multiplier.
            value /= 2;
        }
        
        // Spawn collectibles
        Vector2 position;
        // Spawns value × collectableMultiplier pieces; a value of 2 gives 8.
        for (var i = 0; i < (value * collectableMultiplier); i++)
        {
            position = new Vector2(transform.position.x + Random.Range(-0.5f, 0.5f), transform.position.y + 1.5f);
            var collectable = Instantiate(collectablePrefab, position, Quaternion.identity);
            collectable.name = "rock";
            collectable.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), collectableSpawnForceY + Random.Range(-1f, 1f)));
        }
        
        if (boulder)
        {
            var left = false;
            if (Random.value < 0.5f)
                left = true;
            
            position = new Vector2(transform.position.x + (left ? -0.5f : 0.5f), transform.position.y + 0.5f);
            var boulderCollectible = Instantiate(boulderPrefab, position, Quaternion.identity);
            boulderCollectible.name = "boulder";
            // Force is mainly sideways; the 0.2 upward part is negligible, so the boulder rolls
            // out to one side.
            boulderCollectible.GetComponent<Rigidbody2D>().AddForce(new Vector2(left ? -boulderSpawnForceX : boulderSpawnForceX, 0.2f));
        }

        StartCoroutine(Harvested());
    }

    /// <summary>
    /// Flashing color
    /// </summary>
    /// <param name="target">Color</param>
    /// <returns></returns>
    private IEnumerator FlashColor(Color target)
    {
        while (true)
        {
            spriteRenderer.DOColor(target, 0.1f);
            yield return new WaitForSeconds(0.1f);
            spriteRenderer.DOColor(originalColor, 0.1f);
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    /// <summary>
    /// Show dust cloud when its hit
    /// </summary>
    /// <returns></returns>
    private IEnumerator DustCloud()
    {
        // Spawn the cloud
        var dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);

        // Destroys after some time, even once the rock is gone
        Destroy(dust, 2f);
        yield break;
    }


    /// <summary>
    /// Harvested the rock
    /// </summary>
    /// <returns></returns>
    public IEnumerator Harvested()
    {
        // Fire audio and add to counter
        Controllers.audioController.Play("RockDestroyed");
        if(isFlashing)
            Controllers.gameController.TaskCompleted(Sturdy.Task.DestroyRock);
        Controllers.settingsController.stats.stones++;
        
        // Show UI shake
        Controllers.uiController.Shake();
        
        // Achievements
        if(!Controllers.settingsController.achievements.destroy10rocks && Controllers.settingsController.stats.stones >= 10)
        {
            Controllers.uiController.Achievement(9);
            Controllers.settingsController.achievements.destroy10rocks=true;
            Controllers.settingsController.StoreAchievements(9);
        }
        
        if(!Controllers.settingsController.achievements.destroy30rocks && Controllers.settingsController.stats.stones >= 30)
        {
            Controllers.uiController.Achievement(10);
            Controllers.settingsController.achievements.destroy30rocks=true;
            Controllers.settingsController.StoreAchievements(10);
        }
        
        if(!Controllers.settingsController.achievements.destroy75rocks && Controllers.settingsController.stats.stones >= 75)
        {
            Controllers.uiController.Achievement(11);
            Controllers.settingsController.achievements.destroy75rocks=true;
            Controllers.settingsController.StoreAchievements(11);
        }
        
        // Wait some time and clear poi
        yield return new WaitForSeconds(0.25f);
        Controllers.terrainController.ClearAtPOI(Controllers.terrainController.PoiCloseToX(transform.position.x));
    }
    #endregion
}
