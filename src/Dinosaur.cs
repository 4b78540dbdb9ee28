/*
 * Drives one dinosaur. Awake caches components, scales the object by size, picks a first heading
 * and starts the attached NodeCanvas state machine unless credits is set. Update keeps
 * closestEnemy and attackTarget current and counts scared down, while collisions and the public
 * damage methods only store a pending hit in hurt. The public Should checks read this state and
 * the public coroutines act on it; none of them is called inside this class. Stamina drops only in
 * Hurt, and Death fades the sprite, updates kill stats and achievements, then destroys the object.
 */
using UnityEngine;
using System.Collections;
using NodeCanvas.StateMachines;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using DG.Tweening;

public class Dinosaur : MonoBehaviour {

	[Range(0f, 1f)] public float size = 1f;
	public GameObject dustCloud;
	public GameObject hitCloud;
	public GameObject fire;
	public GameObject musicTrigger;
	public int sound = 1;
	[Range(0f, 10f)] public float walkSpeed;
	[Range(0f, 10f)] public float runSpeed;
	[Range(0.1f, 1000f)] public float stamina;
	[Range(1f, 100f)] public float moveMin;
	[Range(1f, 100f)] public float moveMax;
	[Range(0.1f, 10f)] public float pauseMin;
	[Range(0.1f, 10f)] public float pauseMax;
	public float strengthAttack;
	public float attackRange = 1.5f;
	public float triggerDistance;
	[Range(0.1f, 10f)] public float projectileDamage;
	[Range(0.1f, 10f)] public float boulderDamage;
	[Range(0.1f, 10f)] public float boulderMagnitudeMin;
	public float cavemanDamage;
	public float fireDamage;
	public float heroDamage;
	public float scareTime;
	/// <summary>
	/// Sentinel x meaning no boss arrival is pending. ShouldArrive compares against it, and Arrive
	/// restores it when done.
	/// </summary>
	private float initShouldArriveX = -65536f;
	private Rigidbody2D rigidBody;
	private CapsuleCollider2D capsuleCollider;
	private SpriteRenderer spriteRenderer;
	private Animator animator;
	private AudioSource audioSource;
	private TerrainController terrainController;
	private AudioController audioController;
	/// <summary>
	/// Fixed buffer for the non-allocating overlap query, so at most eight colliders are considered
	/// per frame.
	/// </summary>
	private Collider2D[] closeEnemies = new Collider2D[8];
	private GameObject attackTarget, closestEnemy;
	/// <summary>
	/// hurt holds one pending hit until Hurt applies it. scared counts down in seconds and blocks
	/// following while it is positive.
	/// </summary>
	private float hurt, scared;
	
	// Enemies take their index in a lair's enemies array; a saved end boss comes back by -1
	public enum DinoType { BossMid = -2, BossEnd = -1 }

	// Pseudo-blackboard variables
	public POI targetStation;
	public bool targetLeft;
	public int type;
	public float shouldArriveX;
	public bool credits;
	
	private void Awake () {
		shouldArriveX = initShouldArriveX;
		// Only objects tagged Boss keep a station set in the inspector, and Arrive needs it at the
		// end.
		if (!CompareTag("Boss")) targetStation = null;
		rigidBody = GetComponent<Rigidbody2D>();
		capsuleCollider = GetComponent<CapsuleCollider2D>();
		spriteRenderer = GetComponent<SpriteRenderer>();
		animator = GetComponent<Animator>();
		audioSource = GetComponent<AudioSource>();
		// Multiplies the current scale, so size 0.5 halves the sprite.
		transform.localScale = transform.localScale * size;
		terrainController = Controllers.terrainController;
		// When Controllers.terrainController is null, the menu terrain is used and the dinosaur
		// heads toward x = 0. Otherwise it heads toward the player, so one standing right of the
		// player starts with targetLeft true.
		if (terrainController == null) {
			terrainController = MenuControllers.terrainController;
			targetLeft = (transform.position.x > 0f);
		} else {
			targetLeft = (transform.position.x > Controllers.gameController.player.transform.position.x);
		}
		audioController = Controllers.audioController;
		if (!credits) GetComponent<FSMOwner>().StartBehaviour();
	}

	private void Update () {
		closestEnemy = ClosestEnemy();
		// Only the horizontal gap counts. With attackRange 1.5 and size 0.5, an enemy within 2
		// units becomes the target. AttackAnim clears the target, not this line.
		if (closestEnemy != null && Mathf.Abs(transform.position.x - closestEnemy.transform.position.x) < attackRange + size) attackTarget = closestEnemy;
		if (scared > 0f) scared -= Time.deltaTime;
	}

	private void OnCollisionEnter2D (Collision2D collision) {
		// Impact damage scales with relative speed: a projectile at speed 4 with projectileDamage
		// 2 stores hurt = 8. Each branch overwrites hurt rather than adding to it.
		float vel = collision.relativeVelocity.magnitude;
		if (collision.gameObject.layer == LayerMask.NameToLayer("Projectile")) {
			hurt = vel * projectileDamage;
			Destroy(collision.gameObject);
		} else if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder")) {
			if (collision.relativeVelocity.magnitude > boulderMagnitudeMin) {
				hurt = vel * boulderDamage;
			}
		} else if (collision.gameObject.layer == LayerMask.NameToLayer("Campfire")) {
			StartCoroutine(Fire());
			hurt = fireDamage;
			if (scareTime > 0f) {
				scared = scareTime;
				// A dinosaur heading toward the campfire turns around; for example, targetLeft
				// with the fire on its left flips to heading right.
				if ((targetLeft && collision.transform.position.x < transform.position.x) || (!targetLeft && collision.transform.position.x > transform.position.x)) {
					targetLeft = !targetLeft;
				}
			}
		}
	}

	public IEnumerator Idle () {
		animator.SetBool("isWalk", false);
		animator.SetBool("isRun", false);
		// localEulerAngles.z lies between 0 and 360, so this range means tilted more than 60
		// degrees either way. It is set upright before the random pause.
		if (transform.localEulerAngles.z < 300f && transform.localEulerAngles.z > 60f) {
			transform.DORotate(Vector3.zero, 0.25f, RotateMode.Fast);
			yield return new WaitForSeconds(0.25f);
		} 
		yield return new WaitForSeconds(Random.Range(pauseMin, pauseMax));
	}

	public void WalkAnim () {
		if (audioController != null) audioController.PlayAtSource("Dino Walk " + sound, audioSource);
		if (size > 0.3f) {
			StartCoroutine(DustCloud());
		}
	}

	public void AttackAnim () {
		// Rechecks the real gap between the capsules at the moment of the hit, so a target that
		// has stepped out of attackRange takes no damage. Targets without a CapsuleCollider2D skip
		// this check.
		if (attackTarget != null) {
			CapsuleCollider2D attackCollider = attackTarget.GetComponent<CapsuleCollider2D>();
			if (attackCollider != null) {
				ColliderDistance2D distance = capsuleCollider.Distance(attackCollider);
				if (distance.distance > attackRange) {
					attackTarget = null;
					return;
				}
			}
			// Damage goes by the target's layer. NPCs tagged Hero are handled by Sturdy, and other
			// NPCs by Caveman.
			if (attackTarget.layer == LayerMask.NameToLayer("Player")) {
				attackTarget.GetComponent<Player>().DinosaurDamage(strengthAttack);
			} else if (attackTarget.layer == LayerMask.NameToLayer("Pet")) {
				attackTarget.GetComponent<Pet>().DinosaurDamage(strengthAttack);
			} else if (attackTarget.layer == LayerMask.NameToLayer("NPC")) {
				if (attackTarget.CompareTag("Hero")) attackTarget.GetComponent<Sturdy>().DinosaurDamage(strengthAttack);
				else attackTarget.GetComponent<Caveman>().DinosaurDamage(strengthAttack);
			}
		}
		// Cleared on every path, so each attack needs a fresh target from Update.
		attackTarget = null;
	}

	public void HurtAnim () {
		audioController.PlayAtSource("Dino Hurt " + sound, audioSource);
	}

	public void CavemanDamage (Transform source = null) {
		hurt = cavemanDamage;
		audioController.PlayAtSource("Dino Hurt " + sound, audioSource);
		StartCoroutine(HitCloud());
		if (source != null) rigidBody.AddForce(new Vector2(source.position.x < transform.position.x ? 8192f : -8192f, 0f));
	}

	public void HeroDamage (Transform source = null, bool jump = false) {
		hurt = heroDamage;
		audioController.PlayAtSource("Dino Hurt " + sound, audioSource);
		StartCoroutine(HitCloud());
		// A jump hit adds an upward push and scares the dinosaur for scareTime, which stops it
		// from following.
		if (source != null) rigidBody.AddForce(new Vector2(source.position.x < transform.position.x ? 8192f : -8192f, jump ? 1024f : 0f));
		if (jump) scared = scareTime;
	}

	public bool PetDamage (float damage) {
		hurt = damage;
		audioController.PlayAtSource("Dino Hurt " + sound, audioSource);
		StartCoroutine(HitCloud());
		// Reports whether this damage will take stamina below zero once Hurt applies it; stamina
		// itself is unchanged here. Example: stamina 5 and damage 6 return true.
		return (stamina - damage < 0f);
	}

	private IEnumerator HitCloud () {
		if (hitCloud != null) {
			hitCloud.SetActive(true);
			yield return new WaitForSeconds(0.8f);
			hitCloud.SetActive(false);
		}
	}
	
	private IEnumerator DustCloud () {
		GameObject dust = Instantiate(dustCloud, dustCloud.transform.position, dustCloud.transform.rotation);
		Destroy(dust, 2f);
		yield break;
	}

	private IEnumerator Fire () {
		if (fire != null) {
			fire.SetActive(true);
			yield return new WaitForSeconds(2f);
			fire.SetActive(false);
		}
	}

	public IEnumerator Walk () {
		// Faces the target and moves at walkSpeed, keeping the vertical velocity, until it is
		// within 0.2 units of the target. The walk flag stays set afterwards.
		float target = TargetX();
		spriteRenderer.flipX = target < transform.position.x;
		animator.SetBool("isWalk", true);
		while (transform.position.x < target - 0.2f || transform.position.x > target + 0.2f) {
			rigidBody.velocity = new Vector2(transform.position.x < target ? walkSpeed : -walkSpeed, rigidBody.velocity.y);
			yield return null;
		}	
	}

	public void Station (POI station) {
		targetStation = station;
	}

	public bool ShouldArrive () {
		return shouldArriveX != initShouldArriveX;
	}

	public bool ShouldHurt () {
		return hurt != 0f;
	}

	public bool ShouldDie () {
		return stamina < 0f;
	}

	public bool ShouldFollow () {
		return (closestEnemy != null && scared <= 0f);
	}

	public bool ShouldAttack () {
		return attackTarget != null;
	}

	/// <summary>
	/// Boss entrance: the boss appears one unit above the POI near shouldArriveX + 25, walks to
	/// shouldArriveX, waits pauseMin, then reports its arrival and attacks.
	/// </summary>
	public IEnumerator Arrive () {
		POI stationArriveX = terrainController.PoiCloseToX(shouldArriveX + 25f);
		transform.position = new Vector2(stationArriveX.transform.position.x, stationArriveX.transform.position.y + 1f);
		float target = shouldArriveX;
		spriteRenderer.flipX = target < transform.position.x;
		animator.SetBool("isWalk", true);
		while (transform.position.x < target - 0.2f || transform.position.x > target + 0.2f) {
			rigidBody.velocity = new Vector2(transform.position.x < target ? walkSpeed : -walkSpeed, rigidBody.velocity.y);
			yield return null;
		}
		animator.SetBool("isWalk", false);
		animator.SetBool("isRun", false);
		yield return new WaitForSeconds(pauseMin);
		Controllers.gameController.BossArrived(true);
		animator.SetTrigger("doAttack");
		// Waits one frame so the animator has entered the attack state before its length is read.
		// Attack and Hurt do the same.
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length - 0.1f);
		Controllers.gameController.BossHasKilled(true);
		yield return new WaitForSeconds(0.1f);
		// The boss walks to 15 units right of the arrival point, jumps back to its station and
		// resets the sentinel, so ShouldArrive becomes false.
		target = shouldArriveX + 15f;
		spriteRenderer.flipX = target < transform.position.x;
		animator.SetBool("isWalk", true);
		while (transform.position.x < target - 0.2f || transform.position.x > target + 0.2f) {
			rigidBody.velocity = new Vector2(transform.position.x < target ? walkSpeed : -walkSpeed, rigidBody.velocity.y);
			yield return null;
		}
		transform.position = new Vector2(targetStation.transform.position.x, targetStation.transform.position.y + 1f);
		Controllers.gameController.BossLeft(true);
		shouldArriveX = initShouldArriveX;
	}
	
	public IEnumerator Follow () {
		float speed;
		// Runs when runSpeed is positive and walks otherwise. Either way it chases closestEnemy,
		// which Update refreshes, until no enemy is in range.
		if (runSpeed > 0f) {
			animator.SetBool("isWalk", false);
			animator.SetBool("isRun", true);
			speed = runSpeed;
		} else {
			animator.SetBool("isWalk", true);
			speed = walkSpeed;
		}
		while (closestEnemy != null) {
			spriteRenderer.flipX = closestEnemy.transform.position.x < transform.position.x;
			rigidBody.velocity = new Vector2(transform.position.x < closestEnemy.transform.position.x ? speed : -speed, rigidBody.velocity.y);
			yield return null;
		} 
	}
	
	public IEnumerator Attack () {
		spriteRenderer.flipX = attackTarget.transform.position.x < transform.position.x;
		animator.SetBool("isWalk", false);
		animator.SetBool("isRun", false);
		animator.SetTrigger("doAttack");
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
	}

	public IEnumerator Hurt () {
		animator.SetBool("isWalk", false);
		animator.SetBool("isRun", false);
		// Applies the pending hit once and clears it, which makes ShouldHurt false.
		stamina -= hurt;
		hurt = 0f;
		animator.SetTrigger("doHurt");
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
	}

	public IEnumerator Death () {
		gameObject.layer = LayerMask.NameToLayer("Neutral");
		animator.SetTrigger("doDeath");
		audioController.PlayAtSource("Dino Death " + sound, audioSource);
		// The death animation has three seconds, then the alpha fades over two. Only when the fade
		// completes are the music, the boss death, the kill count and the achievements handled and
		// the object destroyed.
		yield return new WaitForSeconds(3f);
		spriteRenderer.DOColor(new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0f), 2f)
		.OnComplete(delegate {
			if (musicTrigger != null) musicTrigger.GetComponent<MusicTrigger>().Deactivate();
			if (CompareTag("Boss")) Controllers.gameController.BossDeath();
			Controllers.settingsController.stats.enemiesKilled++;
			// Each of the 10, 20 and 50 kill thresholds has its own flag, so each achievement is
			// awarded and stored once.
			if (!Controllers.settingsController.achievements.kill10enemies && Controllers.settingsController.stats.enemiesKilled >= 10) {
				Controllers.uiController.Achievement(21);
				Controllers.settingsController.achievements.kill10enemies = true;
				Controllers.settingsController.StoreAchievements(21);
			}
			if (!Controllers.settingsController.achievements.kill20enemies && Controllers.settingsController.stats.enemiesKilled >= 20) {
				Controllers.uiController.Achievement(22);
				Controllers.settingsController.achievements.kill20enemies = true;
				Controllers.settingsController.StoreAchievements(22);
			}
			if (!Controllers.settingsController.achievements.kill50enemies && Controllers.settingsController.stats.enemiesKilled >= 50) {
				Controllers.uiController.Achievement(23);
				Controllers.settingsController.achievements.kill50enemies = true;
				Controllers.settingsController.StoreAchievements(23);
			}
			Destroy(gameObject);
		});
	}

	/// <summary>
	/// Picks a random step between moveMin and moveMax, toward the station if one is set and
	/// otherwise in the targetLeft direction, then snaps it to the POI that PoiCloseToX returns.
	/// </summary>
	private float TargetX () {
		float distance = Random.Range(moveMin, moveMax);
		Vector2 position = new Vector2();
		if (targetStation != null) {
			position = terrainController.PoiCloseToX(transform.position.x + (targetStation.transform.position.x < transform.position.x ? -distance : distance)).transform.position;
		} else {
			position = terrainController.PoiCloseToX(transform.position.x + (targetLeft ? -distance : distance)).transform.position;
		}
		// Keeps moveMax clear of the terrain edge in the heading direction and turns around there.
		// Example: with xLeft -100 and moveMax 20, heading left to -90 gives -80 and sets
		// targetLeft false.
		if (targetLeft && position.x < terrainController.xLeft + moveMax) {
			position.x = terrainController.xLeft + moveMax;
			targetLeft = false;
		} else if (!targetLeft && position.x > terrainController.xRight - moveMax) {
			position.x = terrainController.xRight - moveMax;
			targetLeft = true;
		}
		return position.x;
	}

	private GameObject ClosestEnemy () {
		GameObject closest = null;
		int count = Physics2D.OverlapCircleNonAlloc(transform.position, triggerDistance, closeEnemies, LayerMask.GetMask("Player", "NPC", "Pet"));
		if (count > 0) {
			// The starting point is triggerDistance away in x, so any hit inside the circle can
			// win. With <=, a later collider at an equal gap replaces an earlier one. Example: at
			// x 0, hits at 3 and then -2 end with -2.
			Vector2 closestPosition = new Vector2(transform.position.x + triggerDistance, transform.position.y + triggerDistance);
			for (int i = 0; i < count; i++) {
				if (closeEnemies[i] != null && Mathf.Abs(transform.position.x - closeEnemies[i].transform.position.x) <= Mathf.Abs(transform.position.x - closestPosition.x)) {
					closestPosition = closeEnemies[i].transform.position;
					closest = closeEnemies[i].gameObject;
				}
			}
		}
		return closest;
	}

}
