/*
 * Settles a dropped egg. Once it nearly stops while touching the Land layer, it is frozen static,
 * turned upright and sunk slightly. An egg that settles within half a unit of the terrain's top
 * POI makes birds friendly.
 */
using UnityEngine;
using DG.Tweening;

public class Egg : MonoBehaviour {

	private Rigidbody2D rigidBody;
	private CircleCollider2D circleCollider;

	private void Start () {
		rigidBody = GetComponent<Rigidbody2D>();
		circleCollider = GetComponent<CircleCollider2D>();
	}

	private void Update () {
		if (rigidBody.bodyType == RigidbodyType2D.Dynamic) {
			if (rigidBody.velocity.magnitude < 0.1f && circleCollider.IsTouchingLayers(LayerMask.GetMask("Land"))) {
				rigidBody.velocity = Vector2.zero;
				// Becoming static ends the Dynamic check, so this settling runs only once.
				rigidBody.bodyType = RigidbodyType2D.Static;
				transform.DORotate(Vector3.zero, 0.25f, RotateMode.Fast);
				transform.DOMoveY(transform.position.y - 0.2f, 0.25f);
				if (Mathf.Abs(transform.position.x - Controllers.terrainController.topPoi.transform.position.x) < 0.5f) {
					Controllers.gameController.FriendlyBirds(true);
				}
			}
		}
	}

}
