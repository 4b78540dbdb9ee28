/*
 * Moves a flyer across the level at a fixed height of 5 above the player toward the terrain edge
 * opposite its starting side, destroying it on arrival. On the way it may drop a poo while close
 * to the player's x and screams at randomised intervals.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Pterodactyl : MonoBehaviour
{
    public float chancePoo = 0.3f;
    public GameObject pooPrefab;
    public float speed = 6f;
    /// <summary>
    /// Interval between screams is screamTime plus or minus screamTimeOffset; with 5 and 1 this is
    /// 4 to 6 seconds.
    /// </summary>
    public float screamTime = 5f;
    public float screamTimeOffset = 1f;
    
    private Rigidbody2D rigidBody;
    private AudioSource audioSource;
    private float target;
    private float screamTimeTarget;
    private float screamTimeElapsed;
    private float pooTime;

    #region SETUP
    // Start is called before the first frame update
    void Start()
    {
        rigidBody = GetComponent<Rigidbody2D>();
        audioSource = GetComponent<AudioSource>();
        // Starting right of x = 0 sends it to xLeft, otherwise to xRight.
        target = transform.position.x > 0 ? Controllers.terrainController.xLeft : Controllers.terrainController.xRight;
        pooTime = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // Follow player
        transform.position = new Vector2(transform.position.x, Controllers.gameController.player.transform.position.y + 5f);

        if (target != 0f && Mathf.Abs(transform.position.x - target) > 0.25f)
        {
            rigidBody.velocity = new Vector2(transform.position.x > target ? -speed : speed, 0f);

            pooTime += Time.deltaTime;

            // pooTime resets whether or not a poo drops, so each chance comes at least 2 seconds
            // after the last.
            if (pooTime > 2f && Mathf.Abs(transform.position.x - Controllers.gameController.player.transform.position.x) < 0.5f)
            {
                if (!Controllers.gameController.friendlyBirds && UnityEngine.Random.value < chancePoo)
                    Instantiate(pooPrefab, transform.position, Quaternion.identity);
                
                pooTime = 0f;
            }

            screamTimeElapsed += Time.deltaTime;

            // screamTimeTarget starts at 0, so the first scream plays on the first moving frame.
            if (screamTimeElapsed > screamTimeTarget)
            {
                screamTimeTarget = screamTime + UnityEngine.Random.Range(-screamTimeOffset, screamTimeOffset);
                screamTimeElapsed = 0f;
                Controllers.audioController.PlayAtSource("Pterodactyl", audioSource);
            }
        }
        else
            Destroy(gameObject);
    }
    #endregion
}
