/*
 * Trigger sensor on a child of the player that reports nearby boulders, NPCs and pets to the
 * Player and handles rest spots and nests. Entering a boulder, NPC or pet hands it to the player
 * and remembers it, and leaving that same object clears it again. Rest triggers refill stamina
 * while the player is inside and drive the heal particles. Nests show a hint while birds are
 * unfriendly.
 */
using UnityEngine;
using DG.Tweening;

public class Detector : MonoBehaviour {

	public Sprite eggImage;
	public float restHealPerSecond;
	private ParticleSystem healParticles;
	private GameObject lastCollision;
	private Player player;

	private void Start () {
		player = transform.parent.gameObject.GetComponent<Player>();
		healParticles = GetComponent<ParticleSystem>();
		healParticles.Stop();
	}

	private void OnTriggerEnter2D (Collider2D collision) {
		if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder")) {
			player.CloseToBoulder(collision.gameObject);
			lastCollision = collision.gameObject;
		} else if (collision.gameObject.layer == LayerMask.NameToLayer("NPC") || collision.gameObject.layer == LayerMask.NameToLayer("Pet")) {
			player.CloseToNPC(collision.gameObject);
			lastCollision = collision.gameObject;
		} else if (collision.gameObject.layer == LayerMask.NameToLayer("Rest")) {
			healParticles.Play();
		} else if (collision.gameObject.layer == LayerMask.NameToLayer("Nest") && !Controllers.gameController.friendlyBirds) {
			Controllers.uiController.ShowTextTopTime("BIRDS WILL BE MORE FRIENDLY IF YOU CAN HELP THEM", 5f);
			Controllers.uiController.ShowActivity(Activity.Nothing, eggImage);
		}
	}

	private void OnTriggerStay2D (Collider2D collision) {
		if (collision.gameObject.layer == LayerMask.NameToLayer("Rest")) {
			// Example: with restHealPerSecond 10 at 60 frames per second, about 0.17 stamina is
			// added each frame, capped at staminaMax.
			player.stamina = Mathf.Clamp(player.stamina + Time.deltaTime * restHealPerSecond, 0f, player.staminaMax);
			if (player.stamina == player.staminaMax) {
				healParticles.Stop();
			}
		}
	}

	private void OnTriggerExit2D (Collider2D collision) {
		if (collision.gameObject.layer == LayerMask.NameToLayer("Rest")) {
			healParticles.Stop();
		} else if (collision.gameObject == lastCollision) {
			if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder")) {
				player.CloseToBoulder(null);
			} else if (collision.gameObject.layer == LayerMask.NameToLayer("NPC") || collision.gameObject.layer == LayerMask.NameToLayer("Pet")) {
				player.CloseToNPC(null);
			}
		} else if (collision.gameObject.layer == LayerMask.NameToLayer("Nest") && Controllers.uiController.currentActivity == Activity.Nothing) {
			Controllers.uiController.ShowActivity(Activity.Nothing, null);
		}
	}

}
