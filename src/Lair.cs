/*
 * Drives one lair tied to a POI: each frame it compares the POI's safe value with the one seen
 * last frame, and on a change it recolours the sprite, flashes it and, when the POI has just
 * become safe, may deploy a pet. While the POI has no safe value a timer spawns enemies on an
 * interval that shrinks each cycle, through a shake animation that spawns only if the POI is still
 * unsafe two seconds later. DeployEnemy and DeployBoss can also be called directly to spawn above
 * the lair.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Lair : MonoBehaviour {

	#region Inspector fields
	public GameObject pointer;
	public GameObject musicTrigger;
	public GameObject midBossPrefab;
	public GameObject endBossPrefab;
	public GameObject[] enemies;
	public float timeRespawn;
	public float timeRespawnMin;
	[Range(0,1)]
	public float timeReductionPerCicle;
	public POI location;
	/// <summary>
	/// Holds the location.safe value seen on the previous frame; Update compares against it to
	/// detect a change.
	/// </summary>
	public POI safePrev;
	#endregion

	#region Private fields
	private SpriteRenderer spriteRenderer;
	private GameController gameController;
	private bool isFlashing = false;
	private float timeElapsed;
	#endregion


	void Start () {
		gameController = Controllers.gameController;
		spriteRenderer = GetComponent<SpriteRenderer>();
		spriteRenderer.flipX = Random.Range(0f,1f) < 0.5f;

		spriteRenderer.color = new Color(1, 1, 1, spriteRenderer.color.a);
		StartCoroutine(MoveUp());
	}

    void Update() {
		if(location != null) {
			if(location.safe != safePrev) {
				if(isFlashing) {
					isFlashing = false;
					pointer.SetActive(false);
				}
				Color c;
				if(location.safe != null) {
					timeElapsed = 0;
					c = new Color(0.2f, 0.2f, 0.2f, spriteRenderer.color.a);
					if(!gameController.tutorial && gameController.pet == null) {
						gameController.DeployPet(new Vector2(transform.position.x, transform.position.y + 0.2f));
					}
				} else {
					c = new Color(1, 1, 1, spriteRenderer.color.a);
				}
				
				spriteRenderer.color = c;
				StartCoroutine(Flash(2, 0.2f));
			}
			if(location.safe == null) {
				timeElapsed += Time.deltaTime;
				if(timeElapsed > timeRespawn) {
					// Shrinks the interval by that fraction but never below timeRespawnMin: with
					// timeRespawn 10, a fraction of 0.1 and a minimum of 4 it goes 10, 9, 8.1 and
					// on down to 4.
					timeRespawn = Mathf.Clamp(timeRespawn - (timeRespawn * timeReductionPerCicle), timeRespawnMin, timeRespawn);
					timeElapsed = 0;
					DeployEnemy(-1, -1, true);
				}
			}
			safePrev = location.safe;
		}
    }

    public void Highlight() {
		isFlashing = true;
		pointer.SetActive(true);
	}

	/// <summary>
	/// A given index wins; otherwise a danger in [0,1] limits the pick to the first
	/// RoundToInt(danger × enemies.Length) prefabs, and any other danger picks from all. With 5
	/// prefabs, danger 0.6 allows indices 0 to 2. With shake the enemy comes later and null is
	/// returned.
	/// </summary>
	public GameObject DeployEnemy(float danger = -1, int index = -1, bool shake = false) {
		int i;
		if(index != -1) {
			i = index;
		} else {
			if(danger < 0 || danger > 1) {
				i = Random.Range(0, enemies.Length);
			} else {
				i = Random.Range(0, Mathf.RoundToInt(danger * enemies.Length));
			}
		}
		if(!shake) {
			return GenerateEnemy(i);
		} else {
			StartCoroutine(ShakeAndDeploy(i));
			return null;
		}
	}

	public GameObject DeployBoss(bool strongest = true) {
		GameObject boss = Instantiate(strongest ? endBossPrefab : midBossPrefab, transform.position, Quaternion.identity, Controllers.gameController.bossesContainer.transform);
		boss.transform.position = new Vector3(transform.position.x, transform.position.y + 0.6f, 0);
		boss.GetComponent<Dinosaur>().type = (int)(strongest ? Dinosaur.DinoType.BossEnd : Dinosaur.DinoType.BossMid);
		return boss;
	}

	GameObject GenerateEnemy(int i) {
		if(Controllers.gameController != null) {
			GameObject enemy = Instantiate(enemies[i], transform.position, Quaternion.identity, Controllers.gameController.enemiesContainer.transform);
			enemy.transform.position = new Vector3(transform.position.x, transform.position.y + 0.6f, 0);
			SpriteRenderer dinoSprite = enemy.GetComponent<SpriteRenderer>();
			// Incrementing the shared counter draws each newer enemy above older ones.
			dinoSprite.sortingOrder = ++Controllers.gameController.enemyCounter;
			// type is the array index cast to DinoType, so the order of enemies must follow the
			// DinoType values.
			enemy.GetComponent<Dinosaur>().type = (int)(Dinosaur.DinoType)i;
			return enemy;
		} else {
			return null;
		}
	}

	IEnumerator ShakeAndDeploy(int i) {
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("doDelivery");
		yield return new WaitForSeconds(1f);
		animator.SetTrigger("doDelivery");
		yield return new WaitForSeconds(1f);
		if(location.safe == null) {
			GenerateEnemy(i);
		}
	}

	IEnumerator MoveUp() {
		yield return new WaitForSeconds(1f);
		GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
		transform.position = new Vector2(transform.position.x, transform.position.y + 0.25f);
	}

	/// <summary>
	/// Ends each cycle at alpha 1, so any alpha kept by Update is replaced.
	/// </summary>
	IEnumerator Flash(int numTimes, float delay)
    {
        for (int loop = 0; loop < numTimes; loop++) {          
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0.5f);
			yield return new WaitForSeconds(delay);
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
            yield return new WaitForSeconds(delay);
        }
    }
}
