/*
 * Destroys any object whose collider enters this object's 2D trigger.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour {

	private void OnTriggerEnter2D (Collider2D collision) {
		Destroy(collision.gameObject);
	}
	
}
