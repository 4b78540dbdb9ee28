/*
 * Handles a falling dropping. On spawn it gets a downward push and plays a drop sound. On touching
 * land it triggers its landing animation, and on touching the player or an NPC it calls that
 * target's GotPoo and runs Explosion. Explosion makes the sprite transparent, moves the object to
 * the Neutral layer, plays the particles and sound, and destroys the object 2 seconds later.
 */
using System.Collections;
using UnityEngine;

public class Poo : MonoBehaviour
{
    public ParticleSystem explosion;

    private AudioSource audioSource;
    private bool landed;

    private void Start()
    {
        GetComponent<Rigidbody2D>().AddForce(new Vector2(0, -200));
        audioSource = GetComponent<AudioSource>();
        Controllers.audioController.PlayAtSource("Drop", audioSource);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Land"))
        {
            GetComponent<Animator>().SetTrigger("doLand");
            // The landing trigger fires on every ground contact, but landed limits the sound to
            // the first.
            if (!landed)
            {
                Controllers.audioController.PlayAtSource("Hit Poo", audioSource);
                landed = true;
            }
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            collision.gameObject.GetComponent<Player>().GotPoo();
            StartCoroutine(Explosion());
        }
        else if (collision.gameObject.layer == LayerMask.NameToLayer("NPC"))
        {
            Caveman caveman = collision.gameObject.GetComponent<Caveman>();
            // A Caveman is tried first and Sturdy second; the explosion runs even if neither
            // component is found.
            if (caveman != null) caveman.GotPoo();
            else
            {
                Sturdy hero = collision.gameObject.GetComponent<Sturdy>();
                if (hero != null) hero.GotPoo();
            }
            StartCoroutine(Explosion());
        }
    }

    private void Update()
    {
        
    }

    private IEnumerator Explosion()
    {
        // The changed layer and the transparent sprite stay in place while the particles and sound
        // play out.
        gameObject.layer = LayerMask.NameToLayer("Neutral");
        GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        Controllers.audioController.PlayAtSource("Hit Poo", audioSource);
        explosion.Play();
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }
}
