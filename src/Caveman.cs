using System.Collections;
using UnityEngine;
using DG.Tweening;

public class Caveman : MonoBehaviour
{
  public enum Action { Idle, Stare, Walk, Run };
  public enum Need { Nothing, Rock, Wood, Fruit } 
  
  // Particles
  public GameObject dustCloud;
  public GameObject bloodSplash;
  public GameObject smoke;
  public ParticleSystem gotRock;
  public ParticleSystem gotWood;
  public ParticleSystem smell;

  // Movement variables
  public float walkSpeed;
	public float runSpeed;
  public float staminaMax;
  public float staminaRun;
  public float staminaPick;
  public float staminaAskFruit;
  /// <summary>
  /// Stamina lost per second while the Run action moves.
  /// </summary>
  [Range(0.1f, 10f)] public float staminaRunDecrease;
  public float staminaFoodMultiplier;
  public float staminaEgg;
  /// <summary>
  /// Range of the random step TargetX takes toward its goal; moveMin is also how far Escape runs
  /// and moveMax how far past it Escape retargets.
  /// </summary>
  [Range(0.1f, 100f)] public float moveMin;
  [Range(0.1f, 100f)] public float moveMax;
  [Range(0.1f, 10f)] public float pauseMin;
  [Range(0.1f, 10f)] public float pauseMax;
  /// <summary>
  /// Horizontal distance from the player at which Stare stops approaching.
  /// </summary>
  [Range(0.1f, 10f)] public float stareDistance;
  [Range(0.1f, 1000f)] public float playerMinDistance;
  [Range(0.1f, 1000f)] public float playerMaxDistance;
  public int rocksStartMin;
  public int rocksStartMax;
  public int woodsStartMin;
  public int woodsStartMax;
  public int rocksMin;
  public int woodsMin;
  [Range(0.1f, 10f)] public float kindleTime;
  /// <summary>
  /// Relative weights, not probabilities: Idle picks Walk with chanceWalk / (chanceWalk +
  /// chanceRun).
  /// </summary>
  [Range(0.1f, 1f)] public float chanceWalk;
  [Range(0.1f, 1f)] public float chanceRun;
  /// <summary>
  /// Shared radius for the enemy search, the upper bound of the stare range and the campfire reach
  /// in ShouldKindle.
  /// </summary>
  [Range(0.1f, 10f)] public float triggerDistance;

  // Attack variables
	public GameObject rockProjectilePrefab;
  [Range(0.1f, 20f)] public float rockProjectileDistance;
  [Range(0.1f, 5f)] public float rockProjectileOffset;
  [Range(0.1f, 5f)] public float rockProjectileTime;
  public GameObject torchProjectilePrefab;
  [Range(0.1f, 20f)] public float torchProjectileDistance;
  [Range(0.1f, 5f)] public float torchProjectileOffset;
  [Range(0.1f, 5f)] public float torchProjectileTime;

  // Hurt variables
  [Range(0.1f, 100f)] public float boulderDamage;
  [Range(0.1f, 10f)] public float boulderMagnitudeMin;
  [Range(0.1f, 10f)] public float rockProjectileDamage;
  [Range(0.1f, 10f)] public float rockProjectileMagnitudeMin;
	public float dinosaurHitBlood = 25f;
  public float dinosaurHitForceMultiplier = 10f;
  
  // Need variables
  public GameObject friendshipImage;
  public float friendshipTarget;
  [Range(0.1f, 10f)] public float friendshipDecrease;
  [Range(0.1f, 100f)] public float friendshipRocks;
  [Range(0.1f, 100f)] public float friendshipWoods;
  [Range(0.1f, 100f)] public float friendshipFruit;
  public GameObject askRocksImage;
  public GameObject askWoodImage;
  public GameObject askFruitImage;

	// Components
	Rigidbody2D rigidBody;
  SpriteRenderer spriteRenderer;
  Color originalColor;
	Animator animator;
  CapsuleCollider2D capsuleCollider;
  AudioSource audioSource;
  
  // References
  TerrainController terrainController;
  InventoryController inventoryController;
  AudioController audioController;
  GameController gameController;

  // States
  Action currentAction;
  /// <summary>
  /// Pending hit amount; each new hit overwrites it, and Hurt applies and clears it.
  /// </summary>
  float damage = 0f;
  Need currentNeed = Need.Nothing;

	// POIs
	POI targetPoi;
	POI lastPoi;
  POI campfirePoi;

  // Others
  SpriteRenderer friendshipSprite;
  GameObject closestEnemy;
  /// <summary>
  /// Fixed buffer for the enemy overlap query; enemies beyond the eighth found are ignored.
  /// </summary>
  readonly Collider2D[] closeEnemies = new Collider2D[8];
  float hitSince;

  // Hidden variables
  public float stamina;
  public float friendship;
  public int rocks;
  public int woods;
  public int torches;

  // Misc
  bool shouldStand = false;
  public bool credits;

	// Use this for initialization
	void Start ()
	{
    rigidBody = GetComponent<Rigidbody2D>();
    spriteRenderer = GetComponent<SpriteRenderer>();
    originalColor = spriteRenderer.color;
    animator = GetComponent<Animator>();
    capsuleCollider = GetComponent<CapsuleCollider2D>();
    audioSource = GetComponent<AudioSource>();
    friendshipSprite = friendshipImage.GetComponent<SpriteRenderer>();

    terrainController = Controllers.terrainController;
    inventoryController = Controllers.inventoryController;
    audioController = Controllers.audioController;
    gameController = Controllers.gameController;

    stamina = staminaMax;
    // The int overload of Random.Range excludes its maximum, so the +1 makes the configured
    // maximum reachable.
    rocks = Random.Range(rocksStartMin, rocksStartMax + 1);
    woods = Random.Range(woodsStartMin, woodsStartMax + 1);
    
    // Index 1 to poisCount - 2, so the first and last POI are never the starting goal; with no
    // terrain controller targetPoi stays null.
    if (terrainController != null)
		  targetPoi = terrainController.PoiAtIndex(Random.Range(1, terrainController.poisCount - 1));

    // Credits cavemen never start the state machine, so only their Update and collision handling
    // run.
    if (!credits)
      GetComponent<NodeCanvas.StateMachines.FSMOwner>().StartBehaviour();
	}

  void Update()
  {
    if (hitSince < 5f)
      hitSince += Time.deltaTime;

    Ask();

    // The upper clamp is the current value, so friendship can only fall here and stops at 0; at
    // friendshipDecrease 2 and a 0.5 s frame it drops by 1.
    friendship = Mathf.Clamp(friendship - Time.deltaTime * friendshipDecrease, 0f, friendship);
    // Friendship above the target counts as full: with target 10, friendship 5 gives alpha 0.5 and
    // friendship 30 gives 1.
    var alpha = Mathf.Clamp(friendship, 0f, friendshipTarget) / friendshipTarget;
    var color = friendshipSprite.color;
    color.a = alpha;
    friendshipSprite.color = color;

    closestEnemy = ClosestEnemy();
  }

  void OnTriggerEnter2D(Collider2D collision) 
  {
    if (collision.gameObject.layer == LayerMask.NameToLayer("POI"))
    {
      lastPoi = collision.gameObject.GetComponent<POI>();

      if (lastPoi.safe != null)
        campfirePoi = lastPoi.safe;
    }
	}

	void OnCollisionEnter2D(Collision2D collision) 
	{
    // Impact speed of the hit, used to scale projectile and boulder damage.
    var vel = collision.relativeVelocity.magnitude;

    if (collision.gameObject.layer == LayerMask.NameToLayer("Collectable"))
    {
      // Collectables are told apart by GameObject name only.
      if (collision.gameObject.name == "rock")
      {
        // A rock that counts as harmful must carry a Projectile component, read only once it is
        // faster than the minimum; it hurts and is still collected.
        if (vel > rockProjectileMagnitudeMin && !collision.gameObject.GetComponent<Projectile>().harmless)
          damage = vel * rockProjectileDamage;

        gotRock.Play();
        rocks++;
      }
      else if (collision.gameObject.name == "wood")
      {
        gotWood.Play();
        woods++;
      }
      else if (collision.gameObject.name == "fruit")
      {
        StartCoroutine(FlashColor(Color.red));
        GotFruit();
      }

      // Every collectable is consumed on contact, whatever its name.
      Destroy(collision.gameObject);
    }
    else if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder"))
      if (collision.relativeVelocity.magnitude > boulderMagnitudeMin)
        damage = vel * boulderDamage;
  }

  // State machine
  public void WalkAnim()
  {
    audioController.PlayAtSource("Walk", audioSource);
  }

  public void RunAnim()
  {
    audioController.PlayAtSource("Run", audioSource);
    StartCoroutine(DustCloud());
  }

  public void KindleAnim()
  {
    audioController.PlayAtSource("Kindle", audioSource);
  }

  public void HurtAnim()
  {
    audioController.PlayAtSource("Hurt", audioSource);
  }

  public void PickAnim()
  {
    audioController.PlayAtSource("Eat", audioSource);
  }

  public void AttackAnim()
  {
    // Without a cached enemy the throw is skipped entirely.
    if (closestEnemy != null)
    {
      audioController.PlayAtSource("Throw", audioSource);

      if (torches > 0)
      {
        torches--;

        var torch = Instantiate(
          torchProjectilePrefab, 
          new Vector2(
            transform.position.x + (closestEnemy.transform.position.x < transform.position.x ? -0.5f : 0.5f), 
            transform.position.y),
            Quaternion.identity);
        torch.name = "torch";
  
        var distance = torchProjectileDistance + Random.Range(-torchProjectileOffset, torchProjectileOffset);
        // Torch height gets its own random offset; the rock throw aims straight at the enemy's
        // height.
        var targetY = closestEnemy.transform.position.y - transform.position.y + Random.Range(-torchProjectileOffset, torchProjectileOffset);

        torch.GetComponent<Projectile>().Throw(
          closestEnemy.transform.position.x < transform.position.x ? -distance : distance, 
            targetY,
            torchProjectileTime);

        // When the last torch is thrown, the torch animation layer and smoke are switched off.
        if (torches <= 0)
        {
          animator.SetLayerWeight(animator.GetLayerIndex("Torch"), 0f);
          smoke.SetActive(false);
        }
      }
      else
      {
        rocks--;
        var rock = Instantiate(
          rockProjectilePrefab, 
          new Vector2(
            transform.position.x + (closestEnemy.transform.position.x < transform.position.x ? -0.5f : 0.5f), 
            transform.position.y),
            Quaternion.identity);
        rock.name = "rock";
        rock.layer = LayerMask.NameToLayer("Projectile");
  
        var distance = rockProjectileDistance + Random.Range(-rockProjectileOffset, rockProjectileOffset);
        var targetY = closestEnemy.transform.position.y - transform.position.y;

        rock.GetComponent<Projectile>().Throw(
          closestEnemy.transform.position.x < transform.position.x ? -distance : distance, 
            targetY,
            rockProjectileTime);
      }
    }
  }

  // Injections
  public void StartWaiting()
  {
    shouldStand = true;
  }

  /// <summary>
  /// The need checks mirror currentNeed, which Ask recomputes every frame.
  /// </summary>
  public bool NeedNothing()
  {
    return currentNeed == Need.Nothing;
  }

  public bool NeedRock()
  {
    return currentNeed == Need.Rock;
  }

  public bool NeedWood()
  {
    return currentNeed == Need.Wood;
  }

  public bool NeedFruit()
  {
    return currentNeed == Need.Fruit;
  }

  public void DinosaurDamage(float amount)
  {
    StartCoroutine(BloodSplash());
    // Replaces any pending damage rather than adding to it.
    damage = amount;
  }

  public void Receive()
  {
    // Each call hands over at most one package, and only if the player's inventory holds a full
    // one.
    if (currentNeed != Need.Nothing)
    {
      if (currentNeed == Need.Rock && inventoryController.Rocks() >= inventoryController.packageRocks)
      {
        inventoryController.GiveRocks(transform.position);
        gotRock.Play();
        Controllers.settingsController.stats.rocksGiven += inventoryController.packageRocks;
        rocks += inventoryController.packageRocks;
        friendship += friendshipRocks;
        // The need clears only once the minimum is reached: with rocksMin 5, rocks 1 and packages
        // of 3, the first delivery leaves 4 and still asking, the second reaches 7 and clears it.
        if (rocks >= rocksMin)
        {
          askRocksImage.SetActive(false);
          currentNeed = Need.Nothing;
        }
      }
      else if (currentNeed == Need.Wood && inventoryController.Woods() >= inventoryController.packageWoods)
      {
        inventoryController.GiveWood(transform.position);
        gotWood.Play();
        Controllers.settingsController.stats.woodsGiven += inventoryController.packageWoods;
        woods += inventoryController.packageWoods;
        friendship += friendshipWoods;
        if (woods >= woodsMin)
        {
          askWoodImage.SetActive(false);
          currentNeed = Need.Nothing;
        }
      }
      else if (currentNeed == Need.Fruit && inventoryController.Fruits() > 0)
      {
        inventoryController.GiveFruit(transform.position);
        StartCoroutine(FlashColor(Color.red));
        Controllers.settingsController.stats.fruitsGiven += 1;
        // Each fruit achievement is granted once, guarded by its stored flag, at 5, 10 and 25
        // fruits given.
        if (!Controllers.settingsController.achievements.use5fruits && Controllers.settingsController.stats.fruitsGiven >= 5)
        {
          Controllers.uiController.Achievement(15);
          Controllers.settingsController.achievements.use5fruits = true;
          Controllers.settingsController.StoreAchievements(15);
        }
        if (!Controllers.settingsController.achievements.use10fruits && Controllers.settingsController.stats.fruitsGiven >= 10)
        {
          Controllers.uiController.Achievement(16);
          Controllers.settingsController.achievements.use10fruits = true;
          Controllers.settingsController.StoreAchievements(16);
        }
        if (!Controllers.settingsController.achievements.use25fruits && Controllers.settingsController.stats.fruitsGiven >= 25)
        {
          Controllers.uiController.Achievement(17);
          Controllers.settingsController.achievements.use25fruits = true;
          Controllers.settingsController.StoreAchievements(17);
        }
        GotFruit();
        askFruitImage.SetActive(false);
        currentNeed = Need.Nothing;
      }
    }
  }

  public void GotPoo()
  {
    smell.Play();
    // Red channel 0.1 halves walk and run speed in the movement loops until the tween brings red
    // back to full.
    spriteRenderer.color = new Color(0.1f, 0.1f, 0f);
    spriteRenderer.DOColor(Color.white, 8f);
    Controllers.settingsController.stats.poo += 1;
  }

  public bool ShouldStand()
  {
    return shouldStand;
  }

  public bool ShouldStare()
  {
    // Stares only while the horizontal gap is strictly between stareDistance and triggerDistance.
    var distance = Mathf.Abs(transform.position.x - gameController.player.transform.position.x);
    return distance < triggerDistance && distance > stareDistance;
  }

  public bool ShouldWalk()
  {
    return currentAction == Action.Walk;
  }

  public bool ShouldPick()
  {
    return stamina < staminaPick && capsuleCollider.IsTouchingLayers(LayerMask.GetMask("Food"));
  }

  /// <summary>
  /// Runs while stamina exceeds staminaRun and either a befriended caveman is more than moveMax
  /// from the player or Idle chose Run.
  /// </summary>
  public bool ShouldRun()
  {
    return stamina > staminaRun && 
           ((friendship > 0 && Mathf.Abs(gameController.player.transform.position.x - transform.position.x) > moveMax) ||
           currentAction == Action.Run);
  }

  /// <summary>
  /// flipX true means facing left; escape when the enemy is behind, attack when it is in front, and
  /// neither when it stands at exactly the same x.
  /// </summary>
  public bool ShouldEscape()
  {
    return closestEnemy != null && stamina > 0 && 
          ((closestEnemy.transform.position.x > transform.position.x && spriteRenderer.flipX) ||
          (closestEnemy.transform.position.x < transform.position.x && !spriteRenderer.flipX));
  }

  public bool ShouldRest()
  {
    return stamina < staminaRun;
  }

  public bool ShouldAttack()
  {
    return closestEnemy != null && stamina > 0 &&
          ((closestEnemy.transform.position.x < transform.position.x && spriteRenderer.flipX) ||
          (closestEnemy.transform.position.x > transform.position.x && !spriteRenderer.flipX));
  }

  public bool ShouldHurt()
  {
    return damage > 0f;
  }

  public bool ShouldDie()
  {
    // Strictly below zero: a caveman at exactly 0 stamina is alive but cannot attack or escape.
    return stamina < 0f;
  }

  public bool ShouldKindle()
  {
    // Kindling needs dry weather, a remembered campfire in reach, some wood, and fewer torches
    // than one wood package holds.
    return !Controllers.timeController.raining && campfirePoi != null && campfirePoi.type == PoiType.Campfire && woods > 0 && torches < inventoryController.packageWoods && 
           Mathf.Abs(campfirePoi.transform.position.x - transform.position.x) < triggerDistance;
  }

  // Actions

  public IEnumerator Idle()
  {
    currentAction = Action.Idle;
    animator.SetBool("isKindle", false);
    animator.SetBool("isWalk", false);
    animator.SetBool("isRun", false);

    // Rain puts out the torches and turns each back into one wood.
    if (Controllers.timeController.raining)
    {
      animator.SetLayerWeight(animator.GetLayerIndex("Torch"), 0f);
      smoke.SetActive(false);
      woods += torches;
      torches = 0;
    }

    yield return new WaitForSeconds(Random.Range(pauseMin, pauseMax));

    // With chanceWalk 0.6 and chanceRun 0.2, a roll in 0 to 0.8 below 0.6 means Walk three times
    // in four.
    if (Random.Range(0f, chanceWalk + chanceRun) < chanceWalk)
      currentAction = Action.Walk;
    else
      currentAction = Action.Run;

    yield return null;
  }

  public IEnumerator Stand()
  {
    // The facing side on entry decides the outcome: a caveman facing left poses, waits for the
    // boss and dies; one facing right runs to the left edge.
    if (spriteRenderer.flipX)
      animator.SetBool("isKindle", true);

    while (!gameController.BossArrived()) { yield return null; }

    if (spriteRenderer.flipX)
    {
      while (!gameController.BossHasKilled()) { yield return null; }
      audioController.PlayAtSource("Hurt", audioSource);
      StartCoroutine(BloodSplash());
      animator.SetTrigger("doDeath");
      yield return new WaitForSeconds(20f);
      // Fades only alpha over 5 s after a 20 s wait, then removes the caveman.
      spriteRenderer.DOColor(new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0f), 5f).OnComplete(() => Destroy(gameObject));
    }
    else
    {
      // Stops within 0.25 units of a point 5 units inside the left terrain edge.
      var target = terrainController.xLeft + 5f;
      animator.SetBool("isRun", true);
      spriteRenderer.flipX = transform.position.x > target;

      while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
      {
        rigidBody.velocity = new Vector2(transform.position.x < target ? runSpeed : -runSpeed, rigidBody.velocity.y);
        yield return null;
      }

      animator.SetBool("isRun", false);
    }

    shouldStand = false;
  }

  public IEnumerator Stare()
  {
    var player = gameController.player;
    var playerRb = player.GetComponent<Rigidbody2D>();
    spriteRenderer.flipX = player.transform.position.x < transform.position.x;

    yield return new WaitForSeconds(pauseMin);
    animator.SetBool("isWalk", true);
    
    // Approaches only while the player stands nearly still and is still farther than
    // stareDistance.
    while (Mathf.Abs(playerRb.velocity.x) < 0.2f && Mathf.Abs(transform.position.x - player.transform.position.x) > stareDistance)
    {
      var speed = spriteRenderer.color.r < 1f ? walkSpeed / 2f : walkSpeed;
      rigidBody.velocity = new Vector2(transform.position.x < player.transform.position.x ? speed : -speed, rigidBody.velocity.y);
      yield return null;
    }

    animator.SetBool("isWalk", false);
    yield return new WaitForSeconds(pauseMax);
  }

  public IEnumerator Walk()
  {
    animator.SetBool("isRun", false);
    animator.SetBool("isWalk", true);
    // TargetX may also advance targetPoi, so each Walk or Run call moves the caveman's long-term
    // goal.
    var target = TargetX();
    spriteRenderer.flipX = transform.position.x > target;

    // Walking arrives within 0.2 units; the running loops use 0.25.
    while (transform.position.x < target - 0.2f || transform.position.x > target + 0.2f)
    {
      var speed = spriteRenderer.color.r < 1f ? walkSpeed / 2f : walkSpeed;
      rigidBody.velocity = new Vector2(transform.position.x < target ? speed : -speed, rigidBody.velocity.y);
      yield return null;
    }

    animator.SetBool("isWalk", false);
  }

  public IEnumerator Run()
  {
    animator.SetBool("isRun", true);
    animator.SetBool("isWalk", false);
    var target = TargetX();
    spriteRenderer.flipX = transform.position.x > target;

    while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
    {
      var speed = spriteRenderer.color.r < 1f ? runSpeed / 2f : runSpeed;
      rigidBody.velocity = new Vector2(transform.position.x < target ? speed : -speed, rigidBody.velocity.y);
      // Stamina drains per second only while running toward the target, so a long run can push it
      // below zero.
      stamina -= Time.deltaTime * staminaRunDecrease;
      yield return null;
    }

    animator.SetBool("isRun", false);
  }

  public IEnumerator Attack()
  {
    // Dereferences closestEnemy directly, relying on the check that chose this action having found
    // one.
    spriteRenderer.flipX = transform.position.x > closestEnemy.transform.position.x;
    if (Controllers.timeController.raining)
    {
      woods += torches;
      torches = 0;
    }

    // With neither torches nor rocks the action ends at once, without throwing.
    if (torches > 0 || rocks > 0)
    {
      animator.SetTrigger("doAttack");
      // Waits the length of the state the trigger started, read on the next frame.
      yield return null;
      yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }
  }

  public IEnumerator Escape()
  {
    if (closestEnemy != null)
    {
      // The enemy's position is read once, so the flee direction and the retarget below do not
      // follow a moving enemy.
      var enemyPosX = closestEnemy.transform.position.x;
      animator.SetBool("isRun", true);
      // Runs moveMin away from the enemy: at x 10 with an enemy at 12 and moveMin 3, the target is
      // 7, facing left.
      var target = transform.position.x + (enemyPosX < transform.position.x ? moveMin : -moveMin);
      spriteRenderer.flipX = transform.position.x > target;
      var stop = false;

      while (!stop && (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f))
      {
        var speed = spriteRenderer.color.r < 1f ? runSpeed / 2f : runSpeed;
        rigidBody.velocity = new Vector2(transform.position.x < target ? speed : -speed, rigidBody.velocity.y);

        yield return null;

        if (closestEnemy != null)
        {
          var currentEnemyX = closestEnemy.transform.position.x;
          // Stops early once the enemy shows up on the side the caveman is facing.
          if ((spriteRenderer.flipX && currentEnemyX < transform.position.x) ||
              (!spriteRenderer.flipX && currentEnemyX > transform.position.x))
            stop = true;
        }
      }

      // Sets the next goal moveMax further in the flee direction, so the following TargetX keeps
      // heading away.
      targetPoi = terrainController.PoiCloseToX(transform.position.x + (enemyPosX < transform.position.x ? moveMax : -moveMax), PoiType.Undefined);
    }
  }

  public IEnumerator Pick()
  {
    animator.SetBool("isWalk", false);
    animator.SetTrigger("doPick");
    yield return new WaitForSeconds(0.2f);
    // A negative result from clearing the POI means nothing edible and leaves stamina unchanged.
    var energy = terrainController.ClearAtPOI(lastPoi);

    if (energy >= 0)
      stamina = Mathf.Clamp(stamina + energy * staminaFoodMultiplier, stamina, staminaMax);
  }

  public IEnumerator Hurt()
  {
    animator.SetBool("isWalk", false);
    animator.SetBool("isRun", false);
    // Applies the last recorded hit once; the stamina check for death comes afterward.
    stamina -= damage;
    damage = 0f;
    animator.SetTrigger("doHurt");
    yield return null;
    yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
  }

  public IEnumerator Death()
  {
    animator.SetTrigger("doDeath");
    yield return null;
    yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    // The kill counts only after the death animation has played.
    Controllers.settingsController.stats.cavemenKilled++;
    Destroy(gameObject);
  }

  public IEnumerator Kindle()
  {
    animator.SetBool("isRun", true);
    animator.SetBool("isWalk", false);

    var target = campfirePoi.transform.position.x;
    spriteRenderer.flipX = transform.position.x > target;

    // Same halved speed rule as Run, but this approach does not drain stamina.
    while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
    {
      var speed = spriteRenderer.color.r < 1f ? runSpeed / 2f : runSpeed;
      rigidBody.velocity = new Vector2(transform.position.x < target ? speed : -speed, rigidBody.velocity.y);
      yield return null;
    }

    animator.SetBool("isRun", false);
    yield return null;

    // Cancels leftover run velocity so the caveman stands still at the fire.
    rigidBody.velocity = new Vector2(0f, 0f);
    Campfire campfire = null;
    // Only a campfire POI whose element carries a Campfire component gets lit and yields torches.
    if (campfirePoi.element != null)
    {
      campfire = campfirePoi.element.GetComponent<Campfire>();

      if (campfire != null)
      {
        campfire.fireObjectsContainer.SetActive(true);
        animator.SetBool("isKindle", true);
        yield return new WaitForSeconds(kindleTime);
        // Replaces the torch count with the wood count rather than adding to it: 1 torch and 3
        // wood become 3 torches and 0 wood.
        torches = woods;
        woods = 0;
        animator.SetBool("isKindle", false);
        animator.SetLayerWeight(animator.GetLayerIndex("Torch"), 1f);
        smoke.SetActive(true);
      }
    }
  }

  IEnumerator DustCloud()
  {
    var dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);
    // The dust cloud lives 2 seconds, even if the caveman dies sooner: the engine removes it.
    Destroy(dust, 2f);
    yield break;
  }

  IEnumerator FlashColor(Color target)
  {
    // The return tween starts at 0.25 s, before the 0.5 s tween to the target has finished.
    spriteRenderer.DOColor(target, 0.5f);
    yield return new WaitForSeconds(0.25f);
    spriteRenderer.DOColor(originalColor, 0.5f);
  }
  
  public void Ask()
  {
    // Rock comes before wood, and wood before fruit; only the icon for the chosen need is shown.
    if (rocks < rocksMin)
    {
      askWoodImage.SetActive(false);
      askFruitImage.SetActive(false);
      askRocksImage.SetActive(true);
      currentNeed = Need.Rock;
    }
    else if (woods < woodsMin)
    {
      askRocksImage.SetActive(false);
      askFruitImage.SetActive(false);
      askWoodImage.SetActive(true);
      currentNeed = Need.Wood;
    }
    else if (stamina < staminaAskFruit)
    {
      askRocksImage.SetActive(false);
      askWoodImage.SetActive(false);
      askFruitImage.SetActive(true);
      currentNeed = Need.Fruit;
    }

    // Only this second pass resets the need to Nothing, once the matching resource is back at or
    // above its minimum.
    if (currentNeed != Need.Nothing)
    {
      if (currentNeed == Need.Rock && rocks >= rocksMin)
      {
        askRocksImage.SetActive(false);
        currentNeed = Need.Nothing;
      }
      else if (currentNeed == Need.Wood && woods >= woodsMin)
      {
        askWoodImage.SetActive(false);
        currentNeed = Need.Nothing;
      }
      else if (currentNeed == Need.Fruit && stamina > staminaAskFruit)
      {
        askFruitImage.SetActive(false);
        currentNeed = Need.Nothing;
      }
    }
  }

  void GotFruit()
  {
    stamina = staminaMax;
    friendship += friendshipFruit;
  }

  float TargetX()
  {
    // A befriended caveman retargets the POI nearest the player on each call.
    if (friendship > 0)
      targetPoi = terrainController.PoiCloseToX(gameController.player.transform.position.x, PoiType.Undefined);

    var distance = Random.Range(moveMin, moveMax);
    // Steps a random moveMin to moveMax toward targetPoi, then snaps to the x of the POI
    // PoiCloseToX returns for that spot.
    var target = transform.position.x + (transform.position.x < targetPoi.transform.position.x ? distance : -distance);
    target = terrainController.PoiCloseToX(target, PoiType.Undefined).transform.position.x;

    // If the step reaches or passes the goal, stop on it: at x 0 with the goal at 10, a step of 15
    // becomes 10.
    if ((transform.position.x < targetPoi.transform.position.x && target >= targetPoi.transform.position.x) ||
        (transform.position.x > targetPoi.transform.position.x && target <= targetPoi.transform.position.x))
    {
      target = targetPoi.transform.position.x;

      // On arrival, picks the next goal: near the player if beyond playerMaxDistance, otherwise
      // playerMinDistance to a random side of the player.
      if (Mathf.Abs(target - gameController.player.transform.position.x) > playerMaxDistance)
        targetPoi = terrainController.PoiCloseToX(gameController.player.transform.position.x, PoiType.Undefined);
      else
        targetPoi = terrainController.PoiCloseToX(gameController.player.transform.position.x + (Random.Range(0f, 1f) < 0.5f ? playerMinDistance : -playerMinDistance), PoiType.Undefined);
    }

    // Keeps the target at least 1 unit inside the terrain edges.
    if (target > terrainController.xRight - 1f)
      target = terrainController.xRight - 1f;
    else if (target < terrainController.xLeft + 1f)
      target = terrainController.xLeft + 1f;

    return target;
  }

  GameObject ClosestEnemy()
  {
    GameObject enemy = null;
    var count = Physics2D.OverlapCircleNonAlloc(transform.position, triggerDistance, closeEnemies, LayerMask.GetMask("Enemy"));
    if (count > 0) 
    {
      // The start point is triggerDistance away on x, so any enemy the circle query found can
      // replace it.
      var closestPosition = new Vector2(transform.position.x + triggerDistance, transform.position.y + triggerDistance);
      for (int i = 0; i < count; i++)
      {
        // Compares horizontal distance only; with <= the later collider wins a tie.
        if (closeEnemies[i] != null && Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) <= Mathf.Abs(transform.position.x - closestPosition.x))
        {
          closestPosition = closeEnemies[i].transform.position;
          enemy = closeEnemies[i].gameObject;
        }
      }
    }

    return enemy;
  }

  IEnumerator BloodSplash()
  {
    // A second splash started within 2 s is hidden when the first coroutine ends.
    bloodSplash.SetActive(true);
    yield return new WaitForSeconds(2f);
    bloodSplash.SetActive(false);
  }
}
