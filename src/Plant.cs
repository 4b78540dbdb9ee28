/*
 * Controls a hostile plant that bites whatever touches it and can be destroyed. A collision with a
 * Player, NPC, or Pet layer object makes that object the attack target; Update then keeps
 * triggering the attack animation, and AttackAnim deals damage while the target stays within
 * reach. Boulders, projectiles, and Pet smashes start Explosion, and campfires start Fire. Both
 * paths move the plant off the Enemy layer, clear its terrain point, and update kill statistics
 * and achievements.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class Plant : MonoBehaviour
{
    public GameObject explosion;
    public GameObject fire;
    [Range(0.1f,100.0f)]
    public float strengthAttack;
    [Range(0.1f,10.0f)]
    public float boulderMagnitudeMin;

    /// <summary>
    /// A null location disables every destruction path, though such a plant can still attack.
    /// </summary>
    public POI location;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private AudioSource audioSource;
    private TerrainController terrainController;
    private AudioController audioController;
    private GameObject attackTarget;
    /// <summary>
    /// Bitmask of the layers the plant bites, built once in Start.
    /// </summary>
    private LayerMask attackLayers;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Picks a random facing so that plants placed in a row do not all look the same way.
        spriteRenderer.flipX = Random.Range(0f, 1f) < 0.5f;
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        terrainController = Controllers.terrainController;
        audioController = Controllers.audioController;
        attackLayers = LayerMask.GetMask("Player", "NPC", "Pet");
    }

    private void Update()
    {
        // The trigger is set every frame while a target exists, so attacks repeat until AttackAnim
        // or OnCollisionExit2D clears it.
        if (attackTarget != null) {
            spriteRenderer.flipX = attackTarget.transform.position.x < transform.position.x;
            animator.SetTrigger("doAttack");
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Only a live plant with a location explodes from a boulder; Explosion and Fire move it
        // off the Enemy layer, so a burning or exploding plant is not destroyed twice.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder") && location != null && gameObject.layer == LayerMask.NameToLayer("Enemy")) {
            if (collision.relativeVelocity.magnitude >= boulderMagnitudeMin) {
                StartCoroutine(Explosion());
            }
        }
        // Explosion switches the layer before its first yield, so when the boulder branch above
        // has just started it, this Enemy-layer check already fails.
        if (attackTarget == null && gameObject.layer == LayerMask.NameToLayer("Enemy")) {
            // OR-ing the collider's layer bit into the mask leaves it unchanged only when that bit
            // was already set, so this is true exactly for the attack layers.
            if (attackLayers.value == (attackLayers.value | (1 << collision.gameObject.layer))) {
                attackTarget = collision.gameObject;
            } else if (location != null) {
                if (collision.gameObject.layer == LayerMask.NameToLayer("Projectile")) {
                    StartCoroutine(Explosion());
                } else if (collision.gameObject.layer == LayerMask.NameToLayer("Campfire")) {
                    StartCoroutine(Fire());
                }
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // Stepping away ends the attack, but only if the object leaving is the current target.
        if (attackTarget == collision.gameObject)
            attackTarget = null;
    }

    public void AttackAnim()
    {
        // Reach is 1.25 units horizontally; a target beyond that is dropped, which stops Update
        // from re-triggering the attack.
        if (attackTarget != null && Mathf.Abs(transform.position.x - attackTarget.transform.position.x) < 1.25f) {
            if (attackTarget.layer == LayerMask.NameToLayer("Player")) {
                attackTarget.GetComponent<Player>().DinosaurDamage(strengthAttack);
            } else if (attackTarget.layer == LayerMask.NameToLayer("Pet")) {
                attackTarget.GetComponent<Pet>().DinosaurDamage(strengthAttack);
            } else if (attackTarget.layer == LayerMask.NameToLayer("NPC")) {
                // An NPC tagged Hero is damaged through Sturdy; every other NPC is damaged through
                // Caveman.
                if (attackTarget.CompareTag("Hero"))
                    attackTarget.GetComponent<Sturdy>().DinosaurDamage(strengthAttack);
                else
                    attackTarget.GetComponent<Caveman>().DinosaurDamage(strengthAttack);
            }
        } else {
            attackTarget = null;
        }
    }

    public void Smashed()
    {
        // Called from Pet's HitEnemy; a plant without a location ignores the hit.
        if (location != null)
            StartCoroutine(Explosion());
    }

    private IEnumerator Explosion()
    {
        // Leaving the Enemy layer takes the plant out of Pet overlap queries and blocks a second
        // destruction.
        gameObject.layer = LayerMask.NameToLayer("Neutral");
        animator.SetTrigger("doDeath");
        audioController.PlayAtSource("Hit Plant", audioSource);
        explosion.SetActive(true);
        // The wait uses the animator state read a frame after setting the trigger, the death state.
        yield return null;
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        // The 0.25-second fade matches the wait below, so the terrain point is cleared once the
        // plant is invisible.
        spriteRenderer.DOColor(new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0), 0.25f);
        yield return new WaitForSeconds(0.25f);
        terrainController.ClearAtPOI(location);
        Controllers.settingsController.stats.plantsKilled++;
        // Each flag is set once, so the 10, 20, and 50 kill achievements are each announced and
        // stored a single time.
        if (!Controllers.settingsController.achievements.kill10plants && Controllers.settingsController.stats.plantsKilled >= 10) {
            Controllers.uiController.Achievement(18);
            Controllers.settingsController.achievements.kill10plants = true;
            Controllers.settingsController.StoreAchievements(18);
        }
        if (!Controllers.settingsController.achievements.kill20plants && Controllers.settingsController.stats.plantsKilled >= 20) {
            Controllers.uiController.Achievement(19);
            Controllers.settingsController.achievements.kill20plants = true;
            Controllers.settingsController.StoreAchievements(19);
        }
        if (!Controllers.settingsController.achievements.kill50plants && Controllers.settingsController.stats.plantsKilled >= 50) {
            Controllers.uiController.Achievement(20);
            Controllers.settingsController.achievements.kill50plants = true;
            Controllers.settingsController.StoreAchievements(20);
        }
    }

    private IEnumerator Fire()
    {
        // On the Campfire layer, any live plant with a location that collides with this one takes
        // the Campfire branch and catches fire too.
        gameObject.layer = LayerMask.NameToLayer("Campfire");
        // The 18-second fade ends 4 seconds before the 22-second wait, so the plant is already
        // invisible when its point is cleared.
        spriteRenderer.DOColor(new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0), 18);
        audioController.PlayAtSource("Campfire", audioSource);
        fire.SetActive(true);
        yield return new WaitForSeconds(22);
        terrainController.ClearAtPOI(location);
        // Counts toward the same plant-kill totals and achievements as Explosion.
        Controllers.settingsController.stats.plantsKilled++;
        if (!Controllers.settingsController.achievements.kill10plants && Controllers.settingsController.stats.plantsKilled >= 10) {
            Controllers.uiController.Achievement(18);
            Controllers.settingsController.achievements.kill10plants = true;
            Controllers.settingsController.StoreAchievements(18);
        }
        if (!Controllers.settingsController.achievements.kill20plants && Controllers.settingsController.stats.plantsKilled >= 20) {
            Controllers.uiController.Achievement(19);
            Controllers.settingsController.achievements.kill20plants = true;
            Controllers.settingsController.StoreAchievements(19);
        }
        if (!Controllers.settingsController.achievements.kill50plants && Controllers.settingsController.stats.plantsKilled >= 50) {
            Controllers.uiController.Achievement(20);
            Controllers.settingsController.achievements.kill50plants = true;
            Controllers.settingsController.StoreAchievements(20);
        }
    }
}
