/*
 * Handles a thrown object that turns collectable after a delay and fades away after a longer one.
 * Throw sets a velocity so the body reaches a given offset in a given time. Update then counts
 * time, moves the object from the Projectile layer to the Collectable layer after timeHarmless,
 * and fades and destroys it after timeRemove.
 */
using DG.Tweening;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    [Range(0.1f, 100f)]
    public float timeRemove;
    [Range(0.1f, 10f)]
    public float timeHarmless;
    public bool harmless = true;

    private float currentTime;

    private void Update()
    {
        currentTime += Time.deltaTime;
        if (harmless && currentTime > timeHarmless)
        {
            harmless = false;
            if (gameObject.layer == LayerMask.NameToLayer("Projectile")) gameObject.layer = LayerMask.NameToLayer("Collectable");
        }
        // After timeRemove, the sprite fades to transparent over 2.5 s and the object is destroyed
        // when the fade finishes.
        if (currentTime > timeRemove)
        {
            SpriteRenderer sprite = GetComponent<SpriteRenderer>();
            sprite.DOColor(new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0), 2.5f).OnComplete(() => Destroy(gameObject));
        }
    }


    public void Throw(float xDistance, float yDistance, float time)
    {
        // Campfire-layer objects keep their layer; all others become Projectile until Update's
        // harmless timer ends.
        if (gameObject.layer != LayerMask.NameToLayer("Campfire")) gameObject.layer = LayerMask.NameToLayer("Projectile");
        // Solves for a launch angle under a gravity of 9.81, which reduces to vx = x / t and vy =
        // (y + 4.905 t²) / t. E.g. x 2, y 0 and t 1 give a velocity of (2, 4.905).
        float rotation = Mathf.Atan((yDistance + 0.5f * 9.81f * (time * time)) / xDistance);
        float rigidBodyX = xDistance / (Mathf.Cos(rotation) * time) * Mathf.Cos(rotation);
        float rigidBodyY = xDistance / (Mathf.Cos(rotation) * time) * Mathf.Sin(rotation);
        GetComponent<Rigidbody2D>().velocity = new Vector2(rigidBodyX, rigidBodyY);
    }
}
