/*
 * Drives a looping day and night cycle, random weather and timed pterodactyl spawns, all paced by
 * loopTime seconds per full day. Init must run first: it caches the sky sprite renderers, hides
 * the three cloud layers, and records the light's intensity and the land material's physics values
 * so they can be restored later. StartCycle then spins rotateObject once per loopTime and runs the
 * DayNight coroutine. That coroutine tweens lightAmount, which Update reads to shade rain clouds
 * and SaveToPrefs reads to decide whether it is night. StartWeather runs the Weather coroutine,
 * which shares the raining flag, cloud renderers and land material with the rest of the class.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DigitalRuby.RainMaker;

public class TimeController : Controller
{
    public RainScript2D rainMaker;

    /// <summary>
    /// Used twice: as the chance that a weather check brings rain, and as the chance that weak rain
    /// gets doubled.
    /// </summary>
    [Range(0f, 1f)]
    public float rainChance = 0.25f;

    public GameObject pterodactylPrefab;
    [Range(0f, 300f)]
    public float pterodactylSpawnTime;

    public PhysicsMaterial2D landMaterial;

    public Color colorDay;
    public Color colorNight;
    public Color colorMorning;
    public Color colorEvening;
    public Color colorMidnight;

    public Camera cameraTarget;

    public GameObject rotateObject;
    public GameObject starsObject;
    public GameObject cloudsObject0;
    public GameObject cloudsObject1;
    public GameObject cloudsObject2;
    public Light lightSource;

    /// <summary>
    /// Length in seconds of one full day and night; every tween and wait in DayNight and Weather is
    /// a fraction of it.
    /// </summary>
    public float loopTime;

    private SpriteRenderer starsSpriteRenderer;
    private SpriteRenderer cloudsSpriteRenderer0;
    private SpriteRenderer cloudsSpriteRenderer1;
    private SpriteRenderer cloudsSpriteRenderer2;

    private Color cloudsColor;
    /// <summary>
    /// Same RGB as the clouds' starting color but with zero alpha; cloud layers fade between this
    /// and cloudsColor.
    /// </summary>
    private Color cloudsTransparentColor;

    private float lightIntensity;

    private bool justStarted = true;

    public int nightsCounter;

    public bool raining;
    /// <summary>
    /// Tweened from 1 in daytime down to 0 over half a loop, then back up to 1.
    /// </summary>
    public float lightAmount;

    /// <summary>
    /// Original land physics values. Rain edits the shared PhysicsMaterial2D itself, so these are
    /// needed to put it back.
    /// </summary>
    private float landBounciness;
    private float landFriction;

    public float timeElapsed = 0.0f;

    private bool weatherStarted = false;

    public override void Init()
    {
        if(this.cameraTarget == null)
        {
            this.cameraTarget = Camera.main;
        }

        this.starsSpriteRenderer = this.starsObject.GetComponent<SpriteRenderer>();
        this.cloudsSpriteRenderer0 = this.cloudsObject0.GetComponent<SpriteRenderer>();
        this.cloudsSpriteRenderer1 = this.cloudsObject1.GetComponent<SpriteRenderer>();
        this.cloudsSpriteRenderer2 = this.cloudsObject2.GetComponent<SpriteRenderer>();

        // Only layer 0's color is read; the other two layers are given the same color.
        this.cloudsColor = this.cloudsSpriteRenderer0.color;
        this.cloudsTransparentColor = new Color(
            this.cloudsColor.r,
            this.cloudsColor.g,
            this.cloudsColor.b,
            0.0f
        );
        this.cloudsSpriteRenderer0.color = this.cloudsTransparentColor;
        this.cloudsSpriteRenderer1.color = this.cloudsTransparentColor;
        this.cloudsSpriteRenderer2.color = this.cloudsTransparentColor;

        this.lightIntensity = this.lightSource.intensity;

        this.landBounciness = this.landMaterial.bounciness;
        this.landFriction = this.landMaterial.friction;

        this.nightsCounter = 0;

        this.timeElapsed = 0f;
    }

    void Update()
    {
        this.timeElapsed += Time.deltaTime;

        // While raining, all three cloud layers are redrawn every frame as an opaque gray equal to
        // lightAmount, so they darken with the night; lightAmount 0.4 gives (0.4, 0.4, 0.4, 1).
        // This overrides any cloud color tween until raining is cleared.
        if(this.raining == true)
        {
            this.cloudsSpriteRenderer0.color = new Color(this.lightAmount, this.lightAmount, this.lightAmount);
            this.cloudsSpriteRenderer1.color = new Color(this.lightAmount, this.lightAmount, this.lightAmount);
            this.cloudsSpriteRenderer2.color = new Color(this.lightAmount, this.lightAmount, this.lightAmount);
        }
    }

    public void StartCycle()
    {
        // Turns 360° relative to the current angle per loopTime and repeats forever with
        // Incremental loops, keeping pace with the loopTime length of each DayNight pass.
        this.rotateObject.transform.DORotate(new Vector3(0, 0, 360), this.loopTime, RotateMode.FastBeyond360).SetRelative(true).SetLoops(-1, LoopType.Incremental);
        StartCoroutine(this.DayNight());

        if(this.pterodactylPrefab != null && this.pterodactylSpawnTime > 0.0f)
        {
            StartCoroutine(this.Pterodactyls());
        }
    }

    public void StartWeather()
    {
        // weatherStarted is set in the coroutine's first step, which runs inside StartCoroutine
        // itself, so a second call finds it true and starts no second loop.
        if(this.weatherStarted == false)
        {
            StartCoroutine(Weather());
        }
    }

    private IEnumerator Weather()
    {
        this.weatherStarted = true;

        while(true)
        {
            if(Random.value < this.rainChance)
            {
                // Start raining
                float targetRainIntensity = Mathf.Clamp(Random.value, 0.1f, 1.0f);

                // Weak rain can be doubled by a second rainChance roll: 0.3 becomes 0.6 and 0.45
                // becomes 0.9. The clamp above keeps intensity at least 0.1.
                if(targetRainIntensity < 0.5f && Random.value < this.rainChance)
                {
                    targetRainIntensity = targetRainIntensity * 2.0f;
                }

                // Rain begins only after the first cloud layer has faded in over one second; the
                // raining flag, campfires and slick land (no bounce, friction 0.1) all change in
                // this callback.
                this.cloudsSpriteRenderer0.DOColor(this.cloudsColor, 1.0f).OnComplete(delegate 
                {
                    this.raining = true;
                    // Weaker rain builds up more slowly: below 0.5 it takes 7.5–15 s, otherwise
                    // 5–10 s.
                    float rainTransitionTime = Random.Range(
                        targetRainIntensity < 0.5f ? 7.5f : 5f,
                        targetRainIntensity < 0.5f ? 15f : 10f
                    );
                    DOTween.To(() => this.rainMaker.RainIntensity, x => this.rainMaker.RainIntensity = x, targetRainIntensity, rainTransitionTime);
                    Controllers.terrainController.CampfiresBurning(false);
                    this.landMaterial.bounciness = 0.0f;
                    this.landMaterial.friction = 0.1f;
                });

                // Heavier rain fades in more layers: above 0.33 a second one, above 0.66 a third.
                if(targetRainIntensity > 0.33f)
                {
                    this.cloudsSpriteRenderer1.DOColor(this.cloudsColor, 1.0f);
                }

                if(targetRainIntensity > 0.66f)
                {
                    this.cloudsSpriteRenderer2.DOColor(this.cloudsColor, 1.0f);
                }

                // A rainy spell lasts from a fifth of a loop up to a quarter (weak rain) or a
                // third (strong rain); loopTime 300 gives 60–75 s or 60–100 s.
                yield return new WaitForSeconds(
                    Random.Range(this.loopTime / 5f, targetRainIntensity < 0.5f ? this.loopTime / 4f : this.loopTime / 3f)
                );
            }
            else
            {
                // Dry roll while rain is still falling, so the rain is wound down.
                if(this.rainMaker.RainIntensity > 0)
                {
                    // Stop raining
                    DOTween.To(() => this.rainMaker.RainIntensity, x => this.rainMaker.RainIntensity = x, 0.0f, Random.Range(5f, 10f)).OnComplete(delegate 
                    {
                        // raining is cleared only once intensity reaches zero, so Update stops
                        // forcing the clouds opaque just before they fade out.
                        this.raining = false;
                        this.cloudsSpriteRenderer0.DOColor(this.cloudsTransparentColor, 1.0f);
                        this.cloudsSpriteRenderer1.DOColor(this.cloudsTransparentColor, 1.0f);
                        this.cloudsSpriteRenderer2.DOColor(this.cloudsTransparentColor, 1.0f);
                    });

                    // Land physics are restored at once, not when the rain tween finishes.
                    this.landMaterial.bounciness = this.landBounciness;
                    this.landMaterial.friction = this.landFriction;

                    yield return new WaitForSeconds(Random.Range(this.loopTime / 2f, this.loopTime));
                }
                else
                {
                    this.landMaterial.bounciness = this.landBounciness;
                    this.landMaterial.friction = this.landFriction;

                    // Dry spells last from half a loop to a whole loop.
                    yield return new WaitForSeconds(Random.Range(this.loopTime / 2f, this.loopTime));
                }
            }
        }
    }

    private IEnumerator DayNight()
    {
        // Stars start at alpha 0.1 rather than fully hidden; colorShow is their authored color.
        Color colorShow = this.starsSpriteRenderer.color;
        Color colorHide = new Color(colorShow.r, colorShow.g, colorShow.b, 0.1f);
        this.starsSpriteRenderer.color = colorHide;

        this.cameraTarget.backgroundColor = this.colorDay;

        while(true)
        {
            // Snaps lightAmount to full daylight at the start of each pass.
            this.lightAmount = 1.0f;

            // Day to night
            DOTween.To(() => this.lightAmount, x => this.lightAmount = x, 0.0f, this.loopTime / 2.0f);
            // The light color moves to evening and then to midnight, each over a quarter loop.
            // Both steps end together with the half-loop intensity tween, which drops intensity to
            // a tenth, and the sky color tween.
            this.lightSource.DOColor(this.colorEvening, this.loopTime / 4f).OnComplete(delegate
            {
                this.lightSource.DOColor(this.colorMidnight, this.loopTime / 4f);
            });
            this.lightSource.DOIntensity(this.lightIntensity / 10f, this.loopTime / 2.0f);
            this.cameraTarget.DOColor(this.colorNight, this.loopTime / 2.0f);

            // Part of the night
            yield return new WaitForSeconds(this.loopTime / 2.0f);

            // Night to day: the stars come out over the first quarter, and fade over the second
            this.starsSpriteRenderer.DOColor(colorShow, this.loopTime / 4f);
            this.lightSource.DOColor(this.colorMorning, this.loopTime / 4f).OnComplete(delegate
            {
                this.lightSource.DOColor(Color.white, this.loopTime / 4f);
            });

            // Resources regrow once per night near the player's POI. If arnold exists they also
            // regrow near arnold's POI; otherwise null is passed for the second spot.
            Controllers.terrainController.GrowResources(Controllers.terrainController.PoiCloseToX(
                Controllers.gameController.player.transform.position.x, PoiType.Undefined),
                Controllers.gameController.arnold == null ? null : Controllers.terrainController.PoiCloseToX(
                Controllers.gameController.arnold.transform.position.x, PoiType.Undefined));

            // Counted at the midpoint of each pass, when lightAmount has just reached 0.
            this.nightsCounter += 1;

            // Night to morning
            this.lightSource.DOIntensity(this.lightIntensity, this.loopTime / 2.0f);
            DOTween.To(() => this.lightAmount, x => this.lightAmount = x, 1.0f, this.loopTime / 2.0f);
            this.cameraTarget.DOColor(this.colorDay, this.loopTime / 2.0f);
            // Stars fade over the last quarter of this half, delayed until their fade-in has
            // finished.
            this.starsSpriteRenderer.DOColor(colorHide, this.loopTime / 4f).SetDelay(this.loopTime / 4f);

            // Part of the morning
            yield return new WaitForSeconds(this.loopTime / 2.0f);
        }
    }

    private IEnumerator Pterodactyls()
    {
        // The height is computed once from topPoi, so every spawn sits 8.5 units above that POI.
        float yPos = Controllers.terrainController.topPoi.transform.position.y + 8.5f;
        while(true)
        {
            yield return new WaitForSeconds(this.pterodactylSpawnTime);
            // Spawns at either terrain edge with even odds; the sprite is flipped for spawns at
            // positive x.
            float xPos = Random.value < 0.5f ? Controllers.terrainController.xLeft : Controllers.terrainController.xRight;
            GameObject pterodactyl = Instantiate(
                this.pterodactylPrefab,
                new Vector2(xPos, yPos),
                Quaternion.identity,
                Controllers.gameController.animalsContainer.transform
            );
            pterodactyl.GetComponent<SpriteRenderer>().flipX = xPos > 0f;
        }
    }

    public void SaveToPrefs()
    {
        // The first call on each instance only clears justStarted and saves nothing.
        // UIController.Pause calls this each time the game pauses.
        if(this.justStarted == true)
        {
            this.justStarted = false;
            return;
        }

        // Night means lightAmount is below half; 0.3 is saved as night.
        bool night = (this.lightAmount < 0.5f);
        Controllers.settingsController.SaveStatus(night, this.rainMaker.RainIntensity);
    }
}
