/*
 * Drives the player character, with stamina serving as both energy and health. Update reads input
 * and drains or restores stamina; while the hands are empty it also tries picking food, lifting a
 * boulder, kindling a fire, giving gifts and resting. FixedUpdate applies the speed and any queued
 * attack. Trigger and collision callbacks track the current POI, collect resources and count
 * achievements. Other objects call public methods such as DinosaurDamage, CloseToBoulder,
 * CloseToNPC and GotPoo. When stamina reaches zero, BloodSplash either revives the player with a
 * stored fruit or runs the death sequence.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CapsuleCollider2D))]
[RequireComponent(typeof(SpriteRenderer))]
[DisallowMultipleComponent]
public class Player: MonoBehaviour
{
    /// <summary>
    /// dustCloud is copied for each run step, while bloodSplash and useFood are existing objects
    /// switched on and off in place.
    /// </summary>
    public GameObject dustCloud;
    public GameObject bloodSplash;
    public GameObject useFood;
    public ParticleSystem gotRock;
    public ParticleSystem gotWood;
    public ParticleSystem gotFruit;
    public ParticleSystem smell;
    
    /// <summary>
    /// Scales a boulder's impact speed into stamina damage; impacts at or below boulderMagnitudeMin
    /// do nothing.
    /// </summary>
    [Range(0.1f, 100f)]
    public float boulderDamage;
    [Range(0.1f, 10f)]
    public float boulderMagnitudeMin;

    /// <summary>
    /// Gates trigger prompts, input handling, movement and attacks; Awake clears it, so it must be
    /// set true elsewhere before the player responds.
    /// </summary>
    public bool canMove;
    /// <summary>
    /// Serves as health and energy: running, carrying and hits drain it, resting and food restore
    /// it, and at 0 Update stops processing input.
    /// </summary>
    public float stamina;
    public float runSpeed = 4;
    public float walkSpeed = 2;
    public float holdSpeed = 1.5f;
    public float staminaMax = 100;
    /// <summary>
    /// Minimum stamina needed to start or keep running; below it the player walks.
    /// </summary>
    public float staminaRun = 20;
    /// <summary>
    /// Per-second rates; e.g. 0.8 means 2 seconds of running costs 1.6 stamina.
    /// </summary>
    [Range(0.1f, 10f)]
    public float staminaRunDecrease = 0.8f;
    [Range(0.1f, 10f)]
    public float staminaHoldDecrease = 0.6f;
    [Range(0.1f, 10f)]
    public float staminaRestIncrease = 0.5f;
    /// <summary>
    /// Converts a Food value into stamina; a value of 3 with multiplier 10 restores 30.
    /// </summary>
    public int staminaFoodMultiplier = 10;
    [Range(0.1f, 60f)]
    public float campfireTime = 5;
    /// <summary>
    /// Horizontal force of a directed throw; the upward part is a quarter of it.
    /// </summary>
    [Range(0.1f, 10000f)]
    public float boulderThrowForce = 4096;

    private Rigidbody2D rigidBody;
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private Animator animator;
    private InputController inputController;
    private TerrainController terrainController;
    private InventoryController inventoryController;
    private UIController uiController;
    private AudioController audioController;

    /// <summary>
    /// Signed horizontal speed set in HandleInput and applied in Move; its sign also drives FlipX.
    /// </summary>
    private float currentSpeed;
    /// <summary>
    /// Seconds spent kindling so far; zero means not kindling.
    /// </summary>
    private float kindling;
    private float hitSince;
    /// <summary>
    /// shouldAttack is a request set by input and consumed in FixedUpdate; canAttack blocks new
    /// requests until AttackComplete or HurtAnim releases it.
    /// </summary>
    private bool canAttack = true;
    private bool shouldAttack;
    /// <summary>
    /// Result of ShowActions on entering a POI; Kindle requires it and clears it once a campfire is
    /// asked for.
    /// </summary>
    private bool canBuild;
    private bool paused;
    /// <summary>
    /// POI whose trigger the player is inside; cleared on exit or when a hit returns 0.
    /// </summary>
    private POI currentPoi;
    /// <summary>
    /// Set by CloseToNPC only when a gift is possible; cleared after each Gift attempt.
    /// </summary>
    private GameObject npcClose;
    /// <summary>
    /// boulderClose is the boulder offered for pickup; boulderHolded is the one being carried as a
    /// child of the player.
    /// </summary>
    private GameObject boulderClose;
    private GameObject boulderHolded;
    private GameObject closestEnemy;
    /// <summary>
    /// Reused result buffer for ClosestEnemy, so each query returns at most 8 colliders.
    /// </summary>
    private Collider2D[] closeEnemies = new Collider2D[8];

    private void Awake()
    {
        rigidBody = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Saved so FlashColor can tween back to it.
        originalColor = spriteRenderer.color;
        animator = GetComponent<Animator>();
        // References are cached once here, so Controllers must already be filled in when this
        // Awake runs.
        inputController = Controllers.inputController;
        terrainController = Controllers.terrainController;
        inventoryController = Controllers.inventoryController;
        uiController = Controllers.uiController;
        audioController = Controllers.audioController;
        stamina = staminaMax;
        // The UI takes a fraction of staminaMax; 1 shows a full bar.
        uiController.Stamina(1);
        canMove = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("POI"))
        {
            currentPoi = collision.GetComponent<POI>();
            // The prompt appears only with free hands and movement enabled. While the player is
            // carrying, currentPoi is still recorded but canBuild keeps its previous value.
            if(boulderHolded == null && canMove) canBuild = uiController.ShowActions(currentPoi, null);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("POI"))
        {
            // Leaving any POI clears the current one, even if another POI's trigger was entered in
            // between.
            currentPoi = null;
            uiController.HideActions();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Pickups are matched by exact object name; each is destroyed, added to the inventory and
        // counted in the persistent stats.
        if (collision.gameObject.name == "rock")
        {
            Destroy(collision.gameObject);
            inventoryController.AddRock();
            gotRock.Play();
            Controllers.settingsController.stats.rocksCollected++;
            // Each threshold has its own flag, so each achievement fires once; the same number is
            // used for display and for storage.
            if (!Controllers.settingsController.achievements.collect20stones && Controllers.settingsController.stats.rocksCollected >= 20)
            {
                uiController.Achievement(3);
                Controllers.settingsController.achievements.collect20stones = true;
                Controllers.settingsController.StoreAchievements(3);
            }
            if (!Controllers.settingsController.achievements.collect50stones && Controllers.settingsController.stats.rocksCollected >= 50)
            {
                uiController.Achievement(4);
                Controllers.settingsController.achievements.collect50stones = true;
                Controllers.settingsController.StoreAchievements(4);
            }
            if (!Controllers.settingsController.achievements.collect150stones && Controllers.settingsController.stats.rocksCollected >= 150)
            {
                uiController.Achievement(5);
                Controllers.settingsController.achievements.collect150stones = true;
                Controllers.settingsController.StoreAchievements(5);
            }
            audioController.Play("Collect");
        }
        else if (collision.gameObject.name == "wood")
        {
            Destroy(collision.gameObject);
            inventoryController.AddWood();
            gotWood.Play();
            Controllers.settingsController.stats.woodsCollected++;
            if (!Controllers.settingsController.achievements.collect20wood && Controllers.settingsController.stats.woodsCollected >= 20)
            {
                uiController.Achievement(0);
                Controllers.settingsController.achievements.collect20wood = true;
                Controllers.settingsController.StoreAchievements(0);
            }
            if (!Controllers.settingsController.achievements.collect50wood && Controllers.settingsController.stats.woodsCollected >= 50)
            {
                uiController.Achievement(1);
                Controllers.settingsController.achievements.collect50wood = true;
                Controllers.settingsController.StoreAchievements(1);
            }
            if (!Controllers.settingsController.achievements.collect150wood && Controllers.settingsController.stats.woodsCollected >= 150)
            {
                uiController.Achievement(2);
                Controllers.settingsController.achievements.collect150wood = true;
                Controllers.settingsController.StoreAchievements(2);
            }
            audioController.Play("Collect");
        }
        else if (collision.gameObject.name == "fruit")
        {
            Destroy(collision.gameObject);
            inventoryController.AddFruit();
            gotFruit.Play();
            Controllers.settingsController.stats.fruitsCollected++;
            if (!Controllers.settingsController.achievements.collect5fruits && Controllers.settingsController.stats.fruitsCollected >= 5)
            {
                uiController.Achievement(12);
                Controllers.settingsController.achievements.collect5fruits = true;
                Controllers.settingsController.StoreAchievements(12);
            }
            if (!Controllers.settingsController.achievements.collect15fruits && Controllers.settingsController.stats.fruitsCollected >= 15)
            {
                uiController.Achievement(13);
                Controllers.settingsController.achievements.collect15fruits = true;
                Controllers.settingsController.StoreAchievements(13);
            }
            if (!Controllers.settingsController.achievements.collect40fruits && Controllers.settingsController.stats.fruitsCollected >= 40)
            {
                uiController.Achievement(14);
                Controllers.settingsController.achievements.collect40fruits = true;
                Controllers.settingsController.StoreAchievements(14);
            }
            audioController.Play("Collect");
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder"))
        {
            
            // Only impacts faster than the minimum hurt; e.g. a relative speed of 3 with
            // boulderDamage 5 costs 15 stamina.
            if (collision.relativeVelocity.magnitude > boulderMagnitudeMin)
            {
                DinosaurDamage(collision.relativeVelocity.magnitude * boulderDamage);
            }
        }
    }

    private void Update()
    {
        // Runs every frame, even at zero stamina, so AttackAnim always acts on the current nearest
        // enemy.
        closestEnemy = ClosestEnemy();
        // Counts up and stops once it passes 5.
        if (hitSince < 5) hitSince += Time.deltaTime;
        // At zero stamina nothing below runs, so input, actions and facing all freeze.
        if (stamina > 0)
        {
            HandleInput();
            // Each helper checks its own input and proximity conditions, and all of them require
            // empty hands.
            if (boulderHolded == null)
            {
                Pick();
                HoldBoulder();
                Kindle();
                Gift();
                Rest();
            }
            else
            {
                // Carrying drains stamina; the clamp keeps it from going below 0, and the upper
                // bound is the current value, so it never rises. Reaching 0 runs the revival or
                // death path, as a hit to 0 does.
                stamina = Mathf.Clamp(stamina - Time.deltaTime * staminaHoldDecrease, 0, stamina);
                uiController.Stamina(stamina / staminaMax);
                if (stamina == 0) StartCoroutine(BloodSplash());
            }
            FlipX();
        }
    }

    private void FixedUpdate()
    {
        // Needs both positive stamina and canMove; the speed and attack request come from
        // HandleInput in Update.
        if (stamina > 0 && canMove)
        {
            Move();
            Attack();
        }
    }

    /// <summary>
    /// Each of these public hooks plays a sound; RunAnim also spawns a dust cloud.
    /// </summary>
    public void WalkAnim()
    {
        audioController.Play("Walk");
    }

    public void RunAnim()
    {
        audioController.Play("Run");
        StartCoroutine(DustCloud());
    }

    public void KindleAnim()
    {
        audioController.Play("Kindle");
    }

    public void HurtAnim()
    {
        audioController.Play("Hurt");
        // Also releases the attack lock, the same way AttackComplete does.
        canAttack = true;
    }

    public void PickAnim()
    {
        audioController.Play("Eat");
    }

    /// <summary>
    /// Applies a swing, first to the nearest enemy (damaging a dinosaur or else smashing a plant),
    /// then to a rock or wood POI the player stands at.
    /// </summary>
    public void AttackAnim()
    {
        if (closestEnemy != null)
        {
            Dinosaur dinosaur = closestEnemy.GetComponent<Dinosaur>();
            if (dinosaur != null)
            {
                audioController.Play("Cludgel Hit");
                dinosaur.CavemanDamage(transform);
            }
            else
            {
                Plant plant = closestEnemy.GetComponent<Plant>();
                if (plant != null)
                {
                    plant.Smashed();
                }
            }
        }
        if (currentPoi != null)
        {
            if (currentPoi.type == PoiType.Rock || currentPoi.type == PoiType.Wood)
            {
                // Starts at -1, but because the type is Rock or Wood, one of the branches below
                // always overwrites it.
                float progress = -1;
                if (currentPoi.type == PoiType.Rock)
                {
                    progress = currentPoi.element.GetComponent<Rock>().Hit();
                    audioController.Play("Hit Rock");
                }
                else if (currentPoi.type == PoiType.Wood)
                {
                    progress = currentPoi.element.GetComponent<Wood>().Hit();
                    audioController.Play("Hit Wood");
                }
                // A result of 0 ends work on this POI by hiding the prompt and bar and forgetting
                // the POI; any other value is shown as bar progress.
                if (progress == 0)
                {
                    uiController.HideActions();
                    uiController.HideProgressBar();
                    currentPoi = null;
                }
                else
                {
                    uiController.Progress(progress);
                    uiController.ShowProgressBar();
                }
            }
        }
    }

    private void HandleInput()
    {
        if (canMove)
        {
            // Index 4 of the pressed-this-frame array toggles pause; it is checked before the
            // paused test so a second press can unpause.
            if (inputController.GetButtonsDown()[4])
            {
                TogglePause();
            }

            if (!paused)
            {
                // Running needs button 3 held, stamina of at least staminaRun and empty hands.
                // Stamina drains only while the player is actually moving, so it can dip just
                // below staminaRun before the player falls back to walking.
                if (inputController.GetButtons()[3] && stamina >= staminaRun && boulderHolded == null)
                {
                    animator.SetBool("isWalking", false);
                    animator.SetBool("isRunning", true);
                    currentSpeed = runSpeed * inputController.Horizontal();
                    if (currentSpeed != 0)
                    {
                        stamina -= Time.deltaTime * staminaRunDecrease;
                        uiController.Stamina(stamina / staminaMax);
                    }
                }
                else
                {
                    animator.SetBool("isRunning", false);
                    animator.SetBool("isWalking", true);
                    // Carrying a boulder uses holdSpeed instead of walkSpeed.
                    if (boulderHolded == null)
                    {
                        currentSpeed = walkSpeed * inputController.Horizontal();
                    }
                    else
                    {
                        currentSpeed = holdSpeed * inputController.Horizontal();
                    }
                }
                // Zero speed clears both animator flags, so neither the walk nor the run animation
                // plays.
                if (currentSpeed == 0)
                {
                    animator.SetBool("isWalking", false);
                    animator.SetBool("isRunning", false);
                }

                if (inputController.GetButtons()[1] || inputController.GetButtons()[2])
                {
                    // The request is not raised while canAttack is false, so input during a swing
                    // is not queued.
                    if (canAttack) shouldAttack = true;
                }
            }
        }
    }

    private void Rest()
    {
        // Recovery happens only with no input on either axis and is capped at staminaMax; e.g. at
        // 0.5 per second, a minute restores 30.
        if(inputController.Vertical() == 0 && inputController.Horizontal() == 0)
        {
            stamina += Time.deltaTime * staminaRestIncrease;
            if(stamina > staminaMax) stamina = staminaMax;
            uiController.Stamina(stamina / staminaMax);
        }
    }

    private void Move()
    {
        // Speed is halved while the sprite's red channel is below 1, as happens after GotPoo until
        // its fade to white ends. Vertical velocity is kept so gravity still applies.
        rigidBody.velocity = new Vector2(currentSpeed * (spriteRenderer.color.r < 1 ? 0.5f: 1), rigidBody.velocity.y);
    }

    /// <summary>
    /// Zero speed leaves the facing unchanged, so the last direction is kept.
    /// </summary>
    private void FlipX()
    {
        if (currentSpeed < 0)
        {
            spriteRenderer.flipX = true;
        }
        else if (currentSpeed > 0)
        {
            spriteRenderer.flipX = false;
        }
    }

    private void Attack()
    {
        if (shouldAttack && canAttack)
        {
            canAttack = false;
            // With a boulder held, the request throws it instead of starting a swing.
            if (boulderHolded != null)
            {
                // Detaching it, re-enabling its colliders and making it dynamic hands the boulder
                // back to physics.
                boulderHolded.transform.parent = null;
                foreach (CircleCollider2D col in boulderHolded.GetComponents<CircleCollider2D>())
                {
                    col.enabled = true;
                }
                Rigidbody2D rb = boulderHolded.GetComponent<Rigidbody2D>();
                rb.bodyType = RigidbodyType2D.Dynamic;
                // With right or left input, the boulder is placed 0.6 units to that side and
                // pushed outward and up. With no horizontal input, it is only set down 0.5 units
                // ahead of the facing side, with no force.
                if (inputController.Horizontal() > 0)
                {
                    boulderHolded.transform.position = new Vector2(transform.position.x + 0.6f, transform.position.y);
                    rb.AddForce(new Vector2(boulderThrowForce, boulderThrowForce / 4));
                }
                else if (inputController.Horizontal() < 0)
                {
                    boulderHolded.transform.position = new Vector2(transform.position.x - 0.6f, transform.position.y);
                    rb.AddForce(new Vector2(-boulderThrowForce, boulderThrowForce / 4));
                }
                else
                {
                    boulderHolded.transform.position = new Vector2(transform.position.x + (spriteRenderer.flipX ? -0.5f : 0.5f), transform.position.y);
                }
                audioController.Stop("Pant");
                boulderHolded = null;
                boulderClose = null;
                uiController.HideActivity();
                // A throw has no animation, so the lock is released at once; a swing waits for
                // AttackComplete or HurtAnim.
                canAttack = true;
            }
            else
            {
                animator.SetTrigger("doAttack");
            }
            shouldAttack = false;
        }
    }

    private void Pick()
    {
        // Eating requires a food POI and down input with no horizontal input.
        if (currentPoi != null && currentPoi.type == PoiType.Food && inputController.Vertical() < 0 && inputController.Horizontal() == 0)
        {
            animator.SetTrigger("doPick");
            uiController.HideActions();
            // The lower bound of the clamp is the current stamina, so food never lowers it; e.g.
            // 60 + 3 × 10 gives 90, capped at staminaMax.
            stamina = Mathf.Clamp(stamina + currentPoi.element.GetComponent<Food>().value * staminaFoodMultiplier, stamina, staminaMax);
            uiController.Stamina(stamina / staminaMax);

            // Clearing the POI uses up the food; the achievement checks follow the same once-only
            // pattern as the pickups.
            terrainController.ClearAtPOI(currentPoi);
            Controllers.settingsController.stats.food++;
            if (!Controllers.settingsController.achievements.eat10food && Controllers.settingsController.stats.food >= 10)
            {
                Controllers.uiController.Achievement(24);
                Controllers.settingsController.achievements.eat10food = true;
                Controllers.settingsController.StoreAchievements(24);
            }
            if (!Controllers.settingsController.achievements.eat20food && Controllers.settingsController.stats.food >= 20)
            {
                Controllers.uiController.Achievement(25);
                Controllers.settingsController.achievements.eat20food = true;
                Controllers.settingsController.StoreAchievements(25);
            }
            if (!Controllers.settingsController.achievements.eat50food && Controllers.settingsController.stats.food >= 50)
            {
                Controllers.uiController.Achievement(26);
                Controllers.settingsController.achievements.eat50food = true;
                Controllers.settingsController.StoreAchievements(26);
            }
        }
    }

    private void HoldBoulder()
    {
        // Up input lifts the boulder offered through CloseToBoulder.
        if(boulderClose != null && inputController.Vertical() > 0)
        {
            if (boulderClose.CompareTag("Boss"))
            {
                Controllers.gameController.FriendlyBirds(false);
            }
            boulderHolded = boulderClose;
            audioController.PlayOnce("Pant");
            // All circle colliders are turned off while carrying so the boulder does not collide
            // with the player; a throw turns them all back on.
            foreach (CircleCollider2D col in boulderHolded.GetComponents<CircleCollider2D>())
            {
                col.enabled = false;
            }
            Rigidbody2D rb = boulderHolded.GetComponent<Rigidbody2D>();
            // Making it kinematic with zero velocity and parenting it 0.1 below the player's
            // origin makes it move with the player instead of under physics.
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.velocity = Vector2.zero;
            boulderHolded.transform.parent = transform;
            boulderHolded.transform.localPosition = new Vector2(0, -0.1f);
            // Cleared so the pickup is not repeated; while boulderHolded is set, Update skips the
            // empty-hand actions.
            boulderClose = null;
        }
    }

    private void Gift()
    {
        // Giving needs an NPC chosen by CloseToNPC, up input and an activity currently shown. The
        // receiver is resolved by the Hero tag first, then the Pet layer, and otherwise as a
        // Caveman.
        if(npcClose != null && inputController.Vertical() > 0 && uiController.currentActivity != Activity.Nothing)
        {
            if (npcClose.CompareTag("Hero"))
            {
                Sturdy hero = npcClose.GetComponent<Sturdy>();
                if (!hero.NeedNothing())
                {
                    hero.Receive();
                    uiController.HideActivity();
                }
            }
            else if (npcClose.layer == LayerMask.NameToLayer("Pet"))
            {
                Pet pet = npcClose.GetComponent<Pet>();
                if (!pet.NeedNothing())
                {
                    pet.Receive();
                    uiController.HideActivity();
                }
            }
            else
            {
                Caveman caveman = npcClose.GetComponent<Caveman>();
                if (!caveman.NeedNothing())
                {
                    caveman.Receive();
                    uiController.HideActivity();
                }
            }
            // The NPC is forgotten after any attempt, so another CloseToNPC call is needed before
            // giving again.
            npcClose = null;
            uiController.HideActivity();
        }
    }

    private void Kindle()
    {
        // Kindling needs an empty POI where ShowActions allowed building, down input only, and no
        // rain.
        if (currentPoi != null && currentPoi.type == PoiType.Empty && canBuild)
        {
            if (inputController.Vertical() < 0 && inputController.Horizontal() == 0 && !Controllers.timeController.raining)
            {
                // The first frame starts the animation and later frames add time. E.g. with
                // campfireTime 5, holding for 2.5 s shows progress 0.5, and passing 5 s asks for a
                // campfire.
                if (kindling == 0)
                {
                    kindling += Time.deltaTime;
                    animator.SetBool("isKindling", true);
                }
                else
                {
                    kindling += Time.deltaTime;
                    if (kindling > campfireTime)
                    {
                        uiController.HideActions();
                        uiController.HideProgressBar();
                        kindling = 0;
                        canBuild = false;
                        terrainController.CampfireAsk(currentPoi);
                        animator.SetBool("isKindling", false);
                    }
                    else
                    {
                        uiController.Progress(kindling / campfireTime);
                        uiController.ShowProgressBar();
                    }
                }
            }
            else
            {
                // Releasing the input or rain starting resets progress, so kindling must be held
                // without a break.
                if(kindling > 0)
                {
                    uiController.HideProgressBar();
                    kindling = 0;
                    animator.SetBool("isKindling", false);
                }
            }
        }
    }

    private IEnumerator DustCloud()
    {
        // The copy is placed at dustCloud's own world position and rotation, not the player's, and
        // is removed after 2 seconds.
        GameObject dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);
        yield return new WaitForSeconds(2);
        Destroy(dust);
    }

    private IEnumerator FlashColor (Color target)
    {
        // Tweens to the target over 0.25 s and then back to the color saved in Awake.
        spriteRenderer.DOColor(target, 0.25f);
        yield return new WaitForSeconds(0.25f);
        spriteRenderer.DOColor(originalColor, 0.25f);
    }

    private IEnumerator BloodSplash()
    {
        // Each call starts its own run, so overlapping hits can produce several runs at once.
        bloodSplash.SetActive(true);
        animator.SetTrigger("doHurt");
        // Waits a frame for the hurt state to start, then its length, before checking whether this
        // hit was lethal.
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        bloodSplash.SetActive(false);
        // A stamina of zero or below eats a stored fruit to revive at full stamina and damages
        // enemies within 3 units; with no fruit, the player dies.
        if (stamina <= 0 && gameObject.layer != LayerMask.NameToLayer("Neutral"))
        {
            if (inventoryController.Fruits() > 0)
            {
                audioController.Play("Eat");
                inventoryController.GetFruit();
                Controllers.settingsController.stats.fruitsGiven++;
                StartCoroutine(FlashColor(Color.red));
				UseFood();
                transform.DOShakeScale(0.5f, 1, 10, 90, true);
                stamina = staminaMax;
                uiController.Shake();
                // OverlapCircleAll returns a new array each call; this local name hides the field
                // buffer used by ClosestEnemy.
                Collider2D[] closeEnemies = Physics2D.OverlapCircleAll(transform.position, 3.0F, LayerMask.GetMask("Enemy"));
                foreach (Collider2D enemy in closeEnemies)
                {
                    Dinosaur dinosaur = enemy.gameObject.GetComponent<Dinosaur>();
                    if (dinosaur != null)
                    {
                        dinosaur.HeroDamage(transform, true);
                    }
                    else
                    {
                        Plant plant = enemy.gameObject.GetComponent<Plant>();
                        if (plant != null)
                        {
                            plant.Smashed();
                        }
                    }
                }
            }
            else
            {
                uiController.Stamina(0);
                // Marks the death for later BloodSplash runs; PlayerDeath is called only after the
                // death state's length has passed.
                gameObject.layer = LayerMask.NameToLayer("Neutral");
                animator.SetTrigger("doDeath");
                yield return null;
                yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
                Controllers.gameController.PlayerDeath();
            }
        }
    }

    public void DinosaurDamage(float strength)
    {
        // The coroutine reads stamina only after the hurt animation, so it sees this subtraction.
        // Stamina can go below zero here, and BloodSplash treats zero or less as lethal.
        StartCoroutine(BloodSplash());
        stamina -= strength;
    }

    public void BoulderDestroyed(GameObject boulder)
    {
        // Clears the offer only when the destroyed boulder is the one being offered.
        if (boulderClose == boulder)
        {
            boulderClose = null;
            uiController.HideActivity();
        }
    }

    public void CloseToBoulder(GameObject boulder)
    {
        // Null clears the offer; any other boulder replaces the current one.
        boulderClose = boulder;
        if (boulder == null) uiController.HideActivity();
        else uiController.ShowActivity(Activity.Boulder);
    }

    public void CloseToNPC(GameObject npc)
    {
        // Chooses which gift prompt, if any, to show; npcClose is set only when something can
        // actually be given.
        if (npc == null)
        {
            npcClose = null; 
            uiController.HideActivity();
        }
        else if (npc.layer == LayerMask.NameToLayer("Pet"))
        {
            Pet pet = npc.GetComponent<Pet>();
            if (pet != null && !pet.NeedNothing() && inventoryController.Fruits() > 0)
            {
                npcClose = npc; 
                uiController.ShowActivity(Activity.Fruit);
            }
        }
        else if (npc.layer == LayerMask.NameToLayer("NPC"))
        {
            if (npc.CompareTag("Hero"))
            {
                Sturdy hero = npc.GetComponent<Sturdy>();
                if (hero != null && !hero.NeedNothing())
                {
                    npcClose = npc;
                    uiController.ShowActivity(Activity.Fruit);
                    return;
                }
            }
            else
            {
                Caveman caveman = npc.GetComponent<Caveman>();
                if (caveman != null)
                {
                    // Caveman needs are checked in the order rock, wood, fruit. Rocks and wood
                    // must exceed the package amount; e.g. with a package of 5, the player needs 6
                    // rocks.
                    if (caveman.NeedRock() && inventoryController.Rocks() > inventoryController.packageRocks)
                    {
                        npcClose = npc;
                        uiController.ShowActivity(Activity.Rock);
                        return;
                    }
                    else if (caveman.NeedWood() && inventoryController.Woods() > inventoryController.packageWoods)
                    {
                        npcClose = npc;
                        uiController.ShowActivity(Activity.Wood);
                        return;
                    }
                    else if (caveman.NeedFruit() && inventoryController.Fruits() > 0)
                    {
                        npcClose = npc;
                        uiController.ShowActivity(Activity.Fruit);
                        return;
                    }
                }
            }
        }
    }

    public void AttackComplete()
    {
        // Releases the lock that Attack set before triggering the swing.
        canAttack = true;
    }

    public void TogglePause()
    {
        // While paused, HandleInput skips speed and attack updates but still reads the pause
        // button.
        paused = !paused;
        uiController.Pause();
    }

    public void GotPoo()
    {
        smell.Play();
        // A dark tint fades back to white over 8 seconds, and Move halves speed until the red
        // channel is back at 1.
        spriteRenderer.color = new Color(0.1f, 0.1f, 0);
        spriteRenderer.DOColor(Color.white, 8);
        Controllers.settingsController.stats.poo++;
        if (!Controllers.settingsController.achievements.step25poo && Controllers.settingsController.stats.poo >= 25)
        {
            Controllers.uiController.Achievement(34);
            Controllers.settingsController.achievements.step25poo = true;
            Controllers.settingsController.StoreAchievements(34);
        }
    }

    private GameObject ClosestEnemy()
    {
        GameObject closest = null;
        // Looks for up to 8 enemy colliders within 1.75 units; only the slots this call filled
        // are read, since those left from earlier calls are not cleared.
        int count = Physics2D.OverlapCircleNonAlloc(transform.position, 1.75F, closeEnemies, LayerMask.GetMask("Enemy"));
        if (count > 0)
        {
            // The reference point starts one query radius away horizontally, so any collider whose
            // centre lies within 1.75 units horizontally can win. Only horizontal distance is
            // compared, and ties go to the later collider.
            Vector2 closestPosition = new Vector2(transform.position.x + 1.75f, transform.position.y + 1.75f);
            for (int i = 0; i < count; i++)
            {
                if (closeEnemies[i] != null && Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) <= Mathf.Abs(transform.position.x - closestPosition.x))
                {
                    closestPosition = closeEnemies[i].transform.position;
                    closest = closeEnemies[i].gameObject;
                }
            }
        }
        return closest;
    }

    private void UseFood()
	{
		// Fades the food sprite out while scaling it to 1 over one second, then resets it to a
		// tiny scale, white and hidden for the next use.
		useFood.SetActive(true);
		SpriteRenderer foodSpriteRenderer = useFood.GetComponent<SpriteRenderer>();
		foodSpriteRenderer.DOColor(new Color(1, 1, 1, 0), 1);
		useFood.transform.DOScale(new Vector3(1, 1, 1), 1).OnComplete(() =>
		{
			useFood.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
			foodSpriteRenderer.color = Color.white;
			useFood.SetActive(false);
		});
	}
}
