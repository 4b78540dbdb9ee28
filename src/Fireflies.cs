using UnityEngine;

/// <summary>
/// Fireflies are emitted only while light is below 0.75.
/// </summary>
public class Fireflies : MonoBehaviour
{
	public ParticleSystem particles;

    // Start is called before the first frame update
    void Start()
    {
        if(particles != null) particles.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        if(Controllers.timeController != null && particles != null) {
			// At exactly 0.75 the current state is kept.
			if(particles.isPlaying && Controllers.timeController.lightAmount > 0.75f) particles.Stop();
			else if(particles.isStopped && Controllers.timeController.lightAmount < 0.75f) particles.Play();
        }
    }
}
