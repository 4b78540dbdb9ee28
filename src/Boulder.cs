/*
 * Counts each boulder in the stats when it starts and wears down its stamina on hard impacts. Once
 * stamina drops below zero, it plays a break sound, scatters collectables, tells the player's
 * Player component and destroys itself.
 */
using UnityEngine;

public class Boulder : MonoBehaviour
{
    [Range(0, 10)]
    public int collectableMin = 4;
    [Range(0, 10)]
    public int collectableMax = 8;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceX = 75f;
    [Range(0.1f, 1000f)]
    public float collectableSpawnForceY = 250f;

    [Range(0.1f, 10)]
    public float staminaDamageMagnitude = 2.5f;
    [Range(0.1f, 10)]
    public float staminaDamageMultiplier = 5;
    [Range(0.1f, 100f)]
    public float staminaDamageMin = 10;
    public float stamina = 200;

    public GameObject collectablePrefab;

    void Start()
    {
        Controllers.settingsController.stats.boulders += 1;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Impact speed is the relative velocity plus this body's own velocity.
        Vector2 collisionVelocity = collision.relativeVelocity + this.GetComponent<Rigidbody2D>().velocity;

        if (collision.gameObject.layer == LayerMask.NameToLayer("Boulder"))
        {
            float damage = collisionVelocity.magnitude * staminaDamageMultiplier;
            // Boulder hits deal speed times multiplier, at least staminaDamageMin. At speed 3 that
            // is 15; at speed 1.5 nothing happens, since speed must exceed 2.5.
            if (collisionVelocity.magnitude > staminaDamageMagnitude)
            {
                stamina -= (damage > staminaDamageMin) ? damage : staminaDamageMin;
            }
        }
        else if (collision.gameObject.layer != LayerMask.NameToLayer("Land"))
        {
            // Hits from anything but land cost a flat staminaDamageMin above the same speed
            // threshold.
            if (collisionVelocity.magnitude > staminaDamageMagnitude)
            {
                stamina -= staminaDamageMin;
            }
        }

        // The test is strictly below zero, so from 200 the twentieth flat hit leaves exactly 0 and
        // only the twenty-first breaks it.
        if (stamina < 0)
        {
            Harvest();
            Controllers.gameController.player.GetComponent<Player>().BoulderDestroyed(this.gameObject);
            Destroy(this.gameObject);
        }
    }

    void Harvest()
    {
        Controllers.audioController.Play("RockDestroyed");

        // Integer Random.Range excludes its maximum, so the +1 yields 4 to 8 pieces with the
        // defaults.
        int amountSpawned = Random.Range(collectableMin, collectableMax+1);
        for (int i = 0; i < amountSpawned; i++)
        {
            Vector2 spawnLocation = new Vector2(this.transform.position.x + Random.Range(-0.5f, 0.5f), this.transform.position.y + 1.5f);
            GameObject go = Instantiate(collectablePrefab, spawnLocation, Quaternion.identity);
            go.name = "rock";
            go.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-collectableSpawnForceX, collectableSpawnForceX), collectableSpawnForceY + Random.Range(-1f, 1f)));
        }
    }
}
