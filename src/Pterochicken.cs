/*
 * Drives a bird creature with coroutines and Boolean checks that share two fields: Update counts
 * colliders on threat layers within triggerDistance each frame, and Idle writes the next planned
 * action. Start gathers component and controller references, sets the action to Idle and starts
 * the NodeCanvas FSMOwner on the same object, so those references exist before any coroutine runs.
 * Each action coroutine sets animator booleans and then steers the Rigidbody2D frame by frame
 * until the bird is near an x target, clamped to stay walkMax inside the terrain edges. Hunt flies
 * above the player and drops a boulder while the friendship object is inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Pterochicken : MonoBehaviour
{
    /// <summary>
    /// Hunt reads activeSelf both at takeoff and at the drop, so a change in between alters what is
    /// shown and dropped.
    /// </summary>
    public GameObject friendship;
    /// <summary>
    /// Shown at Hunt's takeoff and hidden again when the real boulder is spawned.
    /// </summary>
    public GameObject boulderFake;
    public GameObject boulderPrefab;
    public float walkSpeed;
    public float runSpeed;
    public float flySpeed;
    public float pauseMin;
    public float pauseMax;
    /// <summary>
    /// walkMin and walkMax bound Walk's random distance; walkMax is also Run's fixed distance and
    /// the margin kept from each terrain edge.
    /// </summary>
    public float walkMin;
    public float walkMax;
    /// <summary>
    /// chanceEat and chanceWalk are relative weights and need not sum to 1; with 0.2 and 0.6, Idle
    /// picks Eat when Range(0, 0.8) is below 0.2, a 25% chance.
    /// </summary>
    [Range(0, 1)] public float chanceEat;
    [Range(0, 1)] public float chanceWalk;
    [Range(0, 1)] public float chanceLoad;
    public float triggerDistance;
    public float jumpForce;
    
    private Rigidbody2D rigidBody;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private AudioSource audioSource;
    private TerrainController terrainController;
    private AudioController audioController;
    /// <summary>
    /// Fixed buffer of 8, so scaryThings never exceeds 8 and colliders beyond that are not stored.
    /// </summary>
    private Collider2D[] closeEnemies = new Collider2D[8];
    private GameObject closestEnemy;
    /// <summary>
    /// Only Idle and Start write this; Walk and Eat leave it unchanged.
    /// </summary>
    private Action action;
    private int scaryThings;

    public enum Action
    {
        Idle,
        Eat,
        Walk,
        Run,
        Fly
    }

    #region SETUP
    // Start is called before the first frame update
    void Start()
    {
        // Get references
        rigidBody = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        audioController = Controllers.audioController;
        terrainController = Controllers.terrainController;
        
        // Set defaults
        action = Action.Idle;
        
        // Start behaviour
        GetComponent<NodeCanvas.StateMachines.FSMOwner>().StartBehaviour();
    }

    // Update is called once per frame
    void Update()
    {
        scaryThings = Physics2D.OverlapCircleNonAlloc(transform.position, triggerDistance, closeEnemies, LayerMask.GetMask("Player", "NPC", "Enemy", "Pet", "Boulder", "Campfire"));
        // closestEnemy is the buffer's first entry, in the order the physics query returned;
        // nothing here sorts by distance.
        if (scaryThings > 0)
            closestEnemy = closeEnemies[0].gameObject;
        else
            closestEnemy = null;
    }
    #endregion

    #region DECISION
    public Boolean ShouldWalk()
    {
        return action == Action.Walk;
    }

    public Boolean ShoulEat()
    {
        return action == Action.Eat;
    }

    /// <summary>
    /// Any one collider in range makes this true, while ShouldFly needs two or more, so with two
    /// threats both return true.
    /// </summary>
    public Boolean ShouldRun()
    {
        return (scaryThings > 0);
    }

    public Boolean ShouldFly()
    {
        return (scaryThings > 1);
    }

    public Boolean ShouldLoad()
    {
        return transform.CompareTag("Boss");
    }

    #endregion

    #region ACTIONS

    #region IDLE
    public IEnumerator Idle()
    {
        // Setup
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        animator.SetBool("isFly", false);
        action = Action.Idle;
        
        // Wait
        yield return new WaitForSeconds(UnityEngine.Random.Range(pauseMin, pauseMax));
        
        // Next action
        if (UnityEngine.Random.Range(0, chanceEat + chanceWalk) < chanceEat)
            action = Action.Eat;
        else
            action = Action.Walk;
        
        yield return null;
    }
    #endregion

    #region WALK
    public IEnumerator Walk()
    {
        // Choose a random distance
        float target = UnityEngine.Random.Range(walkMin, walkMax);
        // The distance is added or subtracted with equal odds; from x = 3 with distance 2 the
        // target is 5 or 1 before the edge clamp.
        target = transform.position.x + (UnityEngine.Random.value > 0.5f ? target : -target);
        
        // Correct for edges
        if (target < terrainController.xLeft + walkMax)
            target = terrainController.xLeft + walkMax;
        else if (target > terrainController.xRight - walkMax)
            target = terrainController.xRight - walkMax;

        // Flip depending on direction
        spriteRenderer.flipX = target < transform.position.x;
        
        // Animation
        animator.SetBool("isWalk", true);

        // Walk to target
        while(transform.position.x < target - 0.2f || transform.position.x > target + 0.2f)
        {
            // Only the horizontal speed is set; the current vertical velocity is kept so gravity
            // and jumps still act.
            rigidBody.velocity = new Vector2(transform.position.x < target ? walkSpeed : -walkSpeed, rigidBody.velocity.y);
            yield return null;
        }
    }
    #endregion

    #region EAT
    public IEnumerator Eat()
    {
        // The integer overload excludes its upper bound, so the bird eats 1 to 3 times.
        int hungry = UnityEngine.Random.Range(1, 4);
        
        for(int i = 0; i < hungry; i++)
        {
            animator.SetTrigger("doEat");
            // Reads the length of the eat clip a frame after the trigger is set, once layer 0 has
            // entered it.
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        }
    }
    #endregion

    #region RUN
    /// <summary>
    /// Needs closestEnemy to be set, which Update does only while scaryThings is above zero.
    /// </summary>
    public IEnumerator Run()
    {
        // Target
        float target = transform.position.x + (closestEnemy.transform.position.x < transform.position.x ? walkMax : -walkMax);

        // Correct for edges
        if (target < terrainController.xLeft + walkMax)
            target = terrainController.xLeft + walkMax;
        else if (target > terrainController.xRight - walkMax)
            target = terrainController.xRight - walkMax;

        // Flip depending on direction
        spriteRenderer.flipX = target < transform.position.x;
        
        // Animation
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", true);

        // Walk to target
        while(transform.position.x < target - 0.2f || transform.position.x > target + 0.2f)
        {
            rigidBody.velocity = new Vector2(transform.position.x < target ? runSpeed : -runSpeed, rigidBody.velocity.y);
            yield return null;
        }
    }
    #endregion
    
    #region FLY
    /// <summary>
    /// Runs until Update finds nothing within triggerDistance, steering away from the terrain's
    /// midpoint.
    /// </summary>
    public IEnumerator Fly()
    {
        // Animation
        animator.SetBool("isRun", false);
        animator.SetBool("isFly", true);
        
        // Up
        rigidBody.AddForce(new Vector2(0f, jumpForce));
        audioController.PlayAtSource("Chicken", audioSource);
        // The 0.4 second wait gives the upward force time to lift the bird before horizontal
        // steering starts.
        yield return new WaitForSeconds(0.4f);
        
        // Fly away
        while (scaryThings > 0)
        {
            // Flies away from its side of the terrain, picked by comparing x with the terrain's
            // midpoint. The small upward speed of 0.25 keeps the bird rising while any threat
            // remains in range.
            rigidBody.velocity = new Vector2(transform.position.x > (terrainController.xRight + terrainController.xLeft)/2 ? -flySpeed : flySpeed, 0.25f);
            yield return null;
        }
    }
    #endregion
    
    #region LOAD
    /// <summary>
    /// Flies to topPoi's x, waits for the vertical speed to settle, then runs the remaining
    /// distance with a tighter tolerance.
    /// </summary>
    public IEnumerator Load()
    {
        yield return null;
        
        // Animation
        animator.SetBool("isWalk", false);
        animator.SetBool("isRun", false);
        animator.SetBool("isFly", true);

        // Get target
        float target = Controllers.terrainController.topPoi.transform.position.x;
        
        // Flip depending on direction
        spriteRenderer.flipX = target < transform.position.x;
        
        // Get to target
        while (Mathf.Abs(transform.position.x - target) > 0.5f)
        {
            // Climbs at 0.25 only while below topPoi's height plus 0.5, otherwise holds level, so
            // the bird reaches the poi from above.
            rigidBody.velocity = new Vector2(transform.position.x > target ? -flySpeed : flySpeed, transform.position.y < Controllers.terrainController.topPoi.transform.position.y + 0.5f ? 0.25f : 0f);
            yield return null;
        }

        // Wait clearly on the poi
        while (Mathf.Abs(rigidBody.velocity.y) > 0.1f)
        {
            // The horizontal velocity is left as last set while waiting for vertical speed to fall
            // under 0.1.
            yield return null;
        }
        
        // Animation
        animator.SetBool("isFly", false);
        animator.SetBool("isRun", true);
        
        // Flip depending on direction
        spriteRenderer.flipX = target < transform.position.x;
        
        // Walk to target
        while(transform.position.x < target - 0.1f || transform.position.x > target + 0.1f)
        {
            // The final approach stops within 0.1 of the target instead of the 0.5 used while
            // flying.
            rigidBody.velocity = new Vector2(transform.position.x < target ? runSpeed : -runSpeed, rigidBody.velocity.y);
            yield return null;
        }
    }
    #endregion
    
    #region HUNT
    /// <summary>
    /// Steers toward the player's current x every frame, climbing at 0.5 while lower than 5 units
    /// above the player, and stops within 0.25 horizontally.
    /// </summary>
    public IEnumerator Hunt()
    {
        // Flip depending on direction
        spriteRenderer.flipX = transform.position.x > Controllers.gameController.player.transform.position.x;
        
        // Animation
        animator.SetBool("isRun", false);
        animator.SetBool("isFly", true);

        if(!friendship.activeSelf)
            boulderFake.SetActive(true);
        
        // Up
        rigidBody.AddForce(new Vector2(0f, jumpForce));
        audioController.PlayAtSource("Chicken", audioSource);
        yield return new WaitForSeconds(0.4f);
        
        // Get to target
        while (Mathf.Abs(transform.position.x - Controllers.gameController.player.transform.position.x) > 0.25f)
        {
            rigidBody.velocity = new Vector2(transform.position.x > Controllers.gameController.player.transform.position.x ? -flySpeed : flySpeed, transform.position.y < Controllers.gameController.player.transform.position.y + 5f ? 0.5f : 0f);
            yield return null;
        }
        
        // Drop boulder
        if (!friendship.activeSelf)
        {
            var boulder = Instantiate(boulderPrefab, transform.position, Quaternion.identity);
            // The downward force of 400 is added to gravity so the boulder falls quickly from the
            // bird's position.
            boulder.GetComponent<Rigidbody2D>().AddForce(new Vector2(0f, -400f));
            boulderFake.SetActive(false);
        }
    }
    #endregion

    #endregion
}
