/*
 * Drives a cave in the world. At start the cave is dark, frozen as a static body, nudged up, and
 * allowed to deploy only after two seconds. Update watches its point of interest: the first time
 * its safe value changes, it releases a caveman, and on every change it recolours and flashes the
 * sprite. Separately, EnableWnS spawns a fresh copy of a kept template and starts a knocking loop.
 * Once the player comes within five units, that loop explodes the copy, deploys Arnold and
 * scatters rock and wood.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cave : MonoBehaviour
{
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceX = 75f;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceY = 250f;

    /// <summary>
    /// Replaced by each new instance in EnableWnS, while the template stays in wnsCopy.
    /// </summary>
    public GameObject wns;
    public GameObject cavemanPrefab;
    public GameObject arnoldPrefab;
    public GameObject collectableRockPrefab;
    public GameObject collectableWoodPrefab;

    public POI location;
    public POI safePrev;

    private SpriteRenderer spriteRenderer;

    private GameObject wnsCopy;

    private bool saved;
    private bool canDeploy;

    private void Awake()
    {
        // The copy is taken before anything else, so EnableWnS can clone from it again even after
        // wns is reassigned.
        wnsCopy = Instantiate(wns, this.transform);
    }

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Dark grey with the original alpha marks a cave whose point of interest has no safe zone.
        spriteRenderer.color = new Color(0.2f, 0.2f, 0.2f, spriteRenderer.color.a);

        StartCoroutine(WaitToDeploy());
    }

    void Update()
    {
        if (location != null)
        {
            // Comparing with the last frame's value runs this block once per change, in either
            // direction.
            if (location.safe != safePrev)
            {
                if (!saved)
                {
                    // A change during the first two seconds still sets saved, so that cave never
                    // deploys a caveman.
                    if (canDeploy)
                    {
                        DeployCaveman();
                    }
                    saved = true;
                }

                Color color;
                if (location.safe != null)
                {
                    color = new Color(1f, 1f, 1f, spriteRenderer.color.a);
                }
                else
                {
                    color = new Color(0.2f, 0.2f, 0.2f, spriteRenderer.color.a);
                }
                spriteRenderer.color = color;

                // Flashes twice in 0.2 s steps, 0.8 s in total, ending at full alpha.
                StartCoroutine(Flash(2, 0.2f));
            }

            safePrev = location.safe;
        }
    }

    public GameObject EnableWnS()
    {
        wns = Instantiate(wnsCopy, this.transform);
        wns.SetActive(true);

        StartCoroutine(Knock());

        return wns;
    }

    public GameObject DeployCaveman()
    {
        GameObject caveman = Instantiate(cavemanPrefab, this.transform.position, Quaternion.identity, Controllers.gameController.cavemenContainer.transform);
        // The spawn point is raised 0.6 above the cave after instantiation.
        caveman.transform.position = new Vector2(this.transform.position.x, this.transform.position.y + 0.6f);
        SpriteRenderer cavemanSprite = caveman.GetComponent<SpriteRenderer>();
        // Each new caveman draws one sorting order above the previous one, so later cavemen are
        // drawn in front.
        cavemanSprite.sortingOrder = ++Controllers.gameController.cavemanCounter;

        Controllers.settingsController.stats.cavemenTotal++;

        return caveman;
    }

    public GameObject DeployArnold()
    {
        GameObject arnold = Instantiate(arnoldPrefab, this.transform.position, Quaternion.identity);
        arnold.transform.position = new Vector2(this.transform.position.x, this.transform.position.y + 0.6f);
        Controllers.uiController.Arnold(arnold);

        Controllers.settingsController.stats.arnoldsTotal++;

        // The stored flag limits the award to the first Arnold ever deployed.
        if (!Controllers.settingsController.achievements.findAlpha && Controllers.settingsController.stats.arnoldsTotal >= 1)
        {
            Controllers.uiController.Achievement(33);
            Controllers.settingsController.achievements.findAlpha = true;
            Controllers.settingsController.StoreAchievements(33);
        }

        return arnold;
    }

    IEnumerator Knock()
    {
        Animator animator = wns.GetComponent<Animator>();
        AudioSource audioSource = wns.GetComponent<AudioSource>();

        // Distance is checked before each wait, so a player already within five units gets no
        // knock. Otherwise knocks come every 1 to 2 seconds.
        while (Mathf.Abs(Controllers.gameController.player.transform.position.x - wns.transform.position.x) > 5f)
        {
            yield return new WaitForSeconds(1f + Random.value);
            animator.SetTrigger("doKnock");
            Controllers.audioController.PlayAtSource("Cludgel Hit", audioSource);
        }

        Controllers.audioController.PlayOnce("WoodDestroyed");
        animator.SetTrigger("doExplode");

        // Stores the new Arnold on the game controller so other code can reach it.
        Controllers.gameController.arnold = DeployArnold();

        if (Controllers.gameController.tutorial)
        {
            Controllers.gameController.TaskCompleted(Sturdy.Task.ReachWnS);
        }

        // Eight rocks and then eight wood pieces burst upward with the same random spread as
        // boulder drops.
        for (int c = 0; c < 8; c++)
        {
            Vector2 spawnLocation = new Vector2(this.transform.position.x + Random.Range(-0.5f, 0.5f), this.transform.position.y + 1.5f);
            GameObject go = Instantiate(collectableRockPrefab, spawnLocation, Quaternion.identity);
            go.name = "rock";
            go.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), collectableSpawnForceY + Random.Range(-1f, 1f)));
        }
        
        for (int c = 0; c < 8; c++)
        {
            Vector2 spawnLocation = new Vector2(this.transform.position.x + Random.Range(-0.5f, 0.5f), this.transform.position.y + 1.5f);
            GameObject go = Instantiate(collectableWoodPrefab, spawnLocation, Quaternion.identity);
            go.name = "wood";
            go.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), collectableSpawnForceY + Random.Range(-1f, 1f)));
        }

        // Waits for the length of the explosion state before hiding the object; it is read a frame
        // after the trigger is set, once the animator has entered that state.
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

        Controllers.uiController.Pointer();
        // The instance is hidden, not destroyed.
        wns.SetActive(false);
    }

    IEnumerator Flash(int numTimes, float delay)
    {
        //do the flashing
        for(int loop = 0; loop < numTimes; loop++)
        {
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0.5f);

            yield return new WaitForSeconds(delay);
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
            yield return new WaitForSeconds(delay);
        }
    }

    IEnumerator WaitToDeploy()
    {
        // A static body keeps the cave from moving; it is lifted 0.3 once here.
        this.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        this.transform.position = new Vector2(this.transform.position.x, this.transform.position.y + 0.3f);

        yield return new WaitForSeconds(2f);
        // From now on, the first safe-zone change deploys a caveman.
        canDeploy = true;
    }
}
