/*
 * Drives a companion caveman in a 2D scene: it follows the player, eats, fights nearby enemies,
 * lights campfires and walks out scripted tasks, draining and refilling a shared stamina value
 * along the way. Start caches components and global controllers, picks an animator skin layer and,
 * unless credits is set, starts a NodeCanvas state machine. The public Should* checks read shared
 * fields (stamina, damage, closestEnemy, currentTask, need) and the public coroutines act on them.
 * Update, collisions and DinosaurDamage write that state. ShouldKindle must run before Kindle
 * because it chooses buildPosition, and TargetX stores the station that CompleteTask later
 * reports.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class Sturdy : MonoBehaviour
{   
    /// <summary>
    /// dustCloud is a template that DustCloud copies at the template's own transform; bloodSplash
    /// is an existing object that BloodSplash switches on for 1.5 seconds.
    /// </summary>
    public GameObject dustCloud, bloodSplash;
    public ParticleSystem gotRock, gotWood, smell;
    public float walkSpeed, runSpeed;
    /// <summary>
    /// Stamina thresholds. staminaRun gates both ShouldRun and ShouldRest, staminaPick gates
    /// ShouldPick, and staminaAskFruit is where Update raises or clears the food request.
    /// </summary>
    public float staminaMax, staminaRun, staminaPick, staminaAskFruit;
    public GameObject askFruitImage;
    [Range(0.1f, 10f)]
    public float staminaRunDecrease;
    /// <summary>
    /// Multiplies the food count returned by ClearAtPOI in Pick before it is added to stamina.
    /// </summary>
    public float staminaFoodMultiplier;
    public float kindleTime;
    [Range(0.1f, 100f)]
    public float maxDistance;
    [Range(0.1f, 10f)]
    public float triggerDistance;
    [Range(0.1f, 10f)]
    public float pauseMin, pauseMax;
    public float dinosaurHitForceMultiplier = 10f, dinosaurHitBlood = 25f;
    [Range(0.1f, 100f)]
    public float boulderDamage;
    [Range(0.1f, 10f)]
    public float boulderMagnitudeMin;
    [Range(0.1f, 10f)]
    public float rockProjectileDamage;
    [Range(0.1f, 10f)]
    public float rockProjectileMagnitudeMin;

    [Range(0.1f, 1f)]
    public float chanceArnold, chanceZenlenor, chanceTrump;

    /// <summary>
    /// Food is raised when stamina drops to staminaAskFruit or lower, and cleared when it rises
    /// above it or fruit is eaten.
    /// </summary>
    public enum Need {
        Nothing,
        Food
    }

    /// <summary>
    /// ShouldCompleteTask is true for every value but FollowPlayer, yet CompleteTask only acts for
    /// MeetPlayer, ReachCave and ReachLair. TargetX has its own branches for StayAway, MeetPlayer,
    /// ReachCave and ReachLair, and the rest fall back to following.
    /// </summary>
    public enum Task {
        StayAway,
        DestroyRock,
        ReachWnS,
        MeetPlayer,
        ReachCave,
        CleanCamp,
        GatherResources,
        BuildCampfire,
        WaitForPlayer,
        ReachLair,
        DisableLair,
        FollowPlayer
    }

    Rigidbody2D rigidBody;
    SpriteRenderer spriteRenderer, playerSpriteRenderer;
    Color originalColor;
    Animator animator;
    CapsuleCollider2D capsuleCollider;
    AudioSource audioSource;
    TerrainController terrainController;
    InventoryController inventoryController;
    UIController uiController;
    AudioController audioController;
    GameController gameController;

    Need currentNeed = Need.Nothing;
    /// <summary>
    /// lastPoi is the POI most recently entered and is kept after leaving it. targetStation is
    /// chosen by TargetX for cave and lair tasks. buildPosition is chosen by ShouldKindle.
    /// </summary>
    POI lastPoi, targetStation, buildPosition;
    Task currentTask = Task.FollowPlayer;

    /// <summary>
    /// damage is a pending hit that Hurt applies and zeroes. hitSince only grows while below 5, so
    /// it stops just above 5.
    /// </summary>
    float damage, hitSince;
    /// <summary>
    /// Reused buffer for the enemy overlap query, so ClosestEnemy allocates no array each frame.
    /// </summary>
    Collider2D[] closeEnemies = new Collider2D[8];
    GameObject closestEnemy;
    /// <summary>
    /// Drained by running and hits, refilled by food and fruit; a value below 0 makes ShouldDie
    /// true.
    /// </summary>
    public float stamina;

    /// <summary>
    /// When true, Start does not start the state machine.
    /// </summary>
    public bool credits;

    void Start()
    {
        rigidBody = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalColor = spriteRenderer.color;
        animator = GetComponent<Animator>();
        capsuleCollider = GetComponent<CapsuleCollider2D>();
        audioSource = GetComponent<AudioSource>();
        terrainController = Controllers.terrainController;
        inventoryController = Controllers.inventoryController;
        uiController = Controllers.uiController;
        audioController = Controllers.audioController;
        gameController = Controllers.gameController;
        // playerSpriteRenderer is only set when a game controller exists, and the follow branch of
        // TargetX reads it.
        if (gameController != null) playerSpriteRenderer = gameController.player.GetComponent<SpriteRenderer>();
        stamina = staminaMax;

        // Weighted pick of the sprite layer. The roll is uniform over the sum of the three
        // chances. For example, with 0.5, 0.3 and 0.2, a roll of 0.6 selects "Zenlenor" and 0.85
        // selects "Trump". A roll at or below chanceArnold leaves the default layers untouched.
        float chance = UnityEngine.Random.Range(0f, chanceArnold+chanceZenlenor+chanceTrump);
        if(chance > chanceArnold){
            if(chance < chanceArnold+chanceZenlenor){
                animator.SetLayerWeight(animator.GetLayerIndex("Zenlenor"), 1f);
            }else{
                animator.SetLayerWeight(animator.GetLayerIndex("Trump"), 1f);
            }
        }

        // Starting the behaviour last means every reference and the full stamina are ready before
        // the first state runs.
        if (!credits) GetComponent<NodeCanvas.StateMachines.FSMOwner>().StartBehaviour();
    }
    
    void Update()
    {
        if (hitSince < 5) hitSince += Time.deltaTime;
        // Refreshed every frame so ShouldAttack, Attack and AttackAnim all use the current nearest
        // enemy.
        closestEnemy = ClosestEnemy();

        // The two branches act only on a change, so the fruit icon is toggled once per crossing
        // and not every frame.
        if (currentNeed == Need.Nothing && stamina <= staminaAskFruit)
        {
            askFruitImage.SetActive(true);
            currentNeed = Need.Food;
        }
        else if (currentNeed == Need.Food && stamina > staminaAskFruit)
        {
            askFruitImage.SetActive(false);
            currentNeed = Need.Nothing;
        }
    }

    /// <summary>
    /// Only objects on the POI layer count; entering one overwrites lastPoi, and leaving it does
    /// not clear it.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("POI")) lastPoi = collision.gameObject.GetComponent<POI>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        float magnitude = collision.relativeVelocity.magnitude;
        // Collectables are told apart by exact object name; any other name on this layer is
        // ignored.
        if(collision.gameObject.layer == LayerMask.NameToLayer("Collectable"))
        {
            if (collision.gameObject.name == "rock")
            {
                Destroy(collision.gameObject);
                inventoryController.AddRock();
                gotRock.Play();
                audioController.Play("Collect");
            }
            else if (collision.gameObject.name == "wood")
            {
                Destroy(collision.gameObject);
                inventoryController.AddWood();
                gotWood.Play();
                audioController.Play("Collect");
            }
            else if (collision.gameObject.name == "fruit")
            {
                GotFruit();
                Destroy(collision.gameObject);
            }
        }
        else if(collision.gameObject.layer == LayerMask.NameToLayer("Boulder"))
        {
            // damage is assigned rather than added, so a second hit before Hurt runs replaces the
            // first.
            if(collision.relativeVelocity.magnitude > boulderMagnitudeMin) damage = magnitude * boulderDamage;
        }
    }

    /// <summary>
    /// Each *Anim method plays a sound through the caveman's own AudioSource; RunAnim also spawns a
    /// dust cloud.
    /// </summary>
    public void WalkAnim()
    {
        audioController.PlayAtSource("Walk", audioSource);
    }

    public void RunAnim()
    {
        audioController.PlayAtSource("Run", audioSource);
        StartCoroutine(DustCloud());
    }

    public void HurtAnim()
    {
        audioController.PlayAtSource("Hurt", audioSource);
    }

    public void PickAnim()
    {
        audioController.PlayAtSource("Eat", audioSource);
    }

    public void KindleAnim()
    {
        audioController.PlayAtSource("Kindle", audioSource);
    }

    /// <summary>
    /// Applies the hit to whatever closestEnemy is at the moment of the call. A Dinosaur is checked
    /// first, then a Plant, and objects with neither take nothing.
    /// </summary>
    public void AttackAnim()
    {
        if (closestEnemy != null)
        {
            Dinosaur dinosaur = closestEnemy.GetComponent<Dinosaur>();
            if (dinosaur != null)
            {
                audioController.PlayAtSource("Cludgel Hit", audioSource);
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
    }

    public bool NeedNothing()
    {
        return currentNeed == Need.Nothing;
    }

    public void SetTask(Task task)
    {
        currentTask = task;
    }

    /// <summary>
    /// Shows blood and replaces any pending damage, which Hurt applies once ShouldHurt sees it.
    /// </summary>
    public void DinosaurDamage(float amount)
    {
        StartCoroutine(BloodSplash());
        damage = amount;
    }

    /// <summary>
    /// Acts only while the caveman is asking for food and the player holds at least one fruit. Each
    /// gift counts toward fruitsGiven. The flag checks unlock achievements 15, 16 and 17 at 5, 10
    /// and 25 gifts, each only once, even if several thresholds are passed in one call.
    /// </summary>
    public void Receive()
    {
        if(currentNeed == Need.Food && inventoryController.Fruits() > 0)
        {
            inventoryController.GiveFruit(transform.position);

            //stats
            Controllers.settingsController.stats.fruitsGiven++;
            if(!Controllers.settingsController.achievements.use5fruits && Controllers.settingsController.stats.fruitsGiven >= 5){
                Controllers.uiController.Achievement(15);
                Controllers.settingsController.achievements.use5fruits = true;
                Controllers.settingsController.StoreAchievements(15);
            }
            if(!Controllers.settingsController.achievements.use10fruits && Controllers.settingsController.stats.fruitsGiven >= 10){
                Controllers.uiController.Achievement(16);
                Controllers.settingsController.achievements.use10fruits = true;
                Controllers.settingsController.StoreAchievements(16);
            }
            if(!Controllers.settingsController.achievements.use25fruits && Controllers.settingsController.stats.fruitsGiven >= 25){
                Controllers.uiController.Achievement(17);
                Controllers.settingsController.achievements.use25fruits = true;
                Controllers.settingsController.StoreAchievements(17);
            }

            GotFruit();
        }
    }

    /// <summary>
    /// Darkens the sprite and tweens it to white over 8 seconds. While the red channel stays below
    /// 1, Walk, Run and Kindle move at half speed.
    /// </summary>
    public void GotPoo()
    {
        smell.Play();
        spriteRenderer.color = new Color(0.1f, 0.1f, 0f);
        spriteRenderer.DOColor(Color.white, 8);

        //stats
        Controllers.settingsController.stats.poo++;
    }

    public bool ShouldCompleteTask()
    {
        return currentTask != Task.FollowPlayer;
    }

    public bool ShouldPick()
    {
        return stamina < staminaPick && capsuleCollider.IsTouchingLayers(LayerMask.GetMask("Food"));
    }

    public bool ShouldRun()
    {
        // Measures horizontal distance only; the height gap to the player is ignored.
        return stamina > staminaRun && Mathf.Abs(transform.position.x - gameController.player.transform.position.x) > maxDistance;
    }

    public bool ShouldRest()
    {
        // Uses the same threshold as ShouldRun, so stamina exactly equal to staminaRun neither
        // rests nor runs.
        return stamina < staminaRun;
    }

    public bool ShouldAttack()
    {
        // At stamina 0 the caveman is still alive (ShouldDie needs below 0) but no longer attacks.
        return closestEnemy != null && stamina > 0;
    }

    /// <summary>
    /// Has a side effect: it stores the chosen spot in buildPosition for Kindle. Rain or a failed
    /// inventory check returns false before any spot is chosen.
    /// </summary>
    public bool ShouldKindle()
    {
        if (Controllers.timeController.raining || !Controllers.inventoryController.CampfireCheck()) return false;
        buildPosition = terrainController.CampfireNext();
        return buildPosition != null;
    }

    public bool ShouldHurt()
    {
        return damage > 0;
    }

    public bool ShouldDie()
    {
        return stamina < 0;
    }
    
    /// <summary>
    /// Clears the movement flags, then waits a random time between pauseMin and pauseMax.
    /// </summary>
    public IEnumerator Idle()
    {
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        animator.SetBool("isKindle", false);

        yield return new WaitForSeconds(UnityEngine.Random.Range(pauseMin, pauseMax));
    }
    
    /// <summary>
    /// MeetPlayer runs to within 2 units of the player's position sampled once. ReachCave and
    /// ReachLair first run to within 1 unit of the player's live position, show a prompt and pause,
    /// then let TargetX choose and point at a station and run to within 2 units of it. Any other
    /// task ends at once without reporting.
    /// </summary>
    public IEnumerator CompleteTask()
    {
        switch (currentTask)
        {
            case Task.MeetPlayer:
                animator.SetBool("isWalk", false);
                animator.SetBool("isRun", true);
                float targetMP = TargetX();
                spriteRenderer.flipX = transform.position.x > targetMP;
                while (transform.position.x < targetMP - 2 || transform.position.x > targetMP + 2)
                {
                    // Only the horizontal velocity is driven; the vertical part is kept so gravity
                    // and jumps still apply.
                    rigidBody.velocity = new Vector2(transform.position.x < targetMP ? runSpeed : -runSpeed, rigidBody.velocity.y);
                    stamina -= Time.deltaTime * staminaRunDecrease;
                    yield return null;
                }
                animator.SetBool("isRun", false);

                gameController.TaskCompleted(currentTask, null);
                break;

            case Task.ReachCave:
                uiController.Pointer(null, null);

                animator.SetBool("isWalk", false);
                animator.SetBool("isRun", true);
                spriteRenderer.flipX = transform.position.x > gameController.player.transform.position.x;
                while (transform.position.x < gameController.player.transform.position.x - 1 ||
                    transform.position.x > gameController.player.transform.position.x + 1)
                {
                    rigidBody.velocity = new Vector2(transform.position.x < gameController.player.transform.position.x ? runSpeed : -runSpeed, rigidBody.velocity.y);
                    stamina -= Time.deltaTime * staminaRunDecrease;
                    yield return null;
                }
                animator.SetBool("isRun", false);

                Controllers.uiController.ShowTextTopTime("FOLLOW THE ALPHA CAVEMAN\n(hold FIRE-3 [SHIFT] to RUN)", 5, "");
                yield return new WaitForSeconds(UnityEngine.Random.Range(pauseMin, pauseMax));

                animator.SetBool("isRun", true);
                float targetC = TargetX();
                spriteRenderer.flipX = transform.position.x > targetC;
                while (transform.position.x < targetC - 2 || transform.position.x > targetC + 2)
                {
                    rigidBody.velocity = new Vector2(transform.position.x < targetC ? runSpeed : -runSpeed, rigidBody.velocity.y);
                    stamina -= Time.deltaTime * staminaRunDecrease;
                    yield return null;
                }
                animator.SetBool("isRun", false);

                gameController.TaskCompleted(currentTask, targetStation);
                break;

            case Task.ReachLair:
                uiController.Pointer(null, null);

                animator.SetBool("isWalk", false);
                animator.SetBool("isRun", true);
                spriteRenderer.flipX = transform.position.x > gameController.player.transform.position.x;
                while (transform.position.x < gameController.player.transform.position.x - 1 ||
                    transform.position.x > gameController.player.transform.position.x + 1)
                {
                    rigidBody.velocity = new Vector2(transform.position.x < gameController.player.transform.position.x ? runSpeed : -runSpeed, rigidBody.velocity.y);
                    stamina -= Time.deltaTime * staminaRunDecrease;
                    yield return null;
                }
                animator.SetBool("isRun", false);

                Controllers.uiController.ShowTextTopTime("FOLLOW THE ALPHA CAVEMAN", 5, "");
                yield return new WaitForSeconds(UnityEngine.Random.Range(pauseMin, pauseMax));

                animator.SetBool("isRun", true);
                float targetLair = TargetX();
                spriteRenderer.flipX = transform.position.x > targetLair;
                while (transform.position.x < targetLair - 2 || transform.position.x > targetLair + 2)
                {
                    rigidBody.velocity = new Vector2(transform.position.x < targetLair ? runSpeed : -runSpeed, rigidBody.velocity.y);
                    stamina -= Time.deltaTime * staminaRunDecrease;
                    yield return null;
                }
                animator.SetBool("isRun", false);

                gameController.TaskCompleted(currentTask, targetStation);
                break;
        }
    }

    /// <summary>
    /// Walks to within 0.25 units of a fresh TargetX result at no stamina cost.
    /// </summary>
    public IEnumerator Walk()
    {
        float target = TargetX();
        spriteRenderer.flipX = transform.position.x > target;
        animator.SetBool("isWalk", true);
        while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
        {
            // With walkSpeed 3 the caveman walks at 1.5 while the poo tint keeps red below 1.
            float speed = spriteRenderer.color.r < 1 ? walkSpeed / 2 : walkSpeed;
            rigidBody.velocity = new Vector2(transform.position.x < target ? speed : -speed, rigidBody.velocity.y);
            yield return null;
        }
    }
    
    /// <summary>
    /// Same as Walk but at run speed, costing stamina every frame until within 0.25 units.
    /// </summary>
    public IEnumerator Run()
    {
        animator.SetBool("isRun", true);
        animator.SetBool("isWalk", false);

        float target = TargetX();
        spriteRenderer.flipX = transform.position.x > target;
        while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
        {
            float speed = spriteRenderer.color.r < 1 ? runSpeed / 2 : runSpeed;
            rigidBody.velocity = new Vector2(transform.position.x < target ? speed : -speed, rigidBody.velocity.y);
            stamina -= Time.deltaTime * staminaRunDecrease;
            yield return null;
        }
        animator.SetBool("isRun", false);
    }

    /// <summary>
    /// Only a food POI that was the last one entered yields food. Clamping with the current stamina
    /// as minimum means eating never lowers it. Example: stamina 40, food 3, multiplier 10, max 100
    /// gives 70; a negative food count skips the gain.
    /// </summary>
    public IEnumerator Pick()
    {
        animator.SetBool("isWalk", false);

        if(lastPoi != null && lastPoi.type == PoiType.Food)
        {            
            animator.SetTrigger("doPick");
            yield return new WaitForSeconds(0.2f);

            int food = terrainController.ClearAtPOI(lastPoi);
            if (food >= 0 ) stamina = Mathf.Clamp(stamina + (food * staminaFoodMultiplier), stamina, staminaMax);
        }
    }

    /// <summary>
    /// Faces the enemy and triggers the attack. After one frame the animator has moved on from the
    /// trigger, so the layer 0 state length it reports sets how long to wait.
    /// </summary>
    public IEnumerator Attack()
    {
        if(closestEnemy != null)
        {
            spriteRenderer.flipX = closestEnemy.transform.position.x < transform.position.x;

            animator.SetBool("isWalk", false);
            animator.SetBool("isRun", false);
            animator.SetBool("isKindle", false);

            animator.SetTrigger("doAttack");
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        }
    }

    /// <summary>
    /// Runs to within 2 units of buildPosition without spending stamina, then walks to within 0.1
    /// and stops. The inventory is checked again on arrival, and rain once more after kindleTime,
    /// so either can still cancel the fire.
    /// </summary>
    public IEnumerator Kindle()
    {
        if(buildPosition != null)
        {
            animator.SetBool("isWalk", false);
            animator.SetBool("isRun", true);

            spriteRenderer.flipX = transform.position.x > buildPosition.transform.position.x;
            while (transform.position.x < buildPosition.transform.position.x-2 || transform.position.x > buildPosition.transform.position.x+2)
            {
                float speed = spriteRenderer.color.r < 1 ? runSpeed / 2 : runSpeed;
                rigidBody.velocity = new Vector2(transform.position.x < buildPosition.transform.position.x ? speed : -speed, rigidBody.velocity.y);
                yield return null;
            }

            animator.SetBool("isRun", false);
            animator.SetBool("isWalk", true);
            while (transform.position.x < buildPosition.transform.position.x - 0.1f || transform.position.x > buildPosition.transform.position.x + 0.1f)
            {
                float speed = spriteRenderer.color.r < 1 ? walkSpeed / 2 : walkSpeed;
                rigidBody.velocity = new Vector2(transform.position.x < buildPosition.transform.position.x ? speed : -speed, rigidBody.velocity.y);
                yield return null;
            }

            animator.SetBool("isWalk", false);
            rigidBody.velocity = Vector2.zero;

            if (inventoryController.CampfireCheck())
            {
                animator.SetBool("isKindle", true);
                yield return new WaitForSeconds(kindleTime);
                if (!Controllers.timeController.raining) terrainController.Campfire(buildPosition);
                else Debug.Log("Can't build campfire because it's raining");
            }
        }
        else Debug.Log("buildPosition NULL");
    }

    /// <summary>
    /// Applies the pending damage once and clears it, so ShouldHurt turns false before the hurt
    /// animation ends.
    /// </summary>
    public IEnumerator Hurt()
    {
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        animator.SetBool("isKindle", false);

        stamina -= damage;
        damage = 0;
        animator.SetTrigger("doHurt");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    /// <summary>
    /// Moving to the Default layer takes the caveman out of layer-based checks at once. After 3
    /// seconds the sprite fades over 2 seconds. Only then are the UI cleared, the tutorial ended,
    /// the WnS activated, weather started, the kill counted and the object destroyed.
    /// </summary>
    public IEnumerator Death()
    {
        gameObject.layer = LayerMask.NameToLayer("Default");
        animator.SetTrigger("doDeath");
        yield return new WaitForSeconds(3);
        spriteRenderer.DOColor(new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0f), 2).OnComplete( () => {
            uiController.Arnold(null); uiController.Pointer(null, null);
            if(gameController.tutorial){ 
                Controllers.audioController.PlayOneShot("Death");
                Controllers.uiController.ShowTextTopTime("THE 1st ALPHA CAVEMAN IS DEAD,\nTUTORIAL CAN'T CONTINUE", 5, "");
            }
            gameController.tutorial = false; gameController.ActivateWnS(); Controllers.timeController.StartWeather();
            
            //stats
            Controllers.settingsController.stats.arnoldsKilled++;

            Destroy(gameObject);
        });
    }

    IEnumerator DustCloud()
    {
        // The cloud is spawned at the prefab's own stored position and rotation, then removed
        // after 2 seconds, even if the caveman is gone sooner.
        GameObject dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);
        Destroy(dust, 2f);
        yield break;
    }

    /// <summary>
    /// Tweens to the target for 0.1 seconds, then back to the color recorded in Start.
    /// </summary>
    IEnumerator FlashColor(Color target)
    {
        spriteRenderer.DOColor(target, 0.1f);
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.DOColor(originalColor, 0.1f);
    }

    /// <summary>
    /// Refills stamina to the maximum and clears the food request at once instead of waiting for
    /// Update, then flashes red.
    /// </summary>
    void GotFruit()
    {
        stamina = staminaMax;
        if (currentNeed == Need.Food)
        {
            askFruitImage.SetActive(false);
            currentNeed = Need.Nothing;
        }
        StartCoroutine(FlashColor(Color.red));
    }

    /// <summary>
    /// Chooses the x to move toward for the current task. StayAway aims 50 units past the player on
    /// the caveman's own side: caveman at 10 and player at 20 gives -30. Cave and lair tasks look
    /// for a station near a point 20 units left or right at random, storing it and pointing the UI
    /// at it.
    /// </summary>
    float TargetX()
    {
        float target;
        if(currentTask == Task.StayAway)
        {
            target = gameController.player.transform.position.x + (transform.position.x < gameController.player.transform.position.x ? -50 : 50);
        }
        else if (currentTask == Task.MeetPlayer)
        {
            target = gameController.player.transform.position.x;
        }
        else if (currentTask == Task.ReachCave)
        {
            targetStation = terrainController.PoiCloseToX(transform.position.x + 20 * (UnityEngine.Random.Range(0f, 1f) < 0.5f ? -1:1), PoiType.Cave);
            uiController.Pointer(targetStation.element, gameController.player);
            target = targetStation.transform.position.x;
        }
        else if (currentTask == Task.ReachLair)
        {
            targetStation = terrainController.PoiUnsafeCloseToX(transform.position.x + 20 * (UnityEngine.Random.Range(0f, 1f) < 0.5f ? -1:1), PoiType.Lair);
            uiController.Pointer(targetStation.element, gameController.player);
            target = targetStation.transform.position.x;
        }
        else
        {
            // If more than 5 units away, the caveman heads about 2 units in front of where the
            // player faces, with up to 0.5 of jitter. Otherwise it picks a random spot 2 to
            // maxDistance units on the side the player faces, left when flipX is set.
            if(Mathf.Abs(transform.position.x - gameController.player.transform.position.x) > 5)
            {
                target = gameController.player.transform.position.x + (playerSpriteRenderer.flipX ? -2 : 2) + UnityEngine.Random.Range(-0.5f, 0.5f);
            }else if (playerSpriteRenderer.flipX)
            {
                target = UnityEngine.Random.Range(gameController.player.transform.position.x - maxDistance, gameController.player.transform.position.x - 2);
            }
            else
            {
                target = UnityEngine.Random.Range(gameController.player.transform.position.x + 2, gameController.player.transform.position.x + maxDistance);
            }
        }

        // Keeps the target 2 units inside the terrain edges: with xRight 100, a target of 99
        // becomes 98.
        if (target > terrainController.xRight-2) target = terrainController.xRight - 2;
        else if(target < terrainController.xLeft+2) target = terrainController.xLeft + 2;

        return target;
    }

    /// <summary>
    /// Picks the enemy nearest by horizontal distance and returns null when none is found.
    /// </summary>
    GameObject ClosestEnemy()
    {
        GameObject closest = null;
        // Only enemies within 1.75 units are considered, and at most 8 colliders are written into
        // the buffer; only the slots this call filled are read.
        int count = Physics2D.OverlapCircleNonAlloc(transform.position, 1.75f, closeEnemies, LayerMask.GetMask("Enemy"));
        if (count > 0)
        {
            // The start point is 2 units to the side, farther than the 1.75 radius, so the first
            // collider found always beats it.
            Vector2 confronto = new Vector2(transform.position.x + 2, transform.position.y + 2);
            for (int i = 0; i < count; i++)
            {
                // With <=, a later collider at equal distance wins the tie.
                if (closeEnemies[i] != null && Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) <= Mathf.Abs(transform.position.x - confronto.x))
                {
                    confronto = closeEnemies[i].transform.position;
                    closest = closeEnemies[i].gameObject;
                }
            }
        }
        return closest;
    }

    /// <summary>
    /// Shows the blood effect for 1.5 seconds; overlapping calls each turn it off when their own
    /// timer ends.
    /// </summary>
    IEnumerator BloodSplash()
    {
        bloodSplash.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        bloodSplash.SetActive(false);
    }
}
