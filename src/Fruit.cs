/*
 * Counts time unless the fruit is in credits mode. Once timeDrop passes while the fruit is still
 * parented, it falls free, and after timeRemove it is destroyed.
 */
using UnityEngine;

public class Fruit : MonoBehaviour
{
    public float timeDrop = 120f;
    public float timeRemove = 140f;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceX = 50f;
    public bool credits;

    private float currentTime;

    void Update()
    {
        currentTime += credits ? 0f : Time.deltaTime;
        if(currentTime > timeDrop && transform.parent != null) Drop();
        else if(currentTime > timeRemove) Destroy(gameObject);
    }

    public void Drop()
    {
        // Unparenting stops Update from calling Drop again; with the defaults the fallen fruit
        // lasts about twenty seconds.
        transform.SetParent(null);
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Dynamic;
        body.AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), 0f));
    }
}
