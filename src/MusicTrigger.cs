/*
 * Switches music when a Player-layer collider enters or leaves this trigger.
 */
using UnityEngine;

public class MusicTrigger : MonoBehaviour
{
    public string musicOut;
    public string musicIn;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            // On enter, musicOut is passed first and musicIn second; on exit the two are swapped.
            Controllers.audioController.FadePlay(musicOut, musicIn);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            Controllers.audioController.FadePlay(musicIn, musicOut);
        }
    }

    /// <summary>
    /// Plays the exit switch only while the player is alive, then disables the trigger so it no
    /// longer reacts.
    /// </summary>
    public void Deactivate()
    {
        if (Controllers.gameController.PlayerAlive())
        {
            Controllers.audioController.FadePlay(musicIn, musicOut);
        }

        gameObject.SetActive(false);
    }
}
