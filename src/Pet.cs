/*
 * Runs a companion creature that follows the player, eats fruit, fights or flees enemies, and can
 * die. Start caches the components and the shared controllers, fills stamina, and then starts the
 * attached NodeCanvas state machine. Every frame, Update refreshes the shared closestEnemy and
 * attackTarget fields and the hunger state. The public bool checks read that state, and the
 * IEnumerator actions set animator flags and horizontal velocity until their goal is met.
 * Collisions and DinosaurDamage store pending damage, which Hurt later subtracts from stamina.
 * Each fruit refills stamina, and after foodGrow fruits the game controller is asked to deploy a
 * pet.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class Pet : MonoBehaviour
{
    public enum Action { Idle, Walk, Run };
    public enum Need { Nothing, Food }
    /// <summary>
    /// Suffix appended to audio clip names, so a value of 1 plays "Pet Walk 1"; pets with different
    /// sound sets share this script.
    /// </summary>
    public int sound = 1;
    /// <summary>
    /// When true, AttackAnim strikes every enemy from the last overlap query that lies within
    /// attackDistance, instead of only attackTarget.
    /// </summary>
    public bool multipleHit;
    public GameObject dustCloud;
    public GameObject bloodSplash;
    public GameObject askFruitImage;

    [Range(0.0f,1000.0f)]
    public float staminaMax;
    /// <summary>
    /// When stamina is at or below this value, Update raises the food request.
    /// </summary>
    public float staminaAskFruit;
    [Range(0.0f,10.0f)]
    public float walkSpeed;
    [Range(0.0f,10.0f)]
    public float runSpeed;
    [Range(1.0f,100.0f)]
    public float moveMin;
    [Range(1.0f,100.0f)]
    public float moveMax;
    [Range(0.1f,10.0f)]
    public float pauseMin;
    [Range(0.1f,10.0f)]
    public float pauseMax;
    /// <summary>
    /// Zero makes the pet a non-fighter: ShouldAttack can never be true, and ShouldEscape is true
    /// whenever ClosestEnemy finds anything.
    /// </summary>
    public float strengthAttack;
    [Range(0.1f,100.0f)]
    public float playerMinDistance;
    [Range(0.1f,100.0f)]
    public float playerMaxDistance;
    /// <summary>
    /// Radius of the overlap circle that ClosestEnemy uses to collect Enemy-layer colliders.
    /// </summary>
    public float triggerDistance;
    public float attackDistance;
    [Range(0.1f,10.0f)]
    public float boulderDamage;
    [Range(0.1f,10.0f)]
    public float boulderMagnitudeMin;
    /// <summary>
    /// Number of fruits after which GotFruit calls DeployPet; zero also stops the hunger timer in
    /// Update.
    /// </summary>
    public int foodGrow;
    public float askTime;
    public float ppuMin, ppuMax;

    private Rigidbody2D rigidBody;
    private SpriteRenderer spriteRenderer, playerSpriteRenderer;
    private CapsuleCollider2D capsuleCollider;
    private Color originalColor;
    private Animator animator;
    private AudioSource audioSource;
    private TerrainController terrainController;
    private AudioController audioController;
    private InventoryController inventoryController;
    private GameController gameController;
    private Action currentAction;
    /// <summary>
    /// Pending damage; a value above zero makes ShouldHurt true until Hurt applies it and resets it
    /// to zero.
    /// </summary>
    private float damage;
    [SerializeField]
    private Need currentNeed;
    /// <summary>
    /// Fixed buffer for OverlapCircleNonAlloc; past eight overlapping colliders, the extra ones are
    /// not returned.
    /// </summary>
    private Collider2D[] closeEnemies = new Collider2D[8];
    /// <summary>
    /// Number of valid entries the last overlap query wrote into closeEnemies.
    /// </summary>
    private int enemies;
    private GameObject attackTarget, closestEnemy;
    public float stamina;
    [SerializeField]
    private float hungryTime;
    [SerializeField]
    private int foodEaten;

    /// <summary>
    /// The state machine is started last, after every field its actions read has been cached and
    /// stamina filled.
    /// </summary>
    private void Start()
    {
        rigidBody = GetComponent<Rigidbody2D>();
        capsuleCollider = GetComponent<CapsuleCollider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalColor = spriteRenderer.color;
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        terrainController = Controllers.terrainController;
        audioController = Controllers.audioController;
        inventoryController = Controllers.inventoryController;
        gameController = Controllers.gameController;
        // Kept so that TargetX can read which way the player is facing.
        playerSpriteRenderer = gameController.player.GetComponent<SpriteRenderer>();
        stamina = staminaMax;
        GetComponent<NodeCanvas.StateMachines.FSMOwner>().StartBehaviour();
    }

    private void Update()
    {
        // The timer stops advancing once it reaches askTime, so it stays near that value until
        // GotFruit resets it.
        if (foodGrow > 0 && hungryTime < askTime)
            hungryTime += Time.deltaTime;
        // find nearby attackable targets
        closestEnemy = ClosestEnemy();
        // attackTarget is only updated when the closest enemy has a capsule collider; otherwise it
        // keeps its previous value. With no enemy near, it is cleared.
        if (strengthAttack > 0 && closestEnemy != null && closestEnemy.layer == LayerMask.NameToLayer("Enemy")) {
            CapsuleCollider2D collider = closestEnemy.GetComponent<CapsuleCollider2D>();
            if (collider != null) {
                // Measures the gap between the two capsule surfaces rather than between their
                // centres, so large enemies count as close sooner.
                ColliderDistance2D distance = capsuleCollider.Distance(collider);
                if (distance.distance < attackDistance)
                    attackTarget = closestEnemy;
                else
                    attackTarget = null;
            }
        } else {
            attackTarget = null;
        }
        // asks for food if starving
        if (currentNeed == Need.Nothing && (stamina <= staminaAskFruit || hungryTime > askTime)) {
            askFruitImage.SetActive(true);
            currentNeed = Need.Food;
        } else if (currentNeed == Need.Food && stamina > staminaAskFruit && hungryTime < askTime) {
            askFruitImage.SetActive(false);
            currentNeed = Need.Nothing;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        float impactForce = collision.relativeVelocity.magnitude;
        if (collision.gameObject.layer == LayerMask.NameToLayer("Collectable")) {
            // Only a collectable whose object name is exactly "fruit" is eaten and destroyed.
            if (collision.gameObject.name == "fruit") {
                GotFruit();
                Destroy(collision.gameObject);
            }
        } else if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder")) {
            // For example, an impact of 4 with boulderDamage 0.5 stores 2 damage. A new hit
            // replaces any pending damage rather than adding to it, and weaker hits change
            // nothing.
            if (collision.relativeVelocity.magnitude > boulderMagnitudeMin) {
                damage = impactForce * boulderDamage;
            }
        }
    }

    public void WalkAnim()
    {
        audioController.PlayAtSource("Pet Walk " + sound, audioSource);
    }

    public void RunAnim()
    {
        // Shares the walk sound and also spawns a dust cloud.
        audioController.PlayAtSource("Pet Walk " + sound, audioSource);
        StartCoroutine(DustCloud());
    }

    public void HurtAnim()
    {
        audioController.PlayAtSource("Pet Hurt " + sound, audioSource);
    }

    public void AttackAnim()
    {
        if (multipleHit) {
            // The buffer can still hold colliders from an earlier, larger overlap query, so this
            // loop reads only the slots the last query filled.
            for (int i = 0; i < enemies; i++) {
                if (closeEnemies[i] != null && Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) < attackDistance) {
                    HitEnemy(closeEnemies[i].gameObject);
                }
            }
        } else {
            if (attackTarget != null && Mathf.Abs(transform.position.x - attackTarget.transform.position.x) < attackDistance)
                HitEnemy(attackTarget);
        }
    }

    public bool NeedNothing() 
    {
        return currentNeed == Need.Nothing;
    }

    /// <summary>
    /// Overwrites pending damage instead of adding to it; the splash effect starts at once, while
    /// stamina drops only when Hurt runs.
    /// </summary>
    public void DinosaurDamage(float amount)
    {
        StartCoroutine(BloodSplash());
        damage = amount;
    }

    public void Receive()
    {
        // Does nothing unless the pet is asking for food and the inventory holds at least one
        // fruit.
        if (currentNeed == Need.Food && inventoryController.Fruits() > 0) {
            // takes the fruit
            inventoryController.GiveFruit(transform.position);
            // Lifetime counter behind the 5, 10 and 25 fruit achievements; each achievement flag
            // is set once, so it is announced and stored only the first time its threshold is
            // reached.
            Controllers.settingsController.stats.fruitsGiven++;
            if (!Controllers.settingsController.achievements.use5fruits && Controllers.settingsController.stats.fruitsGiven >= 5) {
                Controllers.uiController.Achievement(15);
                Controllers.settingsController.achievements.use5fruits = true;
                Controllers.settingsController.StoreAchievements(15);
            }
            if (!Controllers.settingsController.achievements.use10fruits && Controllers.settingsController.stats.fruitsGiven >= 10) {
                Controllers.uiController.Achievement(16);
                Controllers.settingsController.achievements.use10fruits = true;
                Controllers.settingsController.StoreAchievements(16);
            }
            if (!Controllers.settingsController.achievements.use25fruits && Controllers.settingsController.stats.fruitsGiven >= 25) {
                Controllers.uiController.Achievement(17);
                Controllers.settingsController.achievements.use25fruits = true;
                Controllers.settingsController.StoreAchievements(17);
            }
            GotFruit();
        }
    }

    public bool ShouldRun()
    {
        // Compares horizontal distance only; height differences are ignored.
        return Mathf.Abs(transform.position.x - gameController.player.transform.position.x) > playerMaxDistance;
    }

    public bool ShouldEscape()
    {
        return strengthAttack == 0 && closestEnemy != null;
    }

    public bool ShouldHurt()
    {
        return damage > 0;
    }

    public bool ShouldDie()
    {
        // Stamina at zero or below triggers death, as Hurt skips its trigger there.
        return stamina <= 0;
    }

    public bool ShouldAttack()
    {
        // attackTarget is set by Update only when the enemy's capsule is within attackDistance.
        return strengthAttack > 0 && attackTarget != null;
    }

    public IEnumerator Idle()
    {
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        yield return new WaitForSeconds(Random.Range(pauseMin, pauseMax));
    }

    public IEnumerator Walk()
    {
        // The target is picked once, so the pet keeps heading for it even if the player moves
        // meanwhile.
        float target = TargetX();
        spriteRenderer.flipX = transform.position.x > target;
        animator.SetBool("isWalk", true);
        // continue walking until it gets there
        while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
        {
            // Only x velocity is set, and the current y velocity is kept so gravity still acts.
            // The 0.25 band means a target of 5 stops the pet anywhere from 4.75 to 5.25.
            rigidBody.velocity = new Vector2(transform.position.x < target ? walkSpeed : -walkSpeed, rigidBody.velocity.y);
            yield return null;
        }
    }

    public IEnumerator Run()
    {
        animator.SetBool("isRun", true);
        animator.SetBool("isWalk", false);
        float target = TargetX();
        spriteRenderer.flipX = transform.position.x > target;
        // Same loop as Walk, but at runSpeed and with the run animation flag.
        while (transform.position.x < target - 0.25f || transform.position.x > target + 0.25f)
        {
            rigidBody.velocity = new Vector2(transform.position.x < target ? runSpeed : -runSpeed, rigidBody.velocity.y);
            yield return null;
        }
    }

    /// <summary>
    /// Expects closestEnemy to be non-null on entry, as ShouldEscape ensures.
    /// </summary>
    public IEnumerator Escape()
    {
        animator.SetBool("isRun", true);
        animator.SetBool("isWalk", false);
        float target;
        do {
            // If the enemy and the player are both on the same side, the pet runs about moveMin
            // away from that side; otherwise it runs to the player.
            if (closestEnemy.transform.position.x > transform.position.x && gameController.player.transform.position.x > transform.position.x) {
                target = transform.position.x - moveMin + Random.Range(-0.5f, 0.5f);
            } else if (closestEnemy.transform.position.x < transform.position.x && gameController.player.transform.position.x < transform.position.x) {
                target = transform.position.x + moveMin + Random.Range(-0.5f, 0.5f);
            } else {
                // Places the pet 2 units beside the player, away from the enemy; for example, with
                // the player at 10 and the enemy at 14, the target is 8.
                target = gameController.player.transform.position.x + (closestEnemy.transform.position.x > gameController.player.transform.position.x ? -2 : 2);
            }
            spriteRenderer.flipX = transform.position.x > target;
            rigidBody.velocity = new Vector2(transform.position.x < target ? runSpeed : -runSpeed, rigidBody.velocity.y);
            yield return null;
        } while (closestEnemy != null && (transform.position.x < target - 0.2f || transform.position.x > target + 0.2f));
    }

    public IEnumerator Hurt()
    {
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        // Clearing damage here makes ShouldHurt false again, so one hit is applied once.
        stamina -= damage;
        damage = 0;
        if (stamina > 0)
            animator.SetTrigger("doHurt");        
        // This waits for the length of the state the animator is in on the next frame, the hurt
        // state when its trigger was set.
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    public IEnumerator Death()
    {
        // A layer switch takes the pet out of Pet queries while the death animation
        // plays.
        gameObject.layer = LayerMask.NameToLayer("Neutral");
        animator.SetTrigger("doDeath");
        audioController.PlayAtSource("Pet Death " + sound, audioSource);        
        // The body stays for 3 seconds, then fades to transparent over 2 seconds.
        yield return new WaitForSeconds(3);
        spriteRenderer.DOColor(new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0), 2).OnComplete(() => {
            // Runs after the fade finishes: it clears the UI pet slot, zeroes petSize, counts the
            // kill, and destroys the object.
            Controllers.uiController.Pet(null);
            gameController.petSize = 0;
            Controllers.settingsController.stats.petsKilled++;
            Destroy(gameObject);
        });
    }

    public IEnumerator Attack()
    {
        spriteRenderer.flipX = attackTarget.transform.position.x < transform.position.x;
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        animator.SetTrigger("doAttack");
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    private IEnumerator DustCloud()
    {
        // The copy is spawned at the dustCloud object's current position and rotation, and removed
        // after 2 seconds.
        GameObject dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);
        Destroy(dust, 2);
        yield break;
    }

    private IEnumerator FlashColor(Color target)
    {
        // Tints toward target, then after 0.25 seconds tweens back to the originalColor cached in
        // Start.
        spriteRenderer.DOColor(target, 0.5f);
        yield return new WaitForSeconds(0.25f);
        spriteRenderer.DOColor(originalColor, 0.5f);
    }

    private IEnumerator BloodSplash()
    {
        bloodSplash.SetActive(true);
        yield return new WaitForSeconds(2);
        bloodSplash.SetActive(false);
    }

    private void GotFruit()
    {
        audioController.PlayAtSource("Pet Eat " + sound, audioSource);
        stamina = staminaMax;
        hungryTime = 0;
        foodEaten++;
        StartCoroutine(FlashColor(Color.red));
        if (foodGrow > 0) {
            // Each fruit scales the pet by 1.1 over 0.5 seconds, and this compounds: three fruits
            // give about 1.33 times the original size.
            transform.DOScale(transform.localScale * 1.1f, 0.5f).OnComplete(() => {
                // Checked inside the completion callback, so DeployPet runs only after the last
                // scale-up ends.
                if (foodEaten >= foodGrow)
                    gameController.DeployPet(transform.position);
            });
        }
    }

    private float TargetX()
    {
        float target;
        // Far from the player, the pet heads 2 units behind the player's facing. With the pet at
        // 0, the player at 10, and playerMaxDistance 5, a player not flipped gives 8 plus up to
        // 0.5 of jitter. Nearer in, it moves a random moveMin to moveMax toward the player.
        if (Mathf.Abs(transform.position.x - gameController.player.transform.position.x) > playerMaxDistance) {
            target = gameController.player.transform.position.x + (playerSpriteRenderer.flipX ? 2 : -2) + Random.Range(-0.5f, 0.5f);
        } else {
            float distance = Random.Range(moveMin, moveMax);
            target = transform.position.x + (transform.position.x < gameController.player.transform.position.x ? distance : -distance);
        }
        // Keeps the target at least 1 unit inside the terrain's horizontal bounds.
        if (target > terrainController.xRight - 1)
            target = terrainController.xRight - 1;
        else if (target < terrainController.xLeft + 1) 
            target = terrainController.xLeft + 1;
        return target;
    }

    private GameObject ClosestEnemy()
    {
        GameObject closest = null;
        enemies = Physics2D.OverlapCircleNonAlloc(transform.position, triggerDistance, closeEnemies, LayerMask.GetMask("Enemy"));
        if (enemies > 0) {
            // Starts the threshold at triggerDistance to the right, so only enemies no farther
            // than that horizontally can be chosen.
            Vector2 closestPoint = new Vector2(transform.position.x + triggerDistance, transform.position.y + triggerDistance);
            for (int i = 0; i < enemies; i++) {
                // Plant-tagged enemies count only within attackDistance, so distant plants neither
                // trigger escape nor become targets.
                if (closeEnemies[i] != null && (!closeEnemies[i].CompareTag("Plant") || Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) < attackDistance)) {
                    // The <= comparison means that on equal distances the later buffer entry wins.
                    if (closeEnemies[i] != null && Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) <= Mathf.Abs(transform.position.x - closestPoint.x)) {
                        closestPoint = closeEnemies[i].transform.position;
                        closest = closeEnemies[i].gameObject;
                    }
                }
            }
        }
        return closest;
    }

    private void HitEnemy(GameObject enemy)
    {
        Dinosaur dinosaur = enemy.GetComponent<Dinosaur>();
        if (dinosaur != null) {
            audioController.PlayAtSource("Cludgel Hit", audioSource);
            // When PetDamage returns true, the target is dropped, so ShouldAttack stays false
            // until Update finds a new one.
            if (dinosaur.PetDamage(strengthAttack))
                attackTarget = null;
        } else {
            Plant plant = enemy.GetComponent<Plant>();
            if (plant != null)
                plant.Smashed();
        }
    }
}
